namespace Base
{
    /// <summary>
    /// Holds the single shared preferences object; the public constructor still allows separate
    /// instances outside Get.
    /// </summary>
    public class AppPrefs 
    {
        private AppPrefsUI mPrefs;

        public AppPrefs()
        {
            mPrefs = new AppPrefsUI();
        }

        /// <summary>
        /// The instance is built on first call, lazily and thread-safely by the static initializer.
        /// </summary>
        public static AppPrefs Get()
        {
            return Nested.instance;
        }

        public AppPrefsUI Prefs { get => mPrefs; set => mPrefs = value; }

        class Nested // singleton holder
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly AppPrefs instance = new AppPrefs();
        }
    }
}

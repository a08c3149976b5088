namespace Base.Properties
{
    /// <summary>
    /// Strongly-typed access to Base's resources (Resources.resx). The images are blank
    /// placeholders and BUZZER a short silent sound: the original art is not in the tree.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Base.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.IO.UnmanagedMemoryStream BUZZER
        {
            get { return ResourceManager.GetStream("BUZZER", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap evrelix_logo
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("evrelix_logo", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap sq_dialog
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("sq_dialog", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap throbber
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("throbber", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap users
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("users", resourceCulture))); }
        }
    }
}

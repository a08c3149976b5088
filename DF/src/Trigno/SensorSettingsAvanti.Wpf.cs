using UIHelpersWpf;

namespace DF.Trigno
{
    public partial class SensorSettingsAvanti
    {
        // The form's WPF-typed members are kept in object fields, so that the form class loads
        // where WPF is missing (under Mono the status tiles create this form); only showing the
        // settings pane itself needs WPF.
        private object mConfig;
        private object mChanColors;

        public BaseConfigClass iConfig
        {
            get { return (BaseConfigClass)mConfig; }
            set { mConfig = value; }
        }

        private System.Windows.Media.Color[] chanColors
        {
            get { return (System.Windows.Media.Color[])mChanColors; }
            set { mChanColors = value; }
        }
    }
}

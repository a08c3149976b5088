/*
 * Builds two sensor configuration panels on top of BaseConfigClass, plus the event argument types
 * they raise. Type30Config keeps a sampling mode and three digital I/O flags, and hosts a
 * TestSensConfigGrid that edits them. When that grid reports a change, the values are copied back
 * and a ConfigChanged event is raised carrying a SensorConfigs. UserDefinedConfig hosts an
 * EmgConfigScaleOnly control for channel 0 of four scale slots and raises ScalesChanged with a
 * ScaleConfigs. Both panels load their XAML before they touch named elements such as configGrid.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type30Config.xaml
    /// </summary>
    public partial class Type30Config : BaseConfigClass
    {
        private int mSensorType;
        private int mSampleMode;
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;

        private TestSensConfigGrid testsensorConfigControl;

        public Type30Config(int type,int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2)
            : base()
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;

            // Whichever pass runs last leaves the fields as fresh four-element arrays, so valid
            // channel indices are 0 to 3.
            for (int i = 0; i < 4; i++)
            {
                yMins = new double[4];
                yMaxs = new double[4];
            }
            // The view must be loaded first because configGrid comes from the XAML.
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/Type30Config.xaml");

            Border noncalibBorder = new Border();
            // The flags are passed in the order 2, 1, 0.
            testsensorConfigControl = new TestSensConfigGrid(mSampleMode, mDIO_2,mDIO_1, mDIO_0);
            noncalibBorder.Background = (this.FindResource(SystemColors.ControlBrushKey)) as Brush;
            noncalibBorder.Child = testsensorConfigControl;
            Grid.SetRow(noncalibBorder, 0);
            configGrid.Children.Add(noncalibBorder);

            // The handler is attached only after construction, so the initial values do not raise
            // ConfigChanged.
            testsensorConfigControl.ConfigChanged += testSensConfigChanged;
        }

        public int SamplingMode
        {
            get { return mSampleMode; }
            set { mSampleMode = value; }
        }
        /// <summary>
        /// The public names are offset by one from the fields: dio_1 reads and writes mDIO_0, dio_2
        /// maps to mDIO_1 and dio_3 maps to mDIO_2.
        /// </summary>
        public bool dio_1
        {
            get { return mDIO_0; }
            set { mDIO_0 = value; }
        }
        public bool dio_2
        {
            get { return mDIO_1; }
            set { mDIO_1 = value; }
        }

        public bool dio_3
        {
            get { return mDIO_2; }
            set { mDIO_2 = value; }
        }

        public double[] yMins;
        public double[] yMaxs;

        /******************************************
        * Event Handling
        ******************************************/
        override public event EventHandler ConfigChanged;

        /******************************************
         * Helper functions
         * ****************************************/
        void testSensConfigChanged(object sender, EventArgs e)
        {
            // The grid's dio_0, dio_1 and dio_2 end up in mDIO_0, mDIO_1 and mDIO_2 through the
            // offset properties.
            this.dio_1 = testsensorConfigControl.dio_0;
            this.dio_2 = testsensorConfigControl.dio_1;
            this.dio_3 = testsensorConfigControl.dio_2;
            this.SamplingMode = testsensorConfigControl.SamplingMode;

            // Orientation and pry are always reported as false for this sensor type.
            if (ConfigChanged != null)
                ConfigChanged(this, new SensorConfigs(this.SamplingMode, this.mDIO_0, this.mDIO_1, this.mDIO_2, false, false));
        }
    }

    public partial class UserDefinedConfig : BaseConfigClass
    {
        public UserDefinedConfig(string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives,bool isBasic)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/UserDefinedConfig.xaml");
            yMins = new double[4];
            yMaxs = new double[4];

            // channelList must be set before UpdateChanInfo is called, because the base method
            // works on it.
            channelList = this.chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives,isBasic);
      
            Border configBorder = new Border();
            emgConfig = new EmgConfigScaleOnly();
            // The scale control starts with volts as its unit.
            emgConfig.UpdateUnits("V");
            emgConfig.ScalesChanged += new EventHandler(ScaleChanged);
            configBorder.Background = (this.FindResource(SystemColors.ControlBrushKey)) as Brush;
            configBorder.Child = emgConfig;
            Grid.SetRow(configBorder, 0);
            Grid.SetColumn(configBorder, 1);
            configGrid.Children.Add(configBorder);

        }
        /// <summary>
        /// Only channel 0 is read from the control; channels 1 to 3 keep whatever SetScales last
        /// stored.
        /// </summary>
        private void ScaleChanged(object sender, EventArgs a)
        {
            yMins[0] = emgConfig.YMin;
            yMaxs[0] = emgConfig.YMax;
            if (ScalesChanged != null)
                ScalesChanged(this, new ScaleConfigs(yMins, yMaxs));
        }

        private EmgConfigScaleOnly emgConfig;

        public double[] yMins;
        public double[] yMaxs;

        /******************************************
        * Event Handling
        ******************************************/
        override public event EventHandler ScalesChanged;

        /// <summary>
        /// A chan outside 0 to 3 throws IndexOutOfRangeException, since the arrays hold four
        /// entries. Nothing is raised, and the control is not updated until UpdateYVals runs.
        /// </summary>
        override public void SetScales(double min,double max,int chan, string unit)
        {
            yMins[chan] = min;
            yMaxs[chan] = max;
        }

        override public void UpdateYVals()
        {
            // Channel 0 is pushed back into the control, which is the inverse of ScaleChanged.
            emgConfig.YMax = yMaxs[0];
            emgConfig.YMin = yMins[0];
        }

    }
    public class SensorConfigs : EventArgs
    {
        public int samplingMode;
        public bool? dio1;
        public bool? dio2;
        public bool? dio3;
        public bool? orientationEnabled;
        public bool? pryEnabled;

        public SensorConfigs(int s, bool? d1, bool? d2, bool? d3,bool? orientation, bool? pry)
        {
            samplingMode = s;
            // Each null flag becomes false, so after construction every flag holds true or false;
            // for example, a null d1 gives dio1 = false.
            dio1 = d1 != null && (bool)d1;
            dio2 = d2 != null && (bool)d2;
            dio3 = d3 != null && (bool)d3;
            pryEnabled = pry != null && (bool)pry;
            orientationEnabled = orientation != null && (bool)orientation;
        }
    }

    public class ScaleConfigs : EventArgs
    {
        public double[] mins;
        public double[] maxs;

        public ScaleConfigs(double[] yMins,double[] yMaxs)
        {
            // The arrays are stored by reference and are not copied.
            mins = yMins;
            maxs = yMaxs;
        }
    }
}

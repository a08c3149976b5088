/*
 * Drives a WPF panel where radio buttons grouped in Expanders pick a range for acc, gyro and mag
 * and an orientation mode, with text boxes for each sensor's Y-axis scale. The constructor builds
 * the four config objects from the given modes. DoConfig pushes their modes onto the radio
 * buttons, and radioButtonsCheckChanged pulls a checked button's Tag back into them. The
 * doingConfig flag separates the two directions, so a programmatic check neither loops back nor
 * notifies the host. Changes from the buttons raise ConfigChanged, and valid scale edits raise
 * ScalesChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace UIHelpersWpf {

    /// <summary>
    /// Interaction logic for InertialConfig.xaml
    /// </summary>
    public partial class InertialConfig : UserControl {

        public OrientConfig orient;

        public AccConfig acc;

        public GyroConfig gyro;

        public MagConfig mag;

        /// <summary>
        /// Stays true only while the constructor loads the XAML view, so any check-change raised
        /// during that load is ignored by radioButtonsCheckChanged.
        /// </summary>
        private bool IsStartup = true;

        public bool orientationEnabled;

        public bool pryEnabled;

        /// <summary>
        /// Raised only for check-changes that don't come from DoConfig, after the panel has been
        /// resynchronised.
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// Are we currently programmatically configuring this panel? If so, don't
        /// notify the host!
        /// </summary>
        public bool doingConfig = false;

        /// <summary>
        /// Each scale setter writes its value straight into the matching text box, so the displayed
        /// text follows the last value set in code or parsed from the box.
        /// </summary>
        public double AccYMin {
            get { return accYMin; }
            set {
                accYMin = value;
                this.tbAccYMin.Text = accYMin.ToString();
            }
        }

        public double AccYMax {
            get { return accYMax; }
            set {
                accYMax = value;
                this.tbAccYMax.Text = accYMax.ToString();
            }
        }

        public double GyroYMin {
            get { return gyroYMin; }
            set {
                gyroYMin = value;
                this.tbGyroYMin.Text = gyroYMin.ToString();
            }
        }

        public double GyroYMax {
            get { return gyroYMax; }
            set {
                gyroYMax = value;
                this.tbGyroYMax.Text = gyroYMax.ToString();
            }
        }

        public double MagYMin {
            get { return magYMin; }
            set {
                magYMin = value;
                this.tbMagYMin.Text = magYMin.ToString();
            }
        }

        public double MagYMax {
            get { return magYMax; }
            set {
                magYMax = value;
                this.tbMagYMax.Text = magYMax.ToString();
            }
        }

        /// <summary>
        /// A public delegate field rather than an event; raised only by the lost-focus handlers
        /// after a successful parse, never by the setters or the Set*YScales methods.
        /// </summary>
        public EventHandler ScalesChanged = null;

        private double accYMin;
        private double accYMax;

        private double gyroYMin;
        private double gyroYMax;

        private double magYMin;
        private double magYMax;

        private double orientYMin;
        private double orientYMax;

        /// <summary>
        /// Here mode is a plain field, so assigning it leaves enabled untouched; the constructor
        /// sets mode for positive input, disables for 0, and leaves mode null and enabled true for
        /// null.
        /// </summary>
        public class OrientConfig {

            public OrientConfig(int? m) {
                if( m > 0 ) {
                    this.mode = m;
                } else if( m == 0 ) {
                    this.enabled = false;
                }
            }

            public int? mode;
            private int? mMode = 39;

            public bool enabled = true;
        }

        /// <summary>
        /// The constructor only overrides the defaults for positive or zero input: AccConfig(2)
        /// gives mode 2 enabled, AccConfig(0) keeps mode 4 but disabled, AccConfig(null) keeps mode
        /// 4 enabled.
        /// </summary>
        public class AccConfig {
            public AccConfig(int? m) {
                if( m > 0 ) {
                    this.mode = m;
                } else if( m == 0 ) {
                    this.enabled = false;
                }
            }

            public int? mode {
                get => this.mMode;
                // Assigning mode also recomputes enabled: 3 enables, while 0, negatives or null
                // disable, since a lifted comparison with null is false.
                set {
                    this.mMode = value;
                    this.enabled = value > 0;
                }
            }

            private int? mMode = 4;

            public bool enabled = true;
        }

        public class GyroConfig {
            public GyroConfig(int? m) {
                if( m > 0 ) {
                    this.mode = m;
                } else if( m == 0 ) {
                    this.enabled = false;
                }
            }

            public int? mode {
                get => this.mMode;
                set {
                    this.mMode = value;
                    this.enabled = value > 0;
                }
            }

            private int? mMode = 4;

            public bool enabled = true;
        }

        /// <summary>
        /// Same rules as AccConfig, but the default mode is 1, the only mag mode DoConfig maps to a
        /// button.
        /// </summary>
        public class MagConfig {
            public MagConfig(int? m) {
                if( m > 0 ) {
                    this.mode = m;
                } else if( m == 0 ) {
                    this.enabled = false;
                }
            }

            public int? mode {
                get => this.mMode;
                set {
                    this.mMode = value;
                    this.enabled = value > 0;
                }
            }

            private int? mMode = 1;

            public bool enabled = true;
        }

        public InertialConfig(int? accMode, int? gyroMode, int? magMode, bool orientation, bool pry) {
            ExtensionClasses.LoadViewFromUri(this,"/UIHelpersWpf;component/InertialConfig.xaml");

            this.orientationEnabled = orientation;
            this.pryEnabled = pry;

            this.IsStartup = false;

            this.acc = new AccConfig(accMode);
            this.gyro = new GyroConfig(gyroMode);
            this.mag = new MagConfig(magMode);
            // No orientation gives 0 (disabled), orientation alone gives 1, orientation with pry
            // gives 2.
            this.orient = new OrientConfig(orientation ? (pry ? 2 : 1) : 0);
        }

        public void DoConfig() {
            // Marks the sync as programmatic so any check-change it triggers records the mode but
            // skips a nested DoConfig and ConfigChanged.
            this.doingConfig = true;

            // Disabled groups and non-positive modes are skipped, leaving their buttons as they
            // were; modes 1 to 4 map to Range0 to Range3, so mode 3 checks tbtnAccRange2, and any
            // other value checks nothing.
            if( this.acc.enabled && this.acc.mode > 0 ) {
                switch( this.acc.mode ) {
                    case 1:
                        ToggleRadioButton(this.tbtnAccRange0,true);
                        break;
                    case 2:
                        ToggleRadioButton(this.tbtnAccRange1,true);
                        break;
                    case 3:
                        ToggleRadioButton(this.tbtnAccRange2,true);
                        break;
                    case 4:
                        ToggleRadioButton(this.tbtnAccRange3,true);
                        break;
                    default:
                        break;
                }
            }

            if( this.gyro.enabled && this.gyro.mode > 0 ) {
                switch( this.gyro.mode ) {
                    case 1:
                        ToggleRadioButton(this.tbtnGyroRange0,true);
                        break;
                    case 2:
                        ToggleRadioButton(this.tbtnGyroRange1,true);
                        break;
                    case 3:
                        ToggleRadioButton(this.tbtnGyroRange2,true);
                        break;
                    case 4:
                        ToggleRadioButton(this.tbtnGyroRange3,true);
                        break;
                    default:
                        break;
                }
            }
            // Mag has a single button, so only mode 1 is shown.
            if( this.mag.enabled && this.mag.mode > 0 ) {
                switch( this.mag.mode ) {
                    case 1:
                        ToggleRadioButton(this.tbtnMagOn,true);
                        break;
                    default:
                        break;
                }
            }
            this.doingConfig = false;
        }

        public void radioButtonsCheckChanged(object sender,EventArgs e) {
            if( IsStartup ) {
                return;// don't do anything on startup
            }

            RadioButton rb = (RadioButton)sender;
            // The Expander is found through the logical tree and its first Label through the
            // visual tree; the Label takes the chosen button's content as a summary, then the
            // Expander collapses.
            Expander ex = FindMyElementHelper<Expander>.FindAncestor(rb);
            ((Label)FindMyElementHelper<Label>.GetChildOfType(ex)).Content = rb.Content;

            ex.IsExpanded = false;

            // The button's Tag carries the mode number, e.g. Tag "2" sets mode 2; for acc, gyro
            // and mag the mode setter also re-derives enabled, while orient.mode is a plain field.
            // Unknown group names change no config.
            switch( rb.GroupName ) {
                case "acc":
                    this.acc.mode = Convert.ToInt16(rb.Tag);
                    break;
                case "gyro":
                    this.gyro.mode = Convert.ToInt16(rb.Tag);
                    break;
                case "mag":
                    this.mag.mode = Convert.ToInt16(rb.Tag);
                    break;
                case "orient":
                    this.orient.mode = Convert.ToInt16(rb.Tag);
                    break;
            }

            // Only a change not caused by DoConfig resyncs all groups and notifies the host, once
            // per change.
            if( !this.doingConfig ) {
                DoConfig();
                ConfigChanged?.Invoke(this,new EventArgs());
            }
        }

        /// <summary>
        /// Matches the routed-event handler signature used from XAML and forwards to the public
        /// overload.
        /// </summary>
        private void radioButtonsCheckChanged(object sender,RoutedEventArgs e) {
            radioButtonsCheckChanged(sender,(EventArgs)e);
        }

        /// <summary>
        /// The label is written here too because setting IsChecked to the value it already has
        /// raises no check-change, so the handler would not update it.
        /// </summary>
        public void ToggleRadioButton(RadioButton rb,bool state) {
            rb.IsChecked = state;
            ((Label)FindMyElementHelper<Label>.GetChildOfType(FindMyElementHelper<Expander>.FindAncestor(rb))).Content = rb.Content;
        }

        /// <summary>
        /// Changes only the enabled flags and keeps each mode, so a group enabled again later gets
        /// its earlier range back; e.g. 2 leaves only gyro enabled. Null or unlisted values change
        /// no flag before DoConfig runs.
        /// </summary>
        public void UpdateAuxMask(int? emgAuxSetting) {
            switch( emgAuxSetting ) {
                case 0:
                    this.acc.enabled = false;
                    this.gyro.enabled = false;
                    this.mag.enabled = false;
                    this.orient.enabled = false;
                    break;
                case 1:
                    this.acc.enabled = true;
                    this.gyro.enabled = false;
                    this.mag.enabled = false;
                    this.orient.enabled = false;
                    break;
                case 2:
                    this.acc.enabled = false;
                    this.gyro.enabled = true;
                    this.mag.enabled = false;
                    this.orient.enabled = false;
                    break;
                case 3: // guaranteed to have gyro
                case 5:
                    this.acc.enabled = true;
                    this.gyro.enabled = true;
                    this.mag.enabled = true;
                    this.orient.enabled = false;
                    break;
                case 4:
                    this.acc.enabled = false;
                    this.gyro.enabled = false;
                    this.mag.enabled = false;
                    this.orient.enabled = true;
                    break;
                default: break;
            }
            DoConfig();
        }

        /// <summary>
        /// The preview event runs before child controls handle the press, so each open sensor
        /// Expander collapses when the press lands outside it.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender,MouseButtonEventArgs e) {
            Visual source = e.OriginalSource as Visual;
            if( this.expander_acc.IsExpanded ) {
                if( !source.IsDescendantOf(this.expander_acc) ) this.expander_acc.IsExpanded = false;
            }

            if( this.expander_gyro.IsExpanded ) {
                if( !source.IsDescendantOf(this.expander_gyro) ) this.expander_gyro.IsExpanded = false;
            }
            if( this.expander_mag.IsExpanded ) {
                if( !source.IsDescendantOf(this.expander_mag) ) this.expander_mag.IsExpanded = false;
            }
        }

        /// <summary>
        /// By Loaded the Expanders' visual trees, which ToggleRadioButton searches for each Label,
        /// are built, so the constructor's configs are applied here.
        /// </summary>
        private void Grid_Loaded(object sender,RoutedEventArgs e) {
            DoConfig();
        }

        /// <summary>
        /// Sets the values and their text boxes without raising ScalesChanged.
        /// </summary>
        public void SetAccYScales(double min,double max) {
            AccYMax = max;
            AccYMin = min;
        }

        public void SetGyroYScales(double min,double max) {
            GyroYMin = min;
            GyroYMax = max;
        }

        public void SetMagYScales(double min,double max) {
            MagYMin = min;
            MagYMax = max;
        }

        private void IsBtnEnabledChanged(object sender,DependencyPropertyChangedEventArgs e) {
        }

        private void IsExpEnabledChanged(object sender,DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Same collapse rule as Grid_PreviewMouseDown, using the element losing focus as the
        /// source.
        /// </summary>
        private void Grid_LostFocus(object sender,RoutedEventArgs e) {
            Visual source = e.OriginalSource as Visual;
            if( this.expander_acc.IsExpanded ) {
                if( !source.IsDescendantOf(this.expander_acc) ) this.expander_acc.IsExpanded = false;
            }

            if( this.expander_gyro.IsExpanded ) {
                if( !source.IsDescendantOf(this.expander_gyro) ) this.expander_gyro.IsExpanded = false;
            }
            if( this.expander_mag.IsExpanded ) {
                if( !source.IsDescendantOf(this.expander_mag) ) this.expander_mag.IsExpanded = false;
            }
        }

        /// <summary>
        /// Parses with the current culture; on failure, e.g. text "abc" or empty, focus returns to
        /// the box, the text reverts to the last stored value and ScalesChanged is not raised. On
        /// success the setter rewrites the text, e.g. "1.50" becomes "1.5".
        /// </summary>
        private void MagMaxScaleLostFocus(object sender,RoutedEventArgs e) {
            try {
                MagYMax = Convert.ToDouble(this.tbMagYMax.Text);
            } catch( Exception ) {
                this.tbMagYMax.Focus();
                this.tbMagYMax.Text = magYMax.ToString();
                return;
            }
            ScalesChanged?.Invoke(this,new EventArgs());
        }

        private void MagMinScaleLostFocus(object sender,RoutedEventArgs e) {
            try {
                MagYMin = Convert.ToDouble(this.tbMagYMin.Text);
            } catch( Exception ) {
                this.tbMagYMin.Focus();
                this.tbMagYMin.Text = magYMin.ToString();
                return;
            }
            ScalesChanged?.Invoke(this,new EventArgs());
        }

        private void GyroMaxScaleLostFocus(object sender,RoutedEventArgs e) {
            try {
                GyroYMax = Convert.ToDouble(this.tbGyroYMax.Text);
            } catch( Exception ) {
                this.tbGyroYMax.Focus();
                this.tbGyroYMax.Text = gyroYMax.ToString();
                return;
            }
            ScalesChanged?.Invoke(this,new EventArgs());
        }

        /// <summary>
        /// Same parse-or-revert flow; the revert reads the property getter, which returns the same
        /// stored value as the field.
        /// </summary>
        private void GyroMinScaleLostFocus(object sender,RoutedEventArgs e) {
            try {
                GyroYMin = Convert.ToDouble(this.tbGyroYMin.Text);
            } catch( Exception ) {
                this.tbGyroYMin.Focus();
                this.tbGyroYMin.Text = GyroYMin.ToString();
                return;
            }
            ScalesChanged?.Invoke(this,new EventArgs());
        }

        private void AccMaxScaleLostFocus(object sender,RoutedEventArgs e) {
            try {
                AccYMax = Convert.ToDouble(this.tbAccYMax.Text);
            } catch( Exception ) {
                this.tbAccYMax.Focus();
                this.tbAccYMax.Text = accYMax.ToString();
                return;
            }
            ScalesChanged?.Invoke(this,new EventArgs());
        }

        private void AccMinScaleLostFocus(object sender,RoutedEventArgs e) {
            try {
                AccYMin = Convert.ToDouble(this.tbAccYMin.Text);
            } catch( Exception ) {
                this.tbAccYMin.Focus();
                this.tbAccYMin.Text = accYMin.ToString();
                return;
            }
            ScalesChanged?.Invoke(this,new EventArgs());
        }
    }
}

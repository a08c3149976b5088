/*
 * A WPF user control that offers accelerometer, gyroscope, orientation and sample-rate choices as
 * radio buttons inside expanders, and keeps per-sensor mode objects in step with those buttons.
 * The constructor loads the XAML and builds AccConfig, GyroConfig and OrientConfig from the modes
 * passed in. DoConfig then pushes that state onto the buttons, and runs again from Grid_Loaded and
 * UpdateAuxMask. When the user checks a button, a handler copies its Tag into the matching mode or
 * rate field, re-runs DoConfig and raises ConfigChanged, unless doingConfig is set. Y-axis min/max
 * properties mirror their values into text boxes, and lost-focus handlers parse edits and raise
 * ScalesChanged.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace UIHelpersWpf
{
	public partial class InertialConfigNew : UserControl
	{
		/// <summary>
		/// The constructor overwrites this initial value with gR, which may be null.
		/// </summary>
		public System.Nullable<int> gRate = 148;
		/// <summary>
		/// While true, both check-changed handlers do nothing, so checks raised while the XAML
		/// loads don't touch the config; the constructor clears it right after loading.
		/// </summary>
		private bool IsStartup = true;
		public AccConfig acc;
		public GyroConfig gyro;
		public OrientConfig orient;
		public System.Nullable<int> aRate;
		public bool orientationEnabled;
		public bool pryEnabled;
		public bool doingConfig = false ;
		public EventHandler ScalesChanged;
		private double accYMin;
		private double accYMax;
		private double gyroYMin;
		private double gyroYMax;
		private double magYMin;
		private double magYMax;
		private double orientYMin;
		private double orientYMax;

		public void ToggleAllRateButtons(bool enabled)
		{
			// The chained assignment gives all six rate buttons the same enabled value; the
			// temporaries only carry that value down the chain.
			var tempVar = tbtnimRateAcc.IsEnabled = tbtnimRateGyro.IsEnabled = enabled;
			var tempVar2 = tbtnimRate519.IsEnabled = tempVar;
			var tempVar3 = tbtnimRate296.IsEnabled = tempVar2;
			var tempVar4 = tbtnimRate148.IsEnabled = tempVar3;
			var t = tbtnimRate74.IsEnabled = tempVar4;
		}
		/// <summary>
		/// Enables the one rate button that matches aRate and leaves every other button as it is.
		/// Rate 296 maps to two buttons, so gRate picks between them; any other gRate enables none.
		/// </summary>
		public void SetupRateButtons(int aRate, int gRate, bool enabled)
		{
			switch (aRate)
			{
				case 74:
						tbtnimRate74.IsEnabled = true;
						break;
				case 148:
						tbtnimRate148.IsEnabled = true;
						break;
				case 296:
						if (gRate == 296)
						{
							tbtnimRate296.IsEnabled = true;
						}
						else if (gRate == 741)
						{
							tbtnimRateGyro.IsEnabled = true;
						}

						break;
				case 519:
						tbtnimRate519.IsEnabled = true;
						break;
				case 963:
						tbtnimRateAcc.IsEnabled = true;
						break;
			}
		}
		/// <summary>
		/// Needs the XAML loaded before the sensor configs exist, because DoConfig and the handlers
		/// reach named buttons. A null accMode or gyroMode keeps the class defaults, which are
		/// enabled.
		/// </summary>
		public InertialConfigNew(System.Nullable<int> accMode, System.Nullable<int> gyroMode, bool orientation, bool pry, System.Nullable<int> aR, System.Nullable<int> gR) : base()
		{

			orientationEnabled = orientation;
			pryEnabled = pry;

			ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/InertialConfigNew.xaml");

			IsStartup = false;

			acc = new AccConfig(accMode);
			gyro = new GyroConfig(gyroMode);
			// Folds the two flags into one orientation mode, for example orientation true and pry
			// false gives 1, true and true gives 2, and orientation false gives 0, which disables
			// it.
			orient = new OrientConfig(orientation ? (pry ? 2 : 1) : 0);
			aRate = aR;
			gRate = gR;
		}

		/// <summary>
		/// Only checks buttons and never unchecks any. A mode outside 1 to 4, or a rate not in the
		/// switch, leaves its group unchanged. doingConfig stays set for the whole pass so a
		/// handler raised by these checks skips its own DoConfig call and event.
		/// </summary>
		public void DoConfig()
		{
			doingConfig = true;
			if ((acc.enabled))
			{
				switch (acc.mode)
				{
					case 1:
							ToggleRadioButton(tbtnAccRange0, true);
							break;
					case 2:
							ToggleRadioButton(tbtnAccRange1, true);
							break;
					case 3:
							ToggleRadioButton(tbtnAccRange2, true);
							break;
					case 4:
							ToggleRadioButton(tbtnAccRange3, true);
							break;
				}
			}
			if ((gyro.enabled))
			{
				switch (gyro.mode)
				{
					case 1:
							ToggleRadioButton(tbtnGyroRange0, true);
							break;
					case 2:
							ToggleRadioButton(tbtnGyroRange1, true);
							break;
					case 3:
							ToggleRadioButton(tbtnGyroRange2, true);
							break;
					case 4:
							ToggleRadioButton(tbtnGyroRange3, true);
							break;
				}
			}
			if ((orient.enabled))
			{
				if ((pryEnabled))
				{
					ToggleRadioButton(tbtnOrientPry, true);
				}
				else
				{
					ToggleRadioButton(tbtnOrientQuat, true);
				}

			}
			if ((aRate != null))
			{
				switch (aRate)
				{
					case 74:
							ToggleRadioButton(tbtnimRate74, true);
							break;
					case 148:
							ToggleRadioButton(tbtnimRate148, true);
							break;
					case 296:
							// Rate 296 is shared, so gRate decides whether the 296 button or the
							// gyro button shows as checked; any other gRate checks neither.
							switch (gRate)
							{
								case 296:
										ToggleRadioButton(tbtnimRate296, true);
										break;
								case 741:
										ToggleRadioButton(tbtnimRateGyro, true);
										break;
							}
							break;
					case 519:
							ToggleRadioButton(tbtnimRate519, true);
							break;
					case 963:
							ToggleRadioButton(tbtnimRateAcc, true);
							break;
				}
			}
			doingConfig = false;
		}

		public event EventHandler ConfigChanged;

		/// <summary>
		/// Public variant taking plain EventArgs. Unlike the routed handler, it sets gRate only for
		/// the 741 case, and it turns orientation off for a click in any group.
		/// </summary>
		public void radioButtonsCheckChanged(object sender, EventArgs e)
		{
			if (!IsStartup)
			{
				RadioButton rb = (RadioButton)(sender);
				Expander parentExp = FindMyElementHelper<Expander>.FindAncestor(rb);
				Label lb = FindMyElementHelper<Label>.GetChildOfType(parentExp);
				lb.Content = rb.Content;
				parentExp.IsExpanded = false;
				// Orientation is switched off here and back on only when the click came from the
				// orient group.
				orient.enabled = false;
				switch (rb.GroupName)
				{
					case "acc":
							acc.mode = (int)(Convert.ToInt16(rb.Tag));
							break;
					case "gyro":
							gyro.mode = (int)(Convert.ToInt16(rb.Tag));
							break;
					case "orient":
							orient.mode = (int)(Convert.ToInt16(rb.Tag));
							pryEnabled = orient.mode == 2;
							orient.enabled = true;
							break;
					case "imRate":
							aRate = (int)(Convert.ToInt16(rb.Tag));
							// A Tag of 741 is stored as aRate 296 with gRate 741, the pair
							// DoConfig maps back to the gyro rate button.
							if (aRate == 741)
							{
								aRate = 296;
								gRate = 741;
							}
							break;
				}
				// While DoConfig is running, only the fields are updated, which avoids DoConfig
				// calling itself again through its own checks.
				if (!doingConfig)
				{
					this.DoConfig();
					ConfigChanged?.Invoke(this, new EventArgs());
				}
			}
		}
		/// <summary>
		/// Copies the button's content into the Label found under its Expander ancestor, so the
		/// collapsed header shows the choice. The label is updated whatever state is passed.
		/// </summary>
		public void ToggleRadioButton(RadioButton rb, bool state)
		{
			rb.IsChecked = state;

			Expander parentExp = FindMyElementHelper<Expander>.FindAncestor(rb);

			Label lb = FindMyElementHelper<Label>.GetChildOfType(parentExp);

			lb.Content = rb.Content;
		}
		/// <summary>
		/// Changes only the enabled flags, never the stored modes, so re-enabling a sensor brings
		/// back its last mode. Values 3 and 5 behave alike; null or an unlisted value leaves the
		/// flags as they were. DoConfig runs in every case.
		/// </summary>
		public void UpdateAuxMask(System.Nullable<int> emgAuxSetting)
		{
			if ((emgAuxSetting != null))
			{
				switch (emgAuxSetting)
				{
					case 0:
							acc.enabled = false;
							gyro.enabled = false;
							orient.enabled = false;
							break;
					case 1:
							acc.enabled = true;
							gyro.enabled = false;
							orient.enabled = false;
							break;
					case 2:
							acc.enabled = false;
							gyro.enabled = true;
							orient.enabled = false;
							break;
					case 3:
					case 5:
							acc.enabled = true;
							gyro.enabled = true;
							orient.enabled = false;
							break;
					case 4:
							acc.enabled = false;
							gyro.enabled = false;
							orient.enabled = true;
							break;
					default:
							break;
				}
			}
			DoConfig();
		}

		/// <summary>
		/// Collapses the acc, gyro and orient expanders when a mouse press lands outside each of
		/// them, so an open list closes on an outside click.
		/// </summary>
		private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			Visual visual = e.OriginalSource as Visual;

			if (this.expander_acc.IsExpanded && !visual.IsDescendantOf(this.expander_acc))
			{
				this.expander_acc.IsExpanded = false;
			}

			if (this.expander_gyro.IsExpanded && !visual.IsDescendantOf(this.expander_gyro))
			{
				this.expander_gyro.IsExpanded = false;
			}

			if (this.expander_orient.IsExpanded && !visual.IsDescendantOf(this.expander_orient))
			{
				this.expander_orient.IsExpanded = false;
			}
		}
		/// <summary>
		/// Runs DoConfig once the layout is loaded so the buttons reflect the state set up in the
		/// constructor.
		/// </summary>
		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			DoConfig();
		}
		/// <summary>
		/// Assigns through the properties, not the fields, so the text boxes are refreshed too.
		/// </summary>
		public void SetAccYScales(double min, double max)
		{
			AccYMax = max;
			AccYMin = min;
		}
		public void SetGyroYScales(double min, double max)
		{
			GyroYMin = min;
			GyroYMax = max;
		}
		private void IsBtnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}
		private void IsExpEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}
		/// <summary>
		/// Like the mouse-down handler, but it also collapses the rate expander.
		/// </summary>
		private void Grid_LostFocus(object sender, RoutedEventArgs e)
		{
			Visual visual = e.OriginalSource as Visual;

			if (this.expander_acc.IsExpanded && !visual.IsDescendantOf(this.expander_acc))
			{
				this.expander_acc.IsExpanded = false;
			}

			if (this.expander_gyro.IsExpanded && !visual.IsDescendantOf(this.expander_gyro))
			{
				this.expander_gyro.IsExpanded = false;
			}

			if (this.expander_orient.IsExpanded && !visual.IsDescendantOf(this.expander_orient))
			{
				this.expander_orient.IsExpanded = false;
			}

			if (this.expander_imRate.IsExpanded && !visual.IsDescendantOf(this.expander_imRate))
			{
				this.expander_imRate.IsExpanded = false;
			}
		}

		/// <summary>
		/// Routed-event handler. For rates it sets aRate and gRate from the same Tag, for example
		/// Tag 148 gives both 148, then applies two adjustments below.
		/// </summary>
		private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
		{
			if (!IsStartup)
			{
				RadioButton rb = (RadioButton)(sender);
				Expander parentExp = FindMyElementHelper<Expander>.FindAncestor(rb);
				Label lb = FindMyElementHelper<Label>.GetChildOfType(parentExp);
				lb.Content = rb.Content;
				parentExp.IsExpanded = false;
				switch (rb.GroupName)
				{
					case "acc":
							acc.mode = (int)(Convert.ToInt16(rb.Tag));
							break;
					case "gyro":
							gyro.mode = (int)(Convert.ToInt16(rb.Tag));
							break;
					case "orient":
							orient.mode = (int)(Convert.ToInt16(rb.Tag));
							pryEnabled = orient.mode == 2;
							break;
					case "imRate":
							aRate = (int)(Convert.ToInt16(rb.Tag));
							gRate = (int)(Convert.ToInt16(rb.Tag));
							if (aRate == 741)
							{
								aRate = 296;
								gRate = 741;
							}
							// Tag 963 keeps aRate 963 but sets gRate to 74.
							if (aRate == 963)
							{
								gRate = 74;
							}

							break;
				}
				if (!doingConfig)
				{
					this.DoConfig();
					ConfigChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Each scale property stores the value and writes it into its text box with the current
		/// culture's default format.
		/// </summary>
		public double AccYMin
		{
			get
			{
				return accYMin;
			}
			set
			{
				accYMin = value;
				this.tbAccYMin.Text = accYMin.ToString();
			}
		}
		public double AccYMax
		{
			get
			{
				return accYMax;
			}
			set
			{
				accYMax = value;
				this.tbAccYMax.Text = accYMax.ToString();
			}
		}
		public double GyroYMin
		{
			get
			{
				return gyroYMin;
			}
			set
			{
				gyroYMin = value;
				this.tbGyroYMin.Text = gyroYMin.ToString();
			}
		}
		public double GyroYMax
		{
			get
			{
				return gyroYMax;
			}
			set
			{
				gyroYMax = value;
				this.tbGyroYMax.Text = gyroYMax.ToString();
			}
		}
		public double OrientYMin
		{
			get
			{
				return orientYMin;
			}
			set
			{
				orientYMin = value;
				this.tbOrientYMin.Text = orientYMin.ToString();
			}
		}
		public double OrientYMax
		{
			get
			{
				return orientYMax;
			}
			set
			{
				orientYMax = value;
				this.tbOrientYMax.Text = orientYMax.ToString();
			}
		}

		/// <summary>
		/// On a parse failure, focus goes back to the text box, the last stored value is restored,
		/// and ScalesChanged is not raised. The scale handlers below follow this same pattern.
		/// </summary>
		private void GyroMaxScaleLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				GyroYMax = Convert.ToDouble(this.tbGyroYMax.Text);
			}
			catch (Exception ex)
			{
				this.tbGyroYMax.Focus();
				this.tbGyroYMax.Text = gyroYMax.ToString();
				return;
			}

			ScalesChanged?.Invoke(this, new EventArgs());
		}

		private void GyroMinScaleLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				GyroYMin = Convert.ToDouble(tbGyroYMin.Text);
			}
			catch (Exception ex)
			{
				this.tbGyroYMin.Focus();
				this.tbGyroYMin.Text = GyroYMin.ToString();
				return;
			}
			ScalesChanged?.Invoke(this, new EventArgs());
		}

		private void AccMaxScaleLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				AccYMax = Convert.ToDouble(this.tbAccYMax.Text);
			}
			catch (Exception ex)
			{
				this.tbAccYMax.Focus();
				this.tbAccYMax.Text = accYMax.ToString();
				return;
			}
			ScalesChanged?.Invoke(this, new EventArgs());
		}

		private void AccMinScaleLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				AccYMin = Convert.ToDouble(tbAccYMin.Text);
			}
			catch (Exception ex)
			{
				this.tbAccYMin.Focus();
				this.tbAccYMin.Text = accYMin.ToString();
				return;
			}
			ScalesChanged?.Invoke(this, new EventArgs());
		}

		private void OrientMaxScaleLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				OrientYMax = Convert.ToDouble(this.tbOrientYMax.Text);
			}
			catch (Exception ex)
			{
				this.tbOrientYMax.Focus();
				this.tbOrientYMax.Text = orientYMax.ToString();
				return;
			}
			ScalesChanged?.Invoke(this, new EventArgs());
		}

		private void OrientMinScaleLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				OrientYMin = Convert.ToDouble(tbOrientYMin.Text);
			}
			catch (Exception ex)
			{
				this.tbOrientYMin.Focus();
				this.tbOrientYMin.Text = orientYMin.ToString();
				return;
			}
			ScalesChanged?.Invoke(this, new EventArgs());
		}


		#region Inner Classes
		/// <summary>
		/// Setting mode also sets enabled to mode &gt; 0, and a null mode compares false, so it
		/// disables. The constructor sets the mode only for m &gt; 0 and disables for m == 0; a
		/// null or negative m keeps the default mode with enabled true.
		/// </summary>
		public class OrientConfig
		{
			private System.Nullable<int> mMode = 39;
			public System.Nullable<int> mode
			{
				get
				{
					return mMode;
				}
				set
				{
					mMode = value;
					this.enabled = (value > 0);
				}
			}

			public bool enabled = true;

			public OrientConfig(System.Nullable<int> m)
			{
				if ((m > 0))
				{
					mode = m;
				}
				else if ((m == 0))
				{
					enabled = false;
				}
			}
		}
		/// <summary>
		/// Same mode and enabled pattern as OrientConfig, with a default mode of 4.
		/// </summary>
		public class AccConfig
		{
			private System.Nullable<int> mMode = 4;
			public System.Nullable<int> mode
			{
				get
				{
					return mMode;
				}
				set
				{
					mMode = value;
					this.enabled = (value > 0);
				}
			}

			public bool enabled = true;

			public AccConfig(System.Nullable<int> m)
			{
				if ((m > 0))
				{
					mode = m;
				}
				else if ((m == 0))
				{
					enabled = false;
				}
			}
		}
		/// <summary>
		/// Same pattern as AccConfig, also with a default mode of 4.
		/// </summary>
		public class GyroConfig
		{
			private System.Nullable<int> mMode = 4;
			public System.Nullable<int> mode
			{
				get
				{
					return mMode;
				}
				set
				{
					mMode = value;
					this.enabled = (value > 0);
				}
			}

			public bool enabled = true;

			public GyroConfig(System.Nullable<int> m)
			{
				if ((m > 0))
				{
					mode = m;
				}
				else if ((m == 0))
				{
					enabled = false;
				}
			}
		}
		/// <summary>
		/// Same pattern again, with a default mode of 1.
		/// </summary>
		public class MagConfig
		{
			private System.Nullable<int> mMode = 1;
			public System.Nullable<int> mode
			{
				get
				{
					return mMode;
				}
				set
				{
					mMode = value;
					this.enabled = (value > 0);
				}
			}

			public bool enabled = true;

			public MagConfig(System.Nullable<int> m)
			{
				if ((m > 0))
				{
					mode = m;
				}
				else if ((m == 0))
				{
					enabled = false;
				}
			}
		}
		#endregion
	}
}

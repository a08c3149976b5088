/*
 * Builds a configuration panel that shows channel info and embeds an EmgConfigScaleOnly control,
 * in volts, for the scale of channel 0. Edits in that control are copied into index 0 of yMins and
 * yMaxs and forwarded as this panel's ScalesChanged. SetScales only stores values, and UpdateYVals
 * pushes index 0 back into the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{
    public partial class TriggerAdapterConfig : BaseConfigClass
    {
        EmgConfigScaleOnly emgConfig;
        public double[] yMins;
        public double[] yMaxs;

        public TriggerAdapterConfig(string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/TriggerAdapterConfig.xaml");
            yMins = new double[4];
            yMaxs = new double[4];
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);

            // The child control is wrapped in a border with the system control colour, placed in
            // row 0, column 1 of configGrid; in basic mode it is collapsed.
            Border emgBorder = new Border();
            emgConfig = new EmgConfigScaleOnly();
            emgConfig.UpdateUnits("V");
            emgConfig.ScalesChanged += ScaleChanged;
            if (isBasic)
                emgConfig.Visibility = Visibility.Collapsed;
            emgBorder.Background = this.FindResource(System.Windows.SystemColors.ControlBrushKey) as Brush;
            emgBorder.Child = emgConfig;
            emgBorder.Margin = new Thickness(15, 15, 15, 15);
            Grid.SetRow(emgBorder, 0);
            Grid.SetColumn(emgBorder, 1);
            configGrid.Children.Add(emgBorder);
        }

        private void ScaleChanged(object sender, EventArgs a)
        {
            yMins[0] = emgConfig.YMin;
            yMaxs[0] = emgConfig.YMax;
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }
        #region BaseConfig implementation
        /// <summary>
        /// This occurs when the min or max scale value has changed.
        /// </summary>
        public override event EventHandler ScalesChanged;

        /// <summary>
        /// This call is used to set the Y-values for scaling.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="chan"></param>
        public override void SetScales(double min, double max, int chan, string unit)
        {
            // Stores without touching the control, so UpdateYVals must follow for index 0 to
            // appear; channels outside 0 to 3 throw.
            yMins[chan] = min;
            yMaxs[chan] = max;
        }

        public override void UpdateYVals()
        {
            emgConfig.YMax = yMaxs[0];
            emgConfig.YMin = yMins[0];
        }
        #endregion BaseConfig implementation
    }
}

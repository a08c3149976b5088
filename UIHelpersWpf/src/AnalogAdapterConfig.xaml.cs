/*
 * Builds an analog adapter's configuration panel. The base class fills the channel grid, and an
 * EmgConfigScaleOnly editor in volts, added beside the grid, edits the first channel's scale. A
 * user edit goes from the editor through ScaleChanged into slot 0 of yMins/yMaxs and is raised
 * again as ScalesChanged. Values set from outside enter through SetScales and reach the editor
 * only when UpdateYVals is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{

    public partial class AnalogAdapterConfig : BaseConfigClass
    {
        private EmgConfigScaleOnly emgConfig;
        public double[] yMins;
        public double[] yMaxs;
        /// <summary>
        /// Each scale array has four slots, but only slot 0 is linked to the editor.
        /// </summary>
        public AnalogAdapterConfig(string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/AnalogAdapterConfig.xaml");
            yMins = new double[4];
            yMaxs = new double[4];
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);

            Border border = new Border();
            emgConfig = new EmgConfigScaleOnly();
            emgConfig.UpdateUnits("V");
            emgConfig.ScalesChanged += ScaleChanged;
            if (isBasic)
                emgConfig.Visibility = System.Windows.Visibility.Hidden;
            border.Background = FindResource(SystemColors.ControlBrushKey) as Brush;
            border.Child = emgConfig;
            border.Margin = new Thickness(15, 15, 15, 15);
            Grid.SetRow(border, 0);
            Grid.SetColumn(border, 1);
            configGrid.Children.Add(border);

        }

        private void ScaleChanged(object sender, EventArgs a)
        {
            yMins[0] = emgConfig.YMin;
            yMaxs[0] = emgConfig.YMax;
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        public override event EventHandler ScalesChanged;

        public override void SetScales(double min, double max, int chan, string units)
        {
            // Stores the value only. A chan outside 0 to 3 throws IndexOutOfRangeException.
            yMins[chan] = min;
            yMaxs[chan] = max;
        }
        public override void UpdateYVals()
        {
            emgConfig.YMax = yMaxs[0];
            emgConfig.YMin = yMins[0];
        }
    }
}

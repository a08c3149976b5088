/*
 * Builds the force-sensor adapter's configuration panel in the same way as the analog panel, but
 * its scale editor is labelled in percent. The channel grid comes from the base class. User edits
 * in the EmgConfigScaleOnly editor update slot 0 of yMins/yMaxs and raise ScalesChanged. SetScales
 * only stores values, and UpdateYVals later copies them into the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{
    public partial class FsrAdapterConfig : BaseConfigClass
    {
        private EmgConfigScaleOnly emgConfig;
        public double[] yMins;
        public double[] yMaxs;

        public FsrAdapterConfig(string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/FsrAdapterConfig.xaml");

            yMins = new double[4];
            yMaxs = new double[4];
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);

            Border border = new Border();
            emgConfig = new EmgConfigScaleOnly();
            emgConfig.UpdateUnits("%");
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

        /// <summary>
        /// Copies the editor's range into slot 0 before raising the event, so listeners see the new
        /// values in the arrays.
        /// </summary>
        private void ScaleChanged(object sender, EventArgs a)
        {
            yMins[0] = emgConfig.YMin;
            yMaxs[0] = emgConfig.YMax;
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        public override event EventHandler ScalesChanged;

        /// <summary>
        /// Writes only to the arrays, and a chan outside 0 to 3 throws IndexOutOfRangeException.
        /// Call UpdateYVals afterwards to show slot 0 in the editor.
        /// </summary>
        public override void SetScales(double min, double max, int chan, string units)
        {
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

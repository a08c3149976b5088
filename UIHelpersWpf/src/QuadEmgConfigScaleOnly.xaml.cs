/*
 * Provides a panel that only edits Y-axis limits. The YMin and YMax setters write the value to
 * both the field and its text box. When a box loses focus, its text is parsed back; on a parse
 * failure, focus returns to the box and the last good value is restored without raising
 * ScalesChanged. UpdateUnits relabels both limits.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for QuadEmgConfigScaleOnly.xaml
    /// </summary>
    public partial class QuadEmgConfigScaleOnly : BaseConfigClass
    {
        double yMin;
        double yMax;
        public double YMin
        {
            get { return yMin; }
            set { yMin = value; tbYMin.Text = yMin.ToString(); }
        }
        public double YMax
        {
            get { return yMax; }
            set { yMax = value; tbYMax.Text = yMax.ToString(); }
        }

        /// <summary>
        /// Raised only after a successful parse of either box.
        /// </summary>
        public EventHandler ScalesChanged;
        /// <summary>
        /// Rewrites both boxes from the stored fields and leaves the fields unchanged.
        /// </summary>
        public void UpdateYScales()
        {
            tbYMin.Text = yMin.ToString();
            tbYMax.Text = yMax.ToString();
        }
        public QuadEmgConfigScaleOnly()
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/QuadEmgConfigScaleOnly.xaml");
        }
        private void tbYMin_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMin = Convert.ToDouble(tbYMin.Text);
            }
            catch (Exception)
            {
                // Putting focus back in the box and restoring the previous number keeps the field
                // and the text in agreement.
                tbYMin.Focus();
                tbYMin.Text = yMin.ToString();
                return;
            }
            if (ScalesChanged != null)
            {
                ScalesChanged(this, new EventArgs());
            }
        }

        private void tbYMax_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMax = Convert.ToDouble(tbYMax.Text);
            }
            catch (Exception)
            {
                tbYMax.Focus();
                tbYMax.Text = yMax.ToString();
                return;
            }
            if (ScalesChanged != null)
            {
                ScalesChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Applies the same unit label to both the min and max captions.
        /// </summary>
        public void UpdateUnits(string units)
        {
            minUnits.Content = units;
            maxUnits.Content = units;
        }
    }
}

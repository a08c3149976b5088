using System;
using System.Windows;
using System.Windows.Controls;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for EmgConfigScaleOnly.xaml
    /// </summary>
    public partial class EmgConfigScaleOnly : BaseConfigClass
    {
        public EmgConfigScaleOnly()
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/EmgConfigScaleOnly.xaml");
        }

        /// <summary>
        /// Held in the units shown in the box. The parent divides by 1000 for storage.
        /// </summary>
        private double yMin;
        /// <summary>
        /// Property for the Yminimum scale
        /// </summary>
        public double YMin
        {
            get
            {
                return yMin;
            }
            // Setting this also rewrites the text box but raises no ScalesChanged.
            set
            {
                yMin = value;
                tbYMin.Text = yMin.ToString();
            }
        }

        private double yMax;
        /// <summary>
        /// Property for the Ymaximum scale
        /// </summary>
        public double YMax
        {
            get
            {
                return yMax;
            }
            set
            {
                yMax = value;
                tbYMax.Text = yMax.ToString();
            }
        }

        /// <summary>
        /// The parent reads YMin and YMax from this control after the event; the event arguments
        /// carry nothing.
        /// </summary>
        public EventHandler ScalesChanged;

        /// <summary>
        /// Update the textboxes with the data values
        /// </summary>
        public void UpdateYScales()
        {
            tbYMin.Text = yMin.ToString();
            tbYMax.Text = yMax.ToString();
        }

        /// <summary>
        /// What happens when you enter new values in the textbox
        /// </summary>
        private void tbYMin_LostFocus(object sender, RoutedEventArgs e)
        {
            // Parsing follows the current culture, as ToString does.
            try
            {
                yMin = System.Convert.ToDouble(tbYMin.Text);

            }
            catch (Exception)
            {
                // If the text does not parse, focus returns to the box and the last good value is
                // shown again. No event is raised.
                tbYMin.Focus();
                tbYMin.Text = yMin.ToString();
                return;
            }

            ScalesChanged?.Invoke(this, new EventArgs()); ;
        }

        /// <summary>
        /// What happens when you enter new values in the textbox
        /// </summary>
        private void tbYMax_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMax = System.Convert.ToDouble(tbYMax.Text);
            }
            catch (Exception)
            {
                tbYMax.Focus();
                tbYMax.Text = yMax.ToString();
                return;
            }

            ScalesChanged?.Invoke(this, new EventArgs()); ;
        }


        /// <summary>
        /// Updates the unit of the emg
        /// </summary>
        public void UpdateUnits(string units)
        {
            minUnits.Content = units;
            maxUnits.Content = units;
        }
    }


}

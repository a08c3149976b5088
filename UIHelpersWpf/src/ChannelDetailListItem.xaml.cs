/*
 * Renders one channel row as an on/off toggle: a mouse press anywhere on its grid flips the check
 * box, restyles the row, then reports the new state with the row's Tag as a number through
 * activeCheckChanged. Presses do nothing while the check box is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for ChannelDetailListItem.xaml
    /// </summary>
    public partial class ChannelDetailListItem : UserControl
    {
        public ChannelDetailListItem()
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/ChannelDetailListItem.xaml");
            // Routing MouseDown here lets the whole row, not only the box, toggle the state.
            this.gridControl.MouseDown += this.activeCheck_Checked;
        }
        public EventHandler activeCheckChanged;
        public void activeCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (this.activeCheck.Visibility == System.Windows.Visibility.Visible)
            {
                // An indeterminate (null) state counts as unchecked, so it becomes checked.
                if (this.activeCheck.IsChecked == null || this.activeCheck.IsChecked == false)
                {
                    this.activeCheck.IsChecked = true;
                    // Active styling uses a white background, an opaque swatch and black text and
                    // borders; the inactive branch mirrors it in grey with the swatch at 25%
                    // opacity.
                    this.outlineBorder.Background = new SolidColorBrush(Colors.White);
                    this.channelColor.Fill.Opacity = 1;
                    var temp = new SolidColorBrush(Colors.Black);
                    this.outlineBorder.BorderBrush = temp;
                    this.colorBorder.BorderBrush = temp;
                    this.SampleRate.Foreground = temp;
                    this.ChannelName.Foreground = temp;
                    // Convert.ToInt32 turns a null Tag into 0 and a numeric string such as "3"
                    // into 3.
                    this.activeCheckChanged(this, new ActiveConfigs(Convert.ToInt32(this.Tag), true));

                }
                else
                {
                    this.activeCheck.IsChecked = false;
                    this.outlineBorder.Background = new SolidColorBrush(Colors.LightGray);
                    this.channelColor.Fill.Opacity = 0.25;
                    var temp = new SolidColorBrush(Colors.Gray);
                    this.outlineBorder.BorderBrush = temp;
                    this.colorBorder.BorderBrush = temp;
                    this.SampleRate.Foreground = temp;
                    this.ChannelName.Foreground = temp;
                    this.activeCheckChanged(this, new ActiveConfigs(Convert.ToInt32(this.Tag), false));
                }
            }
        }
    }
}

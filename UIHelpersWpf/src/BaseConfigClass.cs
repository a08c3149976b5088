using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{
    /// <summary>
    /// Base of the sensor configuration panes. A pane raises ConfigChanged with a SensorConfigs when
    /// the user picks another configuration, and ScalesChanged with a ScaleConfigs when a y-scale is
    /// edited. channelList is the grid that UpdateChanInfo fills with one item per channel.
    /// </summary>
    public class BaseConfigClass : UserControl
    {
        public Grid channelList;

        private bool[] chanActives;

        public virtual event EventHandler ConfigChanged;
        public virtual event EventHandler ScalesChanged;

        public virtual void SetConfigType()
        {
        }

        public virtual void SetScales(double min, double max, int chan, string unit)
        {
        }

        public virtual void UpdateYVals()
        {
        }

        public virtual void UpdateChanInfo(string[] chanNames, string[] units, Color[] colors)
        {
            channelList.Children.Clear();
            channelList.Children.Add(ExtensionClasses.GetChanInfoGrid(chanNames, units, colors));
        }

        /// <summary>
        /// Lists the channels in channelList, one ChannelDetailListItem a row, tagged with its index.
        /// Clicking an item toggles its entry in actives; in the basic view the check box is hidden
        /// and the items cannot be toggled.
        /// </summary>
        public void UpdateChanInfo(string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            chanActives = actives;
            channelList.Children.Clear();
            channelList.RowDefinitions.Clear();
            for (int i = 0; i < chanNames.Length; i++)
            {
                ChannelDetailListItem item = new ChannelDetailListItem();
                item.Tag = i;
                item.ChannelName.Content = chanNames[i] + " (" + units[i] + ")";
                item.SampleRate.Content = rates[i] + " Hz";
                item.channelColor.Fill = new SolidColorBrush(colors[i]);
                item.activeCheck.IsChecked = true;
                item.activeCheckChanged = ChanActiveChanged;
                // An inactive channel is shown the way a click on the item turns it off.
                if (!actives[i])
                    item.activeCheck_Checked(item, null);
                if (isBasic)
                    item.activeCheck.Visibility = Visibility.Collapsed;
                channelList.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(item, i);
                channelList.Children.Add(item);
            }
        }

        private void ChanActiveChanged(object sender, EventArgs e)
        {
            ActiveConfigs a = (ActiveConfigs)e;
            chanActives[a.chanNum] = a.isActive;
        }
    }
}

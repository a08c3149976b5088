/*
 * Lets the user pick one time-series input subsystem from the controller's hardware input block.
 * Each entry shows the subsystem's name over a line with its channel count and aggregate rate.
 * FillComboBox rebuilds the list at construction and whenever the input block raises
 * SubsystemListChanged, and it keeps the earlier choice by its text. The refresh button asks the
 * input block to rescan. Selection changes in the inner combo box are passed on through
 * SelectedIndexChanged, except while a rebuild is running.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Base;
using DF;
using Utilities;
using UIHelpers.Properties;

namespace UIHelpers
{
    public partial class ADSelector : UserControl
    {
        /// <summary>
        /// Passed as it is to RefreshSubsystemList when the refresh button is clicked; nothing else
        /// here reads it.
        /// </summary>
        public PipelineConfigurationCollection PCC = null;

        /// <summary>
        /// A public delegate field rather than an event; it is invoked with the inner combo box as
        /// sender.
        /// </summary>
        public EventHandler SelectedIndexChanged;

        public ADSelector()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so there is no controller lookup, list
            // fill or event subscription.
            if (this.DesignMode || IsDesignerHosted)
                return;

            twoLineComboBox1.SelectedIndexChanged += new EventHandler(twoLineComboBox1_SelectedIndexChanged);

            // FillComboBox detaches the forwarding handler during the rebuild, so filling the
            // first list raises nothing to subscribers.
            FillComboBox(false);

            // The controller's subsystem list event is subscribed here and unsubscribed when this
            // control is disposed, so the controller does not keep the control reachable.
            var inputBlock = DFController.Get().DFHardwareInputBlock;
            inputBlock.SubsystemListChanged += new EventHandler(DFHardwareInputBlock_SubsystemListChanged);
            this.Disposed += delegate { inputBlock.SubsystemListChanged -= DFHardwareInputBlock_SubsystemListChanged; };
        }

        /// <summary>
        /// Visual Studio Designer flaw workaround; see http://stackoverflow.com/questions/694933/why-is-this-bool-returning-true-in-my-control-when-running-in-the-designer
        /// </summary>
        public bool IsDesignerHosted
        {
            get
            {
                Control ctrl = this;

                // Walks up the parent chain, so a control placed inside a form being designed also
                // counts as design-hosted, not only a control with its own design-mode site.
                while (ctrl != null)
                {
                    if (ctrl.Site != null && ctrl.Site.DesignMode)
                        return true;

                    ctrl = ctrl.Parent;
                }
                return false;
            }
        }

        private void  DFHardwareInputBlock_SubsystemListChanged(object sender, EventArgs e)
        {
            FillComboBox(false);
        }

        private void twoLineComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(sender, e);
        }

        private void FillComboBox(bool fireEvents)
        {
            if (!fireEvents)
                twoLineComboBox1.SelectedIndexChanged -= twoLineComboBox1_SelectedIndexChanged;

            // Captured before the items are cleared, because clearing loses the selection; the
            // text is used to find the same subsystem in the new list.
            string sel = SelectedAD;

            twoLineComboBox1.Items.Clear();

            if (DFController.Get().DFHardwareInputBlock == null)
                return;

            foreach (InputSubsystemBase subsys in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                // Only time-series (A/D) subsystems are listed; others are skipped.
                if (subsys.ChannelType == EDFChannelDataType.eTimeSeries)                   
                {
                    double msr = subsys.MaximumSamplingRate;
                    // A maximum rate of -1 leaves out the rate part; otherwise the rate is
                    // multiplied by the channel count, so 4 channels at 100000 each format 400000.
                    string maxRate = msr == -1 ? "" : ", less than " + Utilities.Utilities.EngineeringFormat(msr * subsys.NumAvailableChannels) + "samples/sec aggregate";
                    twoLineComboBox1.Items.Add(new TwoLineComboBoxItem(subsys.Name, subsys.NumAvailableChannels + " ch" + maxRate));
                }
            }

            // Reset first so that, if the old name is not found, the fallback below still sees -1
            // and picks the first item.
            twoLineComboBox1.SelectedIndex = -1;

            if (sel != null)
                SelectedAD = sel;

            if (twoLineComboBox1.Items.Count > 0 && twoLineComboBox1.SelectedIndex == -1)
                twoLineComboBox1.SelectedIndex = 0;

            if (!fireEvents)
                twoLineComboBox1.SelectedIndexChanged += twoLineComboBox1_SelectedIndexChanged;

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Utilities.Utilities.SendMessage((IntPtr)twoLineComboBox1.Handle, 0x153, -1, 32);
            twoLineComboBox1.ItemHeight = 32;
        }

        public string SelectedAD
        {
            get
            {
                if (twoLineComboBox1.SelectedIndex != -1)
                    return twoLineComboBox1.SelectedItem.ToString();
                else
                    return null;
            }
            set
            {
                // Setting -1 before the search means a value that matches nothing, or null, leaves
                // nothing selected; the first item whose text equals the value wins.
                twoLineComboBox1.SelectedIndex = -1;
                for (int i = 0; i < twoLineComboBox1.Items.Count; i++)
                {
                    if (twoLineComboBox1.Items[i].ToString().Equals(value))
                    {
                        twoLineComboBox1.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The list is refilled only if this call raises SubsystemListChanged; the click handler
        /// itself does not call FillComboBox.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DFController.Get().DFHardwareInputBlock.RefreshSubsystemList(PCC);
        }
    }
}

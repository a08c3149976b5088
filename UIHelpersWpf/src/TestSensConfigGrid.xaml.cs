/*
 * A user control that lets the user pick a sampling channel and a high or low level for three
 * digital lines, using radio buttons grouped inside collapsible expanders. The constructor stores
 * the starting values, and when the control loads, DoConfig checks the matching buttons. Each
 * later user pick writes its value back into the public fields, copies the button text into the
 * expander header, closes the expander and then raises ConfigChanged so listeners can read the
 * fields. A click or focus change outside an open expander collapses it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for TestSensConfigGrid.xaml
    /// </summary>
    public partial class TestSensConfigGrid : UserControl
    {
        /// <summary>
        /// Raised with empty arguments after a user pick has updated the fields, but not while
        /// DoConfig is pushing stored values onto the buttons.
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// Channel code equal to 26 plus the selected channel button's tag, so DoConfig maps 26 to
        /// 29 onto the first to fourth channel buttons.
        /// </summary>
        public int SamplingMode = 26;
        /// <summary>
        /// Stays true until the constructor has loaded the view and stored its arguments, and the
        /// check handlers do nothing while it is true.
        /// </summary>
        public bool IsStartup = true;

        /// <summary>
        /// Levels for the three digital lines, where true means the high button of that line's
        /// group is selected.
        /// </summary>
        public bool dio_2;
        public bool dio_1;
        public bool dio_0;

        /// <summary>
        /// True only while DoConfig runs, so the check handlers still update the fields but do not
        /// raise ConfigChanged.
        /// </summary>
        private bool doingConfig = false;

        
        public TestSensConfigGrid(int sm, bool d2, bool d1, bool d0)
        {
            // The XAML is loaded before the fields are assigned, so the named controls exist, and
            // any check handler called during loading returns early.
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/TestSensConfigGrid.xaml");
            SamplingMode = sm;
            dio_2 = d2;
            dio_1 = d1;
            dio_0 = d0;

            IsStartup = false;
        }

        /// <summary>
        /// This overload has the same body as the RoutedEventArgs overload below, but it takes
        /// plain EventArgs.
        /// </summary>
        public void radioButtonsCheckChanged(object sender, EventArgs e)
        {
            if (IsStartup == false)
            {
                RadioButton rbClicked = (RadioButton)sender;
                // The handler walks up from the button to its own expander, puts the button's text
                // on that expander's header label and closes it.
                Expander parentExpand = FindMyElementHelper<Expander>.FindAncestor(rbClicked) as Expander;

                Label expanderTitle = FindMyElementHelper<Label>.GetChildOfType(parentExpand);
                expanderTitle.Content = rbClicked.Content;
                parentExpand.IsExpanded = false;

                // The group name picks which field changes. A button in any other group only
                // relabels and closes its expander, but ConfigChanged is still raised.
                switch (rbClicked.GroupName)
                {
                    case "hfChan":
                        // For example, tag 2 gives 28, which DoConfig maps to tbtnChan3. A null
                        // tag converts to 0, giving 26, and a non-numeric tag makes Convert throw.
                        SamplingMode = (Convert.ToInt16(rbClicked.Tag)) + 26;
                        break;

                    case "d2":
                        // Only tag 1 selects high, and any other numeric tag means low.
                        if (Convert.ToInt16(rbClicked.Tag) == 1)
                            dio_2 = true;
                        else
                            dio_2 = false;
                        break;

                    case "d1":
                        if (Convert.ToInt16(rbClicked.Tag) == 1)
                            dio_1 = true;
                        else
                            dio_1 = false;
                        break;

                    case "d0":
                        if (Convert.ToInt16(rbClicked.Tag) == 1)
                            dio_0 = true;
                        else
                            dio_0 = false;
                        break;

                    default:
                        break;
                }
                if (!doingConfig)
                {
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        

        /// <summary>
        /// Every open expander that does not contain the pressed element is collapsed. This handler
        /// uses the tunnelling preview event, so it runs before the pressed child control handles
        /// the press.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var visual = e.OriginalSource as Visual;

            if (expander_hfChan.IsExpanded == true && !visual.IsDescendantOf(expander_hfChan))
            {
                expander_hfChan.IsExpanded = false;
            }

            if (expander_d0.IsExpanded == true && !visual.IsDescendantOf(expander_d0))
            {
                expander_d0.IsExpanded = false;
            }

            if (expander_d1.IsExpanded == true && !visual.IsDescendantOf(expander_d1))
            {
                expander_d1.IsExpanded = false;
            }

            if (expander_d2.IsExpanded == true && !visual.IsDescendantOf(expander_d2))
            {
                expander_d2.IsExpanded = false;
            }
        }

        /// <summary>
        /// This applies the same rule as the mouse handler, using the element that lost focus as
        /// the reference.
        /// </summary>
        private void configGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            var visual = e.OriginalSource as Visual;

            if (expander_hfChan.IsExpanded == true && !visual.IsDescendantOf(expander_hfChan))
            {
                expander_hfChan.IsExpanded = false;
            }

            if (expander_d0.IsExpanded == true && !visual.IsDescendantOf(expander_d0))
            {
                expander_d0.IsExpanded = false;
            }

            if (expander_d1.IsExpanded == true && !visual.IsDescendantOf(expander_d1))
            {
                expander_d1.IsExpanded = false;
            }

            if (expander_d2.IsExpanded == true && !visual.IsDescendantOf(expander_d2))
            {
                expander_d2.IsExpanded = false;
            }
        }

        /// <summary>
        /// Pushes the stored channel code and output levels onto the radio buttons. Checking a
        /// button raises its Checked handler, which also updates the header and collapses the list.
        /// </summary>
        public void DoConfig()
        {
            // Checking a button here runs the check handler, which would otherwise report these
            // stored values as a user change.
            doingConfig = true;

            // Codes outside 26 to 29 leave the channel buttons untouched.
            switch (SamplingMode)
            {
                case 26: ToggleRadioButton(tbtnChan1, true); break;
                case 27: ToggleRadioButton(tbtnChan2, true); break;
                case 28: ToggleRadioButton(tbtnChan3, true); break;
                case 29: ToggleRadioButton(tbtnChan4, true); break;
            }

            if (dio_0 == true)
                ToggleRadioButton(tbtnd0high, true);
            else
                ToggleRadioButton(tbtnd0low, true);

            if (dio_1 == true)
                ToggleRadioButton(tbtnd1high, true);
            else
                ToggleRadioButton(tbtnd1low, true);

            if (dio_2 == true)
                ToggleRadioButton(tbtnd2high, true);
            else
                ToggleRadioButton(tbtnd2low, true);

            // Clearing the flag here lets later user picks raise ConfigChanged again.
            doingConfig = false;
        }

        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            // Setting a button that is already checked raises no Checked event, so the header
            // label is written directly instead of being left to the handler.
            rb.IsChecked = state;
            Label expanderTitle = FindMyElementHelper<Label>.GetChildOfType(FindMyElementHelper<Expander>.FindAncestor(rb) as Expander);
            expanderTitle.Content = rb.Content;
        }

        /// <summary>
        /// This is the routed-event version of the check handler, and it keeps the fields, the
        /// header and ConfigChanged in step with the user's selection.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (IsStartup == false)
            {
                RadioButton rbClicked = (RadioButton)sender;
                Expander parentExpand = FindMyElementHelper<Expander>.FindAncestor(rbClicked) as Expander;

                Label expanderTitle = FindMyElementHelper<Label>.GetChildOfType(parentExpand);
                expanderTitle.Content = rbClicked.Content;
                parentExpand.IsExpanded = false;

                switch (rbClicked.GroupName)
                {
                    case "hfChan":
                        SamplingMode = (Convert.ToInt16(rbClicked.Tag)) + 26;
                        break;

                    case "d2":
                        if (Convert.ToInt16(rbClicked.Tag) == 1)
                            dio_2 = true;
                        else
                            dio_2 = false;
                        break;

                    case "d1":
                        if (Convert.ToInt16(rbClicked.Tag) == 1)
                            dio_1 = true;
                        else
                            dio_1 = false;
                        break;

                    case "d0":
                        if (Convert.ToInt16(rbClicked.Tag) == 1)
                            dio_0 = true;
                        else
                            dio_0 = false;
                        break;

                    default:
                        break;
                }

                if (!doingConfig)
                {
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Once the control is loaded, DoConfig makes the buttons and headers match the values
        /// passed to the constructor.
        /// </summary>
        private void configGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }
    }
}

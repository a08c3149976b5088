/*
 * Shows sensors in an owner-drawn checked list where each checked row that has a settings map gets
 * an "Options..." push button on its right edge. OnDrawItem computes each button's bounds, the
 * mouse handlers use those bounds to switch the button between Normal, Hot and Pressed, and a
 * click inside the bounds opens a modal options form for that row's sensor instead of toggling the
 * checkbox. The jump flag is set in OnDrawItem when TopIndex changes, then read by the mouse
 * handlers to shift the hit index by one row near the bottom edge.
 */
namespace UIHelpers
{
    /// <summary>
    /// A list item that also carries the bounds, the visual state and the settings map for the
    /// row's "Options..." button.
    /// </summary>
    public class IconizedCheckedListBoxItemWithButton : IconizedCheckedListBoxItem
    {
        /// <summary>
        /// Only assigned in SensorCheckedListBox.OnDrawItem, so it stays an empty rectangle, and no
        /// point is ever inside it, until the row has been drawn with its button.
        /// </summary>
        public System.Drawing.Rectangle ButtonBounds;

        /// <summary>
        /// Null when the item was added without a map; OnDrawItem then draws no button for the row.
        /// </summary>
        public Base.PerSensorSettingsDictionary SettingsMap;

        public System.Windows.Forms.VisualStyles.PushButtonState ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;

        public IconizedCheckedListBoxItemWithButton(System.Drawing.Image inIcon, System.Object inData) : base(inIcon, inData)
        {
        }
    }

    /// <summary>
    /// Enumerating yields every item's Data cast to DF.SensorBase in list order, so each item must
    /// wrap a sensor.
    /// </summary>
    public class SensorCheckedListBox : IconizedCheckedListBox, System.Collections.Generic.IEnumerable<DF.SensorBase>, System.Collections.IEnumerable
    {
        /// <summary>
        /// Must be set to a form implementing ISetOptionForm before a button click; OnMouseClick
        /// replaces it with the form that form returns for the clicked sensor.
        /// </summary>
        public System.Windows.Forms.Form OptionsDialog
        {
            get
            {
                return this.m_OptionsDialog;
            }
            set
            {
                this.m_OptionsDialog = value;
            }
        }

        public void AppendItem(DF.SensorBase inItem)
        {
            this.AppendItem(inItem, null);
        }

        /// <summary>
        /// The row icon is a 40 px block in the sensor's colour family with its icon, scaled to
        /// 35x35, laid over it; both intermediate images are disposed once merged and only the
        /// combined one is kept. inItem must also implement Base.IEMGSnapIn or the cast throws.
        /// </summary>
        public void AppendItem(DF.SensorBase inItem, Base.PerSensorSettingsDictionary settingsmap)
        {
            System.Drawing.Image item1 = Utilities.Utilities.MakeFilledBlock(40, inItem.ColorFamily);
            System.Drawing.Image item2 = Utilities.Utilities.ResizeImage(((Base.IEMGSnapIn)inItem).Description.Icon, 35, 35, System.Drawing.Drawing2D.SmoothingMode.HighQuality);
            System.Drawing.Image combined = Utilities.Utilities.OverlayImages(item1, item2);
            item1.Dispose();
            item2.Dispose();
            this.Items.Add(new IconizedCheckedListBoxItemWithButton(combined, inItem));
            ((IconizedCheckedListBoxItemWithButton)this.Items[this.Items.Count - 1]).SettingsMap = settingsmap;

            // This will cause the underlying handle to the ListBox to be destroyed and recreated.
            RecreateHandle();
        }

        /// <summary>
        /// Only the first item whose sensor has the same user-assigned name is checked; no item is
        /// ever unchecked here, and the list is repainted even when nothing matched.
        /// </summary>
        public void CheckItem(DF.SensorBase inItem)
        {
            foreach (IconizedCheckedListBoxItem item in this.Items)
            {
                if (((DF.SensorBase)item.Data).SameUserAssignedNameAs(inItem))
                {
                    item.Checked = true;
                    break;
                }
            }
            this.Invalidate();
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // When rows were scrolled since the last click, a point below the start of the last
            // whole visible row is taken as one row higher. Example: Height 200 and itemheight 40
            // give p = (5 - 1) * 40 = 160, so with jump set, a press at Y 170 on index 7 is
            // treated as index 6.
            int theIndex = this.Items.Count == 0 ? -1 : IndexFromPoint(e.Location);
            int p = ((Height / itemheight) - 1) * itemheight;
            if (jump && e.Y > p)
            {
                theIndex--;
            }

            if (theIndex != -1)
            {
                bool invalid = false;

                // Every row is visited so that only the pressed button can end up Pressed and all
                // others return to Normal. A row that is already Pressed and hit again matches
                // neither branch and keeps its state.
                for (var i = 0; i < this.Items.Count; i++)
                {
                    IconizedCheckedListBoxItemWithButton button = (IconizedCheckedListBoxItemWithButton)this.Items[i];

                    // If we get this far and the button is in the normal state, then MouseUp() was never called
                    // This happens whenever the list looses focus before the mouse button is released
                    if (i == theIndex && button.ButtonBounds.Contains(e.Location) && button.Checked && button.ButtonState != System.Windows.Forms.VisualStyles.PushButtonState.Pressed)
                    {
                        invalid = true;
                        button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Pressed;
                    }
                    else if (i != theIndex || button.ButtonBounds.Contains(e.Location) == false || button.Checked == false)
                    {
                        if (button.ButtonState != System.Windows.Forms.VisualStyles.PushButtonState.Normal)
                        {
                            invalid = true;
                            button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;
                        }
                    }
                }
                // Repaints only when some button state actually changed.
                if (invalid)
                {
                    this.Invalidate();
                }
            }
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int theIndex = this.Items.Count == 0 ? -1 : IndexFromPoint(e.Location);
            int p = ((Height / itemheight) - 1) * itemheight;
            if (jump && e.Y > p)
            {
                theIndex--;
            }

            // Uses the same row correction as OnMouseDown so that press and release resolve to the
            // same row. Either way, every button ends up Normal.
            if (theIndex != -1)
            {
                bool invalid = false;
                for (var i = 0; i < this.Items.Count; i++)
                {
                    IconizedCheckedListBoxItemWithButton button = (IconizedCheckedListBoxItemWithButton)this.Items[i];
                    if (i == theIndex && button.ButtonBounds.Contains(e.Location) && button.Checked && button.ButtonState != System.Windows.Forms.VisualStyles.PushButtonState.Normal)
                    {
                        invalid = true;
                        button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;
                    }
                    else if (i != theIndex || button.ButtonBounds.Contains(e.Location) == false || button.Checked == false)
                    {
                        if (button.ButtonState != System.Windows.Forms.VisualStyles.PushButtonState.Normal)
                        {
                            invalid = true;
                            button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;
                        }
                    }
                }
                if (invalid)
                {
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Unlike the other mouse handlers, this one does not call the base first, so the base
        /// click, which handles the check toggle, can be skipped when the button was hit.
        /// </summary>
        protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            int theIndex = this.Items.Count == 0 ? -1 : IndexFromPoint(e.Location);
            int p = ((Height / itemheight) - 1) * itemheight;

            if (jump && e.Y > p)
            {
                theIndex--;
            }

            if (theIndex != -1)
            {
                for (var i = 0; i < this.Items.Count; i++)
                {
                    IconizedCheckedListBoxItemWithButton button = (IconizedCheckedListBoxItemWithButton)this.Items[i];
                    // The button only counts while the row is checked, because ButtonBounds keeps
                    // its last value after the row is unchecked.
                    if (i == theIndex && button.ButtonBounds.Contains(e.Location) && button.Checked)
                    {
                        button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;
                        // The current OptionsDialog acts as a factory; the form it returns must
                        // implement ISetSensorInterface, and it receives the sensor and the row's
                        // settings map before being shown modally over Base.Sysout.MF.
                        this.OptionsDialog = (System.Windows.Forms.Form)((ISetOptionForm)this.OptionsDialog).GetOptionBox((DF.SensorBase)((IconizedCheckedListBoxItemWithButton)this.Items[i]).Data);
                        ((ISetSensorInterface)this.OptionsDialog).SetSensor((DF.SensorBase)((IconizedCheckedListBoxItemWithButton)this.Items[i]).Data, button.SettingsMap);
                        this.OptionsDialog.ShowDialog(Base.Sysout.MF);

                        // Returning here skips base.OnMouseClick, so clicking the button does not
                        // toggle the row's checkbox, and it also leaves jump set.
                        return;
                    }
                }
            }
            base.OnMouseClick(e);
            // The row correction applies only until the first ordinary click after a scroll.
            jump = false;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // No jump correction is applied here, and every row's bounds are tested directly, so
            // only a checked row's button under the cursor turns Hot.
            int theIndex = this.Items.Count == 0 ? -1 : IndexFromPoint(e.Location);
            if (theIndex != -1)
            {
                bool invalid = false;
                for (var i = 0; i < this.Items.Count; i++)
                {
                    IconizedCheckedListBoxItemWithButton button = (IconizedCheckedListBoxItemWithButton)this.Items[i];

                    if (button.ButtonBounds.Contains(e.Location) && button.Checked && button.ButtonState != System.Windows.Forms.VisualStyles.PushButtonState.Hot)
                    {
                        invalid = true;
                        button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Hot;
                    }
                    else if ((button.ButtonBounds.Contains(e.Location) == false || button.Checked == false) && (button.ButtonState != System.Windows.Forms.VisualStyles.PushButtonState.Normal))
                    {
                        invalid = true;
                        button.ButtonState = System.Windows.Forms.VisualStyles.PushButtonState.Normal;
                    }
                }
                if (invalid)
                {
                    this.Invalidate();
                }
            }
        }

        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            // A change in TopIndex between draws means the list scrolled; this raises the flags
            // the mouse handlers use for their row correction.
            if (this.oldindex != TopIndex)
            {
                this.jump = true;
                this.basejump = true;
            }

            this.oldindex = TopIndex;
            base.OnDrawItem(e);

            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            int theIndex = e.Index;
            if (theIndex < this.Items.Count && theIndex != -1)
            {
                IconizedCheckedListBoxItemWithButton button = (IconizedCheckedListBoxItemWithButton)this.Items[theIndex];
                // Button bounds are refreshed only for checked rows that have a settings map while
                // an options form is set, so rows added without a map never get a clickable
                // button.
                if (button.Checked && this.OptionsDialog != null && button.SettingsMap != null)
                {
                    var text = "Options...";
                    var size = g.MeasureString(text, this.Font);

                    // The text box is right-aligned 8 px from the row edge, centred vertically,
                    // then grown 4 px on each side. Example: Right 300, Top 40, Height 40 and text
                    // size 60x15 give (232, 52, 60, 15), which becomes (228, 48, 68, 23).
                    button.ButtonBounds = new System.Drawing.Rectangle((int)(e.Bounds.Right - size.Width - 8), (int)(e.Bounds.Top + (e.Bounds.Height - size.Height) / 2), (int)size.Width, (int)size.Height);
                    button.ButtonBounds.Inflate(4, 4);

                    if (button.Checked)
                    {
                        System.Windows.Forms.ButtonRenderer.DrawButton(g, button.ButtonBounds, text, this.Font, false, button.ButtonState);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read, holding the checked sensors in display order.
        /// </summary>
        public DF.SensorList CheckedSensors
        {
            get
            {
                var list = new DF.SensorList();
                foreach (IconizedCheckedListBoxItem item in this.Items)
                {
                    if (item.Checked)
                    {
                        list.Add((DF.SensorBase)item.Data);
                    }
                }
                return list;
            }
        }

        public System.Collections.Generic.IEnumerator<DF.SensorBase> GetEnumerator()
        {
            foreach (IconizedCheckedListBoxItem item in Items)
            {
                yield return (DF.SensorBase)item.Data;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Seeds oldindex so that the first draw only sets jump if TopIndex has already changed.
        /// </summary>
        public SensorCheckedListBox()
        {
            this.oldindex = TopIndex;
        }

        /// <summary>
        /// TopIndex at the previous OnDrawItem, compared on each draw to detect scrolling.
        /// </summary>
        private int oldindex;
        /// <summary>
        /// Set when a scroll is detected, cleared after an ordinary click, and read by the mouse
        /// handlers to shift the hit row.
        /// </summary>
        private bool jump;
        private System.Windows.Forms.Form m_OptionsDialog;
    }
}

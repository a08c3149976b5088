/*
 * Draws a scrollable, owner-painted list of sensors in which each row can be checked, and a
 * checked row can be expanded to host a control supplied by the ItemExpanded handler. OnPaint lays
 * the rows out top to bottom and stores each row's Location and Size in content coordinates, and
 * OnMouseDown hit-tests against those stored values, so clicks are only resolved correctly after a
 * paint. Drawing a collapsed row raises ItemDetails to fetch an optional second text line.
 * Checking raises ItemCheck, and expanding one row collapses all others and replaces any hosted
 * child control.
 */
namespace UIHelpers
{
    public class SensorExpandableList : System.Windows.Forms.UserControl, System.Collections.Generic.IEnumerable<DF.SensorBase>, System.Collections.IEnumerable
    {
        public SensorExpandableList()
        {
            this.mItems = new System.Collections.Generic.List<SensorExpandableListItem>();
            this.InitializeComponent();
            this.AutoScroll = true;
            this.ResizeRedraw = true;
            this.DoubleBuffered = true;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Child controls are positioned in client coordinates, so the whole control, including its
        /// children, is repainted after scrolling.
        /// </summary>
        protected override void OnScroll(System.Windows.Forms.ScrollEventArgs se)
        {
            base.OnScroll(se);
            this.Invalidate(true);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Shifts drawing by the scroll offset, which is zero or negative, so rows are drawn in
            // content coordinates, matching the stored Location values.
            g.TranslateTransform(this.AutoScrollPosition.X, (float)this.AutoScrollPosition.Y);
            var yPosition = kItemPadding;
            g.TranslateTransform(0, kItemPadding);
            // Rows are drawn one after another at local y 0, with the transform moved down by each
            // row's total height. Example: two collapsed rows get Location.Y 5 and 46, each with a
            // Size height of 36, and the scroll height becomes 5 + 41 + 41 + 5 = 92.
            foreach (var item in this.mItems)
            {
                // 5 px padding
                var height = kItemPadding;
                item.Location = new System.Drawing.Point(kItemPadding, yPosition);
                if (item.Expanded)
                {
                    height += this.DrawExpandedItem(g, item);
                }
                else
                {
                    height += this.DrawCollapsedItem(g, item);
                }
                // The stored size excludes the leading padding; an expanded row stores 150, so its
                // whole area counts for HitTest.
                item.Size = new System.Drawing.Size(this.ClientSize.Width - 10, height - kItemPadding);
                g.TranslateTransform(0, height);
                yPosition += height;
            }

            // Only the height is updated; the width keeps its earlier value.
            this.AutoScrollMinSize = new System.Drawing.Size(this.AutoScrollMinSize.Width, yPosition + kItemPadding);
        }

        /// <summary>
        /// Draws the 36 px header with a gradient, outlines the full 150 px block, and returns 150
        /// as the layout height. The area below the header is left for the hosted expansion
        /// control.
        /// </summary>
        private int DrawExpandedItem(System.Drawing.Graphics g, SensorExpandableListItem item)
        {
            // Item is 150px, plus 5px padding on each side
            var bigItemRectangle = new System.Drawing.Rectangle(kItemPadding, 0, this.ClientSize.Width - 10, kExpandedItemHeight);

            // Smaller rectangel overlay
            var rectangle = new System.Drawing.Rectangle(kItemPadding, 0, this.ClientSize.Width - 10, kCollapsedItemHeight);

            // Render gradually filled block
            var brush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, System.Drawing.SystemColors.ControlLightLight, System.Drawing.SystemColors.Control, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
            g.FillRectangle(brush, rectangle);
            brush.Dispose();

            // Now outline it
            g.DrawRectangle(System.Drawing.SystemPens.ControlDarkDark, bigItemRectangle);

            // Checkbox area
            var checkboxRectangle = rectangle;
            checkboxRectangle.X += kCheckboxPadding;
            // Centres the 13 px box in the 36 px header: Y = (36 - 13) / 2 = 11 using integer
            // division, and X = 5 + 4 = 9.
            checkboxRectangle.Y += ((checkboxRectangle.Height - kCheckboxSize) / 2);
            checkboxRectangle.Width = kCheckboxSize;
            checkboxRectangle.Height = kCheckboxSize;
            System.Windows.Forms.CheckBoxRenderer.DrawCheckBox(g, checkboxRectangle.Location, item.Checked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedHot : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedHot);

            // Render text
            using (var sb = new System.Drawing.SolidBrush(this.ForeColor))
            {
                var sf = new System.Drawing.StringFormat();
                sf.LineAlignment = System.Drawing.StringAlignment.Center;
                sf.Alignment = System.Drawing.StringAlignment.Near;

                var textRectangle = rectangle;
                // Text starts after the checkbox, the 8 px gap and the icon. The width is reduced
                // only by the icon width, so the text box may extend past the right edge of the
                // row.
                textRectangle.X += item.Icon.Width + 8 + kCheckboxSize;
                textRectangle.Y += 1;
                textRectangle.Width -= item.Icon.Width;
                textRectangle.Height -= 1;

                System.Drawing.Font font;
                if (item.Checked)
                {
                    font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
                }
                else
                {
                    font = this.Font;
                }

                // Bold text marks a checked row.
                g.DrawString(item.Data.ToString(), font, sb, textRectangle, sf);
            }

            System.Drawing.Image iconToDraw;
            if (!item.Checked)
            {
                // Unchecked rows show a washed-out copy of their icon.
                iconToDraw = Utilities.Utilities.WashOutImage(item.Icon);
            }
            else
            {
                iconToDraw = item.Icon;
            }

            // Draw icon
            g.DrawImage(iconToDraw, rectangle.X + 8 + kCheckboxSize, rectangle.Y + 2);

            if (item.Checked)
            {
                // Chevron rectangle
                var chevronRectangle = new System.Drawing.Rectangle(bigItemRectangle.Right - kCollapsedItemHeight, rectangle.Y, kCollapsedItemHeight, kCollapsedItemHeight);

                // Render gradually filled block
                brush = new System.Drawing.Drawing2D.LinearGradientBrush(chevronRectangle, System.Drawing.SystemColors.Control, System.Drawing.SystemColors.ControlLightLight, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                g.FillRectangle(brush, chevronRectangle);
                brush.Dispose();

                // Now outline it
                g.DrawRectangle(System.Drawing.SystemPens.ControlDarkDark, chevronRectangle);

                g.DrawImage(UIHelpers.Properties.Resources.chevron_collapse, bigItemRectangle.Right - kCollapsedItemHeight + 2, rectangle.Y + 2, 32, 32);
            }

            return kExpandedItemHeight;
        }

        /// <summary>
        /// Draws a single 36 px row and returns 36. The chevron square is drawn only for checked
        /// rows, because only checked rows respond to chevron clicks.
        /// </summary>
        private int DrawCollapsedItem(System.Drawing.Graphics g, SensorExpandableListItem item)
        {
            var rectangle = new System.Drawing.Rectangle(kItemPadding, 0, this.ClientSize.Width - 10, kCollapsedItemHeight);

            var brush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, System.Drawing.SystemColors.ControlLightLight, System.Drawing.SystemColors.Control, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
            g.FillRectangle(brush, rectangle);
            brush.Dispose();

            g.DrawRectangle(System.Drawing.SystemPens.ControlDarkDark, rectangle);

            // Checkbox
            var checkboxRectangle = rectangle;
            checkboxRectangle.X += kCheckboxPadding;
            checkboxRectangle.Y += ((checkboxRectangle.Height - kCheckboxSize) / 2);
            checkboxRectangle.Width = kCheckboxSize;
            checkboxRectangle.Height = kCheckboxSize;
            System.Windows.Forms.CheckBoxRenderer.DrawCheckBox(g, checkboxRectangle.Location, item.Checked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedHot : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedHot);

            // Query detail text
            ItemDetailsEventArgs e = new ItemDetailsEventArgs();
            e.DetailData = item.Data;
            e.DetailText = null;

            if (ItemDetails != null)
            {
                ItemDetails(this, e);
            }

            var itemDetails = e.DetailText;

            // Render text
            using (var sb = new System.Drawing.SolidBrush(this.ForeColor))
            {
                var sf = new System.Drawing.StringFormat();
                sf.LineAlignment = System.Drawing.StringAlignment.Center;
                sf.Alignment = System.Drawing.StringAlignment.Near;

                var textRectangle = rectangle;
                textRectangle.X += item.Icon.Width + 8 + kCheckboxSize;
                textRectangle.Y += 1;
                textRectangle.Width -= item.Icon.Width;
                textRectangle.Height -= 1;

                // With detail text, the 35 px text box is split: the name goes in the upper 17 px,
                // and the details go in the 17 px that start at Y 18.
                if (itemDetails != null)
                {
                    // Only draw top line
                    textRectangle.Height /= 2;
                }

                System.Drawing.Font font;
                if (item.Checked)
                {
                    font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
                }
                else
                {
                    font = this.Font;
                }

                g.DrawString(item.Data.ToString(), font, sb, textRectangle, sf);

                if (itemDetails != null)
                {
                    // Only draw second line
                    textRectangle.Y += textRectangle.Height;

                    g.DrawString(itemDetails, this.Font, sb, textRectangle, sf);
                }
            }

            System.Drawing.Image iconToDraw;
            if (!item.Checked)
            {
                iconToDraw = Utilities.Utilities.WashOutImage(item.Icon);
            }
            else
            {
                iconToDraw = item.Icon;
            }

            // Draw icon
            g.DrawImage(iconToDraw, rectangle.X + 8 + kCheckboxSize, rectangle.Y + 2);

            if (item.Checked)
            {
                g.DrawRectangle(System.Drawing.SystemPens.ControlDarkDark, rectangle.Right - kCollapsedItemHeight, rectangle.Y, kCollapsedItemHeight, kCollapsedItemHeight);
                g.DrawImage(UIHelpers.Properties.Resources.chevron_expand, rectangle.Right - kCollapsedItemHeight + 2, rectangle.Y + 2, 32, 32);
            }

            return kCollapsedItemHeight;
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Converts the click into content coordinates by removing the scroll offset, which is
            // zero or negative, so it can be compared with the Location values stored by OnPaint.
            var pt = new System.Drawing.Point(e.Location.X - this.AutoScrollPosition.X, e.Location.Y - this.AutoScrollPosition.Y);

            // The first row hit wins. HitTest excludes the chevron square on checked rows, so a
            // chevron click falls through to the HitTestChevron branch.
            foreach (var item in this.mItems)
            {
                if (item.HitTest(pt))
                {
                    // The row is toggled before ItemCheck is raised, so handlers already see the
                    // new state on the item; the event arguments carry the index, then the new
                    // state, then the old state.
                    item.Checked = !item.Checked;

                    // If something got unchecked and it was expanded, close it
                    if (!item.Checked)
                    {
                        item.Expanded = false;

                        // Only the expansion control is ever added as a child, so clearing all
                        // children removes the unchecked row's expanded content.
                        foreach (System.Windows.Forms.Control control in this.Controls)
                        {
                            control.Dispose();
                        }
                        this.Controls.Clear();

                        if (this.ItemCheck != null)
                        {
                            this.ItemCheck(this, new System.Windows.Forms.ItemCheckEventArgs(this.mItems.IndexOf(item), System.Windows.Forms.CheckState.Unchecked, System.Windows.Forms.CheckState.Checked));
                        }
                    }
                    else
                    {
                        if (this.ItemCheck != null)
                        {
                            this.ItemCheck(this, new System.Windows.Forms.ItemCheckEventArgs(this.mItems.IndexOf(item), System.Windows.Forms.CheckState.Checked, System.Windows.Forms.CheckState.Unchecked));
                        }
                    }
                    this.Invalidate();
                    return;
                }
                else if (item.HitTestChevron(pt))
                {
                    // Show expanded
                    if (!item.Expanded)
                    {
                        // Collapse others
                        foreach (var otherItem in this.mItems)
                        {
                            otherItem.Expanded = false;
                        }

                        item.Expanded = true;

                        ItemExpandedEventArgs args = new ItemExpandedEventArgs();
                        args.ExpansionData = item.Data;

                        if (this.ItemExpanded != null)
                        {
                            this.ItemExpanded(this, args);
                        }

                        // If no handler supplies a control, the row still expands to 150 px, with
                        // an empty area below its header.
                        if (args.ExpansionControl != null)
                        {
                            // Remove other controls
                            var logicalItemPos = (this.mItems.IndexOf(item) + 1) * (kCollapsedItemHeight + kItemPadding);
                            foreach (System.Windows.Forms.Control control in this.Controls)
                            {
                                control.Dispose();
                            }
                            this.Controls.Clear();

                            // Add logical indentation to the second level of items
                            args.ExpansionControl.Location = new System.Drawing.Point(kItemPadding + 1, logicalItemPos + this.AutoScrollPosition.Y + 1);
                            // The 112 px height fits inside the 150 px block below the 36 px
                            // header.
                            args.ExpansionControl.Size = new System.Drawing.Size(this.ClientSize.Width - 10 - 20, 112);
                            this.Controls.Add(args.ExpansionControl);
                        }
                        this.Invalidate();
                        return;
                    }
                    else
                    {
                        // A second chevron click collapses the row and disposes its hosted
                        // control.
                        item.Expanded = false;
                        foreach (System.Windows.Forms.Control control in this.Controls)
                        {
                            control.Dispose();
                        }
                        this.Controls.Clear();
                        this.Invalidate();
                        return;
                    }
                }
            }

            // The base handler runs only when no row or chevron was hit.
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Hosted child controls are left in place.
        /// </summary>
        public void ClearItems()
        {
            this.mItems.Clear();
            this.Invalidate();
        }

        /// <summary>
        /// Same icon scheme as SensorCheckedListBox but smaller: a 32 px colour block under the
        /// icon scaled to 28x28. The intermediate images are disposed once merged. inItem must also
        /// implement Base.IEMGSnapIn.
        /// </summary>
        public void AppendItem(DF.SensorBase inItem)
        {
            var item1 = Utilities.Utilities.MakeFilledBlock(32, inItem.ColorFamily);
            var item2 = Utilities.Utilities.ResizeImage(((Base.IEMGSnapIn)inItem).Description.Icon, 28, 28, System.Drawing.Drawing2D.SmoothingMode.HighQuality);
            var combined = Utilities.Utilities.OverlayImages(item1, item2);
            item1.Dispose();
            item2.Dispose();

            this.mItems.Add(new SensorExpandableListItem(combined, inItem));
            this.Invalidate();
        }

        /// <summary>
        /// Raised after a row body is clicked and its check state has been flipped.
        /// </summary>
        public event System.Windows.Forms.ItemCheckEventHandler ItemCheck;
        /// <summary>
        /// Raised when a row is expanded; a handler can set ExpansionControl to provide the content
        /// to host.
        /// </summary>
        public event ItemExpandedEventHandler ItemExpanded;
        /// <summary>
        /// Raised while each collapsed row is painted, to ask for its optional second line of text.
        /// </summary>
        public event ItemDetailsEventHandler ItemDetails;

        /// <summary>
        /// Checks only the first row whose sensor has the same user-assigned name; this neither
        /// raises ItemCheck nor unchecks any row.
        /// </summary>
        public void CheckItem(DF.SensorBase inItem)
        {
            foreach (var item in this.mItems)
            {
                if (((DF.SensorBase)item.Data).SameUserAssignedNameAs(inItem))
                {
                    item.Checked = true;
                    break;
                }
            }
            this.Invalidate();
        }

        public DF.SensorList CheckedSensors
        {
            get
            {
                var list = new DF.SensorList();
                foreach (var item in this.mItems)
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
            foreach (var item in this.mItems)
            {
                yield return (DF.SensorBase)item.Data;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Walks the enumerator from the start, so each lookup is linear. Example: idx 2 calls
        /// MoveNext three times and returns the third sensor.
        /// </summary>
        public DF.SensorBase this[int idx]
        {
            get
            {
                using (var e = this.GetEnumerator())
                {
                    for (var i = 0; i <= idx; i++)
                    {
                        e.MoveNext();
                    }
                    return e.Current;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SensorExpandableList";
            this.Size = new System.Drawing.Size(597, 441);
            this.ResumeLayout(false);
        }

        private System.Collections.Generic.List<SensorExpandableListItem> mItems;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Header height of every row; also the side length of the chevron square used for drawing
        /// and hit testing.
        /// </summary>
        public const int kCollapsedItemHeight = 36;

        /// <summary>
        /// Layout height of an expanded row.
        /// </summary>
        public const int kExpandedItemHeight = 150;

        /// <summary>
        /// Gap above each row; the row width is the client width minus twice this value.
        /// </summary>
        public const int kItemPadding = 5;

        public const int kCheckboxSize = 13;

        public const int kCheckboxPadding = 4;
    }

    public delegate void ItemExpandedEventHandler(System.Object sender, ItemExpandedEventArgs e);

    /// <summary>
    /// The control sends ExpansionData; the handler returns its content in ExpansionControl, which
    /// the list positions, sizes and later disposes.
    /// </summary>
    public class ItemExpandedEventArgs : System.EventArgs
    {
        public System.Windows.Forms.Control ExpansionControl
        {
            get
            {
                return this.mExpansionControl;
            }
            set
            {
                this.mExpansionControl = value;
            }
        }

        public System.Object ExpansionData
        {
            get
            {
                return this.mExpansionData;
            }
            set
            {
                this.mExpansionData = value;
            }
        }

        private System.Windows.Forms.Control mExpansionControl;

        private System.Object mExpansionData;
    }

    public delegate void ItemDetailsEventHandler(System.Object sender, ItemDetailsEventArgs e);

    /// <summary>
    /// DetailText starts as null, which means the row is drawn with one centred line; any other
    /// value adds a second line.
    /// </summary>
    public class ItemDetailsEventArgs : System.EventArgs
    {
        public System.String DetailText
        {
            get
            {
                return this.mDetailText;
            }
            set
            {
                this.mDetailText = value;
            }
        }

        public System.Object DetailData
        {
            get
            {
                return this.mDetailData;
            }
            set
            {
                this.mDetailData = value;
            }
        }

        private System.String mDetailText;

        private System.Object mDetailData;
    }

    /// <summary>
    /// Location and Size are assigned by SensorExpandableList.OnPaint in content coordinates and
    /// are only valid after a paint; the hit tests use them.
    /// </summary>
    public class SensorExpandableListItem
    {
        public System.Drawing.Point Location;

        public System.Drawing.Size Size;

        public System.Drawing.Image Icon;

        public System.Object Data;

        public System.Boolean Checked;

        public System.Boolean Expanded;

        public override string ToString()
        {
            return this.Data.ToString();
        }

        public SensorExpandableListItem(System.Drawing.Image inIcon, System.Object inData)
        {
            this.Icon = inIcon;
            this.Data = inData;
            this.Checked = false;
            this.Expanded = false;
        }

        /// <summary>
        /// Covers the whole row, including the expanded area, but leaves out the top-right chevron
        /// square when the row is checked, so that square belongs to HitTestChevron.
        /// </summary>
        public bool HitTest(System.Drawing.Point p)
        {
            var hitrect = new System.Drawing.Rectangle(this.Location, this.Size);
            var chevronRect = new System.Drawing.Rectangle(this.Location.X + this.Size.Width - SensorExpandableList.kCollapsedItemHeight, this.Location.Y, SensorExpandableList.kCollapsedItemHeight, SensorExpandableList.kCollapsedItemHeight);

            if (this.Checked)
            {
                return (hitrect.Contains(p) && !chevronRect.Contains(p));
            }
            else
            {
                return hitrect.Contains(p);
            }
        }

        /// <summary>
        /// Unchecked rows have no chevron, so this returns false for them regardless of the point.
        /// </summary>
        public bool HitTestChevron(System.Drawing.Point p)
        {
            if (this.Checked == false)
            {
                return false;
            }

            var chevronRect = new System.Drawing.Rectangle(this.Location.X + this.Size.Width - SensorExpandableList.kCollapsedItemHeight, this.Location.Y, SensorExpandableList.kCollapsedItemHeight, SensorExpandableList.kCollapsedItemHeight);
            return chevronRect.Contains(p);
        }
    }
}

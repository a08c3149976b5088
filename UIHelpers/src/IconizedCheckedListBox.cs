using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace UIHelpers
{
    /// <summary>
    /// Owner-drawn list whose rows show a check box (or radio button), an icon and the item's text.
    /// A click on a row toggles its check. With CheckType RadioButton, checking a row unchecks all
    /// others and a checked row stays checked when clicked again.
    /// </summary>
    public class IconizedCheckedListBox : ListBox
    {
        /// <summary>
        /// Height of every row: the tallest icon plus padding. Rows are measured when the handle is
        /// created, so adding an item with a taller icon needs RecreateHandle.
        /// </summary>
        protected int itemheight = kMinItemHeight;

        /// <summary>
        /// Set by a derived class when the list has scrolled; a click below the top of the last
        /// fully visible row is then taken to mean the row above. Cleared by the next click.
        /// </summary>
        protected bool basejump;

        private CheckableType mCheckType = CheckableType.CheckBox;

        public const int kMinItemHeight = 16;

        public const int kItemPadding = 4;

        public const int kCheckboxSize = 13;

        public IconizedCheckedListBox()
        {
            this.DrawMode = DrawMode.OwnerDrawVariable;
        }

        public CheckableType CheckType
        {
            get { return mCheckType; }
            set { mCheckType = value; Invalidate(); }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            int height = kMinItemHeight;
            foreach (object obj in this.Items)
            {
                IconizedCheckedListBoxItem item = obj as IconizedCheckedListBoxItem;
                if (item != null && item.Icon != null)
                    height = Math.Max(height, item.Icon.Height + kItemPadding);
            }
            itemheight = height;
            e.ItemHeight = itemheight;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < this.Items.Count)
            {
                IconizedCheckedListBoxItem item = this.Items[e.Index] as IconizedCheckedListBoxItem;
                Graphics g = e.Graphics;
                int x = e.Bounds.X + kItemPadding;
                Point checkPoint = new Point(x, e.Bounds.Y + (e.Bounds.Height - kCheckboxSize) / 2);
                bool isChecked = item != null && item.Checked;
                if (mCheckType == CheckableType.RadioButton)
                    RadioButtonRenderer.DrawRadioButton(g, checkPoint, isChecked ? RadioButtonState.CheckedNormal : RadioButtonState.UncheckedNormal);
                else
                    CheckBoxRenderer.DrawCheckBox(g, checkPoint, isChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
                x += kCheckboxSize + kItemPadding;

                if (item != null && item.Icon != null)
                {
                    g.DrawImage(item.Icon, x, e.Bounds.Y + (e.Bounds.Height - item.Icon.Height) / 2, item.Icon.Width, item.Icon.Height);
                    x += item.Icon.Width + kItemPadding;
                }

                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                using (Brush brush = new SolidBrush(e.ForeColor))
                {
                    g.DrawString(this.Items[e.Index].ToString(), e.Font, brush, new RectangleF(x, e.Bounds.Y, e.Bounds.Right - x, e.Bounds.Height), sf);
                }
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int theIndex = this.Items.Count == 0 ? -1 : IndexFromPoint(e.Location);
            int p = ((Height / itemheight) - 1) * itemheight;
            if (basejump && e.Y > p)
            {
                theIndex--;
            }

            if (theIndex >= 0 && theIndex < this.Items.Count)
            {
                IconizedCheckedListBoxItem item = (IconizedCheckedListBoxItem)this.Items[theIndex];
                if (mCheckType == CheckableType.RadioButton)
                {
                    foreach (IconizedCheckedListBoxItem other in this.Items)
                    {
                        other.Checked = false;
                    }
                    item.Checked = true;
                }
                else
                {
                    item.Checked = !item.Checked;
                }
                this.Invalidate();
            }
            base.OnMouseClick(e);
            basejump = false;
        }
    }

    /// <summary>
    /// Row of an IconizedCheckedListBox: an icon, the object it stands for (shown by its ToString)
    /// and its check state.
    /// </summary>
    public class IconizedCheckedListBoxItem
    {
        public Image Icon;

        public object Data;

        public bool Checked;

        public IconizedCheckedListBoxItem(Image inIcon, object inData)
        {
            this.Icon = inIcon;
            this.Data = inData;
            this.Checked = false;
        }

        public override string ToString()
        {
            return this.Data.ToString();
        }
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace UIHelpers
{
    /// <summary>
    /// Owner-drawn combo box whose items show a bold first line with a detail line below it. Items
    /// that are not TwoLineComboBoxItem are drawn as one line of their ToString text. The owner
    /// sets ItemHeight tall enough for two lines (ADSelector uses 32).
    /// </summary>
    public class TwoLineComboBox : ComboBox
    {
        public TwoLineComboBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < this.Items.Count)
            {
                object item = this.Items[e.Index];
                TwoLineComboBoxItem twoLineItem = item as TwoLineComboBoxItem;
                string line1 = twoLineItem != null ? twoLineItem.Line1 : item.ToString();
                string line2 = twoLineItem != null ? twoLineItem.Line2 : null;

                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                sf.Trimming = StringTrimming.EllipsisCharacter;
                sf.FormatFlags = StringFormatFlags.NoWrap;

                using (Brush brush = new SolidBrush(e.ForeColor))
                using (Font boldFont = new Font(e.Font, FontStyle.Bold))
                {
                    RectangleF textRect = new RectangleF(e.Bounds.X + 2, e.Bounds.Y, e.Bounds.Width - 4, e.Bounds.Height);
                    // A box too short for two lines (the closed box, where the item height could
                    // not be set) shows the first line only.
                    if (string.IsNullOrEmpty(line2) || e.Bounds.Height < 2 * e.Font.Height)
                    {
                        e.Graphics.DrawString(line1, boldFont, brush, textRect, sf);
                    }
                    else
                    {
                        textRect.Height /= 2;
                        e.Graphics.DrawString(line1, boldFont, brush, textRect, sf);
                        textRect.Y += textRect.Height;
                        e.Graphics.DrawString(line2, e.Font, brush, textRect, sf);
                    }
                }
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// Item of a TwoLineComboBox. ToString gives the first line, so items are found and selected by
    /// name.
    /// </summary>
    public class TwoLineComboBoxItem
    {
        public string Line1;

        public string Line2;

        public TwoLineComboBoxItem(string line1, string line2)
        {
            this.Line1 = line1;
            this.Line2 = line2;
        }

        public override string ToString()
        {
            return this.Line1;
        }
    }
}

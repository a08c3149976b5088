using System.Windows.Forms;
using System.Drawing;


namespace UIHelpers
{
    public class DescriptiveButton2 : Button
    {
        private string m_ttText = null;
        private string m_largeText = null;
        private string m_detailText = null;
        private Image m_topImage = null;
        private System.Windows.Forms.ToolTip m_toolTip = null;

        public DescriptiveButton2()
            : base()
        {
            m_toolTip = new System.Windows.Forms.ToolTip();
            // The tooltip is set during construction, and later changes to ttText are passed on to it.
            m_toolTip.SetToolTip(this, ttText);
        }
        public string ttText
        {
            set { m_ttText = value; m_toolTip.SetToolTip(this, value); }
            get { return m_ttText; }
        }
        public string LargeText
        {
            set { m_largeText = value; }
            get { return m_largeText; }
        }
        public string DetailText
        {
            set { m_detailText = value; }
            get { return m_detailText; }
        }
        public Image TopImage
        {
            set { m_topImage = value; Invalidate(); }
            get { return m_topImage; }
        }
        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Text is blanked so the base paint draws only the button chrome and the caption below
            // is not drawn twice.
            this.Text = "";
            base.OnPaint(pevent);

            Graphics g = pevent.Graphics;

            StringFormat strFormat = new StringFormat();
            strFormat.LineAlignment = StringAlignment.Center;
            strFormat.Alignment = StringAlignment.Center;
            strFormat.Trimming = StringTrimming.EllipsisCharacter;

            //Get text metrics        
            int labelRegionHeight = 0;
            int textWidth = 0;

            // The caption is two points larger than the control font and bold, then shrunk to fit.
            Font normalBoldFont = new Font(Font.FontFamily, Font.SizeInPoints + 2, FontStyle.Bold);

            Brush brush = Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText;

            //Shrink the font until the label fits
            textWidth = (int)g.MeasureString(LargeText, normalBoldFont).Width;
            float fontSize = normalBoldFont.SizeInPoints;
            // The font shrinks one point per step until the caption is at most 68 pixels wide, or
            // until the font reaches one point.
            while (textWidth > 68 && fontSize > 1)
            {
                fontSize--;
                normalBoldFont = new Font(Font.FontFamily, fontSize, FontStyle.Bold);
                textWidth = (int)g.MeasureString(LargeText, normalBoldFont).Width;
            }
            labelRegionHeight = (int)g.MeasureString(LargeText, normalBoldFont).Height;

            g.DrawString(LargeText, normalBoldFont, brush, new Rectangle(1, Height - 1 - labelRegionHeight, Width - 2, labelRegionHeight), strFormat);



            if (TopImage != null)
                if (Enabled)
                    //Middle maximallly sized image
                    g.DrawImage(TopImage, (Width - (Height - 10 - labelRegionHeight)) / 2, 5, Height - 10 - labelRegionHeight, Height - 10 - labelRegionHeight);
                else
                {
                    // The disabled image is sized and centered like the enabled image, above the caption.
                    Image img = Utilities.Utilities.ResizeImage(TopImage, Height - 10 - labelRegionHeight, Height - 10 - labelRegionHeight, System.Drawing.Drawing2D.SmoothingMode.HighQuality);
                    ControlPaint.DrawImageDisabled(g, img, (Width - (Height - 10 - labelRegionHeight)) / 2, 5, this.BackColor);
                    img.Dispose();
                }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DF
{
    /// <summary>
    /// The readout column of a band: lines of a label, an optional value after it and an optional
    /// icon, each in its own colour. Lines are appended after ResetPanel and may be filled in
    /// later by number (SetTextLine), e.g. when a calculation comes back.
    /// </summary>
    public class TextPanel : UserControl
    {
        class TextLine
        {
            public string mLabel;
            public string mValue;
            public Bitmap mImage;
            public Color mColor;
        }

        private List<TextLine> mLines = new List<TextLine>();
        private Point mSavedScrollPosition;

        public TextPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            AutoScroll = true;
        }

        public bool WrapText { get; set; }

        /// <summary>
        /// The font the lines are drawn in.
        /// </summary>
        public new Font DefaultFont
        {
            get { return Font; }
        }

        /// <summary>
        /// The number of the next line to be appended.
        /// </summary>
        public int CurrentLine
        {
            get { lock (mLines) return mLines.Count; }
        }

        /// <summary>
        /// Empties the panel, keeping its scroll position for RestorePosition.
        /// </summary>
        public void ResetPanel()
        {
            mSavedScrollPosition = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            lock (mLines)
                mLines.Clear();
        }

        /// <summary>
        /// After the lines are appended: sizes the scroll area to them and goes back to the
        /// position held at ResetPanel.
        /// </summary>
        public void RestorePosition()
        {
            using (Graphics g = CreateGraphics())
                AutoScrollMinSize = new Size(0, (int)Math.Ceiling(MeasureLines(g)));
            AutoScrollPosition = mSavedScrollPosition;
        }

        public void AppendText(string inText, Color inColor)
        {
            AppendText(inText, null, null, inColor);
        }

        public void AppendText(string inLabel, string inValue, Color inColor)
        {
            AppendText(inLabel, inValue, null, inColor);
        }

        public void AppendText(string inLabel, string inValue, Bitmap inImage, Color inColor)
        {
            lock (mLines)
                mLines.Add(new TextLine { mLabel = inLabel, mValue = inValue, mImage = inImage, mColor = inColor });
        }

        /// <summary>
        /// Replaces line inLine, adding empty lines up to it if the panel is shorter.
        /// </summary>
        public void SetTextLine(int inLine, string inLabel, string inValue, Color inColor, Bitmap inImage = null)
        {
            lock (mLines)
            {
                while (mLines.Count <= inLine)
                    mLines.Add(new TextLine { mLabel = "", mColor = inColor });
                mLines[inLine] = new TextLine { mLabel = inLabel, mValue = inValue, mImage = inImage, mColor = inColor };
            }
        }

        string LineText(TextLine inLine)
        {
            if (string.IsNullOrEmpty(inLine.mValue))
                return inLine.mLabel ?? "";
            if (string.IsNullOrEmpty(inLine.mLabel))
                return inLine.mValue;
            return inLine.mLabel + " " + inLine.mValue;
        }

        SizeF MeasureLine(Graphics g, TextLine inLine)
        {
            int imageWidth = inLine.mImage != null ? inLine.mImage.Width + 2 : 0;
            int width = WrapText ? Math.Max(1, ClientSize.Width - imageWidth) : int.MaxValue;
            SizeF s = g.MeasureString(LineText(inLine), Font, width);
            if (inLine.mImage != null)
                s.Height = Math.Max(s.Height, inLine.mImage.Height);
            return s;
        }

        float MeasureLines(Graphics g)
        {
            float h = 0;
            lock (mLines)
            {
                foreach (TextLine l in mLines)
                    h += MeasureLine(g, l).Height;
            }
            return h;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            float y = AutoScrollPosition.Y;
            lock (mLines)
            {
                foreach (TextLine l in mLines)
                {
                    SizeF s = MeasureLine(g, l);
                    float x = AutoScrollPosition.X;
                    if (l.mImage != null)
                    {
                        g.DrawImage(l.mImage, x, y, l.mImage.Width, l.mImage.Height);
                        x += l.mImage.Width + 2;
                    }
                    using (Brush b = new SolidBrush(l.mColor))
                        g.DrawString(LineText(l), Font, b, new RectangleF(x, y, WrapText ? ClientSize.Width - x : s.Width + 1, s.Height));
                    y += s.Height;
                }
            }
        }
    }
}

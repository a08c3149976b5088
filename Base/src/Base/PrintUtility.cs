/*
 * Lays out a multi-page report made of a header, titled sections of two-column rows, and a footer,
 * then prints it through a print dialog and a preview. PrintUtility handles the PrintDocument
 * events. BeginPrint clears every row's Printed flag and resets the page count. Each PrintPage
 * call draws the footer and the header, then draws sections in order until one reports that its
 * next row does not fit. Those Printed flags are what let a later page resume in the middle of a
 * section. Header must be set before printing, because the constructor creates only Sections and
 * Footer.
 */
namespace Base
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.Windows.Forms;

    public class PrintUtility
    {
        public const int kPadding = 6;

        public PrintableHeader Header;
        public List<PrintableSection> Sections;
        public PrintableFooter Footer;

        /// <summary>
        /// Reset in doc_BeginPrint and incremented before each page is drawn, so the first page is
        /// numbered 1.
        /// </summary>
        int mPageNumber;

        public PrintUtility()
        {
            Sections = new List<PrintableSection>();
            Footer = new PrintableFooter();
        }

        public void Print()
        {
            PrintDocument doc = new PrintDocument();
            doc.BeginPrint += new PrintEventHandler(doc_BeginPrint);
            doc.PrintPage += new PrintPageEventHandler(doc_PrintPage);

            PrintDialog dlg = new PrintDialog();
            dlg.Document = doc;

            // Nothing is sent to the printer here; the chosen settings go to a preview window, and
            // printing starts from there. The preview render and the real print each raise
            // BeginPrint, so each pass starts again.
            if (dlg.ShowDialog(Sysout.MF) == DialogResult.OK)
            {
                doc.PrinterSettings = dlg.PrinterSettings;
                PrintPreviewDialog ppd = new PrintPreviewDialog();
                ppd.Document = doc;
                ppd.ShowDialog(Sysout.MF);
            }
        }

        void doc_BeginPrint(object sender, PrintEventArgs e)
        {
            // Without this reset, a second pass would find every row already printed and produce
            // one page holding only the header and footer.
            foreach (PrintableSection section in Sections)
                section.ClearPrintedFlag();
            mPageNumber = 0;
        }

        void doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            mPageNumber++;
            int y = e.MarginBounds.Top;
            bool nextPageFlag = false;

            // On a printer's PostScript page, libgdiplus draws text in points, unconverted from
            // the page unit (1/100 inch), but clips it to its layout rectangle converted, so text
            // drawn into a rectangle fell outside it and was lost. In points, scaled to 1/100
            // inch, both agree.
            if (Type.GetType("Mono.Runtime") != null && !((PrintDocument)sender).PrintController.IsPreview)
            {
                e.Graphics.PageUnit = GraphicsUnit.Point;
                // The factor 0.72 comes from one inch being 100 hundredths and 72 points; for
                // example, a top margin of 100 lands at 72 points.
                e.Graphics.Transform = new Matrix(0.72f, 0, 0, 0.72f, 0, 0);
            }

            // The footer sits below the bottom margin, outside the area that sections fill, so it
            // appears on every page.
            Footer.Draw(e, mPageNumber);

            y += Header.Draw(e.Graphics, e.MarginBounds, y);
            foreach (PrintableSection section in Sections)
            {
                y += section.Draw(e.Graphics, e.MarginBounds, y, out nextPageFlag);
                // Stopping here holds back the later sections until the next page; HasMorePages
                // then requests another PrintPage call.
                if (nextPageFlag)
                    break;
            }
            e.HasMorePages = nextPageFlag;
        }
    }

    public class PrintableHeader
    {
        public string Title;

        public PrintableHeader(string inTitle)
        {
            Title = inTitle;
        }

        public int Draw(Graphics g, Rectangle bounds, int y)
        {
            Font fnt = new Font(FontFamily.GenericSerif, 18, FontStyle.Bold);
            Font fnt2 = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold);

            StringFormat leftFormat = new StringFormat();
            leftFormat.LineAlignment = StringAlignment.Center;
            leftFormat.Alignment = StringAlignment.Near;

            StringFormat rightFormat = new StringFormat();
            rightFormat.LineAlignment = StringAlignment.Center;
            rightFormat.Alignment = StringAlignment.Far;

            // The band height is the taller of the two strings, and both strings are drawn into
            // the same band, one at each side, vertically centred.
            int height = (int)Math.Max(g.MeasureString("EMGworks", fnt2).Height, g.MeasureString(Title, fnt).Height);
            g.DrawString("EMGworks", fnt2, Brushes.Black, new Rectangle(bounds.Left, y, bounds.Width, height), leftFormat);
            g.DrawString(Title, fnt, Brushes.Black, new Rectangle(bounds.Left, y, bounds.Width, height), rightFormat);

            g.DrawLine(Pens.Navy, bounds.Left - PrintUtility.kPadding, y + height + 6, bounds.Right + PrintUtility.kPadding, y + height + 6);

            // The rule sits 6 below the band, and the extra 18 leaves 12 beneath it: a 30-high
            // band puts the line at y + 36 and the content at y + 48.
            return height + 18;
        }
    }

    public class PrintableFooter
    {
        public PrintableFooter() { }

        public void Draw(PrintPageEventArgs e, int pageNum)
        {
            Font fnt = new Font(FontFamily.GenericSansSerif, 10);

            StringFormat rightFormat = new StringFormat();
            rightFormat.LineAlignment = StringAlignment.Center;
            rightFormat.Alignment = StringAlignment.Far;

            string p = "Page " + pageNum;

            int height = (int)e.Graphics.MeasureString(p, fnt).Height;

            // Scales the logo to the height of the page-number text while keeping its aspect
            // ratio; text 16 high with a 200 by 50 logo gives a width of 64.
            int width = (int)((float)height / Base.Properties.Resources.evrelix_logo.Height * Base.Properties.Resources.evrelix_logo.Width);

            Image img = Utilities.Utilities.ResizeImage(Base.Properties.Resources.evrelix_logo, width, height, SmoothingMode.HighQuality);

            e.Graphics.DrawImageUnscaled(img, e.MarginBounds.Left, e.MarginBounds.Bottom + 6);
            e.Graphics.DrawString(p, fnt, Brushes.Black, new Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom + PrintUtility.kPadding, e.MarginBounds.Width, height), rightFormat);
        }
    }

    public class PrintableSection
    {
        public string Title;
        public Image Icon;
        public List<PrintableSectionItem> SectionItems;

        public PrintableSection(string inTitle, Image inIcon)
        {
            Title = inTitle;
            Icon = inIcon;
            SectionItems = new List<PrintableSectionItem>();
        }

        /// <summary>
        /// Draws only the unprinted rows, starting at y, and returns the height it used. nextPage
        /// means a row did not fit; that row and every row after it stay unprinted for the next
        /// call.
        /// </summary>
        public int Draw(Graphics g, Rectangle bounds, int y, out bool nextPage)
        {
            nextPage = false;
            bool done = true;
            foreach (PrintableSectionItem temp in SectionItems)
                if (temp.Printed == false)
                    done = false;

            // A finished section takes no space on later pages.
            if(done)
                return 0;

            Font leftFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
            Font sectionFont = new Font(FontFamily.GenericSerif, 14, FontStyle.Bold);
            StringFormat leftFormat = new StringFormat();
            leftFormat.LineAlignment = StringAlignment.Near;
            leftFormat.Alignment = StringAlignment.Near;


            int sectionHeight = (int)g.MeasureString(Title, sectionFont).Height + 6;
            // Centres the icon vertically in the title band and uses the same offset horizontally,
            // and the title starts one band height from the left edge; a band of 30 with a 16-high
            // icon gives an offset of 7.
            int offset = (int)((sectionHeight - Icon.Height) / 2.0);
            // If the first row is already printed, this call is continuing the section on a new
            // page.
            if (SectionItems[0].Printed == false)
            {
                g.DrawImage(Icon, bounds.Left + offset, y + offset, Icon.Width, Icon.Height);
                g.DrawString(Title, sectionFont, Brushes.Black, bounds.Left + sectionHeight, y, leftFormat);
            }
            else
            {
                g.DrawImage(Icon, bounds.Left + offset, y + offset, Icon.Width, Icon.Height);
                g.DrawString(Title + " (continued)", sectionFont, Brushes.Black, bounds.Left + sectionHeight, y, leftFormat);
            }

            //equalizes the width for the left column
            int leftWidth = int.MinValue;

            // Every row is measured, printed or not, so the left column keeps the same width on
            // continued pages. The column is at least a quarter of the width: a width of 650 with
            // a widest label of 120 gives 162, then 168 after padding.
            foreach (PrintableSectionItem item in SectionItems)
                leftWidth = Math.Max((int)g.MeasureString(item.Left, leftFont).Width, leftWidth);

            leftWidth = Math.Max(bounds.Width / 4, leftWidth);
            leftWidth += PrintUtility.kPadding;


            //prints out the entries in this entry
            foreach(PrintableSectionItem item in SectionItems)
            {
                if (item.Printed == false)
                {
                    int leftHeight = (int)g.MeasureString(item.Left, leftFont).Height;

                    int itemImageHeight = (item.Image == null ? 0 : item.Image.Height + PrintUtility.kPadding);
                    int rightHeight = 0;

                    // The right text wraps in the space left after the left column, minus the
                    // image width when there is an image; the row height is the tallest of the
                    // left text, the wrapped right text, and the image plus padding.
                    if (item.Image == null)
                        rightHeight = (int)g.MeasureString(item.Right, leftFont, bounds.Width - leftWidth - PrintUtility.kPadding).Height;
                    else
                        rightHeight = (int)g.MeasureString(item.Right, leftFont, bounds.Width - leftWidth - item.Image.Width - PrintUtility.kPadding).Height;

                    int myHeight = Math.Max(leftHeight, Math.Max(rightHeight, itemImageHeight));

                    Rectangle leftRect = new Rectangle(bounds.Left, y + sectionHeight, leftWidth, myHeight);
                    Rectangle rightRect = new Rectangle(bounds.Left + leftWidth, y + sectionHeight, bounds.Width - leftWidth - PrintUtility.kPadding, myHeight);
                    Rectangle imgRect = new Rectangle();

                    if (item.Image != null)
                    {
                        imgRect = new Rectangle(bounds.Right - item.Image.Width - PrintUtility.kPadding, y + sectionHeight, item.Image.Width, item.Image.Height + PrintUtility.kPadding);
                        rightRect = new Rectangle(bounds.Left + leftWidth, y + sectionHeight, bounds.Width - leftWidth - item.Image.Width - PrintUtility.kPadding, myHeight);
                    }

                    // The fit test runs before anything is drawn, so each row is either drawn
                    // whole on this page or left for the next one.
                    if (y + sectionHeight + myHeight + PrintUtility.kPadding > bounds.Bottom)
                    {
                        nextPage = true;
                        break;
                    }

                    //print it
                    g.DrawString(item.Left, leftFont, Brushes.Black, leftRect, leftFormat);
                    g.DrawString(item.Right, leftFont, Brushes.Black, rightRect, leftFormat);
                    if(item.Image != null)
                        g.DrawImage(item.Image, imgRect.X, imgRect.Y, item.Image.Width, item.Image.Height);

                    Rectangle lrect = leftRect;
                    Rectangle rrect = (item.Image == null ? rightRect : Rectangle.Union(imgRect, rightRect));

                    // Both frames extend 3 above and 3 below their cells. The right frame also
                    // grows 3 on each side, while the left frame shifts 3 to the left and keeps
                    // its width.
                    lrect.Y -= 3;
                    rrect.Y -= 3;
                    lrect.Height += 6;
                    rrect.Height += 6;
                    lrect.X -= 3;
                    rrect.X -= 3;
                    rrect.Width += 6;

                    g.DrawRectangle(Pens.Navy, lrect);
                    g.DrawRectangle(Pens.Navy, rrect);

                    item.Printed = true;
                    // sectionHeight also serves as the offset from y for the next row, because y
                    // itself never changes in this method.
                    sectionHeight += myHeight + PrintUtility.kPadding;
                }

            }
            
            return sectionHeight + 2 * PrintUtility.kPadding;
        }

        /// <summary>
        /// Called at the start of every print pass, so sections draw again from their first row.
        /// </summary>
        public void ClearPrintedFlag()
        {
            foreach (PrintableSectionItem item in SectionItems)
                item.Printed = false;
        }

    }

    public class PrintableSectionItem
    {
        public string Left;
        public string Right;
        public Image Image;
        /// <summary>
        /// Set by PrintableSection.Draw once the row has been drawn; it is how a page break resumes
        /// at the right row.
        /// </summary>
        public bool Printed;

        public PrintableSectionItem(string inLeft, string inRight):this(inLeft, inRight, null)
        {
        }

        public PrintableSectionItem(string inLeft, string inRight, Image inImage)
        {
            Left = inLeft;
            Right = inRight;
            Image = inImage;
            Printed = false;
        }
    }
}

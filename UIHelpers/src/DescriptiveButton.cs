/*
 * A button that draws its own caption. It shows a bold heading two points larger than the font, an
 * optional smaller detail line below it, and an optional square image on the left, grayed when the
 * button is disabled.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Utilities;

namespace UIHelpers {
	public class DescriptiveButton: Button {
		private string m_largeText;
		private string m_detailText;
		private Image m_leftImage;
		public DescriptiveButton() {
		}

		#region Public Properties
		public string LargeText {
			set { m_largeText=value; }
			get { return m_largeText; }
		}
		public string DetailText {
			set { m_detailText=value; }
			get { return m_detailText; }
		}
		public Image LeftImage {
			set {
				m_leftImage=value;
				Invalidate();
			}
			get { return m_leftImage; }
		}
		#endregion

		protected override void OnPaint(PaintEventArgs pevent) {
			// Clearing Text keeps the base button from painting its own caption over the custom
			// text.
			Text="";
			base.OnPaint(pevent);
			Graphics g=pevent.Graphics;
			StringFormat sf=new StringFormat();
			sf.LineAlignment=StringAlignment.Center;
			sf.Alignment=StringAlignment.Near;
			sf.Trimming=StringTrimming.EllipsisCharacter;
			using (Font cfont=new Font(Font.FontFamily, Font.SizeInPoints+2, FontStyle.Bold)) {
				int indent=5;
				if (LeftImage!=null) {
					// The image square is Height-10 wide at x=5, so the text starts after it: at
					// Height 60 the text begins at x=65.
					indent+=Height;
				}
				Brush b=(Enabled) ? SystemBrushes.ControlText : SystemBrushes.GrayText;
				if (string.IsNullOrEmpty(DetailText)) {
					g.DrawString(LargeText, cfont, b,
						new Rectangle(indent, 5, Width-indent-5, Height-10), sf);
				}
				else {
					// With detail text, the heading takes the top third of the inner height and
					// the detail the lower two thirds. At Height 60 the heading box is 16 high,
					// and the detail box starts at y=16 and is 33 high.
					g.DrawString(LargeText, cfont, b,
						new Rectangle(indent, 5, Width-indent-5, (Height-10)/3), sf);
					g.DrawString(DetailText, Font, b,
						new Rectangle(indent, (Height-10)/3, Width-indent-5, 2*(Height-10)/3), sf);
				}
			}
			if (LeftImage!=null) {
				if (Enabled) {
					g.DrawImage(LeftImage, 5, 5, Height-10, Height-10);
				}
				else {
					// DrawImageDisabled takes no target size, so the image is scaled to the square
					// first and the copy is freed after drawing.
					Image im=Utilities.Utilities.ResizeImage(LeftImage, Height-10, Height-10,
						SmoothingMode.HighQuality);
					ControlPaint.DrawImageDisabled(g, im, 5, 5, BackColor);
					im.Dispose();
				}
			}
		}
	}
}

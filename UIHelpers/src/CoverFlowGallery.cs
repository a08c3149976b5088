/*
 * Shows a row of images side by side, each scaled to the control's height less 10 pixels. The
 * selected image is centred and drawn whole with a thicker border; the others are shrunk and
 * washed out. Each paint rebuilds the centre points from the selected image outwards, then
 * DrawOneImage draws every image at its stored centre. The docked < and > buttons move the
 * selection one step within range and repaint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Utilities;

namespace UIHelpers {
	public class CoverFlowGallery: UserControl {
		private const int kPadding=5;
		private List<Image> mImageList;
		/// <summary>
		/// Rebuilt on every paint; DrawOneImage reads it, so it holds only after the layout steps
		/// in OnPaint.
		/// </summary>
		private List<Point> mImageCenters;
		private int mSelectedIndex;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonLast;
		private System.Windows.Forms.Button buttonNext;

		public CoverFlowGallery() {
			DoubleBuffered=true;
			InitializeComponent();
			mImageList=new List<Image>();
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Graphics g=e.Graphics;
			g.SmoothingMode=SmoothingMode.HighQuality;
			if (ImageList==null || ImageList.Count==0) {
				string msg="[ no pictures ]";
				StringFormat sf=new StringFormat();
				sf.Alignment=StringAlignment.Center;
				sf.LineAlignment=StringAlignment.Center;
				g.DrawString(msg, Font, SystemBrushes.ControlText,
					ClientRectangle, sf);
				return;
			}
			mImageCenters=new List<Point>(ImageList.Count);
			for (int i=0; i<ImageList.Count; i++) {
				mImageCenters.Add(new Point());
			}
			// SelectedIndex must lie between 0 and Count-1 here, so code that sets it has to keep
			// it in that range.
			mImageCenters[SelectedIndex]=new Point(Width/2, Height/2);
			int x;
			x=SelectedIndex;
			double ratio;
			// Each step left moves by half the current scaled width, then the padding, then half
			// the neighbour's scaled width. With Width 942 and Height 110, a selected 200x100
			// image has scale 1, and a 100x50 neighbour has scale 2 and width 200. The neighbour's
			// centre is then 471-100-5-100=266.
			int next=Width/2;
			while (x>0) {
				ratio=((Height-10.0)/ImageList[x].Height);
				next-=((int) (ratio*ImageList[x].Width/2.0));
				x--;
				next-=kPadding;
				ratio=((Height-10)/(double) ImageList[x].Height);
				next-=((int) (ratio*ImageList[x].Width/2.0));
				mImageCenters[x]=new Point(next, Height/2);
			}
			x=SelectedIndex;
			next=Width/2;
			while (x<mImageCenters.Count-1) {
				ratio=(Height-10)/(double) ImageList[x].Height;
				next+=((int) (ratio*ImageList[x].Width/2.0));
				x++;
				next+=kPadding;
				ratio=(Height-10)/(double) ImageList[x].Height;
				next+=((int) (ratio*ImageList[x].Width/2.0));
				mImageCenters[x]=new Point(next, Height/2);
			}
			//draw the images
			for (int i=0; i<ImageList.Count; i++) {
				DrawOneImage(e.Graphics, i);
			}
		}
		/// <summary>
		/// Works on a scaled copy and, for unselected images, a washed-out copy of that; the
		/// dispose checks at the end free only these copies and leave the image held in ImageList
		/// alone.
		/// </summary>
		private void DrawOneImage(Graphics g, int idx) {
			Image drawingImage=ImageList[idx];
			double ratio=((Height-10.0)/drawingImage.Height);
			drawingImage=Utilities.Utilities.ResizeImage(drawingImage, (int) (drawingImage.Width*ratio),
				(int) (drawingImage.Height*ratio), SmoothingMode.HighQuality);
			Image resizedImage=drawingImage;
			if (idx!=SelectedIndex) {
				drawingImage=Utilities.Utilities.WashOutImage(drawingImage);
			}
			Rectangle rect=new Rectangle(mImageCenters[idx].X-
				drawingImage.Width/2, mImageCenters[idx].Y-drawingImage.Height/2,
				drawingImage.Width, drawingImage.Height);
			if (idx!=SelectedIndex) {
				// Shrinks unselected images by 10 pixels on each side about the same centre, so a
				// 200x100 image draws as 180x80.
				rect.Inflate(-10, -10);
			}
			g.DrawImage(drawingImage, rect);
			if (idx==SelectedIndex) {
				using (Pen blackPen=new Pen(Color.Black, 2)) {
					g.DrawRectangle(blackPen, rect);
				}
			}
			else {
				using (Pen blackPen=new Pen(Color.Black, 1)) {
					g.DrawRectangle(blackPen, rect);
				}
			}
			if (drawingImage!=resizedImage) {
				drawingImage.Dispose();
			}
			if (resizedImage!=ImageList[idx]) {
				resizedImage.Dispose();
			}
		}
		#region Public Properties
		/// <summary>
		/// Hands out the list itself for callers to fill; changing it does not repaint the control.
		/// </summary>
		public List<Image> ImageList {
			get {
				return mImageList;
			}
		}
		public int SelectedIndex {
			get {
				return mSelectedIndex;
			}
			// Setting the index neither repaints nor checks the range; the buttons call Invalidate
			// themselves.
			set {
				mSelectedIndex=value;
			}
		}
		#endregion
		private void buttonLast_Click(object sender, EventArgs e) {
			if (SelectedIndex>0) {
				SelectedIndex--;
			}
			Invalidate();
		}
		private void buttonNext_Click(object sender, EventArgs e) {
			// With an empty list Count-1 is -1, so the index stays unchanged.
			if (SelectedIndex<ImageList.Count-1) {
				SelectedIndex++;
			}
			Invalidate();
		}
		
		#region Disposal and Component Designer generated code
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components!=null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			buttonLast=new System.Windows.Forms.Button();
			buttonNext=new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonLast
			// 
			buttonLast.Dock=System.Windows.Forms.DockStyle.Left;
			buttonLast.FlatStyle=System.Windows.Forms.FlatStyle.Popup;
			buttonLast.Location=new System.Drawing.Point(0, 0);
			buttonLast.Name="buttonLast";
			buttonLast.Size=new System.Drawing.Size(30, 270);
			buttonLast.TabIndex=0;
			buttonLast.Text="<";
			buttonLast.UseVisualStyleBackColor=true;
			buttonLast.Click+=new System.EventHandler(this.buttonLast_Click);
			// 
			// buttonNext
			// 
			buttonNext.Dock=System.Windows.Forms.DockStyle.Right;
			buttonNext.FlatStyle=System.Windows.Forms.FlatStyle.Popup;
			buttonNext.Location=new System.Drawing.Point(912, 0);
			buttonNext.Name="buttonNext";
			buttonNext.Size=new System.Drawing.Size(30, 270);
			buttonNext.TabIndex=1;
			buttonNext.Text=">";
			buttonNext.UseVisualStyleBackColor=true;
			buttonNext.Click+=new System.EventHandler(this.buttonNext_Click);
			// 
			// CoverFlowGallery
			// 
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(buttonNext);
			this.Controls.Add(buttonLast);
			this.Name="CoverFlowGallery";
			this.Size=new System.Drawing.Size(942, 270);
			this.ResumeLayout(false);
		}
		#endregion
	}
}

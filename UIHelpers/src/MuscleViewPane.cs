/*
 * Shows an anatomy image of the selected view that the user can zoom with the wheel or buttons and
 * pan by dragging with the left button, and it highlights and names the muscle under the cursor.
 * Each hover stores the cursor position and signals a low-priority background thread. That thread
 * reads the colour under the cursor from a quarter-scale mask and looks up its name in a colour
 * table. It then recolours the mask so that colour, in the band of rows around the cursor that
 * contain it, becomes translucent red and the rest becomes transparent. The worker publishes
 * through mHighlightBitmap and mHighlighString and asks the UI thread to repaint, while
 * mLastMousePos is shared by both threads and any change to it makes the worker abandon the fill
 * in progress.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace UIHelpers
{
    /// <summary>
    /// OnPaint draws the image, then the mask stretched four times over it, then the name just
    /// above the cursor.
    /// </summary>
    public class MuscleViewPane : UserControl
    {
        /// <summary>
        /// Backing store for SelectedView; drawing, fitting and hit testing each pick the male
        /// anterior or posterior image and mask from it.
        /// </summary>
        MuscleViewSelection m_selection;
        /// <summary>
        /// Screen pixels per image pixel; OnPaint translates by the shifts first, so a screen point
        /// is shift + zoom * image point, and AdjustZoom keeps it between 0 and 3.
        /// </summary>
        float m_zoomFact = 1.0f;
        int m_xShift = 0;
        int m_yShift = 0;
        /// <summary>
        /// Last cursor position in control coordinates, written on the UI thread and compared by
        /// the worker with its own copy to tell whether the cursor moved since it started.
        /// </summary>
        Point mLastMousePos;
        /// <summary>
        /// Each mask pixel covers a 4 x 4 block of image pixels: OnPaint stretches the mask by 4
        /// and the hit test divides image coordinates by it.
        /// </summary>
        const int MASK_SCALE_FACTOR = 4;
        /// <summary>
        /// Highlight mask published by the worker and drawn by OnPaint; null means nothing to
        /// highlight.
        /// </summary>
        Bitmap mHighlightBitmap;
        /// <summary>
        /// Auto-reset, so several hovers before the worker wakes collapse into one rebuild for the
        /// newest position.
        /// </summary>
        AutoResetEvent mRecreateHighlightBitmap = new AutoResetEvent(false);
        string mHighlighString = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonZoomIn;
        private System.Windows.Forms.Button buttonZoomOut;
        private System.Windows.Forms.Button buttonZoomFit;



        /// <summary>
        /// The worker is a background thread, so it does not keep the process alive, and it blocks
        /// on mRecreateHighlightBitmap until the first hover; double buffering avoids flicker from
        /// frequent repaints.
        /// </summary>
        public MuscleViewPane()
        {
            InitializeComponent();
            this.MouseWheel += new MouseEventHandler(MuscleViewPane_MouseWheel);
            DoubleBuffered = true;

            Thread tWorker = new Thread(this.CreateHighlightBitmapWorker);
            tWorker.IsBackground = true;
            tWorker.Priority = ThreadPriority.Lowest;
            tWorker.Start();
            
        }




        /// <summary>
        /// Refits only once the window exists, so the Size set inside InitializeComponent does not
        /// trigger a fit.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (this.IsHandleCreated)
            {
                AdjustZoomFit();
            }
        }

        /// <summary>
        /// Runs forever on the worker thread, and each wake builds one highlight for the position
        /// captured at its start.
        /// </summary>
        void CreateHighlightBitmapWorker()
        {
            while (true)
            {
                mRecreateHighlightBitmap.WaitOne();
                Bitmap mask = null;
                if(SelectedView == MuscleViewSelection.MaleAnterior)
                {
                    mask = global::UIHelpers.Properties.Resources.muscles_male_anterior_mask;
                }
                else if(SelectedView == MuscleViewSelection.MalePosterior)
                {
                    mask = global::UIHelpers.Properties.Resources.muscles_male_posterior_mask;
                }

                bool currentFlipSides;
                // Snapshot of the shared position so the hit test, the fill and the final
                // staleness check all use one point.
                Point currentMouseLocation = mLastMousePos;
                Color? currentHighlightColor = GetMaskColorAtPoint(currentMouseLocation, out currentFlipSides, mask);
                mHighlighString = GetMuscleName(mLastMousePos, mask);



                // The row code reads 4 bytes per pixel, so the mask must be 32 bits per pixel.
                Rectangle rect = new Rectangle(0, 0, mask.Width, mask.Height);
                BitmapData bmpData = mask.LockBits(rect, ImageLockMode.ReadWrite, mask.PixelFormat);
                // Background, white or outside the mask: drop the old highlight and text and
                // repaint so the previous highlight disappears.
                if (currentHighlightColor == null)
                {
                    mask.UnlockBits(bmpData);
                    mask.Dispose();
                    mHighlightBitmap = null;
                    mHighlighString = "";
                    BeginInvoke((MethodInvoker)delegate { Invalidate(true); });
                    continue;
                }
                BucketFill(currentMouseLocation, currentFlipSides, currentHighlightColor, bmpData);
                mask.UnlockBits(bmpData);
                // Publish only if the cursor stayed put; otherwise BucketFill returned early with
                // a half-done mask, and the pending signal makes the next pass start over.
                if (mLastMousePos == currentMouseLocation)
                {
                    mHighlightBitmap = mask;
                    BeginInvoke((MethodInvoker)delegate { Invalidate(true); });
                }
            }
        }
        /// <summary>
        /// Going down from the cursor's mask row, it processes rows until one has no pixel of the
        /// colour, then zeroes that row and every row below; it does the same upward from the row
        /// above. Only the unbroken band of rows holding the colour keeps it. Each row first checks
        /// the shared position and stops once it changed.
        /// </summary>
        void BucketFill(Point currentMouseLocation, bool currentFlipSides,
            Color? currentHighlightColor, BitmapData bmpData)
        {
            // Same mapping as the hit test: cursor Y 250, m_yShift 50, zoom 0.5 gives (250 - 50) /
            // 0.5 / 4 = 100, so the fill starts at mask row 100.
            int yOrigin = (int)((currentMouseLocation.Y - m_yShift ) / m_zoomFact / MASK_SCALE_FACTOR);

            int y = yOrigin;
            while(y < bmpData.Height)
            {
                if (mLastMousePos != currentMouseLocation) return;
                if(ProcessRow(y, currentFlipSides, currentHighlightColor, bmpData) == false)
                {
                    break;
                }
                
                ++y;
            }
            while (y < bmpData.Height)
            {
                if (mLastMousePos != currentMouseLocation) return;
                ClearRow(y, bmpData);
                ++y;
            }
            y = yOrigin-1;
            while (y >= 0)
            {
                if (mLastMousePos != currentMouseLocation) return;
                if (ProcessRow(y, currentFlipSides, currentHighlightColor, bmpData) == false)
                {
                    break;
                }

                --y;
            }
            while (y >= 0)
            {
                if (mLastMousePos != currentMouseLocation) return;

                ClearRow(y, bmpData);
                --y;
            }
        }

        /// <summary>
        /// Zeroes all Stride bytes of row y, padding included, leaving every pixel fully
        /// transparent.
        /// </summary>
        unsafe void ClearRow(int y, BitmapData bmpData)
        {
            IntPtr rowPointer = bmpData.Scan0 + y * bmpData.Stride;
            Marshal.Copy(new byte[bmpData.Stride], 0, rowPointer, bmpData.Stride);
            
        }
        /// <summary>
        /// Recolours one row in place, reading bytes in blue, green, red, alpha order. A visible
        /// pixel whose RGB equals the highlight becomes red with alpha 128, and other visible
        /// pixels get alpha 0. It returns whether any pixel matched.
        /// </summary>
        unsafe bool ProcessRow(int y, bool currentFlipSides, Color? currentHighlightColor, BitmapData bmpData)
        {
            bool didModif = false;
            byte* rowPointer = (byte*)bmpData.Scan0 + y * bmpData.Stride;
            for (int x = 0; x < bmpData.Width; ++x)
            {
                // When flipped, the colour is read from the mirrored column, as the hit test read
                // it, and written at x on the cursor's side; x = 0 maps to Width, past the row,
                // and is skipped.
                int ix = currentFlipSides ? bmpData.Width - x : x;
                if (ix >= bmpData.Width) continue;
                byte blueV = rowPointer[ix * 4];
                byte greenV = rowPointer[(ix) * 4 + 1];
                byte redV = rowPointer[(ix) * 4 + 2];
                byte alphaV = rowPointer[(ix) * 4 + 3];
                if (alphaV != 0)
                {
                    if (currentHighlightColor.HasValue &&
                        currentHighlightColor.Value.R == redV &&
                        currentHighlightColor.Value.G == greenV &&
                         currentHighlightColor.Value.B == blueV)
                    {
                        rowPointer[(currentFlipSides ? bmpData.Width - ix : ix) * 4 + 3] = 128;
                        rowPointer[(currentFlipSides ? bmpData.Width - ix : ix) * 4] = 0;
                         rowPointer[(currentFlipSides ? bmpData.Width - ix : ix) * 4 + 1] = 0;
                          rowPointer[(currentFlipSides ? bmpData.Width - ix : ix) * 4 + 2] = 255;
                        didModif = true;
                    }
                    else
                    {
                        rowPointer[(currentFlipSides ? bmpData.Width - ix : ix) * 4 + 3] = 0;
                    }
                    // The mirrored source pixel is made transparent once it has been read.
                    if (currentFlipSides)
                    {
                        rowPointer[ix * 4 + 3] = 0;
                    }
                }

            }

            return didModif;
        }



        /// <summary>
        /// One standard wheel notch of 120 gives a zoom step of 0.12 about the cursor.
        /// </summary>
        void MuscleViewPane_MouseWheel(object sender, MouseEventArgs e)
        {

            AdjustZoom((float)(e.Delta * 0.001), e.Location);
        }

        /// <summary>
        /// Fits the whole image and centres it horizontally at the top. For example, with a 454 x
        /// 487 control and a 400 x 800 image, zoom = 487 / 800 = 0.609 and m_xShift = 227 * 0.391 =
        /// 88. Adding OnPaint's xOrigin of 27 image pixels puts the left edge near 104 and leaves
        /// about 106 pixels on the right.
        /// </summary>
        void AdjustZoomFit()
        {
            Bitmap b = null;
            if (SelectedView == MuscleViewSelection.MaleAnterior)
            {
                b = global::UIHelpers.Properties.Resources.muscles_male_anterior;
            }
            else if (SelectedView == MuscleViewSelection.MalePosterior)
            {
                b = global::UIHelpers.Properties.Resources.muscles_male_posterior;
            }
            m_zoomFact = Math.Min(Width / (float)b.Width, Height / (float)b.Height);
            m_xShift = ((int)(Width / 2 * (1 - m_zoomFact)));
            m_yShift = 0;
            Invalidate();
        }

        /// <summary>
        /// If the new zoom would fall below 0 or above 3, nothing changes. The shift moves by
        /// center times factor: zooming in by 0.1 about (227, 243) moves the picture 22 left and 24
        /// up.
        /// </summary>
        void AdjustZoom(float factor, Point center)
        {
            if (m_zoomFact + factor < 0) return;
            if (m_zoomFact + factor > 3.0) return;
            m_zoomFact += factor;

            m_xShift -= ((int)(center.X * factor));
            m_yShift -= ((int)(center.Y * factor));
            Invalidate(true);
        }

        /// <summary>
        /// Image pixel p lands at shift + zoom * p, the base image is centred in image space by
        /// xOrigin, and the mask is stretched by 4 over the same rectangle. The transform is reset
        /// so the name is drawn unscaled in a white box centred just above the cursor.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            e.Graphics.TranslateTransform(m_xShift, m_yShift);
            e.Graphics.ScaleTransform(m_zoomFact, m_zoomFact);
            Bitmap b = null;
            if (SelectedView == MuscleViewSelection.MaleAnterior)
            {
                b = global::UIHelpers.Properties.Resources.muscles_male_anterior;
            }
            else if (SelectedView == MuscleViewSelection.MalePosterior)
            {
                b = global::UIHelpers.Properties.Resources.muscles_male_posterior;
            }
            int xOrigin = (this.Width - b.Width) / 2;
            
            e.Graphics.DrawImage(b, xOrigin, 0, b.Width, b.Height);
            if(mHighlightBitmap != null)
                e.Graphics.DrawImage(mHighlightBitmap, xOrigin, 0, mHighlightBitmap.Width * 4, mHighlightBitmap.Height * 4);
            e.Graphics.ResetTransform();

            
            SizeF textSize = e.Graphics.MeasureString(mHighlighString, Font);
            PointF textLocation = new PointF(mLastMousePos.X - textSize.Width / 2, mLastMousePos.Y - textSize.Height);
            e.Graphics.FillRectangle(Brushes.White, new RectangleF(textLocation, textSize));
            e.Graphics.DrawString(mHighlighString, Font, Brushes.Black, textLocation);
        }

        /// <summary>
        /// The view can change while zoom and the current highlight stay as they are until the next
        /// hover.
        /// </summary>
        public MuscleViewSelection SelectedView
        {
            get { return m_selection; }
            set { m_selection = value;
            Invalidate(true);
            }
        }
        /// <summary>
        /// Undoes shift and zoom, divides by 4 and subtracts the mask's centring offset; with Width
        /// 400 and a mask 60 wide that offset is (100 - 60) / 2 = 20, matching OnPaint's 80 image
        /// pixels. Points outside, on row or column 0, or on pure white give null. A point on the
        /// right half is mirrored, so column 45 of 60 reads column 15, and flipSides is set.
        /// </summary>
        Color? GetMaskColorAtPoint(Point inPoint, out bool flipSides, Bitmap b)
        {
            flipSides = false;
            Point actualPoint = new Point((int)((inPoint.X - m_xShift) / m_zoomFact), (int)((inPoint.Y - m_yShift) / m_zoomFact));
            actualPoint = new Point(actualPoint.X / MASK_SCALE_FACTOR, actualPoint.Y / MASK_SCALE_FACTOR);
            if (b == null)
            {
                if (SelectedView == MuscleViewSelection.MaleAnterior)
                {
                    b = global::UIHelpers.Properties.Resources.muscles_male_anterior_mask;
                }
                else if (SelectedView == MuscleViewSelection.MalePosterior)
                {
                    b = global::UIHelpers.Properties.Resources.muscles_male_posterior_mask;
                }
            }
            int xOrigin = (this.Width / MASK_SCALE_FACTOR - b.Width) / 2;
            if (actualPoint.X - xOrigin > 0 && actualPoint.X - xOrigin < b.Width && actualPoint.Y > 0 && actualPoint.Y < b.Height)
            {
                int relevantX = actualPoint.X - xOrigin;
                if (relevantX > b.Width / 2)
                {
                    flipSides = true;
                    relevantX = b.Width - relevantX;
                }
                Color clr = b.GetPixel(relevantX, actualPoint.Y);
                if (clr.R == 255 && clr.G == 255 && clr.B == 255) return null;
                return clr;
            }
            else return null;
        }

        /// <summary>
        /// Column 0 is an #RRGGBB code and column 1 a name whose leading L or R is swapped for
        /// mirrored points; some names appear under more than one colour.
        /// </summary>
        string[,] muscleMapping = {
            {"#3EEA72","R OCCIPITOFRONTALIS"},
{"#AFD0A6","R LEVATOR LABII SUPERIORIS"},
{"#178CF6","R ZYGOMATICUS MINOR"},
{"#91EB59","R TEMPORALIS"},
{"#52EB07","R PROCERUS"},
{"#5454FD","R ZYGOMATICUS MAJOR"},
{"#6AC4A7","R MASSETER"},
{"#ACE38E","R ORBICULARIS ORIS"},
{"#A208D5","R ORBICULARIS OCULI"},
{"#2381E9","R DELTOID"},
{"#94DF8D","R PECTORALIS MAJOR"},
{"#CF7931","R DEPRESSOR ANGULI ORIS"},
{"#0EEF17","R STERNOCLEIDOMASTOID"},
{"#EBAF47","R TRAPEZIUS"},
{"#46BC7A","R RECTUS ABDOMINIS"},		
{"#60E306","L TRAPEZIUS"},
{"#1C5859","L DELTOID"},
{"#967869","L LATISSIMUS DORSI"},
{"#F54948","L THORACOLUMBAR FASCIA"},
{"#19FC67","L GLUTEUS MEDIUS"},
{"#7C8508","L GLUTEUS MAXIMUS"},
{"#C1429A","R BICEPS BRACHII"},
{"#C313B8","R TRICEPS BRACHII"},
{"#CBD142","R BRACHIORADIALIS"},
{"#95B921","R ABDUCTOR POLLICIS BREVIS"},
{"#09D8FD","R FLEXOR POLLICIS BREVIS"},
{"#0BF5E8","R LUMBRICAL"},
{"#0AC1D7","R FIRST DORSAL INTEROSSEOUS"},
{"#AA38B7","R GASTROCNEMIUS"},
{"#A5D5E0","R SOLEUS"},
{"#7E9468","R TIBIALIS ANTERIOR"},
{"#2642C2","R EXTENSOR DIGITORUM LONGUS"},
{"#ACC6DA","R PERONEUS LONGUS"},
{"#E85100","R EXTENSOR HALLUCIS LONGUS"},
{"#9A5704","R TENSOR FASCIAE LATAE"},
{"#7720C9","R SARTORIUS"},
{"#9F0E1C","R RECTUS FEMORIS"},
{"#1C8D36","R VASTUS MEDIALIS"},
{"#82ED4F","R VASTUS LATERALIS"},
{"#EEA45B","R ADDUCTOR LONGUS"},
{"#8C2BDF","R GRACILIS"},
{"#47F551","R PECTINEUS"},
{"#16EA41","R ILIOPSOAS"},
{"#0D4FB9","L GASTROCNEMIUS LATERAL HEAD"},
{"#F979DC","L GASTROCNEMIUS MEDIAL HEAD"},
{"#468716","L BICEPS FEMORIS"},
{"#76D6B2","L SEMITENDINOSUS"},
{"#8C967D","L ADDUCTOR MAGNUS"},
{"#87BC76","R CORRUGATOR SUPERCILII"},
{"#56FDFD","R BUCCINATOR"},
{"#9432B5","R RISORIUS"},
{"#82B597","R DEPRESSOR LABII INFERIORIS"},
{"#81417B","R MENTALIS"},
{"#FF3ACA","R SCALENE"},
{"#020FF0","R STERNOHYOID"},
{"#D840A0","R OMOHYOID"},
{"#63228B","R OMOHYOID"},
{"#90DE24","R EXTERNAL OBLIQUE"},
{"#941CB0","R SERRATUS ANTERIOR"},
{"#7C27C2","R LATISSIMUS DORSI"},
{"#89ACA5","R BRACHIALIS"},
{"#C19F31","R PRONATOR TERES"},
{"#BD28B5","R FLEXOR CARPI RADIALIS"},
{"#D56122","R PALMARIS LONGUS"},
{"#29F51B","R PALMARIS BREVIS"},
{"#79416F","R ABDUCTOR DIGITI MINIMI"},			
{"#720024","L SEMISPINALIS"},
{"#2D155D","L SPLENIUS"},
{"#A22144","L TRAPEZIUS UPPER FIBERS"},
{"#36E2BF","L TRAPEZIUS MIDDLE FIBERS"},
{"#E2934F","L TRAPEZIUS LOWER FIBERS"},
{"#2C23C4","L INFRASPINATIS"},
{"#7F2847","L TERES MAJOR"},
{"#5EA8FF","L TRICEPS BRACHII"},
{"#D35B61","L ANCONEUS"},
{"#B44589","L EXTENSOR DIGITORUM"},
{"#4A56E2","L EXTENSOR CARPI ULNARIS"},
{"#B51DE5","L EXTENSOR CARPI RADIALIS"},
{"#5440C4","L EXTERNAL OBLIQUES"},
{"#FA856F","L VASTUS LATERALIS"},
{"#624B7C","L PLANTARIS"},
{"#4B7925","L SEMIMEMBRANOSUS"},
{"#CDADB9","L SEMIMEMBRANOSUS"}

                                   

        };
        /// <summary>
        /// Scans the table in order and compares ToHtml output ignoring case, so the first matching
        /// row wins. A mirrored point swaps the side letter: the row "R DELTOID" yields "L
        /// DELTOID". Background or an unlisted colour gives "".
        /// </summary>
        public String GetMuscleName(Point point, Bitmap mask)
        {
            bool fliped;
            Color? foundColor = GetMaskColorAtPoint(point, out fliped, mask);
            if (foundColor == null) return "";
            string foundHtmlColor = System.Drawing.ColorTranslator.ToHtml(foundColor.Value);

            for (int i = 0; i <= muscleMapping.GetUpperBound(0); ++i)
            {
                if (muscleMapping[i, 0].Equals(foundHtmlColor, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (fliped && muscleMapping[i, 1][0] == 'L')
                    {
                        return "R" + muscleMapping[i, 1].Substring(1);
                    }
                    else if (fliped && muscleMapping[i,1][0] == 'R')
                    {
                        return "L" + muscleMapping[i, 1].Substring(1);
                    }
                    return muscleMapping[i, 1];
                }
            }
            return "";
        }
        /// <summary>
        /// Hovering with no button records the position and wakes the worker. A left drag pans by
        /// the movement since the last event and updates mLastMousePos so the next delta starts
        /// here, but dragging requests no new highlight.
        /// </summary>
        public void MuscleViewPane_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.None)
            {
                Cursor = Cursors.Arrow;
                mLastMousePos = e.Location;
                mRecreateHighlightBitmap.Set();
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Cursor = Cursors.SizeAll;
                m_xShift += (e.X - mLastMousePos.X);
                m_yShift += (e.Y - mLastMousePos.Y);
                mLastMousePos = e.Location;
                Invalidate(true);

            }
        }

        private void buttonZoomFit_Click(object sender, EventArgs e)
        {
            AdjustZoomFit();
        }

        /// <summary>
        /// Zoom in and out step by a fixed 0.1 about the control centre.
        /// </summary>
        private void buttonZoomIn_Click(object sender, EventArgs e)
        {
            AdjustZoom(0.1f, new Point(Width / 2, Height / 2));
        }

        private void buttonZoomOut_Click(object sender, EventArgs e)
        {
            AdjustZoom(-0.1f, new Point(Width / 2, Height / 2));
        }


        /// <summary>
        /// Also disposes the highlight mask the worker last published.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (mHighlightBitmap != null))
            {
                mHighlightBitmap.Dispose();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The wheel handler is attached in the constructor, not here.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonZoomFit = new System.Windows.Forms.Button();
            this.buttonZoomOut = new System.Windows.Forms.Button();
            this.buttonZoomIn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonZoomFit
            // 
            this.buttonZoomFit.AutoSize = true;
            this.buttonZoomFit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonZoomFit.Image = global::UIHelpers.Properties.Resources.ZoomFit;
            this.buttonZoomFit.Location = new System.Drawing.Point(75, 3);
            this.buttonZoomFit.Name = "buttonZoomFit";
            this.buttonZoomFit.Size = new System.Drawing.Size(30, 30);
            this.buttonZoomFit.TabIndex = 2;
            this.buttonZoomFit.UseVisualStyleBackColor = false;
            this.buttonZoomFit.Click += new System.EventHandler(this.buttonZoomFit_Click);
            // 
            // buttonZoomOut
            // 
            this.buttonZoomOut.AutoSize = true;
            this.buttonZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonZoomOut.Image = global::UIHelpers.Properties.Resources.ZoomOut;
            this.buttonZoomOut.Location = new System.Drawing.Point(39, 3);
            this.buttonZoomOut.Name = "buttonZoomOut";
            this.buttonZoomOut.Size = new System.Drawing.Size(30, 30);
            this.buttonZoomOut.TabIndex = 1;
            this.buttonZoomOut.UseVisualStyleBackColor = false;
            this.buttonZoomOut.Click += new System.EventHandler(this.buttonZoomOut_Click);
            // 
            // buttonZoomIn
            // 
            this.buttonZoomIn.AutoSize = true;
            this.buttonZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonZoomIn.Image = global::UIHelpers.Properties.Resources.ZoomIn;
            this.buttonZoomIn.Location = new System.Drawing.Point(3, 3);
            this.buttonZoomIn.Name = "buttonZoomIn";
            this.buttonZoomIn.Size = new System.Drawing.Size(30, 30);
            this.buttonZoomIn.TabIndex = 0;
            this.buttonZoomIn.UseVisualStyleBackColor = false;
            this.buttonZoomIn.Click += new System.EventHandler(this.buttonZoomIn_Click);
            // 
            // MuscleViewPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.buttonZoomFit);
            this.Controls.Add(this.buttonZoomOut);
            this.Controls.Add(this.buttonZoomIn);
            this.Name = "MuscleViewPane";
            this.Size = new System.Drawing.Size(454, 487);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MuscleViewPane_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    



    }
}

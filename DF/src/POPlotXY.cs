using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Base;
using Utilities;
using DF;
using DF.SignalCache;

namespace DF
{
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    [ToolboxItem(true)]
    public class POPlotXY : PipelineOutputBase, IEMGSnapIn // plain old data PO
    {
        public const string ksPOPlotXY = "POPlotXY";

        private System.ComponentModel.IContainer components = null;

        SnapInDescription mDescription = new SnapInDescription(ksPOPlotXY, "Pipeline Output X-Y plot control");

        public POPlotXY()
        {
            InitializeComponent();

            // A blank 64x64 bitmap is used as the icon.
            mDescription.Icon = new Bitmap(64, 64);
            // The display name set here is overwritten by the BlockName assignment inside
            // InitializeComponent, which runs first.
            BlockName = mDescription.DisplayName;
        }

        #region IEMGSnapIn
        // The SnapIn and various UI display stuff

        // - - Properties - -
        SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }
      
        #endregion IEMGSnapIn

        // - - fork off everything for a new instance - - -
        public override void InitInstance()
        {
            base.InitInstance();
            
            // Add our "outputs" - actually we could leave them out for this type of PO
            POPort aPort = new POPort("X values", EDFChannelDataType.eTimeSeries, 4, 1);
            PortList.Add(aPort);
            // Sensors are mapped to the main port: its first strip gives X, each other strip a Y.
            MainPort = aPort;
            aPort = new POPort("Y values", EDFChannelDataType.eTimeSeries, 4, 1);
            PortList.Add(aPort);
        }

        // The run's (X, Y) points of each Y strip (index 0, the X strip, holds none), the time up to
        // which each strip's data has come, and the time up to which points are made.
        List<PointF>[] mPoints = new List<PointF>[0];
        SampleTime[] mReadyTo;
        SampleTime mPairedTo;

        public override void PrepForRun()
        {
            base.PrepForRun();
            HookInputCDSs();
        }

        public override void FinalInit()
        {
            mPoints = MainPort.Strips.Select(s => new List<PointF>()).ToArray();
            mReadyTo = MainPort.Strips.Select(s => SampleTime.Zero).ToArray();
            mPairedTo = SampleTime.Zero;
        }

        // Each channel's new data is loaded as it comes, which leads on to HandleDataReady.
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);
            foreach (DataUser du in cds.DataUsers)
                du.LoadData(e.mChannel, e.mT1, e.mT2, 1);
        }

        protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
        {
            base.HandleDataReady(e, cds, du);
            DFOutputManager om = DFController.Get().DFOutputManagerBlock;
            int index = MainPort.Strips.IndexOf(om.GetStripForCDS(cds, du));
            if (index < 0 || mPoints.Length < 2)
                return;
            mReadyTo[index] = SampleTime.Max(mReadyTo[index], e.mT2);
            // A point is made for each time that the X strip and every Y strip have data for.
            SampleTime readyTo = mReadyTo.Aggregate(SampleTime.Min);
            for (; mPairedTo < readyTo; mPairedTo += SampleTime.One)
            {
                float x = om.GetChanForStrip(MainPort.Strips[0]).ChannelDataSource.GetValueAt(mPairedTo);
                for (int i = 1; i < mPoints.Length; i++)
                    mPoints[i].Add(new PointF(x, om.GetChanForStrip(MainPort.Strips[i]).ChannelDataSource.GetValueAt(mPairedTo)));
            }
            Invalidate();
        }

        // The points fill the control, from the run's smallest to its largest X and Y.
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            List<PointF> all = mPoints.Skip(1).SelectMany(p => p).ToList();
            if (all.Count < 2)
                return;
            float minX = all.Min(p => p.X), minY = all.Min(p => p.Y);
            float scaleX = (Width - 1) / Math.Max(all.Max(p => p.X) - minX, 1e-6f);
            float scaleY = (Height - 1) / Math.Max(all.Max(p => p.Y) - minY, 1e-6f);
            for (int i = 1; i < mPoints.Length; i++)
                using (Pen pen = new Pen(MainPort.Strips[i].DrawingParameters.FGLineColor))
                    if (mPoints[i].Count > 1)
                        e.Graphics.DrawLines(pen, mPoints[i].Select(p => new PointF((p.X - minX) * scaleX, Height - 1 - (p.Y - minY) * scaleY)).ToArray());
        }

        // - - -
        public override void UnhookFromOutputManager()
        {
            base.UnhookFromOutputManager();
        }
        #region Windows Form Designer generated code"

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        Label label1;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(84, 119);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "X - Y Plot";
            // 
            // POPlotXY
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.BlockName = ksPOPlotXY;
            this.Controls.Add(this.label1);
            this.Name = ksPOPlotXY;
            this.Size = new System.Drawing.Size(452, 279);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    } //POPlotXY
}//namespace

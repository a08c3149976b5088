using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Base;
using Utilities;
using DF;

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
            aPort = new POPort("Y values", EDFChannelDataType.eTimeSeries, 4, 1);
            PortList.Add(aPort);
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

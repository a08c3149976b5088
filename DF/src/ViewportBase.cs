/*
 * A base user control for viewports that holds a PipelineOutputContainerBaseList assigned from
 * outside. It also contains the designer's layout setup and the disposal of its components
 * container.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DF
{
    public class ViewportBase : UserControl
    {
        private PipelineOutputContainerBaseList mPOCList;

        public ViewportBase()
        {
            InitializeComponent();
        }

        public PipelineOutputContainerBaseList POCList
        {
            get { return mPOCList; }
            set { mPOCList = value; }
        }



        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            // Owned components are released only when disposing is true; base disposal runs in
            // both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(8.0F, 16.0F);

            this.AutoScaleDimensions = new System.Drawing.SizeF(96.0F, 96.0F);
            this.Name = "ViewportBase";
            this.Size = new System.Drawing.Size(528, 362);

            this.ResumeLayout(false);
        }

        #endregion
    }
}

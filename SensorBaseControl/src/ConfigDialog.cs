/*
 * Shows a fixed-border dialog that hosts a TrignoConfigControl for one base, built from the given
 * base id, WS instance and show flag, with a Close button that closes it returning
 * DialogResult.OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DF.Trigno;

namespace SensorBaseControl
{
    public class ConfigDialog : Form
    {
        int m_baseId;
        bool m_show;
        WS m_ws;
        private System.ComponentModel.IContainer components;
        private Button CloseButton;
        private TrignoConfigControl trignoConfigControl1;

        public ConfigDialog()
        {
            InitializeComponent();
        }
        public ConfigDialog(int baseId, bool show, WS ws)
        {
            // These fields are set before InitializeComponent, which passes them to the control's
            // constructor.
            m_baseId = baseId;
            m_show = show;
            m_ws = ws;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
      
        private void InitializeComponent()
        {
            this.CloseButton = new System.Windows.Forms.Button();
            this.trignoConfigControl1 = new DF.Trigno.TrignoConfigControl(m_baseId,m_ws,m_show,false);
            this.SuspendLayout();
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CloseButton.Location = new System.Drawing.Point(357, 430);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 0;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // trignoConfigControl1
            // 
            this.trignoConfigControl1.Location = new System.Drawing.Point(12, 12);
            this.trignoConfigControl1.Name = "trignoConfigControl1";
            this.trignoConfigControl1.Size = new System.Drawing.Size(420, 412);
            this.trignoConfigControl1.TabIndex = 1;
            // 
            // ConfigDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(444, 466);
            this.ControlBox = false;
            this.Controls.Add(this.trignoConfigControl1);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ConfigDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Trigno System Configuration";
            this.ResumeLayout(false);

        }
    }
}

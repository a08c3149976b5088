/*
 * A status bar control that shows the latest message with an icon and keeps every message it has
 * shown. AppendMessage may be called from any thread, because it moves itself onto the control's
 * UI thread before it touches the label, the icon or the history. The Log button opens a dialog
 * that lists the whole history, newest first.
 */
namespace Base
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Text;

    public class MessageBar : UserControl
    {
        delegate void AppendMessageCallback(string inString, Image inIcon);

        List<string> mPastMessages;
        public MessageBar()
        {
            InitializeComponent();
            mPastMessages = new List<string>();
        }

        public Control TextControl { get { return barText; } }
        public void AppendMessage(string inString, Image inIcon)
        {
            // Invoke blocks the calling thread until the UI thread has run this same method with
            // the same arguments.
            if (InvokeRequired)
            {
                Invoke(new AppendMessageCallback(AppendMessage), new object[] { inString, inIcon});
                return;
            }

            // A message that arrives after the label is disposed is dropped and is not added to
            // the history either.
            if (barText.IsDisposed) return;
            mPastMessages.Add(inString.Trim());
            barIcon.Image = inIcon;
            barText.Text = inString.Trim();
        }

        private void buttonExpand_Click(object sender, EventArgs e)
        {
            DialogTextBox dlg = new DialogTextBox("Log Viewer");
            StringBuilder sb = new StringBuilder();
            // Walks backwards so that the most recent message becomes the first line.
            for (int i = mPastMessages.Count - 1; i >= 0; i--)
                sb.AppendLine(mPastMessages[i]);
            dlg.DisplayTextBox.Text = sb.ToString();
            dlg.ShowDialog(Sysout.MF);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBar));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.barIcon = new System.Windows.Forms.PictureBox();
            this.barText = new System.Windows.Forms.Label();
            this.buttonExpand = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.barIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.barIcon, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.barText, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonExpand, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(424, 27);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // barIcon
            // 
            this.barIcon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.barIcon.Image = ((System.Drawing.Image)(resources.GetObject("barIcon.Image")));
            this.barIcon.Location = new System.Drawing.Point(3, 3);
            this.barIcon.Name = "barIcon";
            this.barIcon.Size = new System.Drawing.Size(16, 21);
            this.barIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.barIcon.TabIndex = 0;
            this.barIcon.TabStop = false;
            // 
            // barText
            // 
            this.barText.AutoSize = true;
            this.barText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.barText.Location = new System.Drawing.Point(25, 0);
            this.barText.Name = "barText";
            this.barText.Size = new System.Drawing.Size(345, 27);
            this.barText.TabIndex = 1;
            this.barText.Text = "label1";
            this.barText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonExpand
            // 
            this.buttonExpand.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonExpand.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonExpand.Location = new System.Drawing.Point(376, 3);
            this.buttonExpand.Name = "buttonExpand";
            this.buttonExpand.Size = new System.Drawing.Size(45, 21);
            this.buttonExpand.TabIndex = 2;
            this.buttonExpand.Text = "Log...";
            this.buttonExpand.UseVisualStyleBackColor = true;
            this.buttonExpand.Click += new System.EventHandler(this.buttonExpand_Click);
            // 
            // MessageBar
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "MessageBar";
            this.Size = new System.Drawing.Size(424, 27);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.barIcon)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox barIcon;
        private Label barText;
        private Button buttonExpand;

        #endregion
    }
}

namespace DF.Trigno
{
    partial class PairingWait
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Abort = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.labelSensorNumber = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Abort
            // 
            this.Abort.Location = new System.Drawing.Point(64, 76);
            this.Abort.Name = "Abort";
            this.Abort.Size = new System.Drawing.Size(75, 23);
            this.Abort.TabIndex = 0;
            this.Abort.Text = "Abort";
            this.Abort.UseVisualStyleBackColor = true;
            this.Abort.Click += new System.EventHandler(this.Abort_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Waiting for sensor to pair.";
            // 
            // labelSensorNumber
            // 
            this.labelSensorNumber.Location = new System.Drawing.Point(12, 38);
            this.labelSensorNumber.Name = "labelSensorNumber";
            this.labelSensorNumber.Size = new System.Drawing.Size(179, 23);
            this.labelSensorNumber.TabIndex = 2;
            this.labelSensorNumber.Text = "Sensor: 00";
            this.labelSensorNumber.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PairingWait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(203, 110);
            this.ControlBox = false;
            this.Controls.Add(this.labelSensorNumber);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Abort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "PairingWait";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pairing Wait";
            this.Load += new System.EventHandler(this.PairingWait_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button Abort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelSensorNumber;
    }
}

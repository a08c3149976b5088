namespace DF
{
	partial class SynthesizedSensorUI
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.getFilespecButton = new System.Windows.Forms.Button();
			this.filespecLabel = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// getFilespecButton
			// 
			this.getFilespecButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.getFilespecButton.Location = new System.Drawing.Point(19, 31);
			this.getFilespecButton.Name = "getFilespecButton";
			this.getFilespecButton.Size = new System.Drawing.Size(202, 55);
			this.getFilespecButton.TabIndex = 0;
			this.getFilespecButton.Text = "Synthesized waveform file...";
			this.getFilespecButton.UseVisualStyleBackColor = true;
			this.getFilespecButton.Click += new System.EventHandler(this.getFilespecButton_Click);
			// 
			// filespecLabel
			// 
			this.filespecLabel.AutoSize = true;
			this.filespecLabel.Location = new System.Drawing.Point(16, 108);
			this.filespecLabel.Name = "filespecLabel";
			this.filespecLabel.Size = new System.Drawing.Size(104, 17);
			this.filespecLabel.TabIndex = 1;
			this.filespecLabel.Text = "The current file";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.getFilespecButton);
			this.groupBox1.Controls.Add(this.filespecLabel);
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(244, 232);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Specify waveform file";
			// 
			// SynthesizedSensorUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.Controls.Add(this.groupBox1);
			this.Name = "SynthesizedSensorUI";
			this.Size = new System.Drawing.Size(250, 254);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Button getFilespecButton;
		private System.Windows.Forms.Label filespecLabel;
		private System.Windows.Forms.GroupBox groupBox1;
	}
}

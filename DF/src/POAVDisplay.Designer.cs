using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Base;
using DF;

namespace DF
{
	public partial class POAVDisplay
	{
		private System.ComponentModel.IContainer components;
		private SampleValueAxis sampleValueAxis1;
		private Panel videoPanel;
		private Panel bandButtonPanel;
		private SmallButton focusButton;
		private SmallButton maxButton;
		private SmallButton previewAVButton;
		private Panel panel1;

		protected override void Dispose(bool disposing)
		{
			Application.Idle -= new System.EventHandler(Application_Idle);
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.sampleValueAxis1 = new SampleValueAxis();
			this.videoPanel = new System.Windows.Forms.Panel();
			this.bandButtonPanel = new System.Windows.Forms.Panel();
			this.focusButton = new Base.SmallButton();
			this.previewAVButton = new Base.SmallButton();
			this.maxButton = new Base.SmallButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.bandButtonPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// sampleValueAxis1
			//
			this.sampleValueAxis1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Right)));
			this.sampleValueAxis1.Location = new System.Drawing.Point(56, -1);
			this.sampleValueAxis1.Margin = new System.Windows.Forms.Padding(0);
			this.sampleValueAxis1.Name = "sampleValueAxis1";
			this.sampleValueAxis1.NominalSensor = null;
			this.sampleValueAxis1.Size = new System.Drawing.Size(88, 106);
			this.sampleValueAxis1.TabIndex = 1;
			this.sampleValueAxis1.UnitsScale = 1F;
			//
			// videoPanel
			//
			this.videoPanel.Anchor = AnchorStyles.None;
			this.videoPanel.BackColor = System.Drawing.SystemColors.Control;
			this.videoPanel.BackgroundImageLayout = ImageLayout.Stretch;
			this.videoPanel.BorderStyle = BorderStyle.Fixed3D;
			this.videoPanel.Location = new System.Drawing.Point(348, 3);
			this.videoPanel.Name = "videoPanel";
			this.videoPanel.Size = new System.Drawing.Size(312, 207);
			this.videoPanel.TabIndex = 0;
			//
			// bandButtonPanel
			//
			this.bandButtonPanel.BackColor = System.Drawing.Color.DarkGray;
			this.bandButtonPanel.Controls.Add(this.focusButton);
			this.bandButtonPanel.Controls.Add(this.previewAVButton);
			this.bandButtonPanel.Controls.Add(this.maxButton);
			this.bandButtonPanel.Location = new System.Drawing.Point(0, 0);
			this.bandButtonPanel.Name = "bandButtonPanel";
			this.bandButtonPanel.Size = new System.Drawing.Size(114, 19);
			this.bandButtonPanel.TabIndex = 2;
			//
			// focusButton
			//
			this.focusButton.Checked = false;
			this.focusButton.Image = (System.Drawing.Image)DF.Properties.Resources.Focus;
			this.focusButton.Location = new System.Drawing.Point(76, 1);
			this.focusButton.Name = "focusButton";
			this.focusButton.Size = new System.Drawing.Size(17, 17);
			this.focusButton.TabIndex = 5;
			this.focusButton.Text = "Plot focus";
			this.focusButton.UseVisualStyleBackColor = true;
			//
			// previewAVButton
			//
			this.previewAVButton.Checked = false;
			this.previewAVButton.Image = (System.Drawing.Image)DF.Properties.Resources.Preview;
			this.previewAVButton.Location = new System.Drawing.Point(42, 1);
			this.previewAVButton.Name = "previewAVButton";
			this.previewAVButton.Size = new System.Drawing.Size(17, 17);
			this.previewAVButton.TabIndex = 1;
			this.previewAVButton.Text = "Preview Audio/Video";
			this.previewAVButton.UseVisualStyleBackColor = true;
			//
			// maxButton
			//
			this.maxButton.Checked = false;
			this.maxButton.Image = (System.Drawing.Image)DF.Properties.Resources.MaxArrows;
			this.maxButton.Location = new System.Drawing.Point(8, 1);
			this.maxButton.Name = "maxButton";
			this.maxButton.Size = new System.Drawing.Size(17, 17);
			this.maxButton.TabIndex = 0;
			this.maxButton.Text = "Maximize plot band";
			this.maxButton.UseVisualStyleBackColor = false;
			//
			// panel1
			//
			this.panel1.Location = new System.Drawing.Point(13, 36);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(290, 174);
			this.panel1.TabIndex = 3;
			//
			// POAVDisplay
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.bandButtonPanel);
			this.Controls.Add(this.videoPanel);
			this.Name = "POAVDisplay";
			this.Size = new System.Drawing.Size(708, 222);
			this.bandButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}

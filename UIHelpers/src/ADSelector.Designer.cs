namespace UIHelpers
{
    partial class ADSelector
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.twoLineComboBox1 = new UIHelpers.TwoLineComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Image = global::UIHelpers.Properties.Resources.refresh;
            this.button1.Location = new System.Drawing.Point(330, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(32, 32);
            this.button1.TabIndex = 1;
            this.toolTip1.SetToolTip(this.button1, "Refresh all A/D devices");
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // twoLineComboBox1
            // 
            this.twoLineComboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.twoLineComboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.twoLineComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.twoLineComboBox1.FormattingEnabled = true;
            this.twoLineComboBox1.Location = new System.Drawing.Point(3, 3);
            this.twoLineComboBox1.Name = "twoLineComboBox1";
            this.twoLineComboBox1.Size = new System.Drawing.Size(321, 21);
            this.twoLineComboBox1.TabIndex = 0;
            // 
            // ADSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.twoLineComboBox1);
            this.Name = "ADSelector";
            this.Size = new System.Drawing.Size(365, 38);
            this.ResumeLayout(false);
        }

        private TwoLineComboBox twoLineComboBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}

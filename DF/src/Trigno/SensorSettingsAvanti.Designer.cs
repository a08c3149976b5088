namespace DF.Trigno
{
    partial class SensorSettingsAvanti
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pictureBox_SensorTypeImage = new System.Windows.Forms.PictureBox();
            this.lbl_SensorTypeName = new System.Windows.Forms.Label();
            this.lbl_SensorFirmware = new System.Windows.Forms.Label();
            this.lbl_SensorId = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonApplyAndClose = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.lbl_SensorNumber = new System.Windows.Forms.Label();
            this.buttonApplytoAll = new System.Windows.Forms.Button();
            this.configTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SensorTypeImage)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox_SensorTypeImage
            // 
            this.pictureBox_SensorTypeImage.Location = new System.Drawing.Point(16, 12);
            this.pictureBox_SensorTypeImage.Name = "pictureBox_SensorTypeImage";
            this.pictureBox_SensorTypeImage.Size = new System.Drawing.Size(103, 103);
            this.pictureBox_SensorTypeImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_SensorTypeImage.TabIndex = 0;
            this.pictureBox_SensorTypeImage.TabStop = false;
            this.pictureBox_SensorTypeImage.Click += new System.EventHandler(this.pictureBox_SensorTypeImage_Click);
            // 
            // lbl_SensorTypeName
            // 
            this.lbl_SensorTypeName.AutoSize = true;
            this.lbl_SensorTypeName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_SensorTypeName.Location = new System.Drawing.Point(204, 43);
            this.lbl_SensorTypeName.Name = "lbl_SensorTypeName";
            this.lbl_SensorTypeName.Size = new System.Drawing.Size(46, 18);
            this.lbl_SensorTypeName.TabIndex = 1;
            this.lbl_SensorTypeName.Text = "label1";
            // 
            // lbl_SensorFirmware
            // 
            this.lbl_SensorFirmware.AutoSize = true;
            this.lbl_SensorFirmware.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_SensorFirmware.Location = new System.Drawing.Point(244, 97);
            this.lbl_SensorFirmware.Name = "lbl_SensorFirmware";
            this.lbl_SensorFirmware.Size = new System.Drawing.Size(46, 18);
            this.lbl_SensorFirmware.TabIndex = 2;
            this.lbl_SensorFirmware.Text = "label1";
            // 
            // lbl_SensorId
            // 
            this.lbl_SensorId.AutoSize = true;
            this.lbl_SensorId.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_SensorId.Location = new System.Drawing.Point(176, 70);
            this.lbl_SensorId.Name = "lbl_SensorId";
            this.lbl_SensorId.Size = new System.Drawing.Size(46, 18);
            this.lbl_SensorId.TabIndex = 3;
            this.lbl_SensorId.Text = "label1";
            this.lbl_SensorId.Click += new System.EventHandler(this.lbl_SensorId_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(135, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 24);
            this.label1.TabIndex = 4;
            this.label1.Text = "Type:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(135, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 24);
            this.label2.TabIndex = 5;
            this.label2.Text = "ID:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(135, 93);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(103, 24);
            this.label3.TabIndex = 6;
            this.label3.Text = "Firmware:";
            // 
            // buttonApplyAndClose
            // 
            this.buttonApplyAndClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonApplyAndClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonApplyAndClose.Location = new System.Drawing.Point(12, 584);
            this.buttonApplyAndClose.Name = "buttonApplyAndClose";
            this.buttonApplyAndClose.Size = new System.Drawing.Size(107, 23);
            this.buttonApplyAndClose.TabIndex = 9;
            this.buttonApplyAndClose.Text = "Apply and Close";
            this.buttonApplyAndClose.UseVisualStyleBackColor = true;
            this.buttonApplyAndClose.Click += new System.EventHandler(this.buttonApplyAndClose_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(135, 12);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(76, 24);
            this.label7.TabIndex = 12;
            this.label7.Text = "Sensor";
            // 
            // lbl_SensorNumber
            // 
            this.lbl_SensorNumber.AutoSize = true;
            this.lbl_SensorNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_SensorNumber.Location = new System.Drawing.Point(217, 12);
            this.lbl_SensorNumber.Name = "lbl_SensorNumber";
            this.lbl_SensorNumber.Size = new System.Drawing.Size(21, 24);
            this.lbl_SensorNumber.TabIndex = 13;
            this.lbl_SensorNumber.Text = "#";
            // 
            // buttonApplytoAll
            // 
            this.buttonApplytoAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplytoAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonApplytoAll.Location = new System.Drawing.Point(951, 584);
            this.buttonApplytoAll.Name = "buttonApplytoAll";
            this.buttonApplytoAll.Size = new System.Drawing.Size(107, 23);
            this.buttonApplytoAll.TabIndex = 14;
            this.buttonApplytoAll.Text = "Apply to All ";
            this.buttonApplytoAll.UseVisualStyleBackColor = true;
            this.buttonApplytoAll.Visible = false;
            this.buttonApplytoAll.Click += new System.EventHandler(this.buttonApplytoAll_Click);
            // 
            // configTableLayoutPanel
            // 
            this.configTableLayoutPanel.AutoSize = true;
            this.configTableLayoutPanel.ColumnCount = 1;
            this.configTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.configTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.configTableLayoutPanel.Location = new System.Drawing.Point(12, 121);
            this.configTableLayoutPanel.Name = "configTableLayoutPanel";
            this.configTableLayoutPanel.RowCount = 1;
            this.configTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.configTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 368F));
            this.configTableLayoutPanel.Size = new System.Drawing.Size(1045, 457);
            this.configTableLayoutPanel.TabIndex = 15;
            // 
            // SensorSettingsAvanti
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1069, 619);
            this.Controls.Add(this.configTableLayoutPanel);
            this.Controls.Add(this.buttonApplytoAll);
            this.Controls.Add(this.lbl_SensorNumber);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.buttonApplyAndClose);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbl_SensorId);
            this.Controls.Add(this.lbl_SensorFirmware);
            this.Controls.Add(this.lbl_SensorTypeName);
            this.Controls.Add(this.pictureBox_SensorTypeImage);
            this.Name = "SensorSettingsAvanti";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sensor Settings";
            this.TopMost = true;
            this.Deactivate += new System.EventHandler(this.SensorSettings_Deactivate);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SensorSettings_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SensorTypeImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox_SensorTypeImage;
        private System.Windows.Forms.Label lbl_SensorTypeName;
        private System.Windows.Forms.Label lbl_SensorFirmware;
        private System.Windows.Forms.Label lbl_SensorId;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonApplyAndClose;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lbl_SensorNumber;
        private System.Windows.Forms.Button buttonApplytoAll;
        private System.Windows.Forms.TableLayoutPanel configTableLayoutPanel;
    }
}

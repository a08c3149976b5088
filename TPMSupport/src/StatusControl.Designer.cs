namespace TPMSupport
{
    partial class StatusControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Timer timer1;
        private SensorStatus s1;
        private SensorStatus s2;
        private SensorStatus s3;
        private SensorStatus s4;
        private SensorStatus s5;
        private SensorStatus s6;
        private SensorStatus s7;
        private SensorStatus s8;
        private SensorStatus s9;
        private SensorStatus s10;
        private SensorStatus s11;
        private SensorStatus s12;
        private SensorStatus s13;
        private SensorStatus s14;
        private SensorStatus s15;
        private SensorStatus s16;
        private System.Windows.Forms.Button SensorsOff;
        private System.Windows.Forms.Panel panelBaseDivider;
        private System.Windows.Forms.Panel panel1;
        private TPMBatteryControl InternalBattery;
        private TPMBatteryControl ExternalBattery;
        private System.Windows.Forms.PictureBox ChargingState;
        private System.Windows.Forms.PictureBox PowerSource;
        private System.Windows.Forms.PictureBox pictureBoxInternalBattery;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBoxExternalBattery;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusControl));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panelBaseDivider = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ExternalBattery = new TPMBatteryControl();
            this.InternalBattery = new TPMBatteryControl();
            this.pictureBoxExternalBattery = new System.Windows.Forms.PictureBox();
            this.pictureBoxInternalBattery = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.PowerSource = new System.Windows.Forms.PictureBox();
            this.ChargingState = new System.Windows.Forms.PictureBox();
            this.SensorsOff = new System.Windows.Forms.Button();
            this.s16 = new SensorStatus();
            this.s15 = new SensorStatus();
            this.s14 = new SensorStatus();
            this.s13 = new SensorStatus();
            this.s12 = new SensorStatus();
            this.s11 = new SensorStatus();
            this.s10 = new SensorStatus();
            this.s9 = new SensorStatus();
            this.s8 = new SensorStatus();
            this.s7 = new SensorStatus();
            this.s6 = new SensorStatus();
            this.s5 = new SensorStatus();
            this.s4 = new SensorStatus();
            this.s3 = new SensorStatus();
            this.s2 = new SensorStatus();
            this.s1 = new SensorStatus();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExternalBattery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInternalBattery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PowerSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ChargingState)).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panelBaseDivider
            // 
            this.panelBaseDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelBaseDivider.BackColor = System.Drawing.Color.Black;
            this.panelBaseDivider.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelBaseDivider.Location = new System.Drawing.Point(453, 56);
            this.panelBaseDivider.Name = "panelBaseDivider";
            this.panelBaseDivider.Size = new System.Drawing.Size(3, 456);
            this.panelBaseDivider.TabIndex = 18;
            this.panelBaseDivider.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pictureBoxExternalBattery);
            this.panel1.Controls.Add(this.pictureBoxInternalBattery);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.PowerSource);
            this.panel1.Controls.Add(this.ChargingState);
            this.panel1.Controls.Add(this.ExternalBattery);
            this.panel1.Controls.Add(this.InternalBattery);
            this.panel1.Location = new System.Drawing.Point(6, 45);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(443, 40);
            this.panel1.TabIndex = 20;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // ExternalBattery
            // 
            this.ExternalBattery.Location = new System.Drawing.Point(235, 11);
            this.ExternalBattery.Name = "ExternalBattery";
            this.ExternalBattery.Percent = 0;
            this.ExternalBattery.Size = new System.Drawing.Size(48, 18);
            this.ExternalBattery.TabIndex = 1;
            // 
            // InternalBattery
            // 
            this.InternalBattery.Location = new System.Drawing.Point(77, 11);
            this.InternalBattery.Name = "InternalBattery";
            this.InternalBattery.Percent = 0;
            this.InternalBattery.Size = new System.Drawing.Size(48, 18);
            this.InternalBattery.TabIndex = 0;
            // 
            // pictureBoxExternalBattery
            // 
            this.pictureBoxExternalBattery.Image = global::TPMSupport.Properties.Resources.battery_ex;
            this.pictureBoxExternalBattery.Location = new System.Drawing.Point(198, 3);
            this.pictureBoxExternalBattery.Name = "pictureBoxExternalBattery";
            this.pictureBoxExternalBattery.Size = new System.Drawing.Size(31, 34);
            this.pictureBoxExternalBattery.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxExternalBattery.TabIndex = 6;
            this.pictureBoxExternalBattery.TabStop = false;
            // 
            // pictureBoxInternalBattery
            // 
            this.pictureBoxInternalBattery.Image = global::TPMSupport.Properties.Resources.battery;
            this.pictureBoxInternalBattery.Location = new System.Drawing.Point(40, 3);
            this.pictureBoxInternalBattery.Name = "pictureBoxInternalBattery";
            this.pictureBoxInternalBattery.Size = new System.Drawing.Size(31, 34);
            this.pictureBoxInternalBattery.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxInternalBattery.TabIndex = 5;
            this.pictureBoxInternalBattery.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::TPMSupport.Properties.Resources.tpm_mainunit;
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(31, 34);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // PowerSource
            // 
            this.PowerSource.Image = global::TPMSupport.Properties.Resources.charge_source_usb;
            this.PowerSource.Location = new System.Drawing.Point(149, 7);
            this.PowerSource.Name = "PowerSource";
            this.PowerSource.Size = new System.Drawing.Size(15, 25);
            this.PowerSource.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PowerSource.TabIndex = 3;
            this.PowerSource.TabStop = false;
            // 
            // ChargingState
            // 
            this.ChargingState.Image = global::TPMSupport.Properties.Resources.charge;
            this.ChargingState.Location = new System.Drawing.Point(131, 11);
            this.ChargingState.Name = "ChargingState";
            this.ChargingState.Size = new System.Drawing.Size(18, 18);
            this.ChargingState.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ChargingState.TabIndex = 2;
            this.ChargingState.TabStop = false;
            // 
            // SensorsOff
            // 
            this.SensorsOff.Image = global::TPMSupport.Properties.Resources.turnoff;
            this.SensorsOff.Location = new System.Drawing.Point(342, 3);
            this.SensorsOff.Name = "SensorsOff";
            this.SensorsOff.Size = new System.Drawing.Size(107, 36);
            this.SensorsOff.TabIndex = 17;
            this.SensorsOff.Text = "Sensors Off";
            this.SensorsOff.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.SensorsOff.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.SensorsOff.UseVisualStyleBackColor = true;
            this.SensorsOff.Click += new System.EventHandler(this.SensorsOff_Click);
            // 
            // s16
            // 
            this.s16.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s16.BackgroundImage")));
            this.s16.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s16.BattBar = 4;
            this.s16.LedColor = 1;
            this.s16.Location = new System.Drawing.Point(345, 346);
            this.s16.Name = "s16";
            this.s16.SensorNumber = 16;
            this.s16.SensorType = -1;
            this.s16.SignalBar = 4;
            this.s16.Size = new System.Drawing.Size(107, 79);
            this.s16.TabIndex = 15;
            // 
            // s15
            // 
            this.s15.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s15.BackgroundImage")));
            this.s15.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s15.BattBar = 4;
            this.s15.LedColor = 1;
            this.s15.Location = new System.Drawing.Point(232, 346);
            this.s15.Name = "s15";
            this.s15.SensorNumber = 15;
            this.s15.SensorType = -1;
            this.s15.SignalBar = 4;
            this.s15.Size = new System.Drawing.Size(107, 79);
            this.s15.TabIndex = 14;
            // 
            // s14
            // 
            this.s14.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s14.BackgroundImage")));
            this.s14.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s14.BattBar = 4;
            this.s14.LedColor = 1;
            this.s14.Location = new System.Drawing.Point(119, 346);
            this.s14.Name = "s14";
            this.s14.SensorNumber = 14;
            this.s14.SensorType = -1;
            this.s14.SignalBar = 4;
            this.s14.Size = new System.Drawing.Size(107, 79);
            this.s14.TabIndex = 13;
            // 
            // s13
            // 
            this.s13.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s13.BackgroundImage")));
            this.s13.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s13.BattBar = 4;
            this.s13.LedColor = 1;
            this.s13.Location = new System.Drawing.Point(6, 346);
            this.s13.Name = "s13";
            this.s13.SensorNumber = 13;
            this.s13.SensorType = -1;
            this.s13.SignalBar = 4;
            this.s13.Size = new System.Drawing.Size(107, 79);
            this.s13.TabIndex = 12;
            // 
            // s12
            // 
            this.s12.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s12.BackgroundImage")));
            this.s12.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s12.BattBar = 4;
            this.s12.LedColor = 1;
            this.s12.Location = new System.Drawing.Point(345, 261);
            this.s12.Name = "s12";
            this.s12.SensorNumber = 12;
            this.s12.SensorType = -1;
            this.s12.SignalBar = 4;
            this.s12.Size = new System.Drawing.Size(107, 79);
            this.s12.TabIndex = 11;
            // 
            // s11
            // 
            this.s11.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s11.BackgroundImage")));
            this.s11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s11.BattBar = 4;
            this.s11.LedColor = 1;
            this.s11.Location = new System.Drawing.Point(232, 261);
            this.s11.Name = "s11";
            this.s11.SensorNumber = 11;
            this.s11.SensorType = -1;
            this.s11.SignalBar = 4;
            this.s11.Size = new System.Drawing.Size(107, 79);
            this.s11.TabIndex = 10;
            // 
            // s10
            // 
            this.s10.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s10.BackgroundImage")));
            this.s10.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s10.BattBar = 4;
            this.s10.LedColor = 1;
            this.s10.Location = new System.Drawing.Point(119, 261);
            this.s10.Name = "s10";
            this.s10.SensorNumber = 10;
            this.s10.SensorType = -1;
            this.s10.SignalBar = 4;
            this.s10.Size = new System.Drawing.Size(107, 79);
            this.s10.TabIndex = 9;
            // 
            // s9
            // 
            this.s9.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s9.BackgroundImage")));
            this.s9.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s9.BattBar = 4;
            this.s9.LedColor = 1;
            this.s9.Location = new System.Drawing.Point(6, 261);
            this.s9.Name = "s9";
            this.s9.SensorNumber = 9;
            this.s9.SensorType = -1;
            this.s9.SignalBar = 4;
            this.s9.Size = new System.Drawing.Size(107, 79);
            this.s9.TabIndex = 8;
            // 
            // s8
            // 
            this.s8.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s8.BackgroundImage")));
            this.s8.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s8.BattBar = 4;
            this.s8.LedColor = 1;
            this.s8.Location = new System.Drawing.Point(345, 176);
            this.s8.Name = "s8";
            this.s8.SensorNumber = 8;
            this.s8.SensorType = -1;
            this.s8.SignalBar = 4;
            this.s8.Size = new System.Drawing.Size(107, 79);
            this.s8.TabIndex = 7;
            // 
            // s7
            // 
            this.s7.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s7.BackgroundImage")));
            this.s7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s7.BattBar = 4;
            this.s7.LedColor = 1;
            this.s7.Location = new System.Drawing.Point(232, 176);
            this.s7.Name = "s7";
            this.s7.SensorNumber = 7;
            this.s7.SensorType = -1;
            this.s7.SignalBar = 4;
            this.s7.Size = new System.Drawing.Size(107, 79);
            this.s7.TabIndex = 6;
            // 
            // s6
            // 
            this.s6.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s6.BackgroundImage")));
            this.s6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s6.BattBar = 4;
            this.s6.LedColor = 1;
            this.s6.Location = new System.Drawing.Point(119, 176);
            this.s6.Name = "s6";
            this.s6.SensorNumber = 6;
            this.s6.SensorType = -1;
            this.s6.SignalBar = 4;
            this.s6.Size = new System.Drawing.Size(107, 79);
            this.s6.TabIndex = 5;
            // 
            // s5
            // 
            this.s5.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s5.BackgroundImage")));
            this.s5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s5.BattBar = 4;
            this.s5.LedColor = 1;
            this.s5.Location = new System.Drawing.Point(6, 176);
            this.s5.Name = "s5";
            this.s5.SensorNumber = 5;
            this.s5.SensorType = -1;
            this.s5.SignalBar = 4;
            this.s5.Size = new System.Drawing.Size(107, 79);
            this.s5.TabIndex = 4;
            // 
            // s4
            // 
            this.s4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s4.BackgroundImage")));
            this.s4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s4.BattBar = 4;
            this.s4.LedColor = 1;
            this.s4.Location = new System.Drawing.Point(345, 91);
            this.s4.Name = "s4";
            this.s4.SensorNumber = 4;
            this.s4.SensorType = -1;
            this.s4.SignalBar = 4;
            this.s4.Size = new System.Drawing.Size(107, 79);
            this.s4.TabIndex = 3;
            // 
            // s3
            // 
            this.s3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s3.BackgroundImage")));
            this.s3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s3.BattBar = 4;
            this.s3.LedColor = 1;
            this.s3.Location = new System.Drawing.Point(232, 91);
            this.s3.Name = "s3";
            this.s3.SensorNumber = 3;
            this.s3.SensorType = -1;
            this.s3.SignalBar = 4;
            this.s3.Size = new System.Drawing.Size(107, 79);
            this.s3.TabIndex = 2;
            // 
            // s2
            // 
            this.s2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s2.BackgroundImage")));
            this.s2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s2.BattBar = 4;
            this.s2.LedColor = 1;
            this.s2.Location = new System.Drawing.Point(119, 91);
            this.s2.Name = "s2";
            this.s2.SensorNumber = 2;
            this.s2.SensorType = -1;
            this.s2.SignalBar = 4;
            this.s2.Size = new System.Drawing.Size(107, 79);
            this.s2.TabIndex = 1;
            // 
            // s1
            // 
            this.s1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s1.BackgroundImage")));
            this.s1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s1.BattBar = 4;
            this.s1.LedColor = 1;
            this.s1.Location = new System.Drawing.Point(6, 91);
            this.s1.Name = "s1";
            this.s1.SensorNumber = 1;
            this.s1.SensorType = -1;
            this.s1.SignalBar = 4;
            this.s1.Size = new System.Drawing.Size(107, 79);
            this.s1.TabIndex = 0;
            // 
            // StatusControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panelBaseDivider);
            this.Controls.Add(this.SensorsOff);
            this.Controls.Add(this.s16);
            this.Controls.Add(this.s15);
            this.Controls.Add(this.s14);
            this.Controls.Add(this.s13);
            this.Controls.Add(this.s12);
            this.Controls.Add(this.s11);
            this.Controls.Add(this.s10);
            this.Controls.Add(this.s9);
            this.Controls.Add(this.s8);
            this.Controls.Add(this.s7);
            this.Controls.Add(this.s6);
            this.Controls.Add(this.s5);
            this.Controls.Add(this.s4);
            this.Controls.Add(this.s3);
            this.Controls.Add(this.s2);
            this.Controls.Add(this.s1);
            this.Name = "StatusControl";
            this.Size = new System.Drawing.Size(453, 515);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExternalBattery)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInternalBattery)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PowerSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ChargingState)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

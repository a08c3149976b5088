namespace TPMSupport
{
    partial class ConfigCheck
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
            this.continueButton = new System.Windows.Forms.Button();
            this.cancelTest = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.sensorConnectControl16 = new SensorConnectControl();
            this.sensorConnectControl12 = new SensorConnectControl();
            this.sensorConnectControl8 = new SensorConnectControl();
            this.sensorConnectControl4 = new SensorConnectControl();
            this.sensorConnectControl15 = new SensorConnectControl();
            this.sensorConnectControl11 = new SensorConnectControl();
            this.sensorConnectControl7 = new SensorConnectControl();
            this.sensorConnectControl3 = new SensorConnectControl();
            this.sensorConnectControl14 = new SensorConnectControl();
            this.sensorConnectControl13 = new SensorConnectControl();
            this.sensorConnectControl10 = new SensorConnectControl();
            this.sensorConnectControl9 = new SensorConnectControl();
            this.sensorConnectControl6 = new SensorConnectControl();
            this.sensorConnectControl5 = new SensorConnectControl();
            this.sensorConnectControl2 = new SensorConnectControl();
            this.sensorConnectControl1 = new SensorConnectControl();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // continueButton
            // 
            this.continueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.continueButton.Location = new System.Drawing.Point(13, 264);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(105, 23);
            this.continueButton.TabIndex = 4;
            this.continueButton.Text = "Continue Anyway";
            this.continueButton.UseVisualStyleBackColor = true;
            // 
            // cancelTest
            // 
            this.cancelTest.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelTest.Location = new System.Drawing.Point(140, 264);
            this.cancelTest.Name = "cancelTest";
            this.cancelTest.Size = new System.Drawing.Size(75, 23);
            this.cancelTest.TabIndex = 5;
            this.cancelTest.Text = "Cancel Test";
            this.cancelTest.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(289, 39);
            this.label1.TabIndex = 6;
            this.label1.Text = "The sensors with an orange indicator are off or out of range.\r\n\r\nPlease make sure they are powered on.";
            // 
            // sensorConnectControl16
            // 
            this.sensorConnectControl16.DisplayState = 0;
            this.sensorConnectControl16.Location = new System.Drawing.Point(271, 212);
            this.sensorConnectControl16.Name = "sensorConnectControl16";
            this.sensorConnectControl16.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl16.TabIndex = 7;
            this.sensorConnectControl16.Tag = "16";
            // 
            // sensorConnectControl12
            // 
            this.sensorConnectControl12.DisplayState = 0;
            this.sensorConnectControl12.Location = new System.Drawing.Point(184, 212);
            this.sensorConnectControl12.Name = "sensorConnectControl12";
            this.sensorConnectControl12.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl12.TabIndex = 7;
            this.sensorConnectControl12.Tag = "12";
            // 
            // sensorConnectControl8
            // 
            this.sensorConnectControl8.DisplayState = 0;
            this.sensorConnectControl8.Location = new System.Drawing.Point(98, 212);
            this.sensorConnectControl8.Name = "sensorConnectControl8";
            this.sensorConnectControl8.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl8.TabIndex = 7;
            this.sensorConnectControl8.Tag = "8";
            // 
            // sensorConnectControl4
            // 
            this.sensorConnectControl4.DisplayState = 0;
            this.sensorConnectControl4.Location = new System.Drawing.Point(12, 212);
            this.sensorConnectControl4.Name = "sensorConnectControl4";
            this.sensorConnectControl4.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl4.TabIndex = 7;
            this.sensorConnectControl4.Tag = "4";
            // 
            // sensorConnectControl15
            // 
            this.sensorConnectControl15.DisplayState = 0;
            this.sensorConnectControl15.Location = new System.Drawing.Point(271, 184);
            this.sensorConnectControl15.Name = "sensorConnectControl15";
            this.sensorConnectControl15.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl15.TabIndex = 7;
            this.sensorConnectControl15.Tag = "15";
            // 
            // sensorConnectControl11
            // 
            this.sensorConnectControl11.DisplayState = 0;
            this.sensorConnectControl11.Location = new System.Drawing.Point(184, 184);
            this.sensorConnectControl11.Name = "sensorConnectControl11";
            this.sensorConnectControl11.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl11.TabIndex = 7;
            this.sensorConnectControl11.Tag = "11";
            // 
            // sensorConnectControl7
            // 
            this.sensorConnectControl7.DisplayState = 0;
            this.sensorConnectControl7.Location = new System.Drawing.Point(98, 184);
            this.sensorConnectControl7.Name = "sensorConnectControl7";
            this.sensorConnectControl7.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl7.TabIndex = 7;
            this.sensorConnectControl7.Tag = "7";
            // 
            // sensorConnectControl3
            // 
            this.sensorConnectControl3.DisplayState = 0;
            this.sensorConnectControl3.Location = new System.Drawing.Point(12, 184);
            this.sensorConnectControl3.Name = "sensorConnectControl3";
            this.sensorConnectControl3.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl3.TabIndex = 7;
            this.sensorConnectControl3.Tag = "3";
            // 
            // sensorConnectControl14
            // 
            this.sensorConnectControl14.DisplayState = 0;
            this.sensorConnectControl14.Location = new System.Drawing.Point(271, 156);
            this.sensorConnectControl14.Name = "sensorConnectControl14";
            this.sensorConnectControl14.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl14.TabIndex = 7;
            this.sensorConnectControl14.Tag = "14";
            // 
            // sensorConnectControl13
            // 
            this.sensorConnectControl13.DisplayState = 0;
            this.sensorConnectControl13.Location = new System.Drawing.Point(271, 128);
            this.sensorConnectControl13.Name = "sensorConnectControl13";
            this.sensorConnectControl13.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl13.TabIndex = 7;
            this.sensorConnectControl13.Tag = "13";
            // 
            // sensorConnectControl10
            // 
            this.sensorConnectControl10.DisplayState = 0;
            this.sensorConnectControl10.Location = new System.Drawing.Point(184, 156);
            this.sensorConnectControl10.Name = "sensorConnectControl10";
            this.sensorConnectControl10.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl10.TabIndex = 7;
            this.sensorConnectControl10.Tag = "10";
            // 
            // sensorConnectControl9
            // 
            this.sensorConnectControl9.DisplayState = 0;
            this.sensorConnectControl9.Location = new System.Drawing.Point(184, 128);
            this.sensorConnectControl9.Name = "sensorConnectControl9";
            this.sensorConnectControl9.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl9.TabIndex = 7;
            this.sensorConnectControl9.Tag = "9";
            // 
            // sensorConnectControl6
            // 
            this.sensorConnectControl6.DisplayState = 0;
            this.sensorConnectControl6.Location = new System.Drawing.Point(98, 156);
            this.sensorConnectControl6.Name = "sensorConnectControl6";
            this.sensorConnectControl6.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl6.TabIndex = 7;
            this.sensorConnectControl6.Tag = "6";
            // 
            // sensorConnectControl5
            // 
            this.sensorConnectControl5.DisplayState = 0;
            this.sensorConnectControl5.Location = new System.Drawing.Point(98, 128);
            this.sensorConnectControl5.Name = "sensorConnectControl5";
            this.sensorConnectControl5.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl5.TabIndex = 7;
            this.sensorConnectControl5.Tag = "5";
            // 
            // sensorConnectControl2
            // 
            this.sensorConnectControl2.DisplayState = 0;
            this.sensorConnectControl2.Location = new System.Drawing.Point(12, 156);
            this.sensorConnectControl2.Name = "sensorConnectControl2";
            this.sensorConnectControl2.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl2.TabIndex = 7;
            this.sensorConnectControl2.Tag = "2";
            // 
            // sensorConnectControl1
            // 
            this.sensorConnectControl1.DisplayState = 0;
            this.sensorConnectControl1.Location = new System.Drawing.Point(12, 128);
            this.sensorConnectControl1.Name = "sensorConnectControl1";
            this.sensorConnectControl1.Size = new System.Drawing.Size(80, 20);
            this.sensorConnectControl1.TabIndex = 7;
            this.sensorConnectControl1.Tag = "1";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Image = global::TPMSupport.Properties.Resources.sensor_out_of_range;
            this.label2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(339, 54);
            this.label2.TabIndex = 3;
            this.label2.Text = "Checking for Required Sensors";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ConfigCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(371, 310);
            this.ControlBox = false;
            this.Controls.Add(this.sensorConnectControl16);
            this.Controls.Add(this.sensorConnectControl12);
            this.Controls.Add(this.sensorConnectControl8);
            this.Controls.Add(this.sensorConnectControl4);
            this.Controls.Add(this.sensorConnectControl15);
            this.Controls.Add(this.sensorConnectControl11);
            this.Controls.Add(this.sensorConnectControl7);
            this.Controls.Add(this.sensorConnectControl3);
            this.Controls.Add(this.sensorConnectControl14);
            this.Controls.Add(this.sensorConnectControl13);
            this.Controls.Add(this.sensorConnectControl10);
            this.Controls.Add(this.sensorConnectControl9);
            this.Controls.Add(this.sensorConnectControl6);
            this.Controls.Add(this.sensorConnectControl5);
            this.Controls.Add(this.sensorConnectControl2);
            this.Controls.Add(this.sensorConnectControl1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelTest);
            this.Controls.Add(this.continueButton);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ConfigCheck";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuration Check";
            this.Shown += new System.EventHandler(this.ConfigCheck_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button continueButton;
        private System.Windows.Forms.Button cancelTest;
        private System.Windows.Forms.Label label1;
        private SensorConnectControl sensorConnectControl1;
        private SensorConnectControl sensorConnectControl2;
        private SensorConnectControl sensorConnectControl3;
        private SensorConnectControl sensorConnectControl4;
        private SensorConnectControl sensorConnectControl5;
        private SensorConnectControl sensorConnectControl6;
        private SensorConnectControl sensorConnectControl7;
        private SensorConnectControl sensorConnectControl8;
        private SensorConnectControl sensorConnectControl9;
        private SensorConnectControl sensorConnectControl10;
        private SensorConnectControl sensorConnectControl11;
        private SensorConnectControl sensorConnectControl12;
        private SensorConnectControl sensorConnectControl13;
        private SensorConnectControl sensorConnectControl14;
        private SensorConnectControl sensorConnectControl15;
        private SensorConnectControl sensorConnectControl16;
        private System.Windows.Forms.Timer timer1;
    }
}

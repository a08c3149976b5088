namespace DF.Trigno
{
    partial class SensorStatus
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pairButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonSensorSettings = new System.Windows.Forms.Button();
            this.toolTipSensorInfo = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // pairButton
            // 
            this.pairButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pairButton.Image = global::DF.Properties.Resources.pair;
            this.pairButton.Location = new System.Drawing.Point(60, 53);
            this.pairButton.Margin = new System.Windows.Forms.Padding(0);
            this.pairButton.Name = "pairButton";
            this.pairButton.Size = new System.Drawing.Size(35, 20);
            this.pairButton.TabIndex = 0;
            this.toolTip1.SetToolTip(this.pairButton, "Associate a sensor with the base");
            this.pairButton.UseVisualStyleBackColor = true;
            this.pairButton.Click += new System.EventHandler(this.pairButton_Click);
            // 
            // buttonSensorSettings
            // 
            this.buttonSensorSettings.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonSensorSettings.Image = global::DF.Properties.Resources.sensorSettings;
            this.buttonSensorSettings.Location = new System.Drawing.Point(34, 53);
            this.buttonSensorSettings.Margin = new System.Windows.Forms.Padding(0);
            this.buttonSensorSettings.Name = "buttonSensorSettings";
            this.buttonSensorSettings.Size = new System.Drawing.Size(21, 20);
            this.buttonSensorSettings.TabIndex = 1;
            this.toolTip1.SetToolTip(this.buttonSensorSettings, "Change the sensor mode");
            this.buttonSensorSettings.UseVisualStyleBackColor = true;
            this.buttonSensorSettings.Click += new System.EventHandler(this.buttonSensorSettings_Click);
            // 
            // toolTipSensorInfo
            // 
            this.toolTipSensorInfo.AutomaticDelay = 200;
            this.toolTipSensorInfo.ShowAlways = true;
            this.toolTipSensorInfo.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipSensorInfo.ToolTipTitle = "Sensor Information";
            // 
            // SensorStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BackgroundImage = global::DF.Properties.Resources.sensor;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Controls.Add(this.buttonSensorSettings);
            this.Controls.Add(this.pairButton);
            this.DoubleBuffered = true;
            this.Name = "SensorStatus";
            this.Size = new System.Drawing.Size(107, 79);
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.Button pairButton;

        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolTip toolTipSensorInfo;
        private System.Windows.Forms.Button buttonSensorSettings;
    }
}

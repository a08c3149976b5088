namespace RenveVo
{
    partial class Form1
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
            this.labelInput = new System.Windows.Forms.Label();
            this.textBoxInput = new System.Windows.Forms.TextBox();
            this.buttonFile = new System.Windows.Forms.Button();
            this.buttonFolder = new System.Windows.Forms.Button();
            this.labelFormat = new System.Windows.Forms.Label();
            this.comboBoxFormat = new System.Windows.Forms.ComboBox();
            this.checkBoxRecurse = new System.Windows.Forms.CheckBox();
            this.checkBoxHeader = new System.Windows.Forms.CheckBox();
            this.checkBoxUpSample = new System.Windows.Forms.CheckBox();
            this.labelMatPath = new System.Windows.Forms.Label();
            this.textBoxMatPath = new System.Windows.Forms.TextBox();
            this.buttonConvert = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.listBoxStatus = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // labelInput
            // 
            this.labelInput.AutoSize = true;
            this.labelInput.Location = new System.Drawing.Point(12, 15);
            this.labelInput.Name = "labelInput";
            this.labelInput.Size = new System.Drawing.Size(97, 13);
            this.labelInput.Text = "Input file or folder:";
            // 
            // textBoxInput
            // 
            this.textBoxInput.Location = new System.Drawing.Point(120, 12);
            this.textBoxInput.Name = "textBoxInput";
            this.textBoxInput.Size = new System.Drawing.Size(300, 20);
            this.textBoxInput.TabIndex = 0;
            // 
            // buttonFile
            // 
            this.buttonFile.Location = new System.Drawing.Point(426, 10);
            this.buttonFile.Name = "buttonFile";
            this.buttonFile.Size = new System.Drawing.Size(60, 23);
            this.buttonFile.TabIndex = 1;
            this.buttonFile.Text = "File...";
            this.buttonFile.Click += new System.EventHandler(this.buttonFile_Click);
            // 
            // buttonFolder
            // 
            this.buttonFolder.Location = new System.Drawing.Point(492, 10);
            this.buttonFolder.Name = "buttonFolder";
            this.buttonFolder.Size = new System.Drawing.Size(60, 23);
            this.buttonFolder.TabIndex = 2;
            this.buttonFolder.Text = "Folder...";
            this.buttonFolder.Click += new System.EventHandler(this.buttonFolder_Click);
            // 
            // labelFormat
            // 
            this.labelFormat.AutoSize = true;
            this.labelFormat.Location = new System.Drawing.Point(12, 45);
            this.labelFormat.Name = "labelFormat";
            this.labelFormat.Size = new System.Drawing.Size(74, 13);
            this.labelFormat.Text = "Output format:";
            // 
            // comboBoxFormat
            // 
            this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormat.Location = new System.Drawing.Point(120, 42);
            this.comboBoxFormat.Name = "comboBoxFormat";
            this.comboBoxFormat.Size = new System.Drawing.Size(100, 21);
            this.comboBoxFormat.TabIndex = 3;
            // 
            // checkBoxRecurse
            // 
            this.checkBoxRecurse.AutoSize = true;
            this.checkBoxRecurse.Location = new System.Drawing.Point(120, 72);
            this.checkBoxRecurse.Name = "checkBoxRecurse";
            this.checkBoxRecurse.Size = new System.Drawing.Size(115, 17);
            this.checkBoxRecurse.TabIndex = 4;
            this.checkBoxRecurse.Text = "Include subfolders";
            // 
            // checkBoxHeader
            // 
            this.checkBoxHeader.AutoSize = true;
            this.checkBoxHeader.Location = new System.Drawing.Point(250, 72);
            this.checkBoxHeader.Name = "checkBoxHeader";
            this.checkBoxHeader.Size = new System.Drawing.Size(125, 17);
            this.checkBoxHeader.TabIndex = 5;
            this.checkBoxHeader.Text = "Write channel header";
            // 
            // checkBoxUpSample
            // 
            this.checkBoxUpSample.AutoSize = true;
            this.checkBoxUpSample.Location = new System.Drawing.Point(400, 72);
            this.checkBoxUpSample.Name = "checkBoxUpSample";
            this.checkBoxUpSample.Size = new System.Drawing.Size(110, 17);
            this.checkBoxUpSample.TabIndex = 6;
            this.checkBoxUpSample.Text = "Upsample (C3D)";
            // 
            // labelMatPath
            // 
            this.labelMatPath.AutoSize = true;
            this.labelMatPath.Location = new System.Drawing.Point(12, 101);
            this.labelMatPath.Name = "labelMatPath";
            this.labelMatPath.Size = new System.Drawing.Size(82, 13);
            this.labelMatPath.Text = "MATLAB folder:";
            // 
            // textBoxMatPath
            // 
            this.textBoxMatPath.Location = new System.Drawing.Point(120, 98);
            this.textBoxMatPath.Name = "textBoxMatPath";
            this.textBoxMatPath.Size = new System.Drawing.Size(432, 20);
            this.textBoxMatPath.TabIndex = 7;
            // 
            // buttonConvert
            // 
            this.buttonConvert.Location = new System.Drawing.Point(120, 128);
            this.buttonConvert.Name = "buttonConvert";
            this.buttonConvert.Size = new System.Drawing.Size(100, 25);
            this.buttonConvert.TabIndex = 8;
            this.buttonConvert.Text = "Convert";
            this.buttonConvert.Click += new System.EventHandler(this.buttonConvert_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(230, 130);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(322, 21);
            // 
            // listBoxStatus
            // 
            this.listBoxStatus.HorizontalScrollbar = true;
            this.listBoxStatus.Location = new System.Drawing.Point(12, 163);
            this.listBoxStatus.Name = "listBoxStatus";
            this.listBoxStatus.Size = new System.Drawing.Size(540, 160);
            this.listBoxStatus.TabIndex = 9;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(564, 335);
            this.Controls.Add(this.labelInput);
            this.Controls.Add(this.textBoxInput);
            this.Controls.Add(this.buttonFile);
            this.Controls.Add(this.buttonFolder);
            this.Controls.Add(this.labelFormat);
            this.Controls.Add(this.comboBoxFormat);
            this.Controls.Add(this.checkBoxRecurse);
            this.Controls.Add(this.checkBoxHeader);
            this.Controls.Add(this.checkBoxUpSample);
            this.Controls.Add(this.labelMatPath);
            this.Controls.Add(this.textBoxMatPath);
            this.Controls.Add(this.buttonConvert);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.listBoxStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "File Converter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelInput;
        private System.Windows.Forms.TextBox textBoxInput;
        private System.Windows.Forms.Button buttonFile;
        private System.Windows.Forms.Button buttonFolder;
        private System.Windows.Forms.Label labelFormat;
        private System.Windows.Forms.ComboBox comboBoxFormat;
        private System.Windows.Forms.CheckBox checkBoxRecurse;
        private System.Windows.Forms.CheckBox checkBoxHeader;
        private System.Windows.Forms.CheckBox checkBoxUpSample;
        private System.Windows.Forms.Label labelMatPath;
        private System.Windows.Forms.TextBox textBoxMatPath;
        private System.Windows.Forms.Button buttonConvert;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.ListBox listBoxStatus;
    }
}

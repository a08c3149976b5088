namespace DF
{
    partial class POAudioOutput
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
            if( mAudioOutput != null )
                mAudioOutput.Dispose();

            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.trackBarVolume = new System.Windows.Forms.TrackBar();
            this.labelBufferSize = new System.Windows.Forms.Label();
            this.checkBoxDynamicVolume = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxChanSelector = new System.Windows.Forms.ComboBox();
            this.splitButton1 = new DF.SplitButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.maximizeBandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.linkYZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plotFocusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVolume)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label3, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.trackBarVolume, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelBufferSize, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxDynamicVolume, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxChanSelector, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(120, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(438, 144);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(137, 39);
            this.label1.TabIndex = 0;
            this.label1.Text = "Buffer Size";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(3, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(137, 39);
            this.label2.TabIndex = 1;
            this.label2.Text = "Volume";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(3, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(137, 39);
            this.label3.TabIndex = 2;
            this.label3.Text = "Dynamic Volume Correction";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // trackBarVolume
            // 
            this.trackBarVolume.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarVolume.Location = new System.Drawing.Point(146, 42);
            this.trackBarVolume.Name = "trackBarVolume";
            this.trackBarVolume.Size = new System.Drawing.Size(289, 33);
            this.trackBarVolume.TabIndex = 3;
            this.trackBarVolume.Value = 10;
            this.trackBarVolume.ValueChanged += new System.EventHandler(this.trackBarVolume_ValueChanged);
            // 
            // labelBufferSize
            // 
            this.labelBufferSize.AutoSize = true;
            this.labelBufferSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelBufferSize.Location = new System.Drawing.Point(146, 0);
            this.labelBufferSize.Name = "labelBufferSize";
            this.labelBufferSize.Size = new System.Drawing.Size(289, 39);
            this.labelBufferSize.TabIndex = 4;
            this.labelBufferSize.Text = "0 ms";
            this.labelBufferSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxDynamicVolume
            // 
            this.checkBoxDynamicVolume.AutoSize = true;
            this.checkBoxDynamicVolume.Checked = true;
            this.checkBoxDynamicVolume.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDynamicVolume.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxDynamicVolume.Location = new System.Drawing.Point(146, 81);
            this.checkBoxDynamicVolume.Name = "checkBoxDynamicVolume";
            this.checkBoxDynamicVolume.Size = new System.Drawing.Size(289, 33);
            this.checkBoxDynamicVolume.TabIndex = 5;
            this.checkBoxDynamicVolume.UseVisualStyleBackColor = true;
            this.checkBoxDynamicVolume.CheckedChanged += new System.EventHandler(this.checkBoxDynamicVolume_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(3, 117);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(137, 27);
            this.label4.TabIndex = 6;
            this.label4.Text = "Select Channel";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxChanSelector
            // 
            this.comboBoxChanSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxChanSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChanSelector.FormattingEnabled = true;
            this.comboBoxChanSelector.Location = new System.Drawing.Point(146, 120);
            this.comboBoxChanSelector.Name = "comboBoxChanSelector";
            this.comboBoxChanSelector.Size = new System.Drawing.Size(289, 21);
            this.comboBoxChanSelector.TabIndex = 7;
            this.comboBoxChanSelector.SelectedIndexChanged += new System.EventHandler(this.comboBoxChanSelector_SelectedIndexChanged);
            // 
            // splitButton1
            // 
            this.splitButton1.AutoSize = true;
            this.splitButton1.ContextMenuStrip = this.contextMenuStrip1;
            this.splitButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.splitButton1.Location = new System.Drawing.Point(3, 3);
            this.splitButton1.Name = "splitButton1";
            this.splitButton1.Size = new System.Drawing.Size(111, 23);
            this.splitButton1.SplitMenu = this.contextMenuStrip1;
            this.splitButton1.TabIndex = 6;
            this.splitButton1.Text = "Options";
            this.splitButton1.UseVisualStyleBackColor = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.maximizeBandToolStripMenuItem,
            this.linkYZoomToolStripMenuItem,
            this.displayYMarkersToolStripMenuItem,
            this.getYMarkersToolStripMenuItem,
            this.plotFocusToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(168, 114);
            // 
            // maximizeBandToolStripMenuItem
            // 
            this.maximizeBandToolStripMenuItem.Image = global::DF.Properties.Resources.MaxArrows;
            this.maximizeBandToolStripMenuItem.Name = "maximizeBandToolStripMenuItem";
            this.maximizeBandToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.maximizeBandToolStripMenuItem.Text = "Maximize Band";
            // 
            // linkYZoomToolStripMenuItem
            // 
            this.linkYZoomToolStripMenuItem.Image = global::DF.Properties.Resources.YLink;
            this.linkYZoomToolStripMenuItem.Name = "linkYZoomToolStripMenuItem";
            this.linkYZoomToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.linkYZoomToolStripMenuItem.Text = "Link Y Zoom";
            // 
            // displayYMarkersToolStripMenuItem
            // 
            this.displayYMarkersToolStripMenuItem.Image = global::DF.Properties.Resources.YMarkersOnOff;
            this.displayYMarkersToolStripMenuItem.Name = "displayYMarkersToolStripMenuItem";
            this.displayYMarkersToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.displayYMarkersToolStripMenuItem.Text = "Display Y Markers";
            // 
            // getYMarkersToolStripMenuItem
            // 
            this.getYMarkersToolStripMenuItem.Name = "getYMarkersToolStripMenuItem";
            this.getYMarkersToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.getYMarkersToolStripMenuItem.Text = "Get Y Markers";
            // 
            // plotFocusToolStripMenuItem
            // 
            this.plotFocusToolStripMenuItem.Image = global::DF.Properties.Resources.Focus;
            this.plotFocusToolStripMenuItem.Name = "plotFocusToolStripMenuItem";
            this.plotFocusToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.plotFocusToolStripMenuItem.Text = "Plot Focus";
            // 
            // POAudioOutput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.splitButton1);
            this.Name = "POAudioOutput";
            this.Size = new System.Drawing.Size(558, 150);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVolume)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TrackBar trackBarVolume;
        private System.Windows.Forms.Label labelBufferSize;
        private System.Windows.Forms.CheckBox checkBoxDynamicVolume;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxChanSelector;
        private SplitButton splitButton1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem maximizeBandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem linkYZoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem plotFocusToolStripMenuItem;
    }
}

namespace DF
{
    partial class POPlotCurveHWAcc
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.Panel readoutAndButtonPanel;
        private TextPanel YReadoutsPanel;
        private SampleValueAxis sampleValueAxis1;
        private System.Windows.Forms.Panel rightPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            ClearAllChannelStuff();
            System.Windows.Forms.Application.Idle -= new System.EventHandler(Application_Idle);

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
            this.leftPanel = new System.Windows.Forms.Panel();
            this.readoutAndButtonPanel = new System.Windows.Forms.Panel();
            this.splitButton1 = new SplitButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.maximizeBandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.linkYZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plotFocusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.YReadoutsPanel = new TextPanel();
            this.sampleValueAxis1 = new SampleValueAxis();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.bandPlotArea1 = new DF.BandPlotArea();
            this.leftPanel.SuspendLayout();
            this.readoutAndButtonPanel.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // leftPanel
            // 
            this.leftPanel.Controls.Add(this.readoutAndButtonPanel);
            this.leftPanel.Controls.Add(this.sampleValueAxis1);
            this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftPanel.Location = new System.Drawing.Point(0, 0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(167, 341);
            this.leftPanel.TabIndex = 1;
            // 
            // readoutAndButtonPanel
            // 
            this.readoutAndButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.readoutAndButtonPanel.Controls.Add(this.splitButton1);
            this.readoutAndButtonPanel.Controls.Add(this.YReadoutsPanel);
            this.readoutAndButtonPanel.Location = new System.Drawing.Point(0, 0);
            this.readoutAndButtonPanel.Name = "readoutAndButtonPanel";
            this.readoutAndButtonPanel.Size = new System.Drawing.Size(115, 342);
            this.readoutAndButtonPanel.TabIndex = 4;
            // 
            // splitButton1
            // 
            this.splitButton1.AutoSize = true;
            this.splitButton1.ContextMenuStrip = this.contextMenuStrip1;
            this.splitButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.splitButton1.Location = new System.Drawing.Point(1, 1);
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
            this.contextMenuStrip1.Size = new System.Drawing.Size(164, 92);
            // 
            // maximizeBandToolStripMenuItem
            // 
            this.maximizeBandToolStripMenuItem.Image = global::DF.Properties.Resources.MaxArrows;
            this.maximizeBandToolStripMenuItem.Name = "maximizeBandToolStripMenuItem";
            this.maximizeBandToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.maximizeBandToolStripMenuItem.Text = "Maximize Band";
            // 
            // linkYZoomToolStripMenuItem
            // 
            this.linkYZoomToolStripMenuItem.Image = global::DF.Properties.Resources.YLink;
            this.linkYZoomToolStripMenuItem.Name = "linkYZoomToolStripMenuItem";
            this.linkYZoomToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.linkYZoomToolStripMenuItem.Text = "Link Y Zoom";
            // 
            // displayYMarkersToolStripMenuItem
            // 
            this.displayYMarkersToolStripMenuItem.Image = global::DF.Properties.Resources.YMarkersOnOff;
            this.displayYMarkersToolStripMenuItem.Name = "displayYMarkersToolStripMenuItem";
            this.displayYMarkersToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.displayYMarkersToolStripMenuItem.Text = "Display Y Markers";
            // 
            // getYMarkersToolStripMenuItem
            // 
            this.getYMarkersToolStripMenuItem.Name = "getYMarkersToolStripMenuItem";
            this.getYMarkersToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.getYMarkersToolStripMenuItem.Text = "Get Y Markers";
            // 
            // plotFocusToolStripMenuItem
            // 
            this.plotFocusToolStripMenuItem.Image = global::DF.Properties.Resources.Focus;
            this.plotFocusToolStripMenuItem.Name = "plotFocusToolStripMenuItem";
            this.plotFocusToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.plotFocusToolStripMenuItem.Text = "Plot Focus";
            // 
            // YReadoutsPanel
            // 
            this.YReadoutsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.YReadoutsPanel.CausesValidation = false;
            this.YReadoutsPanel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.YReadoutsPanel.Location = new System.Drawing.Point(1, 27);
            this.YReadoutsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.YReadoutsPanel.Name = "YReadoutsPanel";
            this.YReadoutsPanel.Size = new System.Drawing.Size(111, 314);
            this.YReadoutsPanel.TabIndex = 2;
            this.YReadoutsPanel.WrapText = false;
            // 
            // sampleValueAxis1
            // 
            this.sampleValueAxis1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sampleValueAxis1.FontSize = 10F;
            this.sampleValueAxis1.Location = new System.Drawing.Point(115, -1);
            this.sampleValueAxis1.Margin = new System.Windows.Forms.Padding(0);
            this.sampleValueAxis1.Name = "sampleValueAxis1";
            this.sampleValueAxis1.NominalOMChannel = null;
            this.sampleValueAxis1.NominalSensor = null;
            this.sampleValueAxis1.ShowMarkers = DF.EShowYMarkers.eShowBoth;
            this.sampleValueAxis1.ShowMarkersWhilePlotting = false;
            this.sampleValueAxis1.Size = new System.Drawing.Size(50, 341);
            this.sampleValueAxis1.TabIndex = 2;
            this.sampleValueAxis1.UnitsScale = 1D;
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.bandPlotArea1);
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanel.Location = new System.Drawing.Point(167, 0);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(566, 341);
            this.rightPanel.TabIndex = 2;
            // 
            // bandPlotArea1
            // 
            this.bandPlotArea1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bandPlotArea1.InstanceName = "BI2";
            this.bandPlotArea1.Location = new System.Drawing.Point(0, 0);
            this.bandPlotArea1.Name = "bandPlotArea1";
            this.bandPlotArea1.ParentBand = null;
            this.bandPlotArea1.Size = new System.Drawing.Size(566, 341);
            this.bandPlotArea1.TabIndex = 0;
            // 
            // POPlotCurveHWAcc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.rightPanel);
            this.Controls.Add(this.leftPanel);
            this.Name = DF.POPlotCurveHWAcc.ksPOPlotCurveHWAcc;
            this.Size = new System.Drawing.Size(733, 341);
            this.leftPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private static System.Drawing.Size kUIEventSize = new System.Drawing.Size(7, 7);
        private BandPlotArea bandPlotArea1;

        private SplitButton splitButton1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem maximizeBandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem linkYZoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem plotFocusToolStripMenuItem;
    }
}

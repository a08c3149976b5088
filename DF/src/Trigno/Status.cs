/*
 * Keeps a hidden, tray-driven window around a StatusControl and passes the sensor work to that
 * control. The constructor gives the control its WS before starting it, so timer ticks can read
 * base state. It then hooks the control's refresh timer to drive the running label here. Menu
 * items and tray events go either to the control (pairing, turning sensors off) or to
 * showStatusWin. Stopping the timer happens only on a real close, because a close requested by the
 * user is turned into a hide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Status window of the bases (the twin of the TPM's). It starts hidden; its tray icon shows
    /// it or a small status overlay, and its menu pairs sensors or turns them off. The user closing
    /// it only hides it.
    /// </summary>
    public class Status : Form
    {
        private WS ws;
        private SmallStatusDialog mSmallStatus;
        private IContainer components;
        private Label labelRunning;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItemTurnOff;
        private ToolStripMenuItem toolStripMenuItemShow;
        public StatusControl MainControl;

        public Status(WS ws)
        {
            this.InitializeComponent();

            this.ws = ws;
            this.MainControl.ws = ws;
            // With two bases the control shows the second base's tiles to the right of the first.
            if (MainControl.BaseCount == 2)
            {
                // The form grows by the control's single-base width before that width doubles, so
                // with a designer width of 450 the form gains 450 and the control becomes 900.
                Width += MainControl.Width;
                MainControl.Width *= 2;
            }
            this.MainControl.RefreshTimer.Tick += new EventHandler(this.RefreshTimer_Tick);
            this.MainControl.Start();

            // Each item is inserted at the top, counting down, so the menu reads from sensor 1
            // above the Turn Off and Show items.
            for (int i = 16 * ws.BaseCount; i > 0; i--)
            {
                ToolStripMenuItem m = new ToolStripMenuItem("Pair sensor " + i + "...");
                // Tag holds the 1-based slot that pair_Click passes on; with ws.BaseCount of 2,
                // items are tagged 32 down to 1, and 17 to 32 belong to the second base.
                m.Tag = i;
                m.Click += new EventHandler(this.pair_Click);
                this.contextMenuStrip1.Items.Insert(0, m);
            }
        }

        private void pair_Click(object sender, EventArgs e)
        {
            // The cast expects an int Tag, which only the items built in the constructor carry.
            this.MainControl.PairSensor((int)((ToolStripMenuItem)sender).Tag);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // This runs only for closes other than the user's, which are cancelled in
            // Status_FormClosing.
            this.MainControl.Stop();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Monitor mode shows as "Stopped". Otherwise the label shows "Running".
            if (!ws.InMonitorMode())
            {
                labelRunning.Text = "Running";
                labelRunning.BackColor = Color.LimeGreen;
            }
            else
            {
                labelRunning.Text = "Stopped";
                labelRunning.BackColor = Color.Orange;
            }
        }

        private void toolStripMenuItemTurnOff_Click(object sender, EventArgs e)
        {
            // The control's handler stops the base, sends the off command to each base and
            // restarts the base.
            this.MainControl.SensorsOff_Click(sender, e);
        }

        private void toolStripMenuItemShow_Click(object sender, EventArgs e)
        {
            showStatusWin();
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            showStatusWin();
        }

        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
        {
            // While the overlay is visible, each mouse move over the icon makes it more opaque.
            if ((mSmallStatus != null) && mSmallStatus.Visible)
            {
                mSmallStatus.Opacity += 0.1;
                return;
            }
            // A disposed form cannot be shown again, so a new one is built.
            if ((mSmallStatus == null) || mSmallStatus.IsDisposed)
            {
                // The overlay is given the same StatusControl, so it reads the state this window
                // shows.
                mSmallStatus = new SmallStatusDialog(MainControl);
            }
            mSmallStatus.Show();
        }

        public void showStatusWin()
        {
            // A window that is already visible is left as it is, even if minimized.
            if (!this.Visible)
            {
                Show();
                // The designer starts the form minimized, so the state is set to Normal after
                // Show.
                WindowState = FormWindowState.Normal;
                BringToFront();
            }
        }

        private void Status_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close requested by the user is cancelled and the window is hidden.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The tray icon is hidden first so it does not linger in the notification area.
            notifyIcon1.Visible = false;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tray icon and its menu are created inside components, so Dispose frees them with it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelRunning = new System.Windows.Forms.Label();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemTurnOff = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemShow = new System.Windows.Forms.ToolStripMenuItem();
            this.MainControl = new StatusControl();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelRunning
            // 
            this.labelRunning.BackColor = System.Drawing.Color.Orange;
            this.labelRunning.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRunning.Location = new System.Drawing.Point(19, 16);
            this.labelRunning.Name = "labelRunning";
            this.labelRunning.Size = new System.Drawing.Size(328, 36);
            this.labelRunning.TabIndex = 7;
            this.labelRunning.Text = "Stopped";
            this.labelRunning.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon1.Text = "Trigno Sensor Status";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            this.notifyIcon1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseMove);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripMenuItemTurnOff, this.toolStripMenuItemShow });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(180, 48);
            this.toolStripMenuItemTurnOff.Name = "toolStripMenuItemTurnOff";
            this.toolStripMenuItemTurnOff.Size = new System.Drawing.Size(179, 22);
            this.toolStripMenuItemTurnOff.Text = "Turn Off All Sensors";
            this.toolStripMenuItemTurnOff.Click += new System.EventHandler(this.toolStripMenuItemTurnOff_Click);
            this.toolStripMenuItemShow.Name = "toolStripMenuItemShow";
            this.toolStripMenuItemShow.Size = new System.Drawing.Size(179, 22);
            this.toolStripMenuItemShow.Text = "Show Status...";
            this.toolStripMenuItemShow.Click += new System.EventHandler(this.toolStripMenuItemShow_Click);
            // 
            // MainControl
            // 
            this.MainControl.Location = new System.Drawing.Point(13, 60);
            this.MainControl.Name = "MainControl";
            this.MainControl.Size = new System.Drawing.Size(450, 401);
            this.MainControl.TabIndex = 0;
            // 
            // Status
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(475, 473);
            this.Controls.Add(this.labelRunning);
            this.Controls.Add(this.MainControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = System.Drawing.SystemIcons.Application;
            this.MaximizeBox = false;
            this.Name = "Status";
            this.ShowInTaskbar = false;
            this.Text = "Trigno Sensor Status";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Status_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows the TPM status window: the StatusControl sensor tiles, a Running/Stopped label, and a tray
 * icon. The tray menu pairs sensors 1 to 16, turns all sensors off, or shows the window. The
 * constructor hooks the label refresh onto the StatusControl's timer, so both update on the same
 * tick, and OnClosed stops that timer. A user close only hides the window. Moving the mouse over
 * the tray icon shows a SmallStatusDialog built on the same StatusControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport {
    /// <summary>
    /// Main status window. The user closing it only hides it, and the tray icon and its menu stay available.
    /// </summary>
    public class Status : Form {
        private TPM tpm;
        private const int GPSTileHeight = 104;
        /// <summary>
        /// Built on the first mouse move over the tray icon and rebuilt after it has been disposed.
        /// </summary>
        private SmallStatusDialog mSmallStatus;
        private IContainer components;
        private Label labelRunning;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItemTurnOff;
        private ToolStripMenuItem toolStripMenuItemShow;
        public StatusControl MainControl;


        public Status(TPM tpm) {
            this.InitializeComponent();

            Size clientSize = this.ClientSize;
            // Shrinks the client area by the GPS tile height, from 566 to 462 px.
            clientSize.Height -= GPSTileHeight;
            this.ClientSize = clientSize;
            this.tpm = tpm;
            // This must be set before Start, because the control's timer tick reads tpm on every
            // tick.
            this.MainControl.tpm = tpm;
            // The handler sits on the control's own timer, so Stop in OnClosed halts the tiles and
            // this label together.
            this.MainControl.RefreshTimer.Tick += new EventHandler(this.RefreshTimer_Tick);
            this.MainControl.Start();
       

            // Each item is inserted at the top, counting down from 16. The menu therefore reads 1
            // to 16 above the Turn Off and Show items.
            for (int i = 16; i > 0; i--) {
                ToolStripMenuItem m = new ToolStripMenuItem("Pair sensor " + i + "...");
                // The Tag holds the 1-based port number. PairSensor turns it into the 0-based
                // index.
                m.Tag = i;
                m.Click += new EventHandler(this.pair_Click);
                this.contextMenuStrip1.Items.Insert(0, m);
            }
        }

        private void pair_Click(object sender, EventArgs e) {
            // The cast assumes the sender's Tag is a boxed int, which the constructor sets on
            // every pairing item.
            this.MainControl.PairSensor((int)((ToolStripMenuItem)sender).Tag);
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            this.MainControl.Stop();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e) {

            // Monitor mode shows as "Stopped". Otherwise the label shows "Running".
            if (! tpm.InMonitorMode())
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

        private void toolStripMenuItemTurnOff_Click(object sender, EventArgs e) {
            this.MainControl.SensorsOff_Click(sender, e);
        }

        private void toolStripMenuItemShow_Click(object sender, EventArgs e) {
            if (!Visible) {
                Show();
                WindowState = FormWindowState.Normal;
                BringToFront();
            }
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e) {
            if (!Visible) {
                Show();
                WindowState = FormWindowState.Normal;
                BringToFront();
            }
        }

        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e) {
            // While the dialog is visible, each mouse move over the icon raises its Opacity by
            // 0.1. Form.Opacity caps at 1.0.
            if ((mSmallStatus != null) && mSmallStatus.Visible) {
                mSmallStatus.Opacity += 0.1;
                return;
            }
            // A disposed form cannot be shown again, so a new one is built.
            if ((mSmallStatus == null) || mSmallStatus.IsDisposed) {
                mSmallStatus = new SmallStatusDialog(MainControl);
            }
            mSmallStatus.Show();
        }

        /// <summary>
        /// Only a hidden window is changed. A window that is visible but minimized stays minimized.
        /// </summary>
        public void showStatusWin() {
            if (!this.Visible) {
                Show();
                WindowState = FormWindowState.Normal;
                BringToFront();
            }
        }

        /// <summary>
        /// Any other close reason lets the form close, and OnClosed then stops the refresh timer.
        /// </summary>
        private void Status_FormClosing(object sender, FormClosingEventArgs e) {
            // A close requested by the user is cancelled and the window is hidden.
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
        }

        protected override void Dispose(bool disposing) {
            // The tray icon is hidden first so it does not linger in the notification area after
            // disposal.
            notifyIcon1.Visible = false;
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts minimized and off the taskbar, so the tray icon is the way to reach it.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Status));
            this.labelRunning = new System.Windows.Forms.Label();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemTurnOff = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemShow = new System.Windows.Forms.ToolStripMenuItem();
            this.MainControl = new StatusControl();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();

            this.labelRunning.BackColor = System.Drawing.Color.Orange;
            this.labelRunning.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRunning.Location = new System.Drawing.Point(19, 16);
            this.labelRunning.Name = "labelRunning";
            this.labelRunning.Size = new System.Drawing.Size(328, 36);
            this.labelRunning.TabIndex = 7;
            this.labelRunning.Text = "Stopped";
            this.labelRunning.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;


            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Trigno Sensor Status";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            this.notifyIcon1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseMove);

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
           
            this.MainControl.Location = new System.Drawing.Point(13, 12);
            this.MainControl.Name = "MainControl";
            this.MainControl.Size = new System.Drawing.Size(450, 513);
            this.MainControl.TabIndex = 0;

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(475, 566);
            this.Controls.Add(this.labelRunning);
            this.Controls.Add(this.MainControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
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

/*
 * A one-row status strip control: a label, a samples-per-second label, a LineClippingReadout, a
 * busy image and a button that opens a signal-quality dialog. Callers assign public fields such as
 * ProgressBarLabelText and ShowBusyIndicator, and a throttled Application.Idle handler copies them
 * onto the child controls and repaints. One instance can be shared through the static Get and Set
 * pair, which store it in a nested class. The dialog button is disabled while the dialog is open,
 * and the dialog's FormClosing handler enables it again.
 */
namespace Base 
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// This control shows the show the signal quality monitor, and a progress bar for the collection/playback
    /// progress and time stamp.
    /// </summary>
    public class LowerAppReadout : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// These fields are read only by the idle handler, so a change shows up at the next
        /// refresh, up to about half a second later.
        /// </summary>
        public bool waitingForTrigger;
        /// <summary>
        /// Shown only while waitingForTrigger is false. It is compared with the label's current
        /// text, so an unchanged value is not assigned again.
        /// </summary>
        public string ProgressBarLabelText;
        /// <summary>
        /// Sets the visibility of the image in the last table column.
        /// </summary>
        public bool ShowBusyIndicator;
        private System.Diagnostics.Stopwatch mStopwatch;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label progressBarLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Base.LineClippingReadout lineClippingReadout1;
        private PictureBox pictureBox1;
        private Label labelSamplesPerSec;


        /// <summary>
        /// construct.
        /// </summary>
        public LowerAppReadout()
        {
            InitializeComponent();

            // The stopwatch throttles the idle handler, since Application.Idle can fire many times
            // a second while the message queue keeps emptying.
            mStopwatch = new System.Diagnostics.Stopwatch();
            mStopwatch.Start();
            // Because the idle handler applies the fields, callers only assign fields and never
            // touch the child controls themselves.
            Application.Idle += Application_Idle;
        }

        void Application_Idle(object sender, EventArgs e)
        {
            // Updates at most once per 500 ms of elapsed time. Idle events inside that window are
            // ignored.
            if (mStopwatch.ElapsedMilliseconds < 500)
                return;

            // Reset also stops the stopwatch, so Start is needed to begin the next interval.
            mStopwatch.Reset();
            mStopwatch.Start();

            // While waiting for a trigger, this text overrides ProgressBarLabelText.
            if (waitingForTrigger)
                this.progressBarLabel.Text = "Waiting for Start Trigger";
            else
                if(!progressBarLabel.Text.Equals(ProgressBarLabelText))
                    progressBarLabel.Text = ProgressBarLabelText;
            
            // Assigned on every refresh, unlike the label text, which is set only when it differs.
            this.pictureBox1.Visible = ShowBusyIndicator;

            // Passing true also repaints the child controls.
            this.Invalidate(true);
        }

        /// <summary>
        /// get.
        /// </summary>
        /// <returns></returns>
        public static LowerAppReadout Get()
        {
            // Returns null until Set has been called, because the nested class starts the instance
            // as null.
            return Nested.instance; 
        }

        /// <summary>
        /// set.
        /// </summary>
        /// <param name="inUs"></param>
        public static void Set(LowerAppReadout inUs)
        {
            // A later Set replaces the stored instance, and Get returns whichever instance was
            // stored last.
            Nested.instance = inUs;
        }
        /// <summary>
        /// Exposed so callers can set this label's text directly, outside the throttled idle
        /// refresh.
        /// </summary>
        public Label LabelSamplesPerSec
        {
            get { return labelSamplesPerSec; }
        }

        public LineClippingReadout LineClippingReadout
        {
            get { return lineClippingReadout1; }
        }

        /// <summary>
        /// One dialog instance is kept for the control's lifetime and is shown or hidden, not
        /// recreated.
        /// </summary>
        private DialogSignalQuality mDialogSq = new DialogSignalQuality();

        public bool ShowSqButton
        {
            // Returns early when nothing changes, so repeated sets leave an open dialog alone. Any
            // real change hides the dialog.
            set { if (buttonSqDialog.Visible == value) return;
                buttonSqDialog.Visible = value;
                // Hide does not raise FormClosing, so without this the button could stay disabled
                // after the next line hides an open dialog.
                if (value == true)
                    buttonSqDialog.Enabled = true;
                mDialogSq.Hide();
            }
        }

        public bool ShowSqLabel
        {
            set
            {
                // Same early return as ShowSqButton, so setting an unchanged value does nothing.
                if (this.SqLabel.Visible == value) return;
                this.SqLabel.Visible = value;
            }
        }

        public DialogSignalQuality DialogSq { get { return mDialogSq; } }
        private void buttonSqDialog_Click(object sender, EventArgs e)
        {
            // WorkingArea excludes the taskbar. Only the primary screen is used, whichever screen
            // holds this control.
            Rectangle fullScreen = Screen.PrimaryScreen.WorkingArea;
            // LowerOffset is the working-area height minus the screen Y from PointToScreen. For
            // example, 1040 - 1000 gives 40.
            mDialogSq.LowerOffset =  fullScreen.Height - this.PointToScreen(Point.Empty).Y;

            mDialogSq.FormClosing += new FormClosingEventHandler(mDialogSq_FormClosing);
            // Show is modeless, so the application keeps running while the dialog is open.
            mDialogSq.Show();
            // The button stays disabled while the dialog is open. FormClosing turns it back on.
            buttonSqDialog.Enabled = false;
        }

        void mDialogSq_FormClosing(object sender, FormClosingEventArgs e)
        {
            buttonSqDialog.Enabled = true;
        }
       

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // base.Dispose also disposes the child controls added to Controls.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBarLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelSamplesPerSec = new System.Windows.Forms.Label();
            this.lineClippingReadout1 = new Base.LineClippingReadout();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonSqDialog = new System.Windows.Forms.Button();
            this.SqLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBarLabel
            // 
            this.progressBarLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBarLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressBarLabel.Location = new System.Drawing.Point(3, 0);
            this.progressBarLabel.Name = "progressBarLabel";
            this.progressBarLabel.Size = new System.Drawing.Size(189, 23);
            this.progressBarLabel.TabIndex = 0;
            this.progressBarLabel.Text = "Stopped";
            this.progressBarLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.Controls.Add(this.progressBarLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelSamplesPerSec, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lineClippingReadout1, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(567, 23);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // labelSamplesPerSec
            // 
            this.labelSamplesPerSec.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSamplesPerSec.Location = new System.Drawing.Point(198, 0);
            this.labelSamplesPerSec.Name = "labelSamplesPerSec";
            this.labelSamplesPerSec.Size = new System.Drawing.Size(104, 23);
            this.labelSamplesPerSec.TabIndex = 5;
            this.labelSamplesPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lineClippingReadout1
            // 
            this.lineClippingReadout1.Clipping = false;
            this.lineClippingReadout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lineClippingReadout1.Line = false;
            this.lineClippingReadout1.Location = new System.Drawing.Point(478, 3);
            this.lineClippingReadout1.Name = "lineClippingReadout1";
            this.lineClippingReadout1.Size = new System.Drawing.Size(54, 17);
            this.lineClippingReadout1.TabIndex = 6;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = global::Base.Properties.Resources.throbber;
            this.pictureBox1.Location = new System.Drawing.Point(535, 0);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 23);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.SqLabel);
            this.panel1.Location = new System.Drawing.Point(308, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(164, 17);
            this.panel1.TabIndex = 9;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.buttonSqDialog);
            this.panel2.Location = new System.Drawing.Point(132, -3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(33, 24);
            this.panel2.TabIndex = 1;
            // 
            // buttonSqDialog
            // 
            this.buttonSqDialog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonSqDialog.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonSqDialog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSqDialog.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonSqDialog.Image = global::Base.Properties.Resources.sq_dialog;
            this.buttonSqDialog.Location = new System.Drawing.Point(0, 0);
            this.buttonSqDialog.Margin = new System.Windows.Forms.Padding(0);
            this.buttonSqDialog.Name = "buttonSqDialog";
            this.buttonSqDialog.Size = new System.Drawing.Size(33, 24);
            this.buttonSqDialog.TabIndex = 9;
            this.buttonSqDialog.UseVisualStyleBackColor = true;
            this.buttonSqDialog.Visible = false;
            this.buttonSqDialog.Click += new System.EventHandler(this.buttonSqDialog_Click);
            // 
            // SqLabel
            // 
            this.SqLabel.AutoSize = true;
            this.SqLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SqLabel.Location = new System.Drawing.Point(-1, 2);
            this.SqLabel.Name = "SqLabel";
            this.SqLabel.Size = new System.Drawing.Size(131, 13);
            this.SqLabel.TabIndex = 0;
            this.SqLabel.Text = "Signal Quality Monitor";
            this.SqLabel.Visible = false;
            // 
            // LowerAppReadout
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LowerAppReadout";
            this.Size = new System.Drawing.Size(567, 23);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private Button buttonSqDialog;
        private Label SqLabel;
        /// <summary>
        /// panel1 fills table column 2 and holds SqLabel and panel2, which in turn holds the dialog
        /// button.
        /// </summary>
        private Panel panel1;
        private Panel panel2;
        
        #endregion

        /// <summary>
        /// Holds the shared instance behind Get and Set. It starts as null.
        /// </summary>
        private class Nested
        {
             /// <summary>
             /// An explicit static constructor stops the type from being marked beforefieldinit, so
             /// its static setup runs only when Nested is first used.
             /// </summary>
             static Nested()
            {
                LowerAppReadout.Nested.instance = null; 
            }
          internal static LowerAppReadout instance;
        }

    }
}

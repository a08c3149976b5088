/*
 * Builds the main window for one or two connected sensor bases. The constructor checks that a base
 * is present and its firmware is current, initializes the shared ws object, hands it to
 * MainControl, adds a second column of controls when there are two bases, and shrinks the window
 * to fit the largest base. The Start, Stop and Configure handlers call ws directly. When digital
 * output is enabled on the first base, a TrignoSdkServer lets remote clients stream, and timer1
 * polls its configs every 500 ms to update the buttons, label and status icons. Pairing and
 * configuring stop the base and put it back in monitor mode. When SDK clients were dropped on the
 * way, a Reconnect button is offered.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DF.Trigno;
using System.Reflection;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ServiceModel;


namespace SensorBaseControl
{
    public partial class BaseControlWindow : Form
    {
        /// <summary>
        /// Shared by every handler and also assigned to MainControl.ws, so the window and the
        /// status control drive the same base object.
        /// </summary>
        DF.Trigno.WS                   ws;
        /// <summary>
        /// Stays null unless the first base's settings enable digital output; timer1 is enabled
        /// only in that case, so timer1_Tick can use it.
        /// </summary>
        private TrignoSdkServer        sdkServer;
        /// <summary>
        /// Created only when two bases are present; every use checks it for null first.
        /// </summary>
        private Button                 configureButton2;
        /// <summary>
        /// Index 0 holds the first base's settings, and index 1 is filled only when a second base
        /// is present.
        /// </summary>
        private DF.Trigno.WSSettings[] settings;

        [DllImport("user32.dll")]
        private static extern int GetSystemMenu(int hwnd, int bRevert);

        [DllImport("user32.dll")]
        private static extern int AppendMenu(int hMenu, int Flagsw, int IDNewItem, String lpNewItem);

        /// <summary>
        /// Command IDs appended to the system menu by SetupSystemMenu and matched against the
        /// command's WParam in WndProc.
        /// </summary>
        private const int MNI_ABOUT = 1001;
        private const int MNI_HELP  = 1002;

        /// <summary>
        /// Shown in the window title and passed to the SDK server; the About box reports the entry
        /// assembly's version instead.
        /// </summary>
        public string version = "3.5.9";

        public BaseControlWindow()
        {
            settings = new DF.Trigno.WSSettings[2];


            // With no base counted, the dialog is shown modally but construction carries on; the
            // process exits below if ws also finds no base.
            if (DF.Trigno.BaseComms.CountConnectedBases() == 0)
            {
                BasePresentDialog dlg = new BasePresentDialog();
                dlg.ShowDialog();
            }

            this.AutoScaleMode = AutoScaleMode.Dpi;

            InitializeComponent();

            this.Text = "Evrelix Trigno Control Utility " + version;

            this.AutoScaleMode = AutoScaleMode.Dpi;
            
            ws = new DF.Trigno.WS();
            if (ws.BaseCount == 0)
                System.Environment.Exit(0);

            //report the usage
            try
            {
                // Any failure to report usage is swallowed so it cannot stop startup.
                ws.ReportSensorUsageInfo();
            }
            catch (Exception e)
            {
            }

            
            // When an update is needed, the alert has already been shown and the constructor
            // returns here, skipping ws.Init, MainControl setup, the second-base layout, the
            // height reduction, the system menu and the SDK server.
            if(!CheckForBaseUpdates())
                return;

            ws.Init();

            MainControl.ws = ws;

            MainControl.SetPairHandler(new EventHandler(this.PairInitiated_Click)); 
            MainControl.Start();

            DF.Trigno.WSSettingsManager.Get().DoUsageCollection = false;

            settings[0] = DF.Trigno.WSSettingsManager.Get().Settings[0];
            // Index 0 makes GetFlash read the first base, so this label shows that base's encoding
            // and serial.
            UpdateSerialLabel(settings[0], labelBaseID, 0);

            // With a second base, a copy of the serial label and the Configure button is placed
            // one MainControl width to the right, for base index 1.
            if (MainControl.BaseCount == 2)
            {
                settings[1] = DF.Trigno.WSSettingsManager.Get().Settings[1];

                Label label = new Label();

                label.Font = this.labelBaseID.Font;
                label.ForeColor = this.labelBaseID.ForeColor;
                label.BackColor = this.labelBaseID.BackColor;

                label.Location = new System.Drawing.Point(labelBaseID.Location.X + MainControl.Width, labelBaseID.Location.Y);
                label.Size = labelBaseID.Size;
                label.TextAlign = this.labelBaseID.TextAlign;
                UpdateSerialLabel(settings[1], label, 1);
                this.Controls.Add(label);


                // insert a new configure button
                this.configureButton2 = new Button();
                this.configureButton2.Image = this.ConfigureButton.Image;
                this.configureButton2.Location = new System.Drawing.Point(ConfigureButton.Location.X + MainControl.Width, ConfigureButton.Location.Y);
                this.configureButton2.Name = "ConfigureButton2";
                this.configureButton2.Size = this.ConfigureButton.Size;
                this.configureButton2.Text = this.ConfigureButton.Text;
                this.configureButton2.TextAlign = this.ConfigureButton.TextAlign;
                this.configureButton2.TextImageRelation = this.ConfigureButton.TextImageRelation;
                this.configureButton2.UseVisualStyleBackColor = this.ConfigureButton.UseVisualStyleBackColor;
                this.configureButton2.Click += new EventHandler(ConfigureButton2_Click);
                this.Controls.Add(this.configureButton2);

                // and widen the window
                Width += MainControl.Width;
                // The window grows by the old control width before the control doubles, so both
                // columns fit: a 453-pixel control becomes 906 pixels.
                MainControl.Width *= 2;
            }

            // Takes the largest BaseSize over all bases; zero ends the process.
            int bigBases = 0;
            for (int i = 0; i < ws.BaseCount; i++)
                bigBases = Math.Max(bigBases, (int) ws.BaseCommsInstances[i].BaseSize() );

            if (bigBases == 0) System.Environment.Exit(0);

            // Rounds up to groups of four: sizes 1 to 4 give 1, and 5 to 8 give 2.
            bigBases = (bigBases + 4 - 1) / 4;

            // compute the vertical amount to remove
            int removeAmt = (4 - bigBases) * 81;

            // Each group short of four removes 81 pixels. For example, a largest size of 6 gives 2
            // groups, so the window loses (4 - 2) * 81 = 162 pixels and the bottom-row controls
            // move up by the same amount.
            this.Height -= removeAmt;

            this.CloseButton.Top -= removeAmt;
            this.labelRunning.Top -= removeAmt;
            this.ConfigureButton.Top -= removeAmt;
            if (MainControl.BaseCount == 2)
            {
                this.configureButton2.Top -= removeAmt;
                // Controls added later sit lower in the z-order, so this raises the new button
                // above anything it overlaps, such as the widened MainControl.
                this.configureButton2.BringToFront();
            }

            SetupSystemMenu();

            // The status pictures start in their idle images and the timer starts polling the new
            // server.
            if (WSSettingsManager.Get().Settings[0].EnableDigitalOutput) {
                sdkServer = new TrignoSdkServer(ws);
                sdkServer.version = version;
                pictureBoxSdkTrigger.Image   = Properties.Resources.sdk_trigger_disabled;
                pictureBoxSdkStreaming.Image = Properties.Resources.sdk_datastream_off;
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Returns false after showing the alert when any nonzero firmware field of base 0 is older
        /// than the matching field from the service. Otherwise it returns true, including when
        /// reading or comparing the settings throws.
        /// </summary>
        private bool CheckForBaseUpdates()
        {
            bool needToUpdate = false;
            String versionStr;

            ServiceReference1.WebServiceSoapClient client;

            // specifying the basic http binding implies that you access the port using http. 
            // Using wsHttpBinding wouldn't work
            BasicHttpBinding binding = new BasicHttpBinding();

            // specifying the url
            EndpointAddress endpoint = new EndpointAddress(@"http://data.service-portal.example/ServicePortal/WebService.asmx");
            
            // finally we ready to create web service connection object
            try
            {
                client = new ServiceReference1.WebServiceSoapClient(binding, endpoint);

                // The reply is split on commas, and its fields are matched by position with the
                // five firmware fields built below.
                versionStr = client.GetCurrentBaseVersion();
            }
            catch
            {
                // If the service call fails, a built-in list of five fields is used so the check
                // still runs.
                versionStr = "2906,1502,0801,2003,0900";
            }

            String[] currentFWVersion = versionStr.Split(new char[] { ',' });
            
            try
            {
                WSSettings settings = WSSettingsManager.Get().Settings[0];
                String[] fw = new String[5];

                // Each pair of firmware bytes becomes four hex digits; for example, bytes 0x0a and
                // 0x03 give "0a03".
                fw[0] = String.Format("{0:x2}{1:x2}", settings.FirmwareVersion[0], settings.FirmwareVersion[1]);
                fw[1] = String.Format("{0:x2}{1:x2}", settings.FirmwareVersion[2], settings.FirmwareVersion[3]);
                fw[2] = String.Format("{0:x2}{1:x2}", settings.FirmwareVersion[4], settings.FirmwareVersion[5]);
                fw[3] = String.Format("{0:x2}{1:x2}", settings.FirmwareVersion[6], settings.FirmwareVersion[7]);
                fw[4] = String.Format("{0:x2}{1:x2}", settings.FirmwareVersion[8], settings.FirmwareVersion[9]);

                for (int i = 0; i < 5; i++)
                {
                    // A field of "0000" is skipped and never asks for an update. An exception
                    // anywhere in this block leaves needToUpdate as it stands: for example, a
                    // FirmwareVersion shorter than ten bytes, or a string Convert.ToInt32 cannot
                    // parse.
                    if ((fw[i] != "0000") && (CompareVersions(fw[i], currentFWVersion[i]) < 0))
                        needToUpdate = true;
                }
            }
            catch { }

            if (needToUpdate)
            {
                FirmwareUpdateAlert alert = new FirmwareUpdateAlert();
                alert.StartPosition = FormStartPosition.CenterParent;

                alert.ShowDialog();
				return false;
            }
            

            return true;
        }

        /// <summary>
        /// Splits on commas and dots and compares the first three parts as integers, with missing
        /// parts counted as 0, returning -1, 0 or 1. For example, "1.2" against "1.2.0" gives 0,
        /// and "2906" against "3000" gives -1. Later parts are ignored, and a non-numeric part
        /// throws from Convert.ToInt32.
        /// </summary>
        public static int CompareVersions(string strA, string strB)
        {
            char[] separators = { ',', '.' };
            string[] sa = strA.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
            string[] sb = strB.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
            int[] ia = new int[3];
            int[] ib = new int[3];

            for (int i = 0; i < 3; i++)
            {
                ia[i] = (i + 1 > sa.Length) ? 0 : Convert.ToInt32(sa[i]);
                ib[i] = (i + 1 > sb.Length) ? 0 : Convert.ToInt32(sb[i]);
            }

            return RecursiveCompareArrays(ia, ib, 0);
        }

        /// <summary>
        /// Compares position by position from idx; the first difference decides the result, and 0
        /// comes back only once the last index is equal. Both arrays are expected to have the same
        /// length, as the three-element arrays from CompareVersions do.
        /// </summary>
        private static int RecursiveCompareArrays(int[] versionA, int[] versionB, int idx)
        {
            if (versionA[idx] < versionB[idx])
            {
                return -1;
            }
            else if (versionA[idx] > versionB[idx])
            {
                return 1;
            }
            else if(idx == versionA.Length - 1)
            {
                return 0;
            }
            else
            {
                return RecursiveCompareArrays(versionA, versionB, idx + 1);
            }
        }

        private void UpdateSerialLabel(DF.Trigno.WSSettings settings, Label label, int index)
        {
            // Joins the three serial bytes, high byte first, into a 24-bit value, then subtracts a
            // fixed offset. For example, 0xF1, 0x00, 0x05 gives 0xF10005 - 0xF0F0F0 = 0xF15 =
            // 3861, shown as "BID-3861".
            uint serial = ((uint)settings.SerialAddress[0] << 16) | ((uint)settings.SerialAddress[1] << 8) | (uint)settings.SerialAddress[2];
            
            serial -= 15790320;   // 0xF0F0F0

            int year;
            int month;
            DateTime dateTime;
            String encoding;
            // Only the encoding text read from flash is used; the year, month and date outputs are
            // discarded.
            ws.GetFlash(index, out year, out month, out dateTime, out encoding);

            label.Text = String.Format("{0} (BID-{1:0000})", encoding, serial);
        }

        /// <summary>
        /// Stops the base and closes the status window first, then writes flash and usage data, all
        /// before the base class runs its closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ws.StopBase();
            ws.CloseStatusWindow();
            ws.WriteFlashSensorData();
            // save the usage
            ws.SaveSensorUsageInfo();
            
            base.OnClosing(e);
        }

        /// <summary>
        /// Configuring is locked out while local collection runs, and StopButton_Click re-enables
        /// it.
        /// </summary>
        void StartButton_Click(object sender, EventArgs e)
        {
            this.StartButton.Enabled = false;
            this.ConfigureButton.Enabled = false;
            if (this.configureButton2 != null) this.configureButton2.Enabled = false;

            this.StopButton.Enabled = true;
            this.labelRunning.Text = "Running";
            this.labelRunning.BackColor = System.Drawing.Color.LimeGreen;

            ws.Start();
        }

        void StopButton_Click(object sender, EventArgs e)
        {
            this.StartButton.Enabled = true;
            this.ConfigureButton.Enabled = true;
            if (this.configureButton2 != null) this.configureButton2.Enabled = true;

            this.StopButton.Enabled = false;
            this.labelRunning.Text = "Stopped";
            this.labelRunning.BackColor = Color.Orange;

            ws.Stop();
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// True when any SDK client config reports RUNNING; false when there is no server or no
        /// configs.
        /// </summary>
        private bool IsSdkStreaming()
        {
            bool isStreaming = false;

            if (this.sdkServer != null)
            {
                foreach (SdkConfigParams cfg in this.sdkServer.configs)
                    isStreaming |= (cfg.RunStatus == SdkConfigParams.Status.RUNNING);
            }

            return isStreaming;
        }

        /// <summary>
        /// Registered with MainControl as its pair handler. When nothing is streaming it does
        /// nothing. When something is streaming and the user confirms, it drops the clients, stops
        /// the base, returns it to monitor mode and shows Reconnect; Cancel leaves everything as it
        /// was.
        /// </summary>
        void PairInitiated_Click(object sender, EventArgs e)
        {
            if (this.IsSdkStreaming())
            {
                if (MessageBox.Show(this, "Currently streaming samples.  Disconnect from all clients?",
                    "Disconnect?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    return;
                this.sdkServer.Disconnect();
                this.ws.StopBase();
                this.ws.StartMonitorMode();
                this.buttonReconnect.Visible = true;  // next time we show the controls, unhide this
            }
        }

        /// <summary>
        /// The base is stopped before the modal dialog and put back in monitor mode after it
        /// closes. Reconnect is shown only when clients were dropped here.
        /// </summary>
        void ConfigureButton_Click(object sender, EventArgs e)
        {
            bool weAreStreaming = this.IsSdkStreaming();

            if (weAreStreaming) {
                if (MessageBox.Show(this, "Currently streaming samples.  Disconnect from all clients?", 
                    "Disconnect?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel) 
                    return;
                this.sdkServer.Disconnect();
            }

            ws.StopBase();

            ConfigDialog dlg = new ConfigDialog(0, true, ws);
            dlg.ShowDialog();
            WSSettings settings = WSSettingsManager.Get().Settings[0];

            ws.StartMonitorMode();

            if(weAreStreaming)
                this.buttonReconnect.Visible = true;  // next time we show the controls, unhide this
        }

        private void buttonReconnect_Click(object sender, EventArgs e)
        {
            // Reconnect becomes visible only after sdkServer.Disconnect has been called, so the
            // server exists by the time this runs.
            this.sdkServer.Reconnect();
            this.buttonReconnect.Visible = false;
        }

        void ConfigureButton2_Click(object sender, EventArgs e)
        {
            ws.StopBase();

            ConfigDialog dlg = new ConfigDialog(1, true, ws);
            dlg.ShowDialog();
            WSSettings settings = WSSettingsManager.Get().Settings[1];

            // This puts the base back in monitor mode, as ConfigureButton_Click does. It does not
            // check for SDK streaming first.
            ws.StartMonitorMode();
        }

        /// <summary>
        /// Fills a 25-pixel band across the top, shading from white to the control color behind the
        /// banner.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            using (LinearGradientBrush brush = new LinearGradientBrush(
                new Point(0, 0),
                new Point(0, 25),
                Color.White,
                SystemColors.Control))
            {
                e.Graphics.FillRectangle(brush, new Rectangle(0, 0, Width, 25));
            }
        }

        /// <summary>
        /// Runs before the window first appears; if the base is not in monitor mode, the user is
        /// told and the window closes.
        /// </summary>
        private void BaseControlWindow_Load(object sender, EventArgs e)
        {
            if (!ws.InMonitorMode())
            {
                MessageBox.Show("This application can not run without a wireless base connected.", "No Base", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.Close();
            }
        }

        /// <summary>
        /// Appends a separator and two items to the window's system menu; their IDs come back
        /// through WndProc.
        /// </summary>
        void SetupSystemMenu()
        {
            
            int hMenu;
            
            hMenu = GetSystemMenu(this.Handle.ToInt32(), 0);
            AppendMenu(hMenu, 0x0A00, 0, null);
            AppendMenu(hMenu, 0, MNI_ABOUT, "About Trigno Control Utility...");
            AppendMenu(hMenu, 0, MNI_HELP, "Trigno Control Utility and SDK Help...");            
        }

        protected override void WndProc(ref Message m)
        { 
            base.WndProc(ref m);
            // 0x112 is WM_SYSCOMMAND, whose WParam carries the chosen item ID; base.WndProc runs
            // first so the standard system commands still work.
            if(m.Msg == 0x112)
            { 
                if (m.WParam.ToInt32() == MNI_ABOUT)
                {
                    MessageBox.Show("Trigno Control Utility Version " + Assembly.GetEntryAssembly().GetName().Version.ToString() + "\r\n\r\nCopyright Evrelix, Inc. 2010-2012", "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (m.WParam.ToInt32() == MNI_HELP)
                {
                    try
                    {
                        // The help file is found by relative name; any exception shows a short
                        // message instead.
                        Help.ShowHelp(this, "emgsdk.chm");
                    }
                    catch
                    {
                        MessageBox.Show("Sorry, but the help system is not available.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs every 500 ms, and only when the SDK server exists.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Any remote config disables local Start and Stop and shows the count, for example
            // "Remote (2 users)". With no configs, the method returns while a local button is
            // enabled, leaving local control alone; otherwise it shows 0 users and continues.
            if (this.sdkServer.configs.Count > 0) {
                StartButton.Enabled = false;
                StopButton.Enabled = false;
                labelRunning.Text = "Remote (" + this.sdkServer.configs.Count + (this.sdkServer.configs.Count == 1 ? " user)" : " users)");
            }
            else if (StartButton.Enabled || StopButton.Enabled || this.sdkServer.configs.Count > 0)
                return;
            else labelRunning.Text = "Remote (0 users)";
            
            // First, find out whether any client is streaming.
            bool streaming = this.IsSdkStreaming();
            
            // Next, set the trigger picture.

            
            bool anyTriggered = false;
            bool anyWaiting = false;
            foreach (SdkConfigParams aSDKparm in this.sdkServer.configs)
            {
                // No config with triggerStartIn gives the disabled trigger icon. Otherwise, any
                // config still waiting gives armed, and none waiting gives received.
                anyTriggered = (anyTriggered || aSDKparm.triggerStartIn);
                anyWaiting = anyWaiting || aSDKparm.waitingForTrigger;
            }

            if (!anyTriggered)
                pictureBoxSdkTrigger.Image = Properties.Resources.sdk_trigger_disabled;
            else if (anyWaiting)
                pictureBoxSdkTrigger.Image = Properties.Resources.sdk_trigger_armed;
            else
                pictureBoxSdkTrigger.Image = Properties.Resources.sdk_trigger_recv;
            

           
            // While streaming, the second Configure button is disabled and the label turns green.
            // Otherwise both Configure buttons are re-enabled, the label turns orange, and the
            // trigger icon goes back to disabled, overriding the choice just made above.
            if (streaming) {
                if (this.configureButton2 != null)
                    this.configureButton2.Enabled = false;
                this.labelRunning.BackColor = Color.LimeGreen;
                this.pictureBoxSdkStreaming.Image = Properties.Resources.sdk_datastream_on;
            } else {
                this.ConfigureButton.Enabled = true;
                if (this.configureButton2 != null) this.configureButton2.Enabled = true;
                this.labelRunning.BackColor = Color.Orange;
                this.pictureBoxSdkStreaming.Image = Properties.Resources.sdk_datastream_off;
                this.pictureBoxSdkTrigger.Image = Properties.Resources.sdk_trigger_disabled;
            }
        }

        private void BaseControlWindow_Shown(object sender, EventArgs e)
        {
        }
    }
}

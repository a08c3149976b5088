/*
 * Demo form that loads a two-sensor pipeline into the configuration grid and the expandable sensor
 * list. It answers the list's detail and expansion events with text and a property grid. The run
 * buttons show a modal start-wait dialog and then a countdown. Sysout messages appear in the
 * bottom message bar once the constructor has attached it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Base;
using DF;
using UIHelpers;

namespace UIHelpersExample
{
    /// <summary>
    /// One window with the UIHelpers controls as the acquisition application uses them: the
    /// pipeline configuration grid (its filter panel hosts the selected sensor's filter
    /// parameters), the expandable list of the configured sensors, and a start button that waits
    /// in the start-wait dialog and then counts the run down in the countdown label.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// Run length in seconds handed to the countdown label; the start delay goes to the wait
        /// dialog.
        /// </summary>
        private const int kRunSec = 10;
        private const float kStartDelaySec = 3f;

        /// <summary>
        /// Null until LoadPipeline runs, and replaced on every call.
        /// </summary>
        private PipelineConfigurationCollection mPCC;

        public ExampleForm()
        {
            // Must run first, because the handlers below attach to controls created here.
            InitializeComponent();
            Sysout.Get().MessageBar = messageBar;
            sensorList.ItemDetails += new ItemDetailsEventHandler(sensorList_ItemDetails);
            sensorList.ItemExpanded += new ItemExpandedEventHandler(sensorList_ItemExpanded);
            countdownLabel.CountdownDone += new EventHandler(countdownLabel_CountdownDone);
        }

        /// <summary>
        /// Builds a pipeline of two wired sensors, the first filtered, and shows
        /// it in the grid and the sensor list.
        /// </summary>
        public void LoadPipeline()
        {
            // A new configuration starts from freshly configured subsystem channels, as a test
            // definition's PrepForConfig does.
            DFController.Get().DFHardwareInputBlock.ConfigAllSubsystemChans();
            mPCC = new PipelineConfigurationCollection();
            // The wired sensors go on the A/D board.
            string board = null;
            // Takes the first A/D subsystem in the list. If there is none, board stays null and is
            // passed on as it is.
            foreach (InputSubsystemBase ss in DFController.Get().DFHardwareInputBlock.SubsystemList)
                if (board == null && ss is DaqMxAInSS)
                    board = ss.Name;
            AddSensor("EMG Sensor", "EMG", board, "FilterNTap1");
            AddSensor("Force Sensor", "Force", board, null);

            configurationGrid.LoadPCC(mPCC);
            foreach (SensorBase sensor in mPCC.Sensors)
                sensorList.AppendItem(sensor);
            // Sensors[0] is the EMG sensor added first, so it starts checked.
            sensorList.CheckItem(mPCC.Sensors[0]);
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eInformational, "Pipeline with " + mPCC.Sensors.Count + " sensors loaded");
        }

        private void AddSensor(string sensorType, string name, string subsystem, string filterName)
        {
            // As the grid's Add button does: the plug-in's sensor is named and added.
            SensorBase sensor = PlugInManager.Get().FindSensor(sensorType);
            sensor.UserAssignedName = name;
            // Every channel the sensor reports is assigned.
            mPCC.AddSensor(sensor, subsystem, sensor.NumChannels);
            if (filterName != null)
                mPCC.SetSensorFilter(sensor, filterName);
        }

        private void sensorList_ItemDetails(object sender, ItemDetailsEventArgs e)
        {
            SensorBase sensor = (SensorBase)e.DetailData;
            // A sensor with 2 channels on a subsystem named Dev1 shows "Dev1, 2 ch".
            e.DetailText = sensor.SSName + ", " + sensor.NumChannels + " ch";
        }

        private void sensorList_ItemExpanded(object sender, ItemExpandedEventArgs e)
        {
            // The expanded item hosts an editable property grid over its expansion data, with the
            // toolbar and help pane hidden.
            PropertyGrid grid = new PropertyGrid();
            grid.ToolbarVisible = false;
            grid.HelpVisible = false;
            grid.SelectedObject = e.ExpansionData;
            e.ExpansionControl = grid;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            StartWaitDialog dlg = new StartWaitDialog(kStartDelaySec, new Font(Font.FontFamily, 16, FontStyle.Bold));
            // ShowDialog blocks until the dialog closes. On abort the method returns with the
            // start button still enabled.
            dlg.ShowDialog(this);
            if (dlg.Aborted)
                return;
            // Kept disabled so runs cannot overlap; only CountdownDone enables it again.
            startButton.Enabled = false;
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eInformational, "Run started");
            countdownLabel.StartTimer(kRunSec);
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            // Stopping the timer does not re-enable the start button here.
            countdownLabel.StopTimer();
        }

        private void countdownLabel_CountdownDone(object sender, EventArgs e)
        {
            startButton.Enabled = true;
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eInformational, "Run done");
        }

        /// <summary>
        /// Bottom-docked controls are laid out from the last one added, so messageBar sits lowest,
        /// runPanel sits above it, and tabControl fills the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.pipelineTab = new System.Windows.Forms.TabPage();
            this.sensorsTab = new System.Windows.Forms.TabPage();
            this.configurationGrid = new UIHelpers.SimpleConfigurationGrid();
            this.sensorList = new UIHelpers.SensorExpandableList();
            this.runPanel = new System.Windows.Forms.Panel();
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.countdownLabel = new UIHelpers.CountdownLabel();
            this.messageBar = new Base.MessageBar();
            this.SuspendLayout();
            // 
            // configurationGrid
            // 
            this.configurationGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.configurationGrid.Name = "configurationGrid";
            // 
            // sensorList
            // 
            this.sensorList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sensorList.Name = "sensorList";
            // 
            // pipelineTab, sensorsTab
            // 
            this.pipelineTab.Text = "Pipeline";
            this.pipelineTab.Controls.Add(this.configurationGrid);
            this.sensorsTab.Text = "Sensors";
            this.sensorsTab.Controls.Add(this.sensorList);
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Controls.Add(this.pipelineTab);
            this.tabControl.Controls.Add(this.sensorsTab);
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(8, 8);
            this.startButton.Size = new System.Drawing.Size(90, 30);
            this.startButton.Text = "Start run";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(104, 8);
            this.stopButton.Size = new System.Drawing.Size(90, 30);
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // countdownLabel
            // 
            this.countdownLabel.Location = new System.Drawing.Point(200, 8);
            this.countdownLabel.Size = new System.Drawing.Size(120, 30);
            // 
            // runPanel
            // 
            this.runPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.runPanel.Height = 46;
            this.runPanel.Controls.Add(this.startButton);
            this.runPanel.Controls.Add(this.stopButton);
            this.runPanel.Controls.Add(this.countdownLabel);
            // 
            // messageBar
            // 
            this.messageBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            // 
            // ExampleForm
            // 
            this.ClientSize = new System.Drawing.Size(1170, 760);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.runPanel);
            this.Controls.Add(this.messageBar);
            this.Text = "UIHelpers example";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage pipelineTab;
        private System.Windows.Forms.TabPage sensorsTab;
        private UIHelpers.SimpleConfigurationGrid configurationGrid;
        private UIHelpers.SensorExpandableList sensorList;
        private System.Windows.Forms.Panel runPanel;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private UIHelpers.CountdownLabel countdownLabel;
        private Base.MessageBar messageBar;
    }
}

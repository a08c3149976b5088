using System;
using System.Drawing;
using System.Windows.Forms;
using Base;
using CommandManagement;
using DF;

namespace EW4App
{
    /// <summary>
    /// The main window: the run commands on a tool strip, the test's configuration, operator and
    /// subject panels and its output containers on tabs, and the message bar and status readout
    /// at the bottom.
    /// </summary>
    public class MainWindow : Form
    {
        private ToolStrip mToolStrip = new ToolStrip();
        private TabControl mTabs = new TabControl();
        private TabPage mConfigurationTab = new TabPage("Configuration");
        private TabPage mOperatorTab = new TabPage("Operator");
        private TabPage mSubjectTab = new TabPage("Subject");
        private TabPage mOutputTab = new TabPage("Output");
        private MessageBar mMessageBar = new MessageBar();
        private LowerAppReadout mReadout = new LowerAppReadout();
        private TestDefinitionBase mTest;

        public MainWindow()
        {
            Text = "EW4App";
            Size = new Size(1100, 780);

            mTabs.Dock = DockStyle.Fill;
            mTabs.TabPages.AddRange(new TabPage[] { mConfigurationTab, mOperatorTab, mSubjectTab, mOutputTab });
            mMessageBar.Dock = DockStyle.Bottom;
            mReadout.Dock = DockStyle.Bottom;
            Controls.Add(mTabs);
            Controls.Add(mToolStrip);
            Controls.Add(mMessageBar);
            Controls.Add(mReadout);

            Sysout.Get().MessageBar = mMessageBar;
            LowerAppReadout.Set(mReadout);

            RegisterGlobalCommands();
        }

        /// <summary>
        /// The test in the window, once LoadTest has run.
        /// </summary>
        public TestDefinitionBase Test
        {
            get { return mTest; }
        }

        /// <summary>
        /// The global commands the output containers bind their controls to, and the run commands,
        /// which the current test carries out through its local commands of the same names.
        /// </summary>
        private void RegisterGlobalCommands()
        {
            CommandManager manager = CommandManager.Get();
            manager.Commands.Add(new Command("POCMaximizeSelf", POCMaximizeSelfExecute, POCColumnCommandUpdate));
            manager.Commands.Add(new Command("POCEqualSizeSelf", POCEqualSizeSelfExecute, POCColumnCommandUpdate));
            foreach (string name in new string[] { "ZoomInTime", "ZoomOutTime" })
                manager.Commands.Add(new Command(name, manager.DispatchCommandExecute, manager.DispatchCommandUpdate));

            AddRunCommand("TestPreview", "Preview");
            AddRunCommand("TestPlay", "Record");
            AddRunCommand("TestPause", "Pause");
            AddRunCommand("TestStop", "Stop");
            AddRunCommand("TestCancel", "Cancel");
            AddRunCommand("TestPlayback", "Play back last recording");
        }

        private void AddRunCommand(string inName, string inText)
        {
            Command command = new Command(inName, CommandManager.Get().DispatchCommandExecute, CommandManager.Get().DispatchCommandUpdate);
            CommandManager.Get().Commands.Add(command);
            ToolStripButton button = new ToolStripButton(inText);
            // The outputs are shown before the command starts the data flow.
            if (inName == "TestPreview" || inName == "TestPlay" || inName == "TestPlayback")
                button.Click += delegate { mTabs.SelectedTab = mOutputTab; };
            mToolStrip.Items.Add(button);
            command.CommandUIControls.Add(button);
        }

        /// <summary>
        /// The output containers are columns of a table; a container's menu item carries the
        /// container in its Tag.
        /// </summary>
        private static TableLayoutPanel ColumnsOf(object inSender, out Control outPOC)
        {
            ToolStripItem item = inSender as ToolStripItem;
            outPOC = (item != null) ? item.Tag as Control : null;
            return (outPOC != null) ? outPOC.Parent as TableLayoutPanel : null;
        }

        private void POCMaximizeSelfExecute(object sender, Command cmd)
        {
            Control poc;
            TableLayoutPanel columns = ColumnsOf(sender, out poc);
            if (columns == null)
                return;
            int column = columns.GetColumn(poc);
            for (int i = 0; i < columns.ColumnStyles.Count; i++)
                columns.ColumnStyles[i] = new ColumnStyle(SizeType.Percent, (i == column) ? 100 : 0);
        }

        private void POCEqualSizeSelfExecute(object sender, Command cmd)
        {
            Control poc;
            TableLayoutPanel columns = ColumnsOf(sender, out poc);
            if (columns == null)
                return;
            for (int i = 0; i < columns.ColumnStyles.Count; i++)
                columns.ColumnStyles[i] = new ColumnStyle(SizeType.Percent, 100f / columns.ColumnStyles.Count);
        }

        private void POCColumnCommandUpdate(object sender, Command cmd)
        {
            Control poc;
            TableLayoutPanel columns = ColumnsOf(sender, out poc);
            cmd.Enabled = columns != null && columns.ColumnStyles.Count > 1;
        }

        /// <summary>
        /// Calls the first Test snap-in the plug-in manager found, and shows its panels and
        /// outputs.
        /// </summary>
        public void LoadTest()
        {
            if (PlugInManager.Get().SnapInTestList.Count == 0)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, "No test snap-in was found beside the program.");
                return;
            }
            mTest = (TestDefinitionBase)PlugInManager.Get().SnapInTestList[0].Instance;
            mTest.InitTestOnCall(null, null);
            mTest.SetupUIAddInsOnLoad();
            Text = "EW4App - " + mTest.GetDisplayName();

            Host(mConfigurationTab, mTest.ConfigurationPanel);
            Host(mOperatorTab, mTest.OperatorPanel);
            Host(mSubjectTab, mTest.SubjectPanel);
            Host(mOutputTab, mTest);
        }

        private static void Host(TabPage inTab, Control inPanel)
        {
            if (inPanel == null)
                return;
            inPanel.Dock = DockStyle.Fill;
            inTab.Controls.Add(inPanel);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            DFController.Get().StopDF();
            // The hardware is let go as the program ends (the PM base's threads and status window
            // with it).
            DFController.Get().DFHardwareInputBlock.ReleaseResources();
            base.OnFormClosing(e);
        }
    }
}

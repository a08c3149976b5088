using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Base;
using DF;
using UIHelpers;
using Xunit;

namespace EW4App.Tests
{
    /// <summary>
    /// The configuration grid in the program's Configuration tab, used through its controls.
    /// </summary>
    [Collection("Program")]
    public class ConfigurationGridTests
    {
        private readonly ProgramFixture mProgram;

        public ConfigurationGridTests(ProgramFixture inProgram)
        {
            mProgram = inProgram;
            // The Configuration tab is shown (a run shows the Output tab).
            TabPage tab = (TabPage)mProgram.Test.ConfigurationGrid.Parent;
            ((TabControl)tab.Parent).SelectedTab = tab;
        }

        private T Control<T>(string inName)
        {
            return (T)typeof(SimpleConfigurationGrid).GetField(inName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mProgram.Test.ConfigurationGrid);
        }

        private DataGridView Sensors
        {
            get { return Control<DataGridView>("dataGridView1"); }
        }

        private PipelineConfigurationCollection PCC
        {
            get { return mProgram.Test.TCD.PCC; }
        }

        /// <summary>
        /// Lets the window go idle (the grid updates its buttons when idle), clicks a button of the
        /// grid, closing the message box it may show, and lets the window go idle again. Under Mono
        /// DoEvents raises no Idle, so it is raised here as the program's message loop does.
        /// </summary>
        private void Click(string inButton)
        {
            Application.RaiseIdle(EventArgs.Empty);
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != mProgram.Window).ToArray())
                    dialog.Close();
            };
            closer.Start();
            Control<Button>(inButton).PerformClick();
            closer.Stop();
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
            Application.RaiseIdle(EventArgs.Empty);
        }

        /// <summary>
        /// Clicks a cell of the sensor grid (column -1: the row's header) through the grid's
        /// mouse handlers, as Mono's message loop calls them, and lets the window go idle.
        /// </summary>
        private void ClickCell(int inColumn, int inRow)
        {
            System.Drawing.Rectangle cell = Sensors.GetCellDisplayRectangle(inColumn, inRow, false);
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(DataGridView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Sensors, new object[] { e });
            Application.DoEvents();
            Application.RaiseIdle(EventArgs.Empty);
        }

        private void SelectRow(int inRow)
        {
            ClickCell(-1, inRow);
        }

        /// <summary>
        /// Chooses a filter in a row's filter cell as a user does: the cell is edited and the
        /// choice committed in its combo box.
        /// </summary>
        private void ChooseFilter(int inRow, string inFilter)
        {
            ClickCell(Sensors.Columns["FilterForAll"].Index, inRow);
            Sensors.BeginEdit(true);
            ComboBox combo = (ComboBox)Sensors.EditingControl;
            combo.SelectedItem = inFilter;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
            Sensors.EndEdit();
            Assert.Equal(inFilter, PCC.Sensors[inRow].FilterForAllName);
            Assert.Equal(inFilter, Sensors.Rows[inRow].Cells["FilterForAll"].Value);
        }

        /// <summary>
        /// The sensor grid lists the configuration's sensors and the channel grid the selected
        /// sensor's channels, each column showing its property of the row's object.
        /// </summary>
        private void AssertShowsTheSensors()
        {
            DataGridView channels = Control<DataGridView>("channelDataGridView");
            SensorBase selected = mProgram.Test.ConfigurationGrid.SelectedSensor;
            // The highlighted row is the current one, the sensor whose channels are shown.
            Assert.Equal(Sensors.SelectedRows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem), Sensors.CurrentRow == null ? new object[0] : new[] { selected });
            Assert.Equal(PCC.Sensors.ToArray(), Sensors.Rows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).ToArray());
            Assert.Equal(selected == null ? new object[0] : selected.OwnedCDPDs.Select(c => c.IChan).ToArray(),
                channels.Rows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).ToArray());
            foreach (DataGridView grid in new[] { Sensors, channels })
                foreach (DataGridViewRow row in grid.Rows)
                    foreach (DataGridViewColumn column in grid.Columns)
                    {
                        PropertyDescriptor property = TypeDescriptor.GetProperties(row.DataBoundItem)[column.DataPropertyName];
                        if (property != null)
                            Assert.Equal(property.GetValue(row.DataBoundItem), row.Cells[column.Index].Value);
                    }
        }

        // A sensor added in the grid is shown in its row with each property in its column; a
        // second Add of that sensor is refused with the grid's message and leaves the
        // configuration as it was, and the run records each sensor once.
        [Fact]
        public void AddedSensorIsShownInItsColumns_ASecondAddIsRefused_AndTheRunRecords()
        {
            int count = PCC.Sensors.Count;
            Control<ComboBox>("sensorTypeComboBox").SelectedItem = "Avanti Sensor";
            Control<ComboBox>("inputSubsystemComboBox").SelectedItem = "Trigno Wireless System";
            Click("addSensorButton");
            Assert.Equal(count + 1, PCC.Sensors.Count);
            AssertShowsTheSensors();

            string[] names = PCC.Sensors.Select(s => s.UserAssignedName).ToArray();
            Click("addSensorButton");
            Assert.Contains("Duplicate sensors not allowed", Sysout.Get().MessageBar.TextControl.Text);
            Assert.Equal(names, PCC.Sensors.Select(s => s.UserAssignedName).ToArray());
            AssertShowsTheSensors();

            mProgram.Test.TCD.RepDuration = 1;
            mProgram.Run("Record");
            Assert.Equal(DBRepRun.ECompletionCode.eRepOK, new DBRepRun(mProgram.Test.RepRun.Key).FinalStatus);
            Assert.Equal(PCC.Sensors.Sum(s => s.OwnedCDPDs.Count), DFController.Get().CDPList.Count);
        }

        // Each filter chosen in a sensor's filter cell is applied and shown: two in a row on the
        // first sensor, then one on the second.
        [Fact]
        public void EachFilterChosenInTheGridIsApplied()
        {
            ChooseFilter(0, "FilterSqEmg");
            ChooseFilter(0, "FilterNTap1");
            ChooseFilter(1, "FilterSqEmg");
        }

        // With an audio/video sensor added, a row selected by its header is the current one, its
        // sensor's channels shown in their columns; removing the last row, then the first, then
        // the rest down to the only one, each selected by its header, removes that sensor alone
        // and leaves the program running with the remaining sensors shown in their columns.
        [Fact]
        public void RemovingTheLastTheFirstAndTheOnlyRowShowsTheRemainingSensors()
        {
            Control<ComboBox>("sensorTypeComboBox").SelectedItem = "A/V combined";
            Control<ComboBox>("inputSubsystemComboBox").SelectedItem = "Stand-in camera";
            Click("addSensorButton");
            Assert.True(PCC.Sensors.Count >= 3);
            for (int row = 0; row < Sensors.Rows.Count; row++)
            {
                SelectRow(row);
                AssertShowsTheSensors();
            }

            SensorBase[] sensors = PCC.Sensors.ToArray();
            SelectRow(Sensors.Rows.Count - 1);
            Click("removeSensorButton");
            Assert.Equal(sensors.Take(sensors.Length - 1), PCC.Sensors);
            AssertShowsTheSensors();

            sensors = PCC.Sensors.ToArray();
            SelectRow(0);
            Click("removeSensorButton");
            Assert.Equal(sensors.Skip(1), PCC.Sensors);
            AssertShowsTheSensors();

            while (PCC.Sensors.Count > 0)
            {
                sensors = PCC.Sensors.ToArray();
                SelectRow(Sensors.Rows.Count - 1);
                Click("removeSensorButton");
                Assert.Equal(sensors.Take(sensors.Length - 1), PCC.Sensors);
                AssertShowsTheSensors();
            }
            Assert.Empty(Sensors.Rows);
        }
    }
}

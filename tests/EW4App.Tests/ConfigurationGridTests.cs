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

        private void SelectRow(int inRow)
        {
            Sensors.CurrentCell = Sensors.Rows[inRow].Cells[0];
            Application.DoEvents();
        }

        /// <summary>
        /// The sensor grid lists the configuration's sensors and the channel grid the selected
        /// sensor's channels, each column showing its property of the row's object.
        /// </summary>
        private void AssertShowsTheSensors()
        {
            DataGridView channels = Control<DataGridView>("channelDataGridView");
            SensorBase selected = mProgram.Test.ConfigurationGrid.SelectedSensor;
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

        // With an audio/video sensor added, each sensor's channels are shown in their columns;
        // removing the last row, then the first, then the rest down to the only one leaves the
        // program running with the remaining sensors shown in their columns.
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

            SensorBase last = PCC.Sensors.Last();
            SelectRow(Sensors.Rows.Count - 1);
            Click("removeSensorButton");
            Assert.DoesNotContain(last, PCC.Sensors);
            AssertShowsTheSensors();

            SensorBase first = PCC.Sensors.First();
            SelectRow(0);
            Click("removeSensorButton");
            Assert.DoesNotContain(first, PCC.Sensors);
            AssertShowsTheSensors();

            while (PCC.Sensors.Count > 0)
            {
                SelectRow(Sensors.Rows.Count - 1);
                Click("removeSensorButton");
                AssertShowsTheSensors();
            }
            Assert.Empty(Sensors.Rows);
        }
    }
}

/*
 * Tests the sensor settings dialog by calling its private handlers through reflection, without its
 * WPF panes. Options loads the dialog's options table, and a chosen row becomes the SensorConfigs
 * a pane would raise. The first test points the config and data homes and the simulated bases at a
 * fresh temporary folder before WS is created. It then checks the sensor's mode, flags and
 * channels, applies and closes, and reads back the saved settings XML. The second test builds an
 * AvantiConfig for each sample mode the table lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Base;
using DF.Trigno;
using UIHelpersWpf;
using Xunit;

namespace DF.Tests
{
    /// <summary>
    /// The sensor settings dialog (SensorSettingsAvanti) behind a tile's Settings button. Its
    /// panes are WPF and do not run here; what a pane raises, a SensorConfigs built from its row
    /// of the dialog's options table, is handed to the dialog's handler as the pane would.
    /// </summary>
    [Collection("Simulated bases")]
    public class SensorSettingsTests
    {
        static DataTable Options()
        {
            DataSet options = new DataSet();
            using (Stream s = typeof(SensorSettingsAvanti).Assembly.GetManifestResourceStream("JALNERO.SensorOptions.xml"))
                options.ReadXml(s);
            // Only the first table of the DataSet is used, so the resource's rows must read into
            // it.
            return options.Tables[0];
        }

        static void Call(object o, string method, params object[] args)
        {
            // A missing method name gives a null from GetMethod and a NullReferenceException here,
            // and an exception inside the handler arrives wrapped in TargetInvocationException.
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        [Fact]
        public void PaneChoiceIsAppliedToTheSensorAndSavedWithTheBaseSettings()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SensorSettingsTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            // One simulated base with one type-14 sensor in slot 2, which the dialog reaches as
            // sensorNumber 1 and the test as ws.sensors[1].
            File.WriteAllText(Path.Combine(dir, "bases.xml"), "<SimulatedBases><Base><Sensor Slot=\"2\" Type=\"14\" /></Base></SimulatedBases>");
            Environment.SetEnvironmentVariable("TRIGNO_BASES", Path.Combine(dir, "bases.xml"));
            Sysout.Get().MessageBar = new MessageBar();

            WS ws = new WS();
            // The tile's window, and the dialog as StatusControl.ShowSensorSettingsWindow leaves
            // it for the sensor in slot 2.
            Form window = new Form();
            StatusControl tiles = new StatusControl();
            tiles.ws = ws;
            window.Controls.Add(tiles);
            window.ActiveControl = tiles;
            SensorSettingsAvanti dialog = new SensorSettingsAvanti();
            dialog.ws = ws;
            dialog.sensorNumber = 1;
            dialog.baseNum = 0;
            dialog.Owner = window;
            try
            {
                // "EMG + Orientation" of the Avanti pane (Type14Config), pitch/roll/yaw chosen.
                DataRow row = Options().Select("Type LIKE '14,*' AND AX='4'").Single();
                // Select must match exactly one row; Single throws on none or several.
                int mode = Convert.ToInt32(row["SampleMode"]);
                // A D0, D1 or D2 cell holding "1" turns that digital flag on; any other text
                // leaves it off.
                Call(dialog, "sensorConfigChanged", dialog, new SensorConfigs(mode, row["D0"].ToString() == "1", row["D1"].ToString() == "1", row["D2"].ToString() == "1", true, true));

                SensorBase sensor = ws.sensors[1];
                Assert.Equal(mode, sensor.SensorSamplingMode);
                Assert.True(sensor.dio_2 && sensor.OrientationEnabled && sensor.PryEnabled);
                // EMG, four quaternion parts and their accuracy.
                Assert.Equal(6, sensor.Chans.Count);

                Call(dialog, "buttonApplyAndClose_Click", dialog, EventArgs.Empty);
                Assert.Equal(mode, ws.sensorInfo[0][1].mode);
                WSSettings saved;
                using (StreamReader r = new StreamReader(WSSettingsManager.GetSettingsBasePath() + "WSSettings.xml"))
                    saved = ((List<WSSettings>)new XmlSerializer(typeof(List<WSSettings>)).Deserialize(r))[0];
                // The saved list's first entry is base 0, and its per-sensor arrays are indexed
                // like ws.sensors.
                Assert.Equal(mode, saved.SensorSampleMode[1]);
                Assert.True(saved.DigitalOutput2[1] && !saved.DigitalOutput1[1] && !saved.DigitalOutput3[1]);
                Assert.Equal(1, saved.OrientationOutputType);
            }
            finally
            {
                // Runs even when an assertion fails; disposing the window also disposes the
                // StatusControl it holds.
                ws.StopBase();
                window.Dispose();
            }
        }

        [Fact]
        public void EverySampleModeThePanesOfferConfiguresASensor()
        {
            // Distinct builds one AvantiConfig per mode, however many rows share it.
            foreach (int mode in Options().Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["SampleMode"])).Distinct())
                Assert.True(new AvantiConfig(mode).Attributes.ContainsKey("Packets_per_Frame"), "sample mode " + mode);
        }
    }
}

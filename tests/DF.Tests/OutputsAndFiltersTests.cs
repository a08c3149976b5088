using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Base;
using CommandManagement;
using GMap.NET.WindowsForms;
using Infragistics.UltraGauge.Resources;
using Infragistics.Win.UltraWinGauge;
using Utilities;
using Xunit;

namespace DF.Tests
{
    /// <summary>
    /// The pipeline outputs, filters and sensor snap-ins, each on a run of the synthesized source
    /// through the pipeline as the acquisition application's test builds it.
    /// </summary>
    public class OutputsAndFiltersTests : IDisposable
    {
        const double kRate = 1000;

        /// <summary>
        /// The window of the test's run.
        /// </summary>
        Form mWindow;

        /// <summary>
        /// The synthesized sensors run at 1000 Hz; the controller's rate is given back after each
        /// test.
        /// </summary>
        readonly double mRate = DFController.Get().SampleRate;

        /// <summary>
        /// The run's outputs are taken down as the program does before the next run, and their
        /// window is hidden.
        /// </summary>
        public void Dispose()
        {
            DFController.Get().SampleRate = mRate;
            if (mWindow != null)
            {
                DFController.Get().CleanupAfterPrepForRun();
                mWindow.Hide();
            }
        }

        class Sequencer : SequencerBase
        {
        }

        /// <summary>
        /// Starts the database and the data-flow controller as the program's sequencer does (once
        /// for all tests of the assembly), with the global commands its main window adds.
        /// </summary>
        static void Start()
        {
            Sysout.Get().MessageBar = new MessageBar();
            if (Sysout.MF == null)
                Sysout.MF = new Form();
            if (LowerAppReadout.Get() == null)
                LowerAppReadout.Set(new LowerAppReadout());
            CommandManager cm = CommandManager.Get();
            foreach (string name in new[] { "POCMaximizeSelf", "POCEqualSizeSelf", "ZoomInTime", "ZoomOutTime" })
                if (cm.Commands[name] == null)
                    cm.Commands.Add(new Command(name, cm.DispatchCommandExecute, cm.DispatchCommandUpdate));
            DFController c = DFController.Get();
            // The pipeline is built again when another test class left one of its own (other
            // blocks, subsystems with channels that would time the synthesized source).
            if (c.DFHardwareInputBlock != null && c.DFHardwareInputBlock == sInput)
                return;
            if (c.DFHardwareInputBlock != null)
                c.CleanupAfterPrepForRun();
            Sequencer seq = new Sequencer();
            if (c.DFHardwareInputBlock == null)
            {
                string home = Path.Combine(Path.GetTempPath(), "OutputsAndFiltersTests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                c.ThisRunSampleDataPath = home;
                ((IOwnedBySequencer)DB.Get()).InitPhase1(seq);
            }
            ((IOwnedBySequencer)c).InitPhase1(seq);
            ((IOwnedBySequencer)c).InitPhase3();
            sInput = c.DFHardwareInputBlock;
        }

        static DFInputBlock sInput;

        /// <summary>
        /// A synthesized sensor: a ramp from inFrom to inTo over the run, or (inHz > 0) a sine
        /// between inFrom and inTo at inHz over a run of inSeconds.
        /// </summary>
        static SensorSynthesizedWaveform Synth(string inName, float inFrom, float inTo, double inHz, double inSeconds)
        {
            SensorSynthesizedWaveform sensor = new SensorSynthesizedWaveform();
            sensor.UserAssignedName = inName;
            sensor.SWD = new SyntheticWaveformDescriptor(inName);
            WaveformSegment segment = sensor.SWD.MakeRemainingSegment();
            segment.WaveformType = inHz > 0 ? ESynthesizedWaveformType.eSineWave : ESynthesizedWaveformType.eRamp;
            // The sine runs over 0..1 before V1 scales it and V2 shifts it.
            segment.V1 = inHz > 0 ? inTo - inFrom : inFrom;
            segment.V2 = inHz > 0 ? inFrom : inTo;
            segment.Omega = (float)(inHz * inSeconds);
            return sensor;
        }

        /// <summary>
        /// Runs inSeconds of the synthesized sensors into one output made from inTemplate, in a
        /// scrolling container, with a strip from each channel, as the program's test does; each
        /// channel goes through inFilter in the output filter stack when one is given. inPrepare
        /// sees the channels' paths before the run is prepared, inWhileRunning the output while
        /// the data flows.
        /// </summary>
        PipelineOutputBase Run(double inSeconds, PipelineOutputBase inTemplate, SensorBase[] inSensors,
            DFFilterBase inFilter = null, Action<ChannelDataPath> inPrepare = null, Action<PipelineOutputBase> inWhileRunning = null)
        {
            Start();
            DFController c = DFController.Get();
            c.CleanupAfterPrepForRun();
            c.ClearConfigurationLists();
            c.DFInputFilterStackBlock.ClearStack();
            c.DFOutputFilterStackBlock.ClearStack();
            c.SampleRate = kRate;
            c.RequestPlayDuration = inSeconds;
            DFInputBlock input = c.DFHardwareInputBlock;
            input.ConfigAllSubsystemChans();
            InputSubsystemBase synth = input.SubsystemsOfType(EInputSubsystemType.eSynthesizedData).Cast<InputSubsystemBase>().First();
            // The source streams its samples as time goes by.
            ObjectList parameters = synth.GetParameters();
            parameters[parameters.Count - 1] = true;
            synth.SetParameters(parameters);
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            foreach (SensorBase sensor in inSensors)
                pcc.AddSensor(sensor, synth.Name, 1);

            DFOutputManager outputs = c.DFOutputManagerBlock;
            Form window = mWindow = new Form { Width = 900, Height = 500 };
            PipelineOutputContainerBase poc = outputs.CreateAndAddPOCInstance(new ScrollingPOC());
            poc.Dock = DockStyle.Fill;
            window.Controls.Add(poc);
            window.Show();
            PipelineOutputBase po = outputs.CloneAndAddPipelineOutput("Output", inTemplate, poc);
            DFFilterBase filter = inFilter == null ? null : c.DFOutputFilterStackBlock.AddFilter(inFilter);
            foreach (SensorBase sensor in inSensors)
            {
                ChannelDataPath cdp = sensor.OwnedCDPDs[0].MakeCDP();
                if (filter != null)
                    cdp.OutputFilterStackBlock.FilterInstances.Add(filter);
                cdp.OutputManagerBlock.StripList.Add(new OMStrip(0, 0, po, po.MainPort, new DrawingParameters()));
                c.AddCDP(cdp);
                if (inPrepare != null)
                    inPrepare(cdp);
            }
            c.PrepForRun();

            DBTestRun tr = new DBTestRun("Outputs");
            DB.Get().TestRunCollection.Add(tr);
            DBSetRun sr = new DBSetRun("Set 1", "", tr.Key, 1, DBSetRun.ECompletionCode.eSetStarted);
            DB.Get().SetRunCollection.Add(sr);
            DBRepRun rr = new DBRepRun("Rep 1", "", sr.Key, 1, DBRepRun.ECompletionCode.eRepStarted);
            DB.Get().RepRunCollection.Add(rr);
            DBDataset ds = new DBDataset(tr, sr, rr);
            DB.Get().DatasetCollection.Add(ds);
            c.DFStorageManagerBlock.CurrentDataset = ds;

            c.EnterChartPlotterMode();
            Assert.True(c.StartDF());
            Stopwatch watch = Stopwatch.StartNew();
            while (c.DataFlowing && watch.Elapsed.TotalSeconds < inSeconds + 20)
            {
                Application.DoEvents();
                if (inWhileRunning != null)
                    inWhileRunning(po);
                Thread.Sleep(10);
            }
            Assert.False(c.DataFlowing);
            Application.DoEvents();
            return po;
        }

        /// <summary>
        /// The samples a strip's channel shows over inT1..inT2, read back as the outputs read it.
        /// </summary>
        static float[] Shown(OMStrip inStrip, long inT1, long inT2)
        {
            ChannelBase chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(inStrip);
            return new SynchronousDataGetter(chan, new SampleTime(inT1), new SampleTime(inT2)).RetrieveData();
        }

        static double Rms(IEnumerable<float> inData)
        {
            return Math.Sqrt(inData.Average(v => (double)v * v));
        }

        /// <summary>
        /// A readout such as "950 m%" or "1.2 %" as a number.
        /// </summary>
        static double ReadoutValue(string inText)
        {
            Match m = Regex.Match(inText, @"(-?[0-9.]+)\s*([munkM]?)");
            double scale = m.Groups[2].Value switch { "m" => 1e-3, "u" => 1e-6, "n" => 1e-9, "k" => 1e3, "M" => 1e6, _ => 1 };
            return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * scale;
        }

        /// <summary>
        /// The values an output shows for its strips while the data flows: the bar heights, the
        /// readout, the gauges' needles, the last point of the map's route (latitude and longitude
        /// from the first two strips) and of the X-Y plot (X from the first strip, Y from the second).
        /// </summary>
        static double[] ShownValues(PipelineOutputBase inPO)
        {
            switch (inPO)
            {
                case POBarGraph bars:
                    float[] heights = (float[])typeof(POBarGraph).GetField("mCurrentValues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bars);
                    return heights.Select(v => (double)v).ToArray();
                case POPlotReadout readout:
                    string text = ((SegmentedDigitalGauge)((UltraGauge)readout.BandPlotArea.Controls[0]).Gauges[0]).Text;
                    return string.IsNullOrEmpty(text) ? new double[0] : new[] { ReadoutValue(text) };
                case POPlotGauge gauges:
                    return gauges.GaugePanel.GetGauges().Select(g => Convert.ToDouble(((RadialGauge)g.Gauges[0]).Scales[0].Markers[0].Value)).ToArray();
                case POPlotMap map:
                    List<GMap.NET.PointLatLng> route = ((GMapControl)map.BandPlotArea.Controls[0]).Overlays[0].Routes[0].Points;
                    return route.Count == 0 ? new double[0] : new[] { route.Last().Lat, route.Last().Lng };
                case POPlotXY xy:
                    List<System.Drawing.PointF>[] points = (List<System.Drawing.PointF>[])typeof(POPlotXY).GetField("mPoints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(xy);
                    return points.Length < 2 || points[1].Count == 0 ? new double[0] : new double[] { points[1].Last().X, points[1].Last().Y };
            }
            return null;
        }

        // Two ramps, 0 to 1 and 0 to 2 over the run: while the data flows, each output shows for
        // each strip a value its channel has had (the bar heights, the readout's one display
        // showing either channel, the gauges' needles), the map's and the X-Y plot's points pair
        // the two channels' values of one time, and the last values shown are those of the run's end.
        [Theory]
        [InlineData("POBarGraph")]
        [InlineData("POPlotReadout")]
        [InlineData("POPlotGauge")]
        [InlineData("POPlotMap")]
        [InlineData("POPlotXY")]
        public void OutputShowsItsChannelsValuesAsTheyCome(string inPO)
        {
            const double seconds = 2;
            PipelineOutputBase template = (PipelineOutputBase)Activator.CreateInstance(typeof(DFController).Assembly.GetType("DF." + inPO));
            int checks = 0;
            double last = 0;
            PipelineOutputBase output = Run(seconds, template, new SensorBase[] { Synth("A", 0, 1, 0, seconds), Synth("B", 0, 2, 0, seconds) }, inWhileRunning: po =>
            {
                double now = (long)DFController.Get().CurrentDFTime / kRate;
                double[] shown = ShownValues(po);
                if (now < 0.3 || shown.Length == 0 || shown.All(v => v == 0))
                    return;
                checks++;
                // The outputs may show data a little ahead of the controller's time.
                for (int i = 0; i < shown.Length; i++)
                    Assert.InRange(shown[i], 0, ((po is POPlotReadout) ? 2 : i + 1) * (now + 0.2) / seconds);
                if (po is POPlotMap || po is POPlotXY)
                    Assert.Equal(2 * shown[0], shown[1], 3);
                last = shown.Max();
            });
            Assert.True(checks > 5);
            Assert.True(last > 0.75);
            // A value axis takes in the synthesized channels' range (0..1).
            if (output.BandYAxis != null)
                Assert.True(output.BandYAxis.FirstSampleValue <= 0 && output.BandYAxis.LastSampleValue >= 1);
        }

        // A band's value axis takes in the range of each of its strips: the first channel's input
        // range widened to -5..5, the second's left at 0..1.
        [Theory]
        [InlineData("POPlotCurve")]
        [InlineData("POBarGraph")]
        public void ValueAxisTakesInTheRangeOfEachStrip(string inPO)
        {
            PipelineOutputBase template = (PipelineOutputBase)Activator.CreateInstance(typeof(DFController).Assembly.GetType("DF." + inPO));
            PipelineOutputBase po = Run(1, template, new SensorBase[] { Synth("Wide", 0, 1, 0, 1), Synth("Narrow", 0, 1, 0, 1) }, inPrepare: cdp =>
            {
                InputBlockChannel chan = (InputBlockChannel)DFController.Get().DFHardwareInputBlock.InternalChannelList[cdp.InputBlock.ChanNames[0], cdp.InputBlock.SS];
                if (cdp.Sensor.UserAssignedName == "Wide")
                {
                    chan.RangeMin = -5;
                    chan.RangeMax = 5;
                }
            });
            Assert.True(po.BandYAxis.FirstSampleValue <= -5 && po.BandYAxis.LastSampleValue >= 5);
        }

        // After a run, zooming the time axis in and scrolling it reload the outputs' data: the
        // gauges show the channels' values at the time cursor, which stays in place on the screen.
        [Fact]
        public void ZoomAndScrollAfterTheRunShowTheValuesAtTheTimeCursor()
        {
            PipelineOutputBase po = Run(2, new POPlotGauge(), new SensorBase[] { Synth("A", 0, 1, 0, 2), Synth("B", 0, 2, 0, 2) });
            TimeAxis axis = po.ThisTimeAxis;

            axis.ZoomToFit(SampleTime.Zero, new SampleTime(500), true);
            axis.MoveTime(new SampleTime(1000), false, true);
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            Assert.InRange((long)(axis.RightTime - axis.LeftTime), 500, 1000);
            Assert.Equal(1000L, (long)axis.LeftTime);
            double cursor = (long)axis.CTI.Time / kRate;
            Assert.InRange(cursor, 1.0, (long)axis.RightTime / kRate);
            double[] shown = ShownValues(po);
            Assert.Equal(cursor / 2, shown[0], 2);
            Assert.Equal(cursor, shown[1], 2);
        }

        // The audio output queues the selected channel's samples for the sound card while the data
        // flows, and empties its queue when the run stops.
        [Fact]
        public void AudioOutputQueuesTheRunsSamples()
        {
            int queuedMs = 0;
            POAudioOutput audio = (POAudioOutput)Run(1, new POAudioOutput(), new SensorBase[] { Synth("Tone", -1, 1, 50, 1) },
                inWhileRunning: po => queuedMs = Math.Max(queuedMs, ((POAudioOutput)po).AudioOutput.BufferSizeMs));
            Assert.InRange(queuedMs, 500, 2000);
            Assert.Equal(0, audio.AudioOutput.BufferSizeMs);
        }

        // A 50 Hz low-pass FilterNTap1 in the output filter stack keeps a 5 Hz sine and removes a
        // 200 Hz one; a 1 Hz square comes out from the filter's NumTaps-th sample on (before, the
        // filter gives zeros), its edges late by the filter's group delay, (NumTaps + 1) / 2
        // samples.
        [Fact]
        public void FilterNTap1LowPassKeepsTheSlowSineAndRemovesTheFastOne()
        {
            FilterNTap1 lowPass = new FilterNTap1 { NTapFilterType = FilterNTap1.ENTapFilterType.eLowPass, CutoffFreq = 50, NumTaps = 101, WindowType = FilterNTap1.EFilterWindowType.eBLACKMAN };
            SensorSynthesizedWaveform square = Synth("Square", -1, 1, 1, 2);
            square.SWD.Segments[0].WaveformType = ESynthesizedWaveformType.eSquare;
            PipelineOutputBase po = Run(2, new POPlotCurve(), new SensorBase[] { Synth("Slow", -1, 1, 5, 2), Synth("Fast", -1, 1, 200, 2), square }, lowPass);

            Assert.InRange(Rms(Shown(po.MainPort.Strips[0], 800, 1800)), 0.65, 0.75);
            Assert.InRange(Rms(Shown(po.MainPort.Strips[1], 800, 1800)), 0, 0.01);
            float[] filtered = Shown(po.MainPort.Strips[2], 0, 1500);
            Assert.All(filtered.Take(101), v => Assert.Equal(0, v));
            Assert.All(filtered.Skip(101).Take(400), v => Assert.InRange(v, 0.99, 1.01));
            int[] edges = Enumerable.Range(102, 1398).Where(i => Math.Sign(filtered[i]) != Math.Sign(filtered[i - 1])).ToArray();
            Assert.Equal(new[] { 551, 1051 }, edges);
        }

        // "Remove Mean" on a channel puts a FilterSqEmg in the input filter stack: a 20 Hz sine
        // about 1 V is shown about 0 V, the sine kept.
        [Fact]
        public void RemoveMeanOnAChannelTakesTheOffsetOffItsData()
        {
            PipelineOutputBase po = Run(2, new POPlotCurve(), new SensorBase[] { Synth("Offset", 0.5f, 1.5f, 20, 2) },
                inPrepare: cdp => ((InputBlockChannel)DFController.Get().DFHardwareInputBlock.InternalChannelList[cdp.InputBlock.ChanNames[0], cdp.InputBlock.SS]).AcCouple = true);

            float[] shown = Shown(po.MainPort.Strips[0], 1000, 2000);
            Assert.InRange(shown.Average(), -0.05, 0.05);
            Assert.True(Rms(shown) > 0.3);
        }

        // Two plots of a configuration changed to bar graphs are two bar graphs, each with its own
        // ID, so each keeps its own settings.
        [Fact]
        public void OutputsChangedToTheSameTypeAreEachTheirOwn()
        {
            Start();
            ((IOwnedBySequencer)PlugInManager.Get()).InitPhase1(null);
            PlugInManager.Get().LoadExternalModule(typeof(DFController).Assembly.Location);
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            ParameterizedBlockInstanceInfo[] outputs = { new ParameterizedBlockInstanceInfo(new POPlotCurve()), new ParameterizedBlockInstanceInfo(new POPlotCurve()) };
            foreach (ParameterizedBlockInstanceInfo output in outputs)
            {
                pcc.POPBIIs.Add(output);
                Assert.True(pcc.ChangePOType(output.UID, "POBarGraph"));
            }

            PipelineOutputBase first = (PipelineOutputBase)outputs[0].ParameterizedBlockInstance, second = (PipelineOutputBase)outputs[1].ParameterizedBlockInstance;
            Assert.IsType<POBarGraph>(first);
            Assert.NotSame(first, second);
            Assert.Equal(new[] { outputs[0].UID, outputs[1].UID }, new[] { first.TemplateID, second.TemplateID });
        }

        // Every snap-in of the DF assembly loads, and a sensor named in the configuration grid's
        // list is the class the sensor type table makes for that name.
        [Fact]
        public void EachSensorNameIsTheClassTheSensorTypeTableMakes()
        {
            Start();
            ((IOwnedBySequencer)PlugInManager.Get()).InitPhase1(null);
            PlugInManager.Get().LoadExternalModule(typeof(DFController).Assembly.Location);

            int snapInSensors = typeof(DFController).Assembly.GetTypes().Count(t => t.IsSubclassOf(typeof(SensorBase)) && t.GetInterface("IEMGSnapIn") != null);
            Assert.Equal(snapInSensors, PlugInManager.Get().SnapInSensorList.Count);
            for (int type = 0; type <= 30; type++)
            {
                Type made = SensorBase.GetTrignoSensorType(0, type, 0);
                if (made == null)
                    continue;
                SensorBase found = PlugInManager.Get().FindSensor(((SensorBase)Activator.CreateInstance(made)).Name);
                Assert.NotEqual((int)SensorTrignoUtilities.SensorTrignoType.Unknown, SensorBase.GetTrignoSensorType(found));
                Assert.True(found.NumChannels > 0);
            }
        }
    }
}

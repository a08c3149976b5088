using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Base;
using CommandManagement;
using DF.HPFInterface;
using SQ;
using Utilities;
using Xunit;

namespace DF.Tests
{
    public class DFOutputsTests
    {
        const double kRate = 2000;
        const double kRange = 0.005;   // input range ±5 mV

        public DFOutputsTests()
        {
            // User messages go to the main window's message bar, as in the program.
            Sysout.Get().MessageBar = new MessageBar();
        }

        // EMG-like test signal: a 5 uV noise floor with 300 uV bursts in the second half of every
        // second, plus inLine volts of 60 Hz; inGain scales the EMG, and the sum is clipped to the
        // input range.
        static float[] Emg(int inCount, double inLine, double inGain, int inSeed)
        {
            Random r = new Random(inSeed);
            float[] x = new float[inCount];
            for (int i = 0; i < inCount; i++)
            {
                double g = Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());
                double rms = (i % (int)kRate) < kRate / 2 ? 5e-6 : 300e-6;
                double v = g * rms * inGain + inLine * Math.Sin(2 * Math.PI * 60 * i / kRate);
                x[i] = (float)Math.Max(-kRange, Math.Min(kRange, v));
            }
            return x;
        }

        static SignalQualityProcessing Scores(float[] inData, object inChan)
        {
            SignalQualityProcessing sq = new SignalQualityProcessing();
            SQ_AnalogInputBlockChannel c = new SQ_AnalogInputBlockChannel { PerChannelSampleRate = kRate, RangeMin = -kRange, RangeMax = kRange, aibc_chan = inChan };
            sq.AppendSamples(c, inData, new SQUtilities.SampleTime(0), new SQUtilities.SampleTime(inData.Length));
            return sq;
        }

        // The scores are compared with the thresholds as POPlotCurveHWAcc shows its line-noise
        // and clipping flags.
        [Fact]
        public void SignalQualityScoresTellCleanFromNoisyOrClipped()
        {
            object chan = new object();
            SignalQualityProcessing clean = Scores(Emg(4000, 0, 1, 1), chan);
            SignalQualityProcessing noisy = Scores(Emg(4000, 300e-6, 1, 1), chan);
            SignalQualityProcessing clipped = Scores(Emg(4000, 0, 40, 1), chan);

            Assert.True(clean.LineScore(chan) < SignalQualityProcessing.LineNoiseThreshold);
            Assert.True(clean.ClippingScore(chan) < SignalQualityProcessing.ClippingThreshold);
            Assert.True(noisy.LineScore(chan) > SignalQualityProcessing.LineNoiseThreshold);
            Assert.True(clipped.ClippingScore(chan) > SignalQualityProcessing.ClippingThreshold);
        }

        // FilterSqEmg finds the 60 Hz peak in a buffer and notches it out, so its output scores
        // clean where its input scored noisy.
        [Fact]
        public void FilterSqEmgRemovesTheLineNoiseTheScoresFlag()
        {
            FilterSqEmg filter = new FilterSqEmg();
            filter.LineNoiseReject = true;
            filter.CacheManager = new SignalCache.CacheManager();
            filter.StartDF();
            float[] raw = Emg(3000, 300e-6, 1, 2);
            SignalCache.CacheEntry ce = new SignalCache.CacheEntry();
            ce.Data = new float[2000];

            filter.FilterData(raw, ce);

            object chan = new object();
            Assert.True(Scores(raw, chan).LineScore(chan) > SignalQualityProcessing.LineNoiseThreshold);
            Assert.True(Scores(ce.Data, chan).LineScore(chan) < SignalQualityProcessing.LineNoiseThreshold);
        }

        // A recording held in memory, handed to the cache entries as a file reader would.
        class RecordingCDS : ChannelDataSource
        {
            float[] mSamples;

            public RecordingCDS(DFBlockBase inOwner, float[] inSamples) : base(inOwner)
            {
                mSamples = inSamples;
            }

            protected override void InitiateGetData(SignalCache.CacheEntry ce)
            {
                ce.Data = new float[(long)(ce.T2 - ce.T1)];
                Array.Copy(mSamples, (long)ce.T1, ce.Data, 0, ce.Data.Length);
                ce.NumSamples = ce.Data.Length;
                ce.IoPending = false;
            }
        }

        // SaveData reads the range through SynchronousDataGetter and writes it, from sample 0, to
        // a new HPF file.
        [Fact]
        public void SaveDataWritesAChannelRangeToANewHpfFile()
        {
            DFController.Get().EDList = new EventDefinitionList();
            DFStorageManager stm = new DFStorageManager();
            stm.CacheManager = new SignalCache.CacheManager();
            DFController.Get().DFStorageManagerBlock = stm;
            float[] recording = Emg(10000, 0, 1, 3);
            AnalogInputBlockChannel chan = new AnalogInputBlockChannel(null);
            chan.Name = "EMG 1->";
            chan.PerChannelSampleRate = DFController.Get().SampleRate;
            chan.OriginChannel = chan;
            chan.LocalChannelDataSource = new RecordingCDS(stm, recording);
            string dir = Path.Combine(Path.GetTempPath(), "dfsave_" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "range.hpf");

            new SynchronousDFSaver(chan, new SampleTime(2000), new SampleTime(6000), file).SaveData();

            HPFFileManager reader = new HPFFileManager(stm, EMMFileType.eHpf);
            reader.DSN = file;
            reader.OpenFileForRead();
            try
            {
                Assert.Equal(1, reader.ChannelInfo.Count);
                Assert.Equal("EMG 1", reader.ChannelInfo[0].Name);
                Assert.Equal(recording.Skip(2000).Take(4000).ToArray(), reader.ReadDataMerge(0, 0, 4000));
            }
            finally
            {
                reader.ForceCloseFile();
                Directory.Delete(dir, true);
            }
        }

        // A global command runs the local command of the POC that has the focus: "ZoomOutTime"
        // widens its time axis. With the POC's window gone nothing handles it, and its update
        // disables it.
        [Fact]
        public void GlobalCommandGoesToTheFocusedPOC()
        {
            if (Sysout.MF == null)
                Sysout.MF = new Form();
            DFController.Get().DFFeedbackBlock = new DFFeedback();
            if (DFController.Get().DFStorageManagerBlock == null)
                DFController.Get().DFStorageManagerBlock = new DFStorageManager();
            CommandManager cm = CommandManager.Get();
            foreach (string name in new[] { "POCMaximizeSelf", "POCEqualSizeSelf", "ZoomInTime", "ZoomOutTime" })
                cm.Commands.Add(new Command(name, cm.DispatchCommandExecute, cm.DispatchCommandUpdate));
            ScrollingPOC poc = new ScrollingPOC();
            Form f = new Form();
            f.Controls.Add(poc);
            f.Show();
            poc.ConnectCommands();
            poc.TimeZoomPanControls.Focus();
            Application.DoEvents();
            double width = (long)poc.TimeAxis.VisibleTimeWidth;

            cm.Commands["ZoomOutTime"].Execute(null);

            Assert.True((long)poc.TimeAxis.VisibleTimeWidth > width);
            f.Close();
            cm.Commands["ZoomOutTime"].Update(null);
            Assert.False(cm.Commands["ZoomOutTime"].Enabled);
        }
    }
}

/*
 * Writes two made-up channels to an HPF recording with HPFFileManager and reads them back, once
 * closed normally with its index and once cut off before the index is written. A third test checks
 * how a time-sorted event list orders and merges occurrences. xUnit makes a new instance for each
 * test, so every test gets its own mDir folder and mData arrays, and Dispose deletes the folder
 * afterwards. Record fills mData as it writes, and the read tests compare against those arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Base;
using DF;
using DF.HPFInterface;
using Xunit;

namespace DF.Tests
{
    public class HpfRecordingTests : IDisposable
    {
        /// <summary>
        /// 40000 minus one chunk of 30720 leaves 9280 samples, which the cut-off test expects to
        /// read back as zeros.
        /// </summary>
        const int Samples = 40000;   // more than one write chunk for two channels (30720 each)
        static readonly string[] Names = { "EMG 1", "ACC 1.X" };
        static readonly string[] Units = { "V", "g" };
        readonly string mDir = Path.Combine(Path.GetTempPath(), "dftests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Record fills one array per channel, indexed like Names.
        /// </summary>
        readonly float[][] mData = new float[Names.Length][];

        public HpfRecordingTests()
        {
            // User messages go to the main window's message bar, as in the program.
            Sysout.Get().MessageBar = new MessageBar();
        }

        // Writes the channels the way SynchronousDFSaver does; without closing, the program stops
        // before the index is written.
        string Record(bool close)
        {
            // Gives the shared controller a new, empty event definition list before each
            // recording.
            DFController.Get().EDList = new EventDefinitionList();
            List<ChannelBase> channels = new List<ChannelBase>();
            EventOccuranceList[] events = new EventOccuranceList[Names.Length];
            for (int c = 0; c < Names.Length; c++)
            {
                AnalogInputBlockChannel origin = new AnalogInputBlockChannel(null);
                // The source name ends in an arrow; the read test expects the stored name without
                // it.
                origin.Name = Names[c] + "->";
                origin.Unit = Units[c];
                origin.PerChannelSampleRate = DFController.Get().SampleRate;
                // The channel is made its own origin.
                origin.OriginChannel = origin;
                channels.Add(new StorageManagerChannel(origin));
                mData[c] = new float[Samples];
                for (int i = 0; i < Samples; i++)
                    mData[c][i] = (float)Math.Sin((c + 1) * i * 0.001) + c;
                events[c] = new EventOccuranceList();
            }

            HPFFileManager writer = new HPFFileManager(null, EMMFileType.eHpf);
            writer.DSN = Path.Combine(mDir, "recording.hpf");
            writer.PrepareBufferingForSave(channels);
            writer.OpenFileForReadWrite(DateTime.Now, new DBTestRun(), new DBSetRun(), new DBRepRun(), "");
            // All samples of both channels are passed as one buffer starting at sample 0.
            writer.HandleBufferDone(mData, events, 0, Samples);
            if (close)
            {
                // Writes go through a queue; flushing until the queue is empty means the index
                // written next covers every chunk.
                while (writer.WriteDataQueue.Count > 0)
                {
                    writer.FlushWdc(false);
                    Thread.Sleep(1);
                }
                writer.WriteIndexAndCloseFile();
                writer.CloseFile();
            }
            else
            {
                // Writes only the chunks that are ready and closes without an index; the cut-off
                // test expects only the first full chunk in the file.
                writer.WriteDataChunks();
                writer.ForceCloseFile();
            }
            return writer.DSN;
        }

        static HPFFileManager Open(string file)
        {
            // The reader is given a storage manager, unlike the writer, which was given null.
            HPFFileManager reader = new HPFFileManager(new DFStorageManager(), EMMFileType.eHpf);
            reader.DSN = file;
            reader.OpenFileForRead();
            return reader;
        }

        [Fact]
        public void RecordingWrittenAndReadBackGivesTheSameChannelsAndSamples()
        {
            HPFFileManager reader = Open(Record(true));
            try
            {
                Assert.Equal(Names.Length, reader.ChannelInfo.Count);
                for (int c = 0; c < Names.Length; c++)
                {
                    Assert.Equal(Names[c], reader.ChannelInfo[c].Name);
                    Assert.Equal(Units[c], reader.ChannelInfo[c].Unit);
                    Assert.Equal(DFController.Get().SampleRate, reader.ChannelInfo[c].PerChannelSampleRate);
                    // Every sample must come back exactly; the float arrays are compared element
                    // by element.
                    Assert.Equal(mData[c], reader.ReadDataMerge(c, 0, Samples));
                }
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        // A recording cut off before its index was written opens with a rebuilt index: the chunks
        // already in the file read back, the unwritten rest stays empty.
        [Fact]
        public void RecordingWithoutIndexIsRebuiltFromItsChunks()
        {
            HPFFileManager reader = Open(Record(false));
            try
            {
                float[] back = reader.ReadDataMerge(1, 0, Samples);
                // The first 30720 samples of channel 1, its one full chunk, must match what was
                // written.
                Assert.Equal(new ArraySegment<float>(mData[1], 0, 30720), new ArraySegment<float>(back, 0, 30720));
                // The last sample lies in the unwritten part and reads back as 0.
                Assert.Equal(0f, back[Samples - 1]);
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        // Events read back from a recording go into each cache entry's list in the order the
        // chunks give them: the list keeps them by start time and merges an occurrence into the
        // one of its definition that it overlaps.
        [Fact]
        public void EventsReadBackAreKeptInStartOrderAndOverlapsMerged()
        {
            EventDefinition above = new EventDefinition(EEventType.eGTRV1, true, "Above", "", 1, 0);
            EventDefinition below = new EventDefinition(EEventType.eLEQV1, true, "Below", "", 1, 0);
            TimeSortedEventOccuranceList list = new TimeSortedEventOccuranceList();
            // Added as Above 100-150, Below 80-120, Below 20-30 and Above 90-110; the last
            // overlaps the first Above and merges into 90-150, and sorting by start gives 20, 80,
            // 90.
            foreach (EventOccurrence added in new[] { new EventOccurrence(above, new Utilities.SampleTime(100), new Utilities.SampleTime(50), null),
                new EventOccurrence(below, new Utilities.SampleTime(80), new Utilities.SampleTime(40), null),
                new EventOccurrence(below, new Utilities.SampleTime(20), new Utilities.SampleTime(10), null),
                new EventOccurrence(above, new Utilities.SampleTime(90), new Utilities.SampleTime(20), null) })
            {
                // A foreach variable cannot be passed by ref, so it is copied into a local first.
                EventOccurrence eo = added;
                list.Add(ref eo);
            }
            // Below 80-120 overlaps Above 90-150 but stays separate, because occurrences merge
            // only within one definition.
            Assert.Equal(new[] { "Below 20-30", "Below 80-120", "Above 90-150" },
                list.Select(e => e.ED.Name + " " + (long)e.Time + "-" + (long)(e.Time + e.Duration)));
        }

        public void Dispose()
        {
            // Record may not have run or created the folder, so the delete is guarded.
            if (Directory.Exists(mDir))
                Directory.Delete(mDir, true);
        }
    }
}

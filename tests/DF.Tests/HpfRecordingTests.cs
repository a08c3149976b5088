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
        const int Samples = 40000;   // more than one write chunk for two channels (30720 each)
        static readonly string[] Names = { "EMG 1", "ACC 1.X" };
        static readonly string[] Units = { "V", "g" };
        readonly string mDir = Path.Combine(Path.GetTempPath(), "dftests_" + Guid.NewGuid().ToString("N"));
        readonly float[][] mData = new float[Names.Length][];

        public HpfRecordingTests()
        {
            // User messages go to the main window's message bar, as in the program.
            Sysout.Get().MessageBar = new MessageBar();
        }

        // The input channel the stored channel c records.
        static AnalogInputBlockChannel Origin(int c)
        {
            AnalogInputBlockChannel origin = new AnalogInputBlockChannel(null);
            origin.Name = Names[c] + "->";
            origin.Unit = Units[c];
            origin.PerChannelSampleRate = DFController.Get().SampleRate;
            origin.OriginChannel = origin;
            return origin;
        }

        // Writes the channels the way SynchronousDFSaver does; without closing, the program stops
        // before the index is written.
        string Record(bool close, params long[] eventTimes)
        {
            DFController.Get().EDList = new EventDefinitionList();
            EventDefinition above = new EventDefinition(EEventType.eGTRV1, true, "Above", "", 1, 0);
            DFController.Get().EDList.Add(above);
            List<ChannelBase> channels = new List<ChannelBase>();
            EventOccuranceList[] events = new EventOccuranceList[Names.Length];
            for (int c = 0; c < Names.Length; c++)
            {
                AnalogInputBlockChannel origin = Origin(c);
                channels.Add(new StorageManagerChannel(origin));
                mData[c] = new float[Samples];
                for (int i = 0; i < Samples; i++)
                    mData[c][i] = (float)Math.Sin((c + 1) * i * 0.001) + c;
                events[c] = new EventOccuranceList();
            }
            foreach (long t in eventTimes)
                events[0].Add(new EventOccurrence(above, new Utilities.SampleTime(t), new Utilities.SampleTime(10), null));

            HPFFileManager writer = new HPFFileManager(null, EMMFileType.eHpf);
            writer.DSN = Path.Combine(mDir, "recording.hpf");
            writer.PrepareBufferingForSave(channels);
            writer.OpenFileForReadWrite(DateTime.Now, new DBTestRun(), new DBSetRun(), new DBRepRun(), "");
            writer.HandleBufferDone(mData, events, 0, Samples);
            if (close)
            {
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
                writer.WriteDataChunks();
                writer.ForceCloseFile();
            }
            return writer.DSN;
        }

        // A writer recording the channels as the storage block does while acquiring, each channel
        // read from its own upstream source.
        HPFFileManager Acquiring(string file, out DFStorageManager stm)
        {
            stm = new DFStorageManager();
            HPFFileManager writer = new HPFFileManager(stm, EMMFileType.eHpf);
            writer.DSN = Path.Combine(mDir, file);
            for (int c = 0; c < Names.Length; c++)
            {
                AnalogInputBlockChannel origin = Origin(c);
                DFStorageManager upstream = new DFStorageManager();
                StorageManagerCDS source = new StorageManagerCDS(upstream, null);
                source.Name = origin.Name + " (data source)";
                upstream.InternalCDSList.Add(source);
                StorageManagerChannel smc = new StorageManagerChannel(origin);
                smc.FileManager = writer;
                smc.OwnerCDPs.Add(new ChannelDataPath(Names[c], 1, null, EDFChannelDataType.eTimeSeries));
                StorageManagerCDS cds = new StorageManagerCDS(stm, writer);
                cds.FileManagerIndex = c;
                smc.LocalChannelDataSource = cds;
                smc.DataUser = new SignalCache.DataUser();
                smc.DataUser.Attach(origin, upstream);
                stm.InternalChannelList.Add(smc);
            }
            writer.PrepareBufferingForAcquire();
            writer.OpenFileForReadWrite(DateTime.Now, new DBTestRun(), new DBSetRun(), new DBRepRun(), "");
            return writer;
        }

        static HPFFileManager Open(string file)
        {
            HPFFileManager reader = new HPFFileManager(new DFStorageManager(), EMMFileType.eHpf);
            reader.DSN = file;
            reader.OpenFileForRead();
            return reader;
        }

        // The times of the events the file's event chunks hold, each with the index entry of its chunk.
        static List<Tuple<IndexDescriptor, long>> WrittenEvents(string file)
        {
            HPFFileManager reader = Open(file);
            Reader raw = new Reader();
            raw.Open(new OpenFileNoBuff(reader.DSN, FileAccess.Read));
            try
            {
                List<Tuple<IndexDescriptor, long>> events = new List<Tuple<IndexDescriptor, long>>();
                foreach (IndexDescriptor d in reader.IndexChunk.IndexDescriptors.Where(d => d.ChunkId == 20480))
                {
                    raw.Seek(d.FileOffset, SeekOrigin.Begin);
                    events.AddRange(raw.ReadEventDataChunk().Events.Select(eod => Tuple.Create(d, eod.EventTime)));
                }
                return events;
            }
            finally
            {
                raw.Close();
                reader.ForceCloseFile();
            }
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
                Assert.Equal(new ArraySegment<float>(mData[1], 0, 30720), new ArraySegment<float>(back, 0, 30720));
                Assert.Equal(0f, back[Samples - 1]);
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        // The stop's flush writes every segment still gathering, in whatever order the reads made
        // them: a segment ahead of the written data waits, and the one after it in the list, here
        // the run's first, is still written.
        [Fact]
        public void StopFlushWritesTheSegmentListedAfterOneThatWaits()
        {
            DFController.Get().EDList = new EventDefinitionList();
            DFStorageManager stm;
            HPFFileManager writer = Acquiring("flushed.hpf", out stm);
            int segment = (int)(DFController.Get().SampleRate / 2);
            float[] samples = Enumerable.Range(1, segment).Select(i => (float)i).ToArray();
            Action<long, int> readyOnFirstChannel = (t1, n) =>
            {
                SignalCache.CacheEntry ce = new SignalCache.CacheEntry();
                ce.T1 = new Utilities.SampleTime(t1);
                ce.T2 = new Utilities.SampleTime(t1 + n);
                ce.Data = samples.Take(n).ToArray();
                writer.HandleDataReady(stm.InternalChannelList[0].DataUser.ChannelDataSource,
                    new SignalCache.DataUser.DataReadyEventArgs { mCe = ce, mT1 = ce.T1, mT2 = ce.T2 });
            };
            readyOnFirstChannel(segment, 10);   // the second segment is made first
            readyOnFirstChannel(0, segment);    // the first, whole on one channel of two
            writer.FlushWdc(true);
            writer.WriteDataChunks();
            writer.WriteIndexAndCloseFile();
            writer.CloseFile();

            HPFFileManager reader = Open(writer.DSN);
            try
            {
                Assert.Equal(samples, reader.ReadDataMerge(0, 0, segment));
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        // A read of a recording that fails, here while the file is cut short, leaves its cache
        // entry unloaded: the next request of that range, once the file is whole, reads it again.
        [Fact]
        public void ReadThatFailedIsReadAgainOnTheNextRequest()
        {
            string file = Record(true);
            byte[] whole = File.ReadAllBytes(file);
            DFStorageManager stm = new DFStorageManager();
            stm.CacheManager = new SignalCache.CacheManager();
            HPFFileManager reader = new HPFFileManager(stm, EMMFileType.eHpf);
            reader.DSN = file;
            reader.OpenFileForRead();
            StorageManagerChannel chan = new StorageManagerChannel();
            StorageManagerCDS cds = new StorageManagerCDS(stm, reader);
            cds.FileManagerIndex = 1;
            chan.LocalChannelDataSource = cds;
            try
            {
                using (FileStream cut = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    cut.SetLength(4096);
                new SynchronousDataGetter(chan, new Utilities.SampleTime(0), new Utilities.SampleTime(1000)).RetrieveData();
                using (FileStream mend = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    mend.Write(whole, 0, whole.Length);
                Assert.Equal(mData[1].Take(1000), new SynchronousDataGetter(chan, new Utilities.SampleTime(0), new Utilities.SampleTime(1000)).RetrieveData());
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        // A block of samples that fills more than one chunk writes each of its events once, in
        // the chunk that holds the event's time.
        [Fact]
        public void EventsOfABlockFillingTwoChunksAreWrittenOnceInTheirChunks()
        {
            List<Tuple<IndexDescriptor, long>> events = WrittenEvents(Record(true, 100, 35000));
            foreach (Tuple<IndexDescriptor, long> e in events)
                Assert.InRange(e.Item2, e.Item1.DataStartIndex, e.Item1.DataStartIndex + e.Item1.PerChannelDataLengthInSamples - 1);
            Assert.Equal(new long[] { 100, 35000 }, events.Select(e => e.Item2).OrderBy(t => t));
        }

        // A cache entry that spans two of the writer's segments writes each of its events once,
        // with the samples of the segment that holds the event's time.
        [Fact]
        public void EventsOfACacheEntrySpanningTwoSegmentsAreWrittenOnce()
        {
            DFController.Get().EDList = new EventDefinitionList();
            EventDefinition above = new EventDefinition(EEventType.eGTRV1, true, "Above", "", 1, 0);
            DFController.Get().EDList.Add(above);
            DFStorageManager stm;
            HPFFileManager writer = Acquiring("events.hpf", out stm);
            int segment = (int)(DFController.Get().SampleRate / 2);
            SignalCache.CacheEntry ce = new SignalCache.CacheEntry();
            ce.T1 = new Utilities.SampleTime(0);
            ce.T2 = new Utilities.SampleTime(2 * segment);
            ce.Data = new float[2 * segment];
            ce.EventList = new TimeSortedEventOccuranceList();
            foreach (long t in new long[] { 100, segment + 100 })
            {
                EventOccurrence eo = new EventOccurrence(above, new Utilities.SampleTime(t), new Utilities.SampleTime(10), null);
                ce.EventList.Add(ref eo);
            }
            writer.HandleDataReady(stm.InternalChannelList[0].DataUser.ChannelDataSource,
                new SignalCache.DataUser.DataReadyEventArgs { mCe = ce, mT1 = ce.T1, mT2 = ce.T2 });
            writer.FlushWdc(true);
            writer.WriteDataChunks();
            writer.WriteIndexAndCloseFile();
            writer.CloseFile();

            Assert.Equal(new long[] { 100, segment + 100 }, WrittenEvents(writer.DSN).Select(e => e.Item2).OrderBy(t => t));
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
            foreach (EventOccurrence added in new[] { new EventOccurrence(above, new Utilities.SampleTime(100), new Utilities.SampleTime(50), null),
                new EventOccurrence(below, new Utilities.SampleTime(80), new Utilities.SampleTime(40), null),
                new EventOccurrence(below, new Utilities.SampleTime(20), new Utilities.SampleTime(10), null),
                new EventOccurrence(above, new Utilities.SampleTime(90), new Utilities.SampleTime(20), null) })
            {
                EventOccurrence eo = added;
                list.Add(ref eo);
            }
            Assert.Equal(new[] { "Below 20-30", "Below 80-120", "Above 90-150" },
                list.Select(e => e.ED.Name + " " + (long)e.Time + "-" + (long)(e.Time + e.Duration)));
        }

        public void Dispose()
        {
            if (Directory.Exists(mDir))
                Directory.Delete(mDir, true);
        }
    }
}

// Stand-in for the NI-DAQmx .NET readers and writers (AnalogMultiChannelReader, DigitalMultiChannelReader,
// DigitalSingleChannelWriter, DigitalMultiChannelWriter, CounterReader) on the simulated board.
// Analog reads hand over the board's known sines; digital writes set line states that digital reads return.
using System;
using System.Linq;
using System.Threading;

namespace NationalInstruments.DAQmx
{
    public class AnalogMultiChannelReader
    {
        readonly Task mTask;
        readonly SynchronizationContext mContext = SynchronizationContext.Current;

        public AnalogMultiChannelReader(DaqStream stream) { mTask = stream.Task; }

        // When true, callbacks run through the synchronization context of the thread that made the reader.
        public bool SynchronizeCallbacks { get; set; }

        // One sample per channel, taken now.
        public double[] ReadSingleSample()
        {
            double t = mTask.SecondsNow;
            return mTask.AIChannels.Items.Select(c => Task.SignalAt(c.PhysicalIndex, t)).ToArray();
        }

        // samplesPerChannel -1 reads every sample available.
        public IAsyncResult BeginReadMultiSample(int samplesPerChannel, AsyncCallback callback, object state)
        {
            ReadResult ar = new ReadResult(state);
            ThreadPool.QueueUserWorkItem(o =>
            {
                ar.Data = Read(samplesPerChannel);
                ar.Complete();
                if (callback == null)
                    return;
                if (SynchronizeCallbacks && mContext != null)
                    mContext.Post(s => callback(ar), null);
                else
                    callback(ar);
            });
            return ar;
        }

        public double[,] EndReadMultiSample(IAsyncResult asyncResult)
        {
            ReadResult ar = (ReadResult)asyncResult;
            ar.AsyncWaitHandle.WaitOne();
            return ar.Data;
        }

        double[,] Read(int samplesPerChannel)
        {
            lock (mTask)
            {
                long n = mTask.AvailableSamples;
                if (samplesPerChannel >= 0)
                    n = Math.Min(n, samplesPerChannel);
                var chans = mTask.AIChannels.Items;
                double[,] data = new double[chans.Count, n];
                double rate = mTask.Timing.Rate;
                for (int c = 0; c < chans.Count; ++c)
                    for (long i = 0; i < n; ++i)
                        data[c, i] = Math.Max(chans[c].Min, Math.Min(chans[c].Max, Task.SignalAt(chans[c].PhysicalIndex, (mTask.SamplesRead + i) / rate)));
                mTask.SamplesRead += n;
                return data;
            }
        }

        class ReadResult : IAsyncResult
        {
            readonly ManualResetEvent mDone = new ManualResetEvent(false);
            public double[,] Data;
            public ReadResult(object state) { AsyncState = state; }
            public void Complete() { IsCompleted = true; mDone.Set(); }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return mDone; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }
        }
    }

    public class DigitalMultiChannelReader
    {
        readonly Task mTask;

        public DigitalMultiChannelReader(DaqStream stream) { mTask = stream.Task; }

        // [channel, line] states of the task's digital input channels.
        public bool[,] ReadSingleSampleMultiLine()
        {
            var chans = mTask.DIChannels.Items;
            int lines = chans.Count == 0 ? 0 : chans.Max(c => c.Lines.Length);
            bool[,] st = new bool[chans.Count, lines];
            lock (DaqSystem.Local.LineStates)
                for (int c = 0; c < chans.Count; ++c)
                    for (int l = 0; l < chans[c].Lines.Length; ++l)
                    {
                        bool v;
                        DaqSystem.Local.LineStates.TryGetValue(chans[c].Lines[l], out v);
                        st[c, l] = v;
                    }
            return st;
        }
    }

    public class DigitalSingleChannelWriter
    {
        readonly Task mTask;

        public DigitalSingleChannelWriter(DaqStream stream) { mTask = stream.Task; }

        public void WriteSingleSampleSingleLine(bool autoStart, bool data)
        {
            DigitalMultiChannelWriter.SetLines(mTask, new[] { data });
        }
    }

    public class DigitalMultiChannelWriter
    {
        readonly Task mTask;

        public DigitalMultiChannelWriter(DaqStream stream) { mTask = stream.Task; }

        // One value per channel, in the order the channels were created.
        public void WriteSingleSampleSingleLine(bool autoStart, bool[] data)
        {
            SetLines(mTask, data);
        }

        internal static void SetLines(Task task, bool[] data)
        {
            var chans = task.DOChannels.Items;
            if (data.Length != chans.Count)
                throw new DaqException("Write data has " + data.Length + " values for " + chans.Count + " channels.");
            lock (DaqSystem.Local.LineStates)
                for (int c = 0; c < chans.Count; ++c)
                    foreach (string line in chans[c].Lines)
                        DaqSystem.Local.LineStates[line] = data[c];
        }
    }

    public class CounterReader
    {
        public CounterReader(DaqStream stream) { }
    }
}

// Stand-in for NationalInstruments.DAQmx.Task (NI-DAQmx .NET driver) and the channel collections,
// timing, triggers and signal export it carries, on the simulated board of DaqSystem.cs.
// A started analog task produces samples in real time at its sample clock rate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NationalInstruments.DAQmx
{
    public class Task : IDisposable
    {
        readonly Stopwatch mClock = Stopwatch.StartNew();
        long mStartTicks;
        bool mRunning;
        internal long SamplesRead;

        public Task() : this("") { }

        public Task(string taskName)
        {
            Name = taskName;
            AIChannels = new AIChannelCollection();
            DOChannels = new DOChannelCollection();
            DIChannels = new DIChannelCollection();
            CIChannels = new CIChannelCollection();
            Timing = new Timing(this);
            Triggers = new Triggers();
            ExportSignals = new ExportSignals();
            Stream = new DaqStream(this);
        }

        internal string Name { get; private set; }
        public AIChannelCollection AIChannels { get; private set; }
        public DOChannelCollection DOChannels { get; private set; }
        public DIChannelCollection DIChannels { get; private set; }
        public CIChannelCollection CIChannels { get; private set; }
        public Timing Timing { get; private set; }
        public Triggers Triggers { get; private set; }
        public ExportSignals ExportSignals { get; private set; }
        public DaqStream Stream { get; private set; }

        public bool IsDone { get { return !mRunning; } }

        public void Control(TaskAction action)
        {
            if (action == TaskAction.Abort || action == TaskAction.Unreserve)
                mRunning = false;
            else if (action == TaskAction.Start)
                Start();
            else if (action == TaskAction.Stop)
                Stop();
        }

        public void Start()
        {
            if (mRunning)
                throw new DaqException("The specified operation cannot be performed while the task is running: " + Name);
            // The start trigger, if configured, is taken as having fired at once.
            mStartTicks = mClock.ElapsedTicks;
            SamplesRead = 0;
            mRunning = true;
        }

        public void Stop()
        {
            mRunning = false;
        }

        public void WaitUntilDone()
        {
        }

        public void Dispose()
        {
            mRunning = false;
        }

        // Samples per channel the clock has produced since Start and no reader has taken yet.
        internal long AvailableSamples
        {
            get
            {
                if (!mRunning || Timing.Rate <= 0)
                    return 0;
                double seconds = (double)(mClock.ElapsedTicks - mStartTicks) / Stopwatch.Frequency;
                return Math.Max(0, (long)(seconds * Timing.Rate) - SamplesRead);
            }
        }

        // The known signal: a sine of (N+1) Hz, 1 V amplitude, on physical input aiN.
        internal static double SignalAt(int aiIndex, double seconds)
        {
            return Math.Sin(2.0 * Math.PI * (aiIndex + 1) * seconds);
        }

        internal double SecondsNow { get { return (double)mClock.ElapsedTicks / Stopwatch.Frequency; } }
    }

    public class DaqStream
    {
        internal DaqStream(Task task) { Task = task; }
        internal Task Task { get; private set; }
    }

    public class AIChannel
    {
        internal Device Device;
        internal int PhysicalIndex;
        internal double Min, Max;
    }

    public class DOChannel
    {
        internal string[] Lines;
    }

    public class DIChannel
    {
        internal string[] Lines;
    }

    public class CIChannel
    {
        public string CountEdgesTerminal { get; set; }
    }

    public class AIChannelCollection
    {
        internal readonly List<AIChannel> Items = new List<AIChannel>();

        public int Count { get { return Items.Count; } }

        public AIChannel CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel, AITerminalConfiguration terminalConfiguration,
            double minimumValue, double maximumValue, AIVoltageUnits units)
        {
            AIChannel last = null;
            foreach (PhysicalName n in PhysicalName.Parse(physicalChannelName))
            {
                if (n.Kind != "ai")
                    throw new DaqException("Not an analog input: " + physicalChannelName);
                last = new AIChannel { Device = n.Device, PhysicalIndex = n.Index, Min = minimumValue, Max = maximumValue };
                Items.Add(last);
            }
            return last;
        }
    }

    public class DOChannelCollection
    {
        internal readonly List<DOChannel> Items = new List<DOChannel>();

        public DOChannel CreateChannel(string lines, string nameToAssignToLines, ChannelLineGrouping lineGrouping)
        {
            DOChannel ch = null;
            foreach (string[] group in LineGroups(lines, lineGrouping))
                Items.Add(ch = new DOChannel { Lines = group });
            return ch;
        }

        // The lines as channels: one channel per line, or one channel holding all of them.
        internal static IEnumerable<string[]> LineGroups(string lines, ChannelLineGrouping lineGrouping)
        {
            List<PhysicalName> names = PhysicalName.Parse(lines);
            if (names.Any(n => n.Kind != "line"))
                throw new DaqException("Not a digital line: " + lines);
            string[] all = names.Select(n => n.FullName).ToArray();
            return lineGrouping == ChannelLineGrouping.OneChannelForAllLines ? new[] { all } : all.Select(l => new[] { l });
        }
    }

    public class DIChannelCollection
    {
        internal readonly List<DIChannel> Items = new List<DIChannel>();

        public DIChannel CreateChannel(string lines, string nameToAssignToLines, ChannelLineGrouping lineGrouping)
        {
            DIChannel ch = null;
            foreach (string[] group in DOChannelCollection.LineGroups(lines, lineGrouping))
                Items.Add(ch = new DIChannel { Lines = group });
            return ch;
        }
    }

    public class CIChannelCollection
    {
        readonly List<CIChannel> mItems = new List<CIChannel>();

        public CIChannel this[int index] { get { return mItems[index]; } }

        public CIChannel CreateCountEdgesChannel(string counter, string nameToAssignChannel, CICountEdgesActiveEdge edge, long initialCount,
            CICountEdgesCountDirection countDirection)
        {
            if (PhysicalName.Parse(counter).Any(n => n.Kind != "ctr"))
                throw new DaqException("Not a counter: " + counter);
            CIChannel ch = new CIChannel();
            mItems.Add(ch);
            return ch;
        }
    }

    public class Timing
    {
        readonly Task mTask;
        internal double Rate;

        internal Timing(Task task) { mTask = task; }

        // The board's aggregate rate shared by the task's analog channels.
        public double SampleClockMaximumRate
        {
            get
            {
                if (mTask.AIChannels.Count == 0)
                    throw new DaqException("The task has no analog input channels.");
                return mTask.AIChannels.Items[0].Device.AIMaximumMultiChannelRate / mTask.AIChannels.Count;
            }
        }

        public long SamplesPerChannel { get; set; }

        public void ConfigureSampleClock(string signalSource, double rate, SampleClockActiveEdge activeEdge, SampleQuantityMode sampleMode)
        {
            if (rate <= 0 || rate > SampleClockMaximumRate)
                throw new DaqException("Requested sample clock rate is outside the board's range: " + rate);
            Rate = rate;
        }
    }

    public class Triggers
    {
        public Triggers() { StartTrigger = new StartTrigger(); }
        public StartTrigger StartTrigger { get; private set; }
    }

    public class StartTrigger
    {
        internal string Source;

        public void ConfigureDigitalEdgeTrigger(string source, DigitalEdgeStartTriggerEdge edge)
        {
            Source = source;
        }
    }

    public class ExportSignals
    {
        public string StartTriggerOutputTerminal { get; set; }
    }
}

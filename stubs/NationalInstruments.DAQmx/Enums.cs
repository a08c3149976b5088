// Stand-in for the NI-DAQmx .NET enumerations the project uses.
using System;

namespace NationalInstruments.DAQmx
{
    public enum TaskAction { Start, Stop, Verify, Commit, Reserve, Unreserve, Abort }

    public enum ChannelLineGrouping { OneChannelForEachLine, OneChannelForAllLines, OneChannelPerLine = OneChannelForEachLine }

    public enum AITerminalConfiguration { Rse, Nrse, Differential, Pseudodifferential }

    [Flags]
    public enum PhysicalChannelAITerminalConfigurations { Rse = 1, Nrse = 2, Differential = 4, Pseudodifferential = 8 }

    public enum AIVoltageUnits { Volts }

    public enum SampleQuantityMode { FiniteSamples, ContinuousSamples, HardwareTimedSinglePoint }

    public enum SampleClockActiveEdge { Rising, Falling }

    public enum DigitalEdgeStartTriggerEdge { Rising, Falling }

    public enum CICountEdgesActiveEdge { Rising, Falling }

    public enum CICountEdgesCountDirection { Up, Down, ExternallyControlled }
}

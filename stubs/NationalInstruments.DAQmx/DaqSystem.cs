// Stand-in for NationalInstruments.DAQmx (NI-DAQmx .NET driver): DaqSystem, Device, PhysicalChannel
// and DaqException, over one simulated board "Dev1" (8 analog inputs, 8 digital lines, 2 counters).
// Each analog input aiN reads a sine of (N+1) Hz and 1 V amplitude, sampled at the task's clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NationalInstruments.DAQmx
{
    public class DaqException : Exception
    {
        public DaqException(string message) : base(message) { }
    }

    public sealed class DaqSystem
    {
        static readonly DaqSystem sLocal = new DaqSystem();
        readonly List<Device> mDevices = new List<Device> { new Device("Dev1", "Simulated DAQ", 0x1000, 8, 8, 250000.0) };

        public static DaqSystem Local { get { return sLocal; } }

        public string[] Devices { get { return mDevices.Select(d => d.DeviceID).ToArray(); } }

        public Device LoadDevice(string deviceName)
        {
            Device d = mDevices.FirstOrDefault(x => string.Equals(x.DeviceID, deviceName, StringComparison.OrdinalIgnoreCase));
            if (d == null)
                throw new DaqException("Device identifier is invalid: " + deviceName);
            return d;
        }

        public PhysicalChannel LoadPhysicalChannel(string physicalChannelName)
        {
            // Only analog inputs of the simulated board load here: a valid line or counter name
            // still throws DaqException, whereas NI-DAQmx loads a physical channel of any type.
            PhysicalName n = PhysicalName.Parse(physicalChannelName).Single();
            if (!n.Device.AIPhysicalChannels.Contains(n.FullName, StringComparer.OrdinalIgnoreCase))
                throw new DaqException("Physical channel is invalid: " + physicalChannelName);
            return new PhysicalChannel(n.FullName);
        }

        // Lines driven by digital writers, read back by digital readers (all low at start).
        internal readonly Dictionary<string, bool> LineStates = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
    }

    public class Device
    {
        internal Device(string id, string productType, int productNumber, int aiCount, int lineCount, double maxRate)
        {
            DeviceID = id;
            ProductType = productType;
            ProductNumber = productNumber;
            AIMaximumMultiChannelRate = maxRate;
            AIPhysicalChannels = Enumerable.Range(0, aiCount).Select(i => id + "/ai" + i).ToArray();
            DOLines = Enumerable.Range(0, lineCount).Select(i => id + "/port0/line" + i).ToArray();
        }

        public string DeviceID { get; private set; }
        public string ProductType { get; private set; }
        public int ProductNumber { get; private set; }
        public double AIMaximumMultiChannelRate { get; private set; }
        public string[] AIPhysicalChannels { get; private set; }
        public string[] DOLines { get; private set; }

        /// <summary>
        /// Only forgets the states written to this device's lines, so they read low again; NI-DAQmx
        /// instead aborts the device's active tasks and returns the hardware to its initialized
        /// state.
        /// </summary>
        public void Reset()
        {
            lock (DaqSystem.Local.LineStates)
                foreach (string line in DOLines)
                    DaqSystem.Local.LineStates.Remove(line);
        }
    }

    public class PhysicalChannel
    {
        internal PhysicalChannel(string name) { Name = name; }
        internal string Name { get; private set; }

        public PhysicalChannelAITerminalConfigurations AITerminalConfigurations
        {
            // Every channel reports these same three configurations, whereas NI-DAQmx reports the
            // ones that channel's hardware supports.
            get { return PhysicalChannelAITerminalConfigurations.Rse | PhysicalChannelAITerminalConfigurations.Nrse | PhysicalChannelAITerminalConfigurations.Differential; }
        }
    }

    // One physical channel name ("Dev1/ai0", "/Dev1/port0/line1", "Dev1/ctr0"); lists ("a,b") and
    // ranges ("Dev1/ai4:7") expand to several.
    internal class PhysicalName
    {
        public Device Device;
        public string Kind;     // "ai", "line", "ctr"
        public int Index;
        public string FullName;

        public static List<PhysicalName> Parse(string names)
        {
            var result = new List<PhysicalName>();
            foreach (string part in names.Split(','))
            {
                string s = part.Trim().TrimStart('/');
                int slash = s.IndexOf('/');
                if (slash <= 0)
                    throw new DaqException("Physical channel name is invalid: " + part);
                Device dev = DaqSystem.Local.LoadDevice(s.Substring(0, slash));
                Match m = Regex.Match(s.Substring(slash + 1), @"^(?<p>.*?)(?<a>\d+)(:(?<b>\d+))?$");
                if (!m.Success)
                    throw new DaqException("Physical channel name is invalid: " + part);
                string prefix = m.Groups["p"].Value;
                int first = int.Parse(m.Groups["a"].Value);
                int last = m.Groups["b"].Success ? int.Parse(m.Groups["b"].Value) : first;
                string kind = prefix.ToLowerInvariant() == "ai" ? "ai" : prefix.ToLowerInvariant() == "port0/line" ? "line" : prefix.ToLowerInvariant() == "ctr" ? "ctr" : null;
                for (int i = first; i <= last; ++i)
                {
                    string full = dev.DeviceID + "/" + prefix + i;
                    bool exists = kind == "ai" ? dev.AIPhysicalChannels.Contains(full, StringComparer.OrdinalIgnoreCase)
                        : kind == "line" ? dev.DOLines.Contains(full, StringComparer.OrdinalIgnoreCase)
                        : kind == "ctr" && i < 2;
                    if (!exists)
                        throw new DaqException("Physical channel does not exist on " + dev.DeviceID + ": " + part);
                    result.Add(new PhysicalName { Device = dev, Kind = kind, Index = i, FullName = full });
                }
            }
            return result;
        }
    }
}

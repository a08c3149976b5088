// Part of the stand-in for the USBXpress driver: reads which simulated bases are plugged in and
// which sensors are paired to them, from an XML file named by the environment variable
// TRIGNO_BASES, else SimulatedBases.xml next to the program, else one base with three sensors:
//
// <SimulatedBases>
//   <Base Serial="F0F4D9" Name="Trigno" Slots="16" Firmware="2906,1502,0801,2003,0900" CrossoverCable="true" StopTrigger="0">
//     <Sensor Slot="1" Type="0" Serial="1001" Firmware="3020" Frequency="10" Amplitude="2000" Battery="4.1" />
//     <PairSensor Type="0" Serial="2001" Firmware="3020" />
//   </Base>
// </SimulatedBases>
//
// Base: Serial is the 24-bit serial address in hex (the program shows it less F0F0F0 as BID-nnnn),
// Slots the sensor count written to flash, Firmware five groups of two hex bytes, CrossoverCable
// whether a trigger cable joins the two bases, StopTrigger the seconds after a start with the stop
// trigger armed at which its input fires (0: never). Sensor: slot 1-16, type code, serial (shown as
// SID-nnnn), firmware as four hex digits, and the sine it sends (Hz, counts); an IMU (type 11) in its
// 9-axis mode sends its motion instead (SimulatedBase.ImuPayload). PairSensor is the
// sensor that answers a pair request, two seconds after it, with its serial one higher at each
// pairing. Every attribute may be left out. "Sensors off" takes the sensors off the air for ten
// seconds, as if the user then switched them on again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SLUSBXpress
{
    internal static class BaseSetup
    {
        public const string EnvironmentVariable = "TRIGNO_BASES";
        public const string FileName = "SimulatedBases.xml";

        public static List<SimulatedBase> Load()
        {
            string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

            XElement root = File.Exists(path)
                ? XDocument.Load(path).Root
                : new XElement("SimulatedBases", new XElement("Base",
                    new XElement("Sensor", new XAttribute("Slot", 1)),
                    new XElement("Sensor", new XAttribute("Slot", 2)),
                    new XElement("Sensor", new XAttribute("Slot", 3))));

            List<SimulatedBase> bases = new List<SimulatedBase>();
            foreach (XElement b in root.Elements("Base"))
            {
                int index = bases.Count;
                SimulatedBase sb = new SimulatedBase(
                    Hex(b, "Serial", 0xF0F0F0 + 1001 + index),
                    Text(b, "Name", "Trigno"),
                    Int(b, "Slots", 16),
                    Text(b, "Firmware", "2906,1502,0801,2003,0900").Split(',').SelectMany(g => new[] { Convert.ToByte(g.Trim().Substring(0, 2), 16), Convert.ToByte(g.Trim().Substring(2, 2), 16) }).ToArray(),
                    Text(b, "CrossoverCable", "true") == "true");
                foreach (XElement s in b.Elements("Sensor"))
                {
                    int slot = Int(s, "Slot", 1);
                    sb.Sensors[slot - 1] = MakeSensor(s, 1000 * (index + 1) + slot, slot);
                }
                sb.WritePairedRecords();
                XElement p = b.Element("PairSensor");
                sb.PairCandidate = MakeSensor(p ?? new XElement("PairSensor"), 9000 + 100 * index, 0);
                sb.StopTriggerAfter = Double(b, "StopTrigger", 0);
                bases.Add(sb);
            }
            return bases;
        }

        static SimulatedSensor MakeSensor(XElement e, int defaultSerial, int slot)
        {
            int type = Int(e, "Type", 0);
            return new SimulatedSensor
            {
                Type = (byte)type,
                Serial = Int(e, "Serial", defaultSerial),
                Firmware = (ushort)Hex(e, "Firmware", type >= 14 ? 0x2822 : 0x3020),
                Frequency = Double(e, "Frequency", 10.0 * Math.Max(1, slot)),
                Amplitude = Double(e, "Amplitude", 2000),
                Battery = Double(e, "Battery", 4.1)
            };
        }

        static string Text(XElement e, string name, string def)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? def : a.Value;
        }

        static int Int(XElement e, string name, int def)
        {
            return int.Parse(Text(e, name, def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        static int Hex(XElement e, string name, int def)
        {
            return int.Parse(Text(e, name, def.ToString("X")), NumberStyles.HexNumber);
        }

        static double Double(XElement e, string name, double def)
        {
            return double.Parse(Text(e, name, def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }
    }
}

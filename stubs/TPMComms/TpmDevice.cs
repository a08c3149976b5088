// Stands in for the TPM unit itself (its firmware), reached through HipBaseComms and MassStorageDevices.
// Answers every command report {0x01, cmd, 0x00, args...} with one response report {0x01, cmd, status,
// data...}: pairing (0x01, abort 0x02), frequency set (0x04, 0x0A, default 0x09), DIO pins (0x06),
// gathering options (0x08), start/stop (0x21/0x22), sensors off (0x25), internal ACC mode (0x32), GPS
// status (0x35), firmware (0xE2), own UI (0xE3/0xE4), clock (0xE7, 0xEA, 0xEB), flash (0xE8, 0xE9),
// format (0xEC), error log (0xED), power down (0xFE). While started it sends one sensor-data frame every
// 13.5 ms as 64-byte reports {0x02, frame hi, frame lo, sequence, payload...}; the payload is a list of
// groups [type][length][data] opened by the start-of-frame group. With gathering option 0x2 (monitor mode)
// each sensor's group carries its info (type 31: serial, firmware, type) in place of samples.
//
// The known signal (frame f, sample i; the frame counter restarts at 0 on each start):
//  - paired sensors in slots 1 and 2 (type 1, serials 0xA101/0xA102) and slot 3 (IMU, type 11, 0xA103);
//    pairing slot n (0-based) gives a type-1 sensor with serial 0xA200 + n after about a second;
//  - EMG of slot s: 0.01*(s+1)*sin(2*pi*k/20) volts, k = f*26+i (IMU: 15 samples, k = f*15+i),
//    sent as 16-bit counts centred on 32768 at 3.3 V / 65535 per count;
//  - aux channels c = 1..3 (two 10-bit samples j per frame): code 512 + 100*c + 10*j;
//  - IMU channels c = 1..6: 1000*c + j; channels 7..9: 100*c;
//  - battery byte 210, signal 98; the unit: internal battery 80 %, no external battery, charged (1), USB (1);
//  - GPS, once a second (frame 0 and the first frame of each later second): 45.0 N, 7.5 E, 250 m,
//    accuracy 3.5 m, track 90, speed 1.25; internal ACC (mode > 0): two samples
//    per axis per frame, 10-bit codes X 600, Y 512, Z 424.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace TPMComms
{
    internal class TpmDevice
    {
        public static readonly TpmDevice Instance = new TpmDevice();

        // Group types of the sensor-data frame.
        const byte GroupStartOfFrame = 0x01, GroupEndOfFrame = 0x02, GroupWSDataExists = 0x03, GroupWSData = 0x04,
            GroupHipModules = 0x05, GroupGPS = 0x09, GroupTPMAcc = 0x0A;
        const byte StatusOk = 0, StatusBadCommand = 2, StatusCannotPerform = 5;
        const int ReportSize = 64;
        const double FramePeriodMs = 13.5;
        const double VoltsPerCount = 3.3 / 65535;
        const int MaxQueuedReports = 8192;

        internal static readonly byte[] DefaultFrequencySet = { 1, 9, 17, 25 };

        class WirelessSensor
        {
            public uint Serial;
            public byte Type;
            public byte FwMajor, FwMinor;
            public bool On = true;
        }

        readonly object mLock = new object();
        readonly Queue<byte[]> mInput = new Queue<byte[]>();
        readonly WirelessSensor[] mSlots = new WirelessSensor[16];
        readonly Dictionary<int, byte[]> mFlashBlocks = new Dictionary<int, byte[]>();
        HipBaseComms mHost;
        DateTime mClock = new DateTime(2000, 1, 1);
        readonly Stopwatch mClockRunning = Stopwatch.StartNew();
        byte mGatheringOptions;
        byte mAccMode;
        ushort mPin1, mPin2;
        int mStreamGeneration;
        bool mStreaming;
        int mPairSlot = -1;
        Timer mPairTimer;

        public string HidSerialNumber = "TPM00100A1B2";
        public bool Present = true;

        TpmDevice()
        {
            mSlots[0] = new WirelessSensor { Serial = 0xA101, Type = 1, FwMajor = 30, FwMinor = 8 };
            mSlots[1] = new WirelessSensor { Serial = 0xA102, Type = 1, FwMajor = 30, FwMinor = 8 };
            mSlots[2] = new WirelessSensor { Serial = 0xA103, Type = 11, FwMajor = 25, FwMinor = 8 };

            // Flash: 32-byte segments, each kept as two blocks of 29 and 3 bytes.
            byte[] header = new byte[32];
            header[0] = 1;
            header[1] = 16;
            BitConverter.GetBytes(new DateTime(2015, 6, 1).Ticks).CopyTo(header, 2);
            Encoding.ASCII.GetBytes(HidSerialNumber).CopyTo(header, 10);
            WriteSegment(0, header);
            for (int s = 0; s < 16; s++)
                if (mSlots[s] != null)
                    WriteSegment(s + 1, SensorSegment(mSlots[s]));
            float[] ranges = { 2, 4, 8, 16 };
            for (int r = 0; r < 4; r++)
            {
                byte[] cal = new byte[32];
                cal[0] = 0xA0;
                BitConverter.GetBytes(ranges[r]).CopyTo(cal, 1);
                Encoding.ASCII.GetBytes("RF0012345").CopyTo(cal, 5);
                for (int axis = 0; axis < 3; axis++)
                    BitConverter.GetBytes(1.0f).CopyTo(cal, 14 + axis * 6);
                WriteSegment(17 + r, cal);
            }
        }

        static byte[] SensorSegment(WirelessSensor sensor)
        {
            byte[] seg = new byte[32];
            seg[0] = sensor.Type;
            seg[1] = (byte)(sensor.Serial >> 16);
            seg[2] = (byte)(sensor.Serial >> 8);
            seg[3] = (byte)sensor.Serial;
            seg[4] = (byte)(((sensor.FwMajor / 10) << 4) | (sensor.FwMajor % 10));
            seg[5] = (byte)(((sensor.FwMinor / 10) << 4) | (sensor.FwMinor % 10));
            for (int j = 0; j < 4; j++)
                BitConverter.GetBytes(1.0f).CopyTo(seg, 6 + j * 6);
            return seg;
        }

        void WriteSegment(int segment, byte[] data)
        {
            byte[] first = new byte[29], second = new byte[29];
            Array.Copy(data, 0, first, 0, 29);
            Array.Copy(data, 29, second, 0, 3);
            mFlashBlocks[segment * 2] = first;
            mFlashBlocks[segment * 2 + 1] = second;
        }

        public void Attach(HipBaseComms host)
        {
            lock (mLock)
                mHost = host;
        }

        public void Detach(HipBaseComms host)
        {
            lock (mLock)
            {
                if (mHost == host)
                {
                    mHost = null;
                    mInput.Clear();
                }
            }
        }

        public bool Read(int timeoutMs, List<byte[]> reports)
        {
            lock (mLock)
            {
                if (mInput.Count == 0)
                    Monitor.Wait(mLock, timeoutMs);
                while (mInput.Count > 0 && reports.Count < 256)
                    reports.Add(mInput.Dequeue());
            }
            return reports.Count > 0;
        }

        void Send(byte[] report)
        {
            if (mHost == null)
                return;
            if (mInput.Count >= MaxQueuedReports)
                mInput.Dequeue();
            mInput.Enqueue(report);
            Monitor.PulseAll(mLock);
        }

        void Reply(byte cmd, byte status, params byte[] data)
        {
            byte[] report = new byte[ReportSize];
            report[0] = 0x01;
            report[1] = cmd;
            report[2] = status;
            Array.Copy(data, 0, report, 3, Math.Min(data.Length, ReportSize - 3));
            Send(report);
        }

        DateTime Now
        {
            get { return mClock + mClockRunning.Elapsed; }
        }

        public bool Receive(byte[] report)
        {
            if (report.Length < 2 || report[0] != 0x01)
                return false;
            byte cmd = report[1];
            byte Arg(int i) { return report.Length > i ? report[i] : (byte)0; }
            lock (mLock)
            {
                switch (cmd)
                {
                    case 0x01: // pair the next sensor switched on into slot Arg(3), after about a second
                        mPairSlot = Arg(3);
                        mPairTimer = new Timer(CompletePairing, null, 1000, Timeout.Infinite);
                        return true;
                    case 0x02: // abort pairing: the pending pair command fails
                        if (mPairSlot >= 0)
                        {
                            mPairSlot = -1;
                            mPairTimer.Dispose();
                            Reply(0x01, StatusCannotPerform);
                        }
                        return true;
                    case 0x06:
                        mPin2 = (ushort)((Arg(3) << 8) | Arg(4));
                        mPin1 = (ushort)((Arg(5) << 8) | Arg(6));
                        break;
                    case 0x08:
                        mGatheringOptions = Arg(4);
                        break;
                    case 0x09:
                        Reply(cmd, StatusOk, DefaultFrequencySet);
                        return true;
                    case 0x21:
                        StartStreaming();
                        break;
                    case 0x22:
                    case 0xE3:
                    case 0xFE:
                        mStreaming = false;
                        break;
                    case 0x25:
                        foreach (WirelessSensor sensor in mSlots)
                            if (sensor != null)
                                sensor.On = false;
                        break;
                    case 0x32:
                        mAccMode = Arg(3);
                        break;
                    case 0x35:
                        Reply(cmd, StatusOk, 3); // 3-D fix
                        return true;
                    case 0xE2:
                        Reply(cmd, StatusOk, 0x01, 0x20, 0x01, 0x05, 0x01, 0x02);
                        return true;
                    case 0xE7:
                    case 0xEB:
                        mClock = new DateTime((Arg(3) << 8) | Arg(4), Math.Max(1, (int)Arg(5)), Math.Max(1, (int)Arg(6)), Arg(7), Arg(8), Arg(9));
                        mClockRunning.Restart();
                        break;
                    case 0xEA:
                        DateTime now = Now;
                        Reply(cmd, StatusOk, (byte)(now.Year >> 8), (byte)now.Year, (byte)now.Month, (byte)now.Day,
                            (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
                        return true;
                    case 0xE8:
                        byte[] block;
                        if (!mFlashBlocks.TryGetValue(Arg(3), out block))
                            block = new byte[29];
                        byte[] data = new byte[30];
                        data[0] = Arg(3);
                        Array.Copy(block, 0, data, 1, 29);
                        Reply(cmd, StatusOk, data);
                        return true;
                    case 0xE9:
                        byte[] written = new byte[29];
                        Array.Copy(report, 4, written, 0, Math.Min(29, report.Length - 4));
                        mFlashBlocks[Arg(3)] = written;
                        break;
                    case 0xEC:
                        MassStorageDevices.Format();
                        break;
                    case 0xED:
                        MassStorageDevices.WriteErrorLog(Now);
                        break;
                    case 0x04:
                    case 0x0A:
                    case 0xE4:
                        break;
                    default:
                        Reply(cmd, StatusBadCommand);
                        return true;
                }
                Reply(cmd, StatusOk);
            }
            return true;
        }

        void CompletePairing(object state)
        {
            lock (mLock)
            {
                if (mPairSlot < 0)
                    return;
                int slot = mPairSlot;
                mPairSlot = -1;
                WirelessSensor sensor = new WirelessSensor { Serial = (uint)(0xA200 + slot), Type = 1, FwMajor = 30, FwMinor = 8 };
                for (int s = 0; s < 16; s++)
                    if (mSlots[s] != null && mSlots[s].Serial == sensor.Serial)
                        mSlots[s] = null;
                mSlots[slot] = sensor;
                // The firmware goes out as its decimal digits per byte (30, 8 for 30.08).
                Reply(0x01, StatusOk, (byte)slot, (byte)(sensor.Serial >> 16), (byte)(sensor.Serial >> 8), (byte)sensor.Serial,
                    sensor.FwMajor, sensor.FwMinor, sensor.Type);
            }
        }

        void StartStreaming()
        {
            mStreaming = true;
            int generation = ++mStreamGeneration;
            Thread thread = new Thread(() => StreamLoop(generation));
            thread.IsBackground = true;
            thread.Start();
        }

        void StreamLoop(int generation)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 0; ; frame++)
            {
                lock (mLock)
                {
                    if (!mStreaming || generation != mStreamGeneration)
                        return;
                    bool info = (mGatheringOptions & 0x2) != 0;
                    foreach (byte[] report in FrameReports((ushort)frame, Frame((ushort)frame, info, mAccMode)))
                        Send(report);
                }
                int wait = (int)((frame + 1) * FramePeriodMs - clock.Elapsed.TotalMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }

        /// <summary>Splits a frame payload into sensor-data reports.</summary>
        static List<byte[]> FrameReports(ushort frameNo, byte[] payload)
        {
            List<byte[]> reports = new List<byte[]>();
            for (int at = 0, seq = 0; at < payload.Length; at += ReportSize - 4, seq++)
            {
                byte[] report = new byte[ReportSize];
                report[0] = 0x02;
                report[1] = (byte)(frameNo >> 8);
                report[2] = (byte)frameNo;
                report[3] = (byte)seq;
                Array.Copy(payload, at, report, 4, Math.Min(ReportSize - 4, payload.Length - at));
                reports.Add(report);
            }
            return reports;
        }

        /// <summary>The groups of one frame; info = sensor info groups (type 31) in place of samples.</summary>
        byte[] Frame(ushort frameNo, bool info, byte accMode)
        {
            List<byte> p = new List<byte> { GroupStartOfFrame, 2, 0, 0 };
            ushort present = 0;
            for (int s = 0; s < 16; s++)
                if (mSlots[s] != null && mSlots[s].On)
                    present |= (ushort)(1 << s);
            p.AddRange(new byte[] { GroupWSDataExists, 2, (byte)(present >> 8), (byte)present });
            for (int s = 0; s < 16; s++)
            {
                WirelessSensor sensor = mSlots[s];
                if (sensor == null || !sensor.On)
                    continue;
                byte dio = (byte)((((mPin2 >> s) & 1) << 1) | ((mPin1 >> s) & 1));
                if (info)
                    p.AddRange(new byte[] { GroupWSData, 14, (byte)s, 31, 210, 98, dio, 3, (byte)(sensor.Serial >> 16),
                        (byte)(sensor.Serial >> 8), (byte)sensor.Serial, 2,
                        (byte)(((sensor.FwMajor / 10) << 4) | (sensor.FwMajor % 10)),
                        (byte)(((sensor.FwMinor / 10) << 4) | (sensor.FwMinor % 10)), 1, sensor.Type });
                else
                    p.AddRange(sensor.Type == 11 ? ImuGroup(s, frameNo, dio) : SensorGroup(s, sensor.Type, frameNo, dio));
            }
            p.AddRange(new byte[] { GroupHipModules, 4, 80, 0, 1, 1 });
            // One fix a second: in the frame that opens each second (13.5 ms = 27/2000 s).
            if (frameNo * 27 % 2000 < 27)
            {
                p.AddRange(new byte[] { GroupGPS, 33, 3 });
                p.AddRange(BigEndian(BitConverter.GetBytes(45.0)));
                p.AddRange(BigEndian(BitConverter.GetBytes(7.5)));
                foreach (float value in new float[] { 250f, 3.5f, 90f, 1.25f })
                    p.AddRange(BigEndian(BitConverter.GetBytes(value)));
            }
            if (accMode > 0)
            {
                p.AddRange(new byte[] { GroupTPMAcc, 19, 1, (byte)(frameNo >> 8), (byte)frameNo, 0 });
                foreach (int code in new[] { 600, 512, 424 })
                    p.AddRange(new byte[] { 4, (byte)(code >> 8), (byte)code, (byte)(code >> 8), (byte)code });
            }
            p.AddRange(new byte[] { GroupEndOfFrame, 0 });
            p[2] = (byte)(p.Count >> 8);
            p[3] = (byte)p.Count;
            return p.ToArray();
        }

        static byte[] BigEndian(byte[] bytes)
        {
            Array.Reverse(bytes);
            return bytes;
        }

        static void PutCounts(byte[] g, int at, int slot, int samples, ushort frameNo)
        {
            for (int i = 0; i < samples; i++)
            {
                long k = (long)frameNo * samples + i;
                double volts = 0.01 * (slot + 1) * Math.Sin(2 * Math.PI * k / 20);
                int counts = 32768 + (int)Math.Round(volts / VoltsPerCount);
                g[at + 2 * i] = (byte)(counts >> 8);
                g[at + 2 * i + 1] = (byte)counts;
            }
        }

        /// <summary>
        /// Sensor group: number, type, battery, signal, DIO, then 26 16-bit EMG counts behind their length
        /// byte and six 10-bit aux samples packed into 8 bytes, at the positions the decoder reads them.
        /// </summary>
        static byte[] SensorGroup(int slot, byte type, ushort frameNo, byte dio)
        {
            byte[] g = new byte[72];
            g[0] = GroupWSData; g[1] = 70; g[2] = (byte)slot; g[3] = type; g[4] = 210; g[5] = 98; g[6] = dio; g[7] = 52;
            PutCounts(g, 8, slot, 26, frameNo);
            ulong packed = 0;
            for (int c = 1; c <= 3; c++)
                for (int j = 0; j < 2; j++)
                    packed |= (ulong)(512 + 100 * c + 10 * j) << (54 - 10 * ((c - 1) * 2 + j));
            byte[] b = new byte[8];
            for (int k = 0; k < 8; k++)
                b[k] = (byte)(packed >> (56 - 8 * k));
            g[60] = b[0]; g[61] = b[1]; g[62] = 2; g[63] = b[2]; g[64] = b[5]; g[65] = 2;
            g[66] = b[3]; g[67] = b[6]; g[68] = 2; g[69] = b[4]; g[70] = b[7];
            return g;
        }

        /// <summary>IMU group: 15 EMG counts, channels 1..6 twice as signed 16-bit, channels 7..9 once.</summary>
        static byte[] ImuGroup(int slot, ushort frameNo, byte dio)
        {
            byte[] g = new byte[72];
            g[0] = GroupWSData; g[1] = 70; g[2] = (byte)slot; g[3] = 11; g[4] = 210; g[5] = 98; g[6] = dio; g[7] = 30;
            PutCounts(g, 8, slot, 15, frameNo);
            int at = 38;
            for (int j = 0; j < 2; j++)
                for (int c = 1; c <= 6; c++, at += 2)
                {
                    g[at] = (byte)((1000 * c + j) >> 8);
                    g[at + 1] = (byte)(1000 * c + j);
                }
            // Channels 7..9 as the decoder pairs bytes 63/66, 69/64 and 67/70.
            g[62] = 6; g[65] = 2; g[68] = 2;
            g[63] = 700 >> 8; g[66] = 700 & 0xFF;
            g[69] = 800 >> 8; g[64] = 800 & 0xFF;
            g[67] = 900 >> 8; g[70] = 900 & 0xFF;
            return g;
        }

        /// <summary>A datalogger file as the unit records it: its header, then the frames' reports.</summary>
        internal byte[] RecordedFile(string protocolPath, byte set, byte rep, int frames)
        {
            List<byte> file = new List<byte> { 0xFF, (byte)(5 + protocolPath.Length), set, rep, 0, 0, 0 };
            file.AddRange(Encoding.ASCII.GetBytes(protocolPath));
            lock (mLock)
            {
                for (ushort f = 0; f < frames; f++)
                    foreach (byte[] report in FrameReports(f, Frame(f, false, 1)))
                        file.AddRange(report);
            }
            return file.ToArray();
        }
    }
}

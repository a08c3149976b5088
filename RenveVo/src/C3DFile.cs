/*
 * Builds the parameter section in memory first, because the data's position depends on its size.
 * Each Group and Parameter call appends an entry and returns where its next-entry offset lies. The
 * final offset is then zeroed, and the block count and POINT:DATA_START are patched in. The
 * header, the parameter blocks padded to 512 bytes and the frames follow in that order, and the
 * file ends on a whole block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RenveVo
{
    /// <summary>
    /// Writes a group of analog channels as a C3D file (Intel byte order, floating-point data, no 3D
    /// points): a header block, the POINT, ANALOG and TRIAL parameter groups, then one frame per
    /// sample holding every channel's value. Frame counts above 65535 go in
    /// TRIAL:ACTUAL_END_FIELD, as the header word cannot hold them.
    /// </summary>
    public class C3DFile
    {
        private const int BlockSize = 512;

        public void CreateByC3DFileInfo(string path, C3DFileInfo info)
        {
            int channels = info.ChannelNum;
            int frames = info.Frames;
            string[] labels = new string[channels];
            string[] units = new string[channels];
            for (int i = 0; i < channels; i++)
            {
                labels[i] = info.ChannelAt(i).Name ?? "";
                units[i] = info.ChannelAt(i).Unit ?? "";
            }

            // p[2] is overwritten with the parameter block count once p is complete.
            List<byte> p = new List<byte> { 1, 0x50, 0, 84 };
            int last = -1;
            last = Group(p, 1, "POINT");
            last = Parameter(p, 1, "USED", 2, new byte[0], Int16s(0));
            last = Parameter(p, 1, "SCALE", 4, new byte[0], BitConverter.GetBytes(-1.0f));
            last = Parameter(p, 1, "RATE", 4, new byte[0], BitConverter.GetBytes(info.Frequency));
            last = Parameter(p, 1, "DATA_START", 2, new byte[0], Int16s(0));
            // Points at the first byte of DATA_START's value, which only the description-length
            // byte follows, so it can be patched later.
            int dataStartAt = p.Count - 3;
            last = Parameter(p, 1, "FRAMES", 2, new byte[0], Int16s(Math.Min(frames, 65535)));
            last = Group(p, 2, "ANALOG");
            last = Parameter(p, 2, "USED", 2, new byte[0], Int16s(channels));
            last = Text(p, 2, "LABELS", labels);
            last = Text(p, 2, "DESCRIPTIONS", labels);
            last = Text(p, 2, "UNITS", units);
            float[] scale = new float[channels];
            int[] offset = new int[channels];
            for (int i = 0; i < channels; i++)
                scale[i] = 1.0f;
            // Every scale is 1 and every offset 0, with GEN_SCALE 1, so the stored values are the
            // channel values unchanged.
            last = Parameter(p, 2, "SCALE", 4, new byte[] { (byte)channels }, Floats(scale));
            last = Parameter(p, 2, "OFFSET", 2, new byte[] { (byte)channels }, Int16s(offset));
            last = Parameter(p, 2, "GEN_SCALE", 4, new byte[0], BitConverter.GetBytes(1.0f));
            last = Parameter(p, 2, "RATE", 4, new byte[0], BitConverter.GetBytes(info.Frequency));
            last = Group(p, 3, "TRIAL");
            last = Parameter(p, 3, "ACTUAL_START_FIELD", 2, new byte[] { 2 }, Int16s(1, 0));
            // Splits the frame count into low and high 16-bit words, so 70000 gives 4464 and 1,
            // while POINT:FRAMES and the header hold 65535.
            last = Parameter(p, 3, "ACTUAL_END_FIELD", 2, new byte[] { 2 }, Int16s(frames & 0xFFFF, frames >> 16));
            // The last entry points nowhere.
            p[last] = 0;
            p[last + 1] = 0;

            // Rounds up to whole blocks. The header is block 1 and the parameters start at block
            // 2, so 700 bytes take 2 blocks and data starts at block 4, byte 1536.
            int parameterBlocks = (p.Count + BlockSize - 1) / BlockSize;
            int dataStart = 2 + parameterBlocks;
            p[2] = (byte)parameterBlocks;
            p[dataStartAt] = (byte)dataStart;
            p[dataStartAt + 1] = (byte)(dataStart >> 8);

            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                byte[] header = new byte[BlockSize];
                header[0] = 2;
                header[1] = 0x50;
                // Header words 3, 5, 9 and 10 get the channel count, the capped frame count, the
                // data block and 1; bytes 12 and 20 take -1 and the frequency as floats.
                Put(header, 3, channels);
                Put(header, 4, 1);
                Put(header, 5, Math.Min(frames, 65535));
                Array.Copy(BitConverter.GetBytes(-1.0f), 0, header, 12, 4);
                Put(header, 9, dataStart);
                Put(header, 10, 1);
                Array.Copy(BitConverter.GetBytes(info.Frequency), 0, header, 20, 4);
                w.Write(header);

                byte[] parameters = new byte[parameterBlocks * BlockSize];
                p.CopyTo(parameters);
                w.Write(parameters);

                // Writes in frame-major order, all channels of frame 0 and then of frame 1; every
                // channel needs at least frames values.
                for (int f = 0; f < frames; f++)
                    for (int ch = 0; ch < channels; ch++)
                        w.Write(info.Data[ch][f]);
                // With no frames the stream already ends on a block boundary and nothing is added.
                long pad = w.BaseStream.Position % BlockSize;
                if (pad != 0)
                    w.Write(new byte[BlockSize - pad]);
            }
        }

        /// <summary>
        /// Sets the 16-bit header word with the given 1-based number.
        /// </summary>
        private static void Put(byte[] header, int word, int value)
        {
            // Stores the word little-endian, so word 3 lands in bytes 4 and 5.
            header[(word - 1) * 2] = (byte)value;
            header[(word - 1) * 2 + 1] = (byte)(value >> 8);
        }

        /// <summary>
        /// Adds a group entry and returns the position of its offset to the next entry.
        /// </summary>
        private static int Group(List<byte> p, int id, string name)
        {
            p.Add((byte)name.Length);
            // Stores the group id negated as a signed byte, which sets groups apart from
            // parameters and their positive ids.
            p.Add((byte)(sbyte)(-id));
            p.AddRange(Encoding.ASCII.GetBytes(name));
            int at = p.Count;
            // An offset of 3 skips the two offset bytes and the empty description-length byte
            // after them.
            p.Add(3);
            p.Add(0);
            p.Add(0);
            return at;
        }

        /// <summary>
        /// Adds a parameter (type -1 char, 2 int16, 4 float; dims empty for a scalar) and returns
        /// the position of its offset to the next entry.
        /// </summary>
        private static int Parameter(List<byte> p, int group, string name, int type, byte[] dims, byte[] data)
        {
            p.Add((byte)name.Length);
            p.Add((byte)group);
            p.AddRange(Encoding.ASCII.GetBytes(name));
            int at = p.Count;
            p.Add(0);
            p.Add(0);
            p.Add((byte)(sbyte)type);
            p.Add((byte)dims.Length);
            p.AddRange(dims);
            p.AddRange(data);
            p.Add(0);
            // Counts from the offset's own first byte to the next entry, so a scalar int16 gives 2
            // + 1 + 1 + 2 + 1 = 7.
            int next = p.Count - at;
            p[at] = (byte)next;
            p[at + 1] = (byte)(next >> 8);
            return at;
        }

        /// <summary>
        /// A char parameter of one blank-padded row per string.
        /// </summary>
        private static int Text(List<byte> p, int group, string name, string[] values)
        {
            // Starts at 1 so that an empty list or all-empty strings still give a one-character
            // row width.
            int length = 1;
            foreach (string v in values)
                length = Math.Max(length, v.Length);
            byte[] data = new byte[length * values.Length];
            for (int i = 0; i < values.Length; i++)
                Encoding.ASCII.GetBytes(values[i].PadRight(length), 0, length, data, i * length);
            return Parameter(p, group, name, -1, new byte[] { (byte)length, (byte)values.Length }, data);
        }

        private static byte[] Int16s(params int[] values)
        {
            byte[] data = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                // Keeps only the low 16 bits of each value, low byte first.
                data[i * 2] = (byte)values[i];
                data[i * 2 + 1] = (byte)(values[i] >> 8);
            }
            return data;
        }

        private static byte[] Floats(float[] values)
        {
            byte[] data = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; i++)
                Array.Copy(BitConverter.GetBytes(values[i]), 0, data, i * 4, 4);
            return data;
        }
    }
}

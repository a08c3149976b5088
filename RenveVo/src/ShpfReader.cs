/*
 * The constructor reads the fixed file section, checks its type byte, and takes the header values
 * and counts from it. ReadParameterList seeks past that section, parses the parameter section and
 * caches the result. ReadDataFrame reads SampleNumPerFrame floats from the current position, so it
 * depends on ReadParameterList having run first. All numbers are read with BitConverter in the
 * machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RenveVo
{
    /// <summary>
    /// Reads the .shpf layout that ShpfWritter writes.
    /// </summary>
    public class ShpfReader
    {
        private Stream mStream;
        private BinaryReader mReader;
        private ShpfHeader mHeader;
        private List<ShpfChannelParameter> mParameters;
        private int mTotalFrames;
        private int mLastAvailableTime;

        public ShpfReader(Stream stream)
        {
            mStream = stream;
            mReader = new BinaryReader(stream);
            // At end of file ReadBytes returns fewer bytes, and the length check then rejects the
            // file.
            byte[] section = mReader.ReadBytes(ShpfConstants.FILE_SECTION_SIZE);
            if (section.Length != ShpfConstants.FILE_SECTION_SIZE || section[0] != ShpfConstants.SHPF_FILE_TYPE)
                throw new ShpfException("Not a Shpf file");
            // Bytes 4–7 and 8–11 go to the header, 12–15 hold the total frame count and 16–19 the
            // last available time.
            mHeader = new ShpfHeader(BitConverter.ToInt32(section, 4), BitConverter.ToInt32(section, 8));
            mTotalFrames = BitConverter.ToInt32(section, 12);
            mLastAvailableTime = BitConverter.ToInt32(section, 16);
        }

        public int TotalFrames
        {
            get { return mTotalFrames; }
        }

        /// <summary>
        /// Samples per channel of the widest channel.
        /// </summary>
        public int LastAvailableTime
        {
            get { return mLastAvailableTime; }
        }

        public ShpfHeader GetHeader()
        {
            return mHeader;
        }

        /// <summary>
        /// Reads the parameter section once and leaves the stream at the first frame.
        /// </summary>
        public List<ShpfChannelParameter> ReadParameterList()
        {
            if (mParameters != null)
                return mParameters;

            mStream.Seek(ShpfConstants.FILE_SECTION_SIZE, SeekOrigin.Begin);
            // The parameter section starts with 10 bytes: a type byte at 0, the section size at 2
            // and the record count at 6. The size includes these 10 bytes, so they are copied in
            // and only the rest is read.
            byte[] start = mReader.ReadBytes(10);
            if (start.Length != 10 || start[0] != ShpfConstants.SHPF_PARAMETER_SECTION_TYPE)
                throw new ShpfException("Shpf file invalid");
            int sectionSize = BitConverter.ToInt32(start, 2);
            int count = BitConverter.ToInt32(start, 6);
            byte[] section = new byte[sectionSize];
            Array.Copy(start, section, 10);
            // Read can return fewer bytes than asked, and a short read is treated as an invalid
            // file.
            if (mReader.Read(section, 10, sectionSize - 10) != sectionSize - 10)
                throw new ShpfException("Shpf file invalid");

            mParameters = new List<ShpfChannelParameter>();
            int offset = 10;
            for (int i = 0; i < count; i++)
            {
                // Every record starts with a type byte and holds its own length at offset 6. A
                // 200-byte record at offset 10 puts the next one at 210.
                if (section[offset] != ShpfConstants.SHPF_PARAMETER_TYPE)
                    throw new ShpfException("Shpf file invalid");
                mParameters.Add(ReadParameter(section, offset));
                offset += BitConverter.ToInt32(section, offset + 6);
            }
            return mParameters;
        }

        public float[] ReadDataFrame()
        {
            // The header sets the frame size, and reading past the end of the stream throws
            // EndOfStreamException.
            float[] frame = new float[mHeader.SampleNumPerFrame];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = mReader.ReadSingle();
            return frame;
        }

        private static ShpfChannelParameter ReadParameter(byte[] b, int at)
        {
            string[] text = new string[6];
            // The fixed fields end before byte 132, and the six string lengths are the bytes at
            // 126 to 131. The strings follow one after another from 132; lengths 5, 0 and 3 put
            // them at 132–136, nowhere, and 137–139.
            int pos = at + 132;
            for (int i = 0; i < text.Length; i++)
            {
                text[i] = Encoding.UTF8.GetString(b, pos, b[at + 126 + i]);
                pos += b[at + 126 + i];
            }
            // The arguments follow the constructor's order, and the two enum values are single
            // bytes at offsets 124 and 125.
            return new ShpfChannelParameter(
                BitConverter.ToInt32(b, at + 10),
                BitConverter.ToDouble(b, at + 14),
                BitConverter.ToDouble(b, at + 22),
                BitConverter.ToDouble(b, at + 30),
                BitConverter.ToDouble(b, at + 38),
                BitConverter.ToInt64(b, at + 46),
                BitConverter.ToInt32(b, at + 54),
                BitConverter.ToDouble(b, at + 58),
                BitConverter.ToDouble(b, at + 66),
                BitConverter.ToDouble(b, at + 74),
                BitConverter.ToDouble(b, at + 82),
                BitConverter.ToDouble(b, at + 90),
                BitConverter.ToInt32(b, at + 98),
                BitConverter.ToInt32(b, at + 102),
                b[at + 106] != 0,
                b[at + 107] != 0,
                BitConverter.ToInt32(b, at + 108),
                BitConverter.ToDouble(b, at + 112),
                BitConverter.ToInt32(b, at + 120),
                text[0], text[1], text[2],
                (DF.HPFInterface.HpfChannelType)b[at + 124],
                (DF.HPFInterface.ChannelDataType)b[at + 125],
                text[3], text[4], text[5]);
        }
    }
}

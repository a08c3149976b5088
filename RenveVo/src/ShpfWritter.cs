using System;
using System.Collections.Generic;
using System.IO;

namespace RenveVo
{
    /// <summary>
    /// Writes a .shpf file: a FILE_SECTION_SIZE file section ('Q': channel count, samples per frame,
    /// frame count, samples per channel), a parameter section ('R': its size and record count, then
    /// one 'S' record per channel, padded to whole sections), then the frames as float32 samples.
    /// The counts in the file section are filled in by UpdateHeader.
    /// </summary>
    public class ShpfWritter
    {
        private Stream mStream;
        private BinaryWriter mWriter;
        private int mTotalFrames;
        private int mMaxChannelWidth;

        public ShpfWritter(Stream stream)
        {
            mStream = stream;
            mWriter = new BinaryWriter(stream);
        }

        public void WriteHeader(ShpfHeader header)
        {
            byte[] section = new byte[ShpfConstants.FILE_SECTION_SIZE];
            section[0] = ShpfConstants.SHPF_FILE_TYPE;
            Array.Copy(BitConverter.GetBytes(header.ChannelNum), 0, section, 4, 4);
            Array.Copy(BitConverter.GetBytes(header.SampleNumPerFrame), 0, section, 8, 4);
            mStream.Seek(0, SeekOrigin.Begin);
            mWriter.Write(section);
        }

        public void WriteParameterList(List<ShpfChannelParameter> parameters)
        {
            long sectionStart = mStream.Position;
            int size = 10;
            foreach (ShpfChannelParameter p in parameters)
                size += p.ParameterByteSize;
            int sections = (size + ShpfConstants.FILE_SECTION_SIZE - 1) / ShpfConstants.FILE_SECTION_SIZE;
            byte[] section = new byte[sections * ShpfConstants.FILE_SECTION_SIZE];
            section[0] = ShpfConstants.SHPF_PARAMETER_SECTION_TYPE;
            Array.Copy(BitConverter.GetBytes(section.Length), 0, section, 2, 4);
            Array.Copy(BitConverter.GetBytes(parameters.Count), 0, section, 6, 4);

            int offset = 10;
            mMaxChannelWidth = 0;
            foreach (ShpfChannelParameter p in parameters)
            {
                // The record's first ten bytes: type, reserve, its offset in the file, its size.
                byte[] record = p.ToByteArray();
                Array.Copy(record, 0, section, offset, record.Length);
                section[offset] = ShpfConstants.SHPF_PARAMETER_TYPE;
                Array.Copy(BitConverter.GetBytes((int)(sectionStart + offset)), 0, section, offset + 2, 4);
                Array.Copy(BitConverter.GetBytes(record.Length), 0, section, offset + 6, 4);
                offset += record.Length;
                mMaxChannelWidth = Math.Max(mMaxChannelWidth, p.ChannelWidth);
            }
            mWriter.Write(section);
        }

        public void WriteDataFrame(float[] data)
        {
            foreach (float sample in data)
                mWriter.Write(sample);
            mTotalFrames++;
        }

        /// <summary>
        /// Writes the frame count and the samples per channel (frames times the widest channel)
        /// into the file section, then returns to the end of the data.
        /// </summary>
        public void UpdateHeader()
        {
            long end = mStream.Position;
            mStream.Seek(12, SeekOrigin.Begin);
            mWriter.Write(mTotalFrames);
            mWriter.Write(mTotalFrames * mMaxChannelWidth);
            mStream.Seek(end, SeekOrigin.Begin);
            mWriter.Flush();
        }
    }
}

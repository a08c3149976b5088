/*
 * Reads the .raw header, derives the frame count from the bytes left, names the channels Ch1, Ch2
 * and so on, and starts the writer by its type. Each chunk of interleaved frames is then split
 * into one array per channel and written, progress is reported, and EndWrite runs at the end. The
 * using block closes the file even when reading throws.
 */
using System;
using System.IO;

namespace RenveVo
{
    /// <summary>
    /// Reads a .raw recording: u16 channel count, u32 sample rate, then float32 samples frame by
    /// frame (one per channel) to the end of the file. Handed to the writers as .emg version 1 is.
    /// </summary>
    public static class RawFormatReader
    {
        public static void Go(FormatConverter parent, string inputfile, FormatWriterBase writer)
        {
            Type fwtype = writer.GetType();
            using (BinaryReader r = new BinaryReader(File.Open(inputfile, FileMode.Open, FileAccess.Read)))
            {
                ushort numChannels = r.ReadUInt16();
                uint rate = r.ReadUInt32();
                if (numChannels == 0)
                    throw new InvalidDataException("No channels in " + inputfile);
                // Frames come from the remaining bytes at 4 bytes per sample per channel, and 4L
                // keeps the product in long. With 2 channels and 20 bytes left, that is 20 / 8 = 2
                // frames, and the 4 leftover bytes are never read.
                int frames = (int)((r.BaseStream.Length - r.BaseStream.Position) / (4L * numChannels));

                string[] names = new string[numChannels];
                for (int i = 0; i < numChannels; i++)
                    names[i] = "Ch" + (i + 1).ToString();

                // Only the CSV writer gets its own start method, and the uint rate converts
                // implicitly to float.
                if (fwtype.Equals(typeof(CsvFormatWriter)))
                    writer.StartWriteEmgToCsv(names, rate, frames);
                else
                    writer.StartWrite(names, rate, frames);

                for (int start = 0; start < frames;)
                {
                    int end = Math.Min(start + FormatWriterBase.kChunkSize, frames);
                    float[][] temp = new float[numChannels][];
                    for (int i = 0; i < numChannels; i++)
                        temp[i] = new float[end - start];
                    // Frame k holds one sample for each channel in channel order, so the reads go
                    // frame by frame and then channel by channel.
                    for (int k = 0; k < end - start; k++)
                        for (int chan = 0; chan < numChannels; chan++)
                            temp[chan][k] = r.ReadSingle();

                    // Mat writers get the CSV-to-Mat buffer path, and every other writer gets
                    // WriteBuffer.
                    if (fwtype.Equals(typeof(MatFormatWriter)))
                        writer.WriteBuffer_CsvToMat(temp);
                    else
                        writer.WriteBuffer(temp);

                    start = end;
                    parent.DoProgress((int)(100.0 * start / frames));
                }
                writer.EndWrite();
            }
        }
    }
}

/*
 * Opens HPF recordings through the file manager and either gives the open manager straight to a
 * C3D writer or streams every channel to a writer in chunks. The writer's concrete type, and for
 * other writers the header flag, decide which start and buffer methods are called. The second Go
 * merges two recordings chunk by chunk through the writer's merge path, and ConvertC3D runs the
 * C3D path alone. Each path closes its file managers in a finally block, so they are closed even
 * when a write throws. Progress goes to the parent as a percentage of samples done.
 */
using System;
using Base;
using DF;
using DF.HPFInterface;
using FileUtilComs;

namespace RenveVo
{
    /// <summary>
    /// Reads HPF recordings through the data-flow engine's file manager and hands their channels to
    /// a writer in chunks of FormatWriterBase.kChunkSize samples.
    /// </summary>
    public static class HpfFormatReader
    {
        /// <summary>
        /// The writer's type is tested before the header flag, so header has no effect for C3D and
        /// Mat writers.
        /// </summary>
        public static void Go(FormatConverter parent, string inputfile, FormatWriterBase writer, bool header)
        {
            Type fwtype = writer.GetType();
            HPFFileManager hpf = Open(inputfile);
            try
            {
                // C3D reads the whole file itself and writes one file per sample rate.
                if (fwtype.Equals(typeof(C3DFormatWriter)))
                {
                    // The upsample choice comes from the parent converter here, while ConvertC3D
                    // takes it as an argument.
                    if (parent.UpSample)
                        writer.StartWriteUpSample(hpf);
                    else
                        writer.StartWrite(hpf);
                    // This path skips the chunk loop and EndWrite, and the finally block still
                    // closes the file.
                    return;
                }

                int channelCount = hpf.ChannelInfo.Count;
                // LastAvailableTime is used as the per-channel sample count, and every read below
                // takes a range [start, end) below it.
                int totalSamples = (int)hpf.LastAvailableTime;
                string[] names = new string[channelCount];
                float[] rates = new float[channelCount];
                for (int i = 0; i < channelCount; i++)
                {
                    names[i] = hpf.ChannelInfo[i].Name;
                    rates[i] = (float)hpf.ChannelInfo[i].PerChannelSampleRate;
                }

                // The Mat and header start methods get an HPFAccess over the open file, and the
                // plain path gets only the names and rates arrays.
                HPFAccess access = new HPFAccess(hpf);
                if (fwtype.Equals(typeof(MatFormatWriter)))
                    writer.StartWriteMatlab(names, access, totalSamples);
                else if (header)
                    writer.StartWriteAllSampleRates_Header(access, totalSamples);
                else
                    writer.StartWriteAllSampleRates(names, rates, totalSamples);

                // With a chunk size of 1000 and 2500 samples, the ranges are [0,1000), [1000,2000)
                // and [2000,2500), and progress goes 40, 80, 100. With 0 samples only EndWrite
                // runs.
                for (int start = 0; start < totalSamples;)
                {
                    int end = Math.Min(start + FormatWriterBase.kChunkSize, totalSamples);
                    // A new jagged array is built for each chunk, holding one ReadDataMerge result
                    // per channel.
                    float[][] data = new float[channelCount][];
                    for (int i = 0; i < channelCount; i++)
                        data[i] = hpf.ReadDataMerge(i, start, end);

                    // The CSV writer lays out its header lines at start and writes every chunk alike.
                    if (fwtype.Equals(typeof(MatFormatWriter)))
                        writer.WriteBuffer(data);
                    else if (header && !fwtype.Equals(typeof(CsvFormatWriter)))
                        writer.WriteBufferAllSampleRates_Header(data, start);
                    else
                        writer.WriteBufferAllSampleRates(data, start);

                    // start moves to end before the progress call, so the last chunk reports
                    // exactly 100.
                    start = end;
                    // Multiplying by 100.0 keeps the arithmetic in double, so 100 times a large
                    // sample count cannot overflow int.
                    parent.DoProgress((int)(100.0 * start / totalSamples));
                }
                writer.EndWrite();
            }
            finally
            {
                hpf.CloseFile();
            }
        }

        /// <summary>
        /// Merges two recordings into one HPF file: the channels of the first, then those of the
        /// second, over the length of the longer one.
        /// </summary>
        public static void Go(FormatConverter parent, string inputfile1, string inputfile2, FormatWriterBase writer, bool header)
        {
            HPFFileManager hpf1 = Open(inputfile1);
            HPFFileManager hpf2 = Open(inputfile2);
            try
            {
                writer.StartWrite(hpf1, hpf2);
                int count1 = hpf1.ChannelInfo.Count;
                int count2 = hpf2.ChannelInfo.Count;
                long total1 = hpf1.LastAvailableTime;
                long total2 = hpf2.LastAvailableTime;
                // The merge runs over the longer file. Example: with 1500 and 900 samples and a
                // chunk of 1000, the first chunk reads [0,1000) and [0,900), and the second reads
                // [1000,1500) plus empty arrays for the shorter file.
                long totalSamples = Math.Max(total1, total2);

                for (long start = 0; start < totalSamples;)
                {
                    long end = Math.Min(start + FormatWriterBase.kChunkSize, totalSamples);
                    // Channels of the first file come first and those of the second follow, the
                    // same order in which StartWrite(hpf1, hpf2) creates the output channels.
                    float[][] data = new float[count1 + count2][];
                    for (int i = 0; i < count1; i++)
                        data[i] = start < total1 ? hpf1.ReadDataMerge(i, (int)start, (int)Math.Min(end, total1)) : new float[0];
                    for (int i = 0; i < count2; i++)
                        data[count1 + i] = start < total2 ? hpf2.ReadDataMerge(i, (int)start, (int)Math.Min(end, total2)) : new float[0];
                    // Arrays in one chunk can differ in length, and the HPF writer's merge path
                    // counts the chunk by its longest array.
                    writer.WriteBufferMerge(data);

                    start = end;
                    parent.DoProgress((int)(100.0 * start / totalSamples));
                }
                writer.EndWrite();
            }
            finally
            {
                hpf1.CloseFile();
                hpf2.CloseFile();
            }
        }

        /// <summary>
        /// The writer reads the whole file from the manager, so progress jumps to 100 once
        /// StartWrite returns.
        /// </summary>
        public static void ConvertC3D(FormatConverter parent, string inputfile, FormatWriterBase writer, bool header, bool upSample)
        {
            HPFFileManager hpf = Open(inputfile);
            try
            {
                if (upSample)
                    writer.StartWriteUpSample(hpf);
                else
                    writer.StartWrite(hpf);
                parent.DoProgress(100);
            }
            finally
            {
                hpf.CloseFile();
            }
        }

        /// <summary>
        /// Each file gets its own storage manager, and DSN must be set before OpenFileForRead. The
        /// caller owns the manager and must call CloseFile.
        /// </summary>
        private static HPFFileManager Open(string inputfile)
        {
            HPFFileManager hpf = new HPFFileManager(new DFStorageManager(), EMMFileType.eHpf);
            hpf.DSN = inputfile;
            hpf.OpenFileForRead();
            return hpf;
        }
    }
}

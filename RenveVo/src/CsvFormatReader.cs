using System;
using System.Collections.Generic;
using System.IO;

namespace RenveVo
{
    /// <summary>
    /// Reads the CSV layouts the CSV writer produces: optional descriptive lines, then a header row
    /// in which "X[s]" columns hold the time of the channel columns after them, then one row per
    /// sample. Each channel's rate comes from the step of its time column, or is given.
    /// </summary>
    public static class CsvFormatReader
    {
        public static void Go(FormatConverter parent, string inputfile, FormatWriterBase writer)
        {
            Convert(parent, inputfile, writer, 0);
        }

        /// <summary>
        /// Every channel is taken at the given rate; time columns are skipped.
        /// </summary>
        public static void GoByCommandLine(FormatConverter parent, string inputfile, FormatWriterBase writer, float frequency)
        {
            Convert(parent, inputfile, writer, frequency);
        }

        private static void Convert(FormatConverter parent, string inputfile, FormatWriterBase writer, float frequency)
        {
            string[] lines = File.ReadAllLines(inputfile);
            int headerLine = Array.FindIndex(lines, l => l.StartsWith("X[s]"));
            if (headerLine < 0)
                headerLine = 0;
            if (lines.Length <= headerLine)
                throw new InvalidDataException("No header in " + inputfile);

            // Which columns are channels, and the time column each one follows.
            string[] columns = lines[headerLine].Split(',');
            List<string> names = new List<string>();
            List<int> dataColumns = new List<int>();
            List<int> timeColumns = new List<int>();
            int lastTime = -1;
            for (int c = 0; c < columns.Length; c++)
            {
                string name = columns[c].Trim().Trim('"');
                if (name == "X[s]")
                {
                    lastTime = c;
                    continue;
                }
                names.Add(name);
                dataColumns.Add(c);
                timeColumns.Add(lastTime);
            }

            int totalSamples = lines.Length - headerLine - 1;
            while (totalSamples > 0 && lines[headerLine + totalSamples].Trim().Length == 0)
                totalSamples--;
            float[][] data = new float[names.Count][];
            float[][] times = new float[names.Count][];
            for (int ch = 0; ch < names.Count; ch++)
            {
                data[ch] = new float[totalSamples];
                times[ch] = new float[Math.Min(totalSamples, 3)];
            }
            for (int r = 0; r < totalSamples; r++)
            {
                string[] cells = lines[headerLine + 1 + r].Split(',');
                for (int ch = 0; ch < names.Count; ch++)
                {
                    data[ch][r] = ParseCell(cells, dataColumns[ch]);
                    if (r < times[ch].Length)
                        times[ch][r] = ParseCell(cells, timeColumns[ch]);
                }
            }

            float[] rates = new float[names.Count];
            for (int ch = 0; ch < names.Count; ch++)
            {
                if (frequency > 0)
                    rates[ch] = frequency;
                else if (timeColumns[ch] < 0 || times[ch].Length < 2)
                    throw new InvalidDataException("No time column for " + names[ch] + " in " + inputfile);
                else
                    rates[ch] = 1.0f / (times[ch][times[ch].Length - 1] - times[ch][times[ch].Length - 2]);
            }

            // The MAT writer takes one rate and its own buffer call, as for .emg input.
            bool mat = writer.GetType().Equals(typeof(MatFormatWriter));
            if (mat)
                writer.StartWrite(names.ToArray(), rates[0], totalSamples);
            else
                writer.StartWriteAllSampleRates(names.ToArray(), rates, totalSamples);

            for (int start = 0; start < totalSamples;)
            {
                int end = Math.Min(start + FormatWriterBase.kChunkSize, totalSamples);
                float[][] temp = new float[names.Count][];
                for (int ch = 0; ch < names.Count; ch++)
                {
                    temp[ch] = new float[end - start];
                    Array.Copy(data[ch], start, temp[ch], 0, end - start);
                }
                if (mat)
                    writer.WriteBuffer_CsvToMat(temp);
                else
                    writer.WriteBufferAllSampleRates(temp, start);
                start = end;
                parent.DoProgress((int)(100.0 * start / totalSamples));
            }
            writer.EndWrite();
        }

        /// <summary>
        /// A blank or missing cell (a channel past its end) reads as 0.
        /// </summary>
        private static float ParseCell(string[] cells, int column)
        {
            if (column < 0 || column >= cells.Length || cells[column].Trim().Length == 0)
                return 0;
            return float.Parse(cells[column]);
        }
    }
}

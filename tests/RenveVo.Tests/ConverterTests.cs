/*
 * Checks that FormatConverter and the console executable turn recordings into CSV, XLSX, MAT, HPF
 * and C3D files that still hold the samples they were given. Inputs are written here byte by byte
 * or through the data-flow engine's own writers. Each output is read back by a small reader of its
 * format at the bottom of the class and compared with the Sample formula, channel by channel and
 * frame by frame. Each test instance works in its own temporary folder, created in the constructor
 * and deleted in Dispose, and outputs land beside their inputs under the same base name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using DF;
using DF.HPFInterface;
using OfficeOpenXml;
using Xunit;

namespace RenveVo.Tests
{
    /// <summary>
    /// Conversions through FormatConverter as the program runs them, read back by each format's
    /// own layout. Inputs are made here: a .emg (version 1) of 12000 frames, so buffers of 5000 are
    /// crossed, and HPF recordings written by the data-flow engine's file manager.
    /// </summary>
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// 12000 frames are two full buffers of 5000 and part of a third (2000 frames), so every
        /// read-back check crosses both buffer boundaries.
        /// </summary>
        const int Frames = 12000;
        /// <summary>
        /// At 2000 Hz a frame lasts 0.5 ms: frame 0 is stamped 0.0005 s where times start at 1/Fs
        /// and 0 where they start at zero, and the last frame ends at 6 s.
        /// </summary>
        const float Rate = 2000;
        /// <summary>
        /// A fresh GUID per instance keeps tests that run at the same time out of each other's
        /// folders; the "N" format leaves out the hyphens.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "renvevo-" + Guid.NewGuid().ToString("N"));

        public ConverterTests()
        {
            // The folder must exist before any input is written into it.
            Directory.CreateDirectory(dir);
            // The C3D writer logs to the application data folder, as Program.Main makes sure it exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        /// <summary>
        /// Only IOException is swallowed, so a file still held open does not fail a test that
        /// passed; other errors while deleting still surface.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        /// <summary>
        /// The reference signal: channel 0 runs from 0 to 498 and channel 1 from 100 to 598 in
        /// steps of 0.5, repeating every 997 frames so the pattern never lines up with a 5000-frame
        /// buffer. All values are whole or half numbers, exact in a float, which is why the readers
        /// compare them with plain equality. Example: Sample(1, 1500) = 100 + 503 × 0.5 = 351.5.
        /// </summary>
        static float Sample(int ch, int i) { return ch * 100 + (i % 997) * 0.5f; }

        /// <summary>
        /// Writes a version 1 recording: the ASCII tag, fixed header fields including the rate and
        /// frame count, three zero bytes, then the frames, each as two little-endian floats, one
        /// per channel. The name may include a subfolder, which must already exist; a null sample
        /// function falls back to Sample.
        /// </summary>
        string MakeEmg(string name, Func<int, int, float> sample = null)
        {
            string path = Path.Combine(dir, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("DEMG"));
                w.Write((ushort)1); w.Write((ushort)2); w.Write((uint)Rate); w.Write((uint)Frames);
                w.Write(new byte[3]);
                for (int i = 0; i < Frames; i++)
                    for (int ch = 0; ch < 2; ch++)
                        w.Write((sample ?? Sample)(ch, i));
            }
            return path;
        }

        /// <summary>
        /// Runs one conversion in process and returns every status message in the order the
        /// converter reported it; the tests read index 2 as the outcome of a single-file run.
        /// Outputs are read as soon as Convert returns.
        /// </summary>
        List<string> Run(string input, OutputFormat format, bool header = false, bool recurse = false)
        {
            List<string> status = new List<string>();
            Form1 invoker = null;
            if (format == OutputFormat.MAT)
            {
                invoker = new Form1();
                // Reading Control.Handle forces the form's window handle to be created before the
                // converter gets the form; the value itself is unused, and every other format
                // passes a null invoker.
                IntPtr handle = invoker.Handle;
            }
            FormatConverter converter = new FormatConverter(input, format, recurse, header, invoker);
            converter.Status = status.Add;
            converter.Convert();
            return status;
        }

        /// <summary>
        /// Produces an HPF through the converter itself, so its layout is whatever the engine
        /// writes. The intermediate .emg is deleted so the folder holds only the .hpf; "rec" ends
        /// up as rec.hpf.
        /// </summary>
        string MakeHpf(string name, Func<int, int, float> sample = null)
        {
            string emg = MakeEmg(name + ".emg", sample);
            Assert.Contains("Success", Run(emg, OutputFormat.HPF));
            File.Delete(emg);
            return Path.ChangeExtension(emg, ".hpf");
        }

        /// <summary>
        /// Checks the fixed names Ch1 and Ch2, each channel's length and every sample exactly
        /// against Sample.
        /// </summary>
        static void AssertSamples(string[] names, float[][] data, int frames = Frames)
        {
            Assert.Equal(new[] { "Ch1", "Ch2" }, names);
            for (int ch = 0; ch < 2; ch++)
            {
                Assert.Equal(frames, data[ch].Length);
                for (int i = 0; i < frames; i++)
                    Assert.Equal(Sample(ch, i), data[ch][i]);
            }
        }

        [Theory]
        [InlineData(OutputFormat.CSV)]
        [InlineData(OutputFormat.XLSX)]
        [InlineData(OutputFormat.MAT)]
        [InlineData(OutputFormat.HPF)]
        public void EmgConvertsToFormat(OutputFormat format)
        {
            string emg = MakeEmg("rec.emg");
            Assert.Equal("Success", Run(emg, format)[2]);
            // The output path is the input's base name with the format's enum name in lower case,
            // e.g. OutputFormat.XLSX gives rec.xlsx.
            string output = Path.Combine(dir, "rec." + format.ToString().ToLowerInvariant());
            string[] names;
            float[][] data;
            double[] time;
            switch (format)
            {
                case OutputFormat.CSV:
                    // X[s],"Ch1","Ch2" then (n+1)/Fs,v1,v2
                    ReadCsv(output, 0, out names, out data, out time);
                    Assert.Equal(new[] { "X[s]", "\"Ch1\"", "\"Ch2\"" }, File.ReadLines(output).First().Split(','));
                    break;
                case OutputFormat.XLSX:
                    // The single-rate sheet has its header in row 1, time in column 1 and the
                    // channels in columns 2 and 3.
                    ReadXlsx(output, 1, false, out names, out data, out time);
                    break;
                case OutputFormat.MAT:
                    Dictionary<string, MatVariable> mat = ReadMat(output);
                    names = mat["Channels"].Text;
                    data = mat["Data"].Rows();
                    // The first stored time element is dropped so that time[i] lines up with frame
                    // i.
                    time = mat["Time"].Values.Skip(1).ToArray();
                    // Fs is one value for the whole file here, against one per channel when the
                    // input is an HPF.
                    Assert.Equal(Rate, mat["Fs"].Values[0]);
                    break;
                default:
                    // The HPF has no time column, so only names and samples are compared.
                    ReadHpf(output, out names, out data);
                    time = null;
                    break;
            }
            AssertSamples(names, data);
            // Times are checked to five decimals as (i + 1) / Rate: frame 0 at 0.0005 s, frame
            // 11999 at 6 s.
            if (time != null)
                for (int i = 0; i < Frames; i++)
                    Assert.Equal((i + 1) / Rate, time[i], 5);
        }

        [Theory]
        [InlineData(OutputFormat.CSV, true)]
        [InlineData(OutputFormat.XLSX, false)]
        [InlineData(OutputFormat.MAT, false)]
        [InlineData(OutputFormat.C3D, false)]
        public void HpfConvertsToFormat(OutputFormat format, bool header)
        {
            string hpf = MakeHpf("rec");
            // Only the CSV case asks for the header, which puts label lines before the data.
            List<string> status = Run(hpf, format, header);
            Assert.Equal("Success", status[2]);
            string output = Path.Combine(dir, "rec." + format.ToString().ToLowerInvariant());
            string[] names;
            float[][] data;
            double[] time = null;
            switch (format)
            {
                case OutputFormat.CSV:
                    // One line per channel, the two trigger lines and a blank one, then pairs of
                    // X[s],"name" whose first row has time 0.
                    Assert.StartsWith("Label: Ch1 Sampling frequency: 2.000000e+003 Number of points: 12000", File.ReadLines(output).First());
                    // Skipping 5 lines passes the two label lines, the two trigger lines and the
                    // blank one, landing on the X[s] header row.
                    ReadCsv(output, 5, out names, out data, out time);
                    break;
                case OutputFormat.XLSX:
                    // The paired layout puts the channels in columns 2 and 4; time is taken from
                    // column 1, the first channel's.
                    ReadXlsx(output, 1, true, out names, out data, out time);
                    break;
                case OutputFormat.MAT:
                    Dictionary<string, MatVariable> mat = ReadMat(output);
                    names = mat["Channels"].Text;
                    data = mat["Data"].Rows();
                    // Time is a matrix with one row per channel; row 1 holds the second channel's
                    // times, checked against (i + 1) / Rate.
                    time = mat["Time"].Rows()[1].Select(t => (double)t).ToArray();
                    Assert.Equal(new double[] { Rate, Rate }, mat["Fs"].Values);
                    break;
                default:
                    // C3D keeps its rate and labels in the header and parameters rather than a
                    // time column, so time stays null.
                    C3DHeader c3d = ReadC3D(output, out data);
                    Assert.Equal(Rate, c3d.Rate);
                    names = c3d.Labels;
                    break;
            }
            AssertSamples(names, data);
            // Frame 0 is left out; CSV and XLSX put frame i at i / Rate, starting from 0, while
            // MAT keeps its 1/Fs start.
            if (time != null)
                for (int i = 1; i < Frames; i++)
                    Assert.Equal(format == OutputFormat.MAT ? (i + 1) / Rate : i / Rate, time[i], 5);
        }

        // A run of zeros in the second buffer of 5000 is data like any other: its rows keep their
        // time.
        [Theory]
        [InlineData(OutputFormat.CSV)]
        [InlineData(OutputFormat.XLSX)]
        public void ZerosAfterTheFirstBufferKeepTheirTime(OutputFormat format)
        {
            // Both channels are zero for frames 6000 to 6099, inside the second buffer (frames
            // 5000 to 9999).
            string hpf = MakeHpf("rec", (ch, i) => i >= 6000 && i < 6100 ? 0 : Sample(ch, i));
            // The CSV is written with its header, hence the 5 lines skipped when reading it.
            Assert.Equal("Success", Run(hpf, format, format == OutputFormat.CSV)[2]);
            string output = Path.Combine(dir, "rec." + format.ToString().ToLowerInvariant());
            string[] names;
            float[][] data;
            double[] time;
            if (format == OutputFormat.CSV)
                ReadCsv(output, 5, out names, out data, out time);
            else
                ReadXlsx(output, 1, true, out names, out data, out time);
            // Only the time column is checked: frame 6000 must read 3 s and frame 6050 3.025 s,
            // like any other frame.
            for (int i = 1; i < Frames; i++)
                Assert.Equal(i / Rate, time[i], 5);
        }

        // Version 3 carries named channels and 16-bit samples (here scaled 1:1).
        [Fact]
        public void EmgVersion3ConvertsToCsvAndMat()
        {
            string emg = Path.Combine(dir, "v3.emg");
            using (BinaryWriter w = new BinaryWriter(File.Create(emg)))
            {
                w.Write(Encoding.ASCII.GetBytes("DEMG"));
                w.Write((ushort)3); w.Write(new byte[289]);
                // The frame count goes in as a four-byte integer and the rate as an eight-byte
                // double, both little-endian.
                w.Write(2); w.Write(Frames); w.Write(0); w.Write((double)Rate); w.Write(new byte[32]); w.Write(0);
                for (int ch = 0; ch < 2; ch++)
                {
                    // Each string is preceded by its length as a four-byte integer: 4 for "EMG1",
                    // 6 for "Trigno".
                    w.Write(0); w.Write(4); w.Write(Encoding.ASCII.GetBytes("EMG" + (ch + 1))); w.Write(6); w.Write(Encoding.ASCII.GetBytes("Trigno"));
                    foreach (double d in new double[] { 1, -5, 1, 0, 5, 0 })
                        w.Write(d);
                }
                for (int i = 0; i < Frames; i++)
                    for (int ch = 0; ch < 2; ch++)
                        w.Write((short)(ch * 100 + i % 997));
            }
            // Both conversions read the same file, so the CSV and MAT outputs can be compared with
            // each other as well as with the written values.
            Assert.Contains("Success", Run(emg, OutputFormat.CSV));
            Assert.Contains("Success", Run(emg, OutputFormat.MAT));

            string[] names;
            float[][] data;
            double[] time;
            ReadCsv(Path.Combine(dir, "v3.csv"), 0, out names, out data, out time);
            Dictionary<string, MatVariable> mat = ReadMat(Path.Combine(dir, "v3.mat"));
            // The name is built from the two strings written for the channel: "Trigno" and "EMG1"
            // give "Trigno (EMG1)".
            Assert.Equal(new[] { "Trigno (EMG1)", "Trigno (EMG2)" }, names);
            Assert.Equal(names, mat["Channels"].Text);
            for (int ch = 0; ch < 2; ch++)
            {
                Assert.Equal(Enumerable.Range(0, Frames).Select(i => (float)(ch * 100 + i % 997)), data[ch]);
                Assert.Equal(data[ch], mat["Data"].Rows()[ch]);
            }
        }

        [Fact]
        public void XlsReportsThatExcelIsMissing()
        {
            List<string> status = Run(MakeEmg("rec.emg"), OutputFormat.XLS);
            // The run must end with an error message and leave no rec.xls, partial or not.
            Assert.StartsWith("Error: ", status.Last());
            Assert.False(File.Exists(Path.Combine(dir, "rec.xls")));
        }

        // Values handed over as text go into the single-rate layout that StartWrite heads.
        [Fact]
        public void XlsxWritesTextValuesBelowItsHeader()
        {
            string output = Path.Combine(dir, "text.xlsx");
            // Drives the XLSX writer directly, without a converter, in the order StartWrite,
            // WriteBufferLocale, EndWrite; the file is opened only after EndWrite.
            XlsxFormatWriter writer = new XlsxFormatWriter(output);
            writer.StartWrite(new[] { "Ch1", "Ch2" }, 2, 2);
            // The outer array holds one array per channel, so Ch1 gets "1,5" and "2,5" and Ch2
            // gets "3" and "4".
            writer.WriteBufferLocale(new[] { new[] { "1,5", "2,5" }, new[] { "3", "4" } });
            writer.EndWrite();
            using (ExcelPackage package = new ExcelPackage(new FileInfo(output)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                // The 3×3 block is read row by row: row 2 is time "0,5" with "1,5" and "3", row 3
                // is time "1" with "2,5" and "4". Values come back as the strings handed over, and
                // the time column also uses a comma as decimal separator.
                Assert.Equal(new object[] { "Time (s)", "Ch1", "Ch2", "0,5", "1,5", "3", "1", "2,5", "4" },
                    Enumerable.Range(1, 3).SelectMany(r => Enumerable.Range(1, 3).Select(c => sheet.Cells[r, c].Value)));
            }
        }

        [Fact]
        public void FolderWithTwoFilesConvertsBoth()
        {
            MakeEmg("a.emg");
            MakeEmg("b.emg");
            // A folder path makes the converter process each file in it.
            List<string> status = Run(dir, OutputFormat.CSV);
            // Each converted file adds its own "Success" message, so two are expected.
            Assert.Equal(2, status.Count(s => s == "Success"));
            foreach (string name in new[] { "a.csv", "b.csv" })
            {
                string[] names;
                float[][] data;
                double[] time;
                ReadCsv(Path.Combine(dir, name), 0, out names, out data, out time);
                AssertSamples(names, data);
            }
        }

        // A file already in the output format is skipped and the batch goes on to the subfolder's,
        // which come after the folder's own files.
        [Fact]
        public void FolderSkipsAFileAlreadyInTheOutputFormat()
        {
            // a.csv only needs to exist with the output extension; its content is never converted.
            File.WriteAllText(Path.Combine(dir, "a.csv"), "X[s],Ch1");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            MakeEmg(Path.Combine("sub", "b.emg"));
            // Success for sub/b.emg shows that skipping a.csv did not end the batch.
            Assert.Contains("Success", Run(dir, OutputFormat.CSV, recurse: true));
            Assert.True(File.Exists(Path.Combine(dir, "sub", "b.csv")));
        }

        [Fact]
        public void MissingInputIsReported()
        {
            List<string> status = Run(Path.Combine(dir, "missing.emg"), OutputFormat.CSV);
            // Either an error or a "does not exist." message is accepted.
            Assert.Contains(status, s => s.StartsWith("Error: ") || s.EndsWith("does not exist."));
            Assert.DoesNotContain("Success", status);
            // The folder must still be empty: no output file may be created for a missing input.
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void ShpfConvertsToHpf()
        {
            string path = Path.Combine(dir, "rec.shpf");
            using (FileStream fs = File.Create(path))
            {
                ShpfFile shpf = new ShpfFile(fs);
                shpf.WriteHeader(new ShpfHeader(2, 3));
                shpf.WriteParameterList(new List<ShpfChannelParameter> {
                    new ShpfChannelParameter(1, -5, 5, 2000, 2000, 1, 2, "EMG 1", "V"),
                    new ShpfChannelParameter(2, -16, 16, 1000, 1000, 0.5, 1, "Acc 1", "g") });
                // Each frame holds three floats: two samples of the 2000 Hz EMG channel and one of
                // the 1000 Hz accelerometer, e.g. frame 3 writes 6 and 7 to EMG 1 and -3 to Acc 1.
                // Over 100 frames EMG 1 gets 0 to 199 and Acc 1 gets 0 to -99.
                for (int f = 0; f < 100; f++)
                    shpf.WriteDataFrame(new float[] { 2 * f, 2 * f + 1, -f });
                // FinishWrite runs before the using block closes the stream.
                shpf.FinishWrite();
            }
            Assert.Contains("Success", Run(path, OutputFormat.HPF));

            string[] names;
            float[][] data;
            HPFFileManager hpf = ReadHpf(Path.ChangeExtension(path, ".hpf"), out names, out data);
            Assert.Equal(new[] { "EMG 1", "Acc 1" }, names);
            // Each channel keeps its own rate in the HPF.
            Assert.Equal(new[] { 2000.0, 1000.0 }, hpf.ChannelInfo.Select(c => c.PerChannelSampleRate));
            Assert.Equal(Enumerable.Range(0, 200).Select(i => (float)i), data[0]);
            // Only the first 100 values of Acc 1 are checked, since every channel is read up to
            // the file's last available time.
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (float)-i), data[1].Take(100));
        }

        // The other conversions end the program (exit code 1), so they run as the console does.
        static string RunConsole(params string[] args)
        {
            // The executable is looked for next to the assembly holding FormatConverter and
            // started through mono; each argument is wrapped in double quotes so a path with
            // spaces stays one argument.
            string exe = Path.Combine(Path.GetDirectoryName(typeof(FormatConverter).Assembly.Location), "RenveVo.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process p = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, since waiting first could
                // block on a full output pipe; the tests only inspect the written files.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ConsoleMergesTwoHpfFiles()
        {
            // Both inputs carry the same samples, so the merged file must hold Ch1 and Ch2 from a
            // followed by Ch1 and Ch2 from b.
            string a = MakeHpf("a"), b = MakeHpf("b"), merged = Path.Combine(dir, "merged.hpf");
            RunConsole(a, b, merged);
            string[] names;
            float[][] data;
            ReadHpf(merged, out names, out data);
            AssertSamples(names.Take(2).ToArray(), data.Take(2).ToArray());
            AssertSamples(names.Skip(2).ToArray(), data.Skip(2).ToArray());
        }

        [Fact]
        public void ConsoleConvertsCsvToHpfAtTheGivenRate()
        {
            // The CSV made from an EMG has times at 2000 Hz; the first console argument, 1000,
            // sets the HPF rate anyway, and the samples must pass through unchanged.
            Run(MakeEmg("rec.emg"), OutputFormat.CSV);
            string hpfPath = Path.Combine(dir, "out.hpf");
            RunConsole("1000", Path.Combine(dir, "rec.csv"), hpfPath);
            string[] names;
            float[][] data;
            HPFFileManager hpf = ReadHpf(hpfPath, out names, out data);
            AssertSamples(names, data);
            Assert.All(hpf.ChannelInfo, c => Assert.Equal(1000.0, c.PerChannelSampleRate));
        }

        [Fact]
        public void ConsoleConvertsJsonLiteToHpf()
        {
            string json = Path.Combine(dir, "rec.jsonlite"), hpfPath = Path.Combine(dir, "rec.hpf");
            // The second channel has half the rate and half the samples of the first.
            File.WriteAllText(json, "{\"channels\":[{\"name\":\"EMG 1\",\"unit\":\"V\",\"rate\":1000,\"data\":[1,2,3,4]}," +
                "{\"name\":\"Acc 1\",\"unit\":\"g\",\"rate\":500,\"data\":[-1,-2]}]}");
            RunConsole(json, hpfPath);
            string[] names;
            float[][] data;
            HPFFileManager hpf = ReadHpf(hpfPath, out names, out data);
            Assert.Equal(new[] { "EMG 1", "Acc 1" }, names);
            Assert.Equal(new[] { "V", "g" }, hpf.ChannelInfo.Select(c => c.Unit));
            Assert.Equal(new float[] { 1, 2, 3, 4 }, data[0]);
            // Read back to the first channel's length, the shorter channel is padded with zeros:
            // -1, -2, 0, 0.
            Assert.Equal(new float[] { -1, -2, 0, 0 }, data[1]);
        }

        [Fact]
        public void ConsoleConvertsHpfToUpsampledC3D()
        {
            string hpf = MakeHpf("rec"), c3dPath = Path.Combine(dir, "out.c3d");
            // The -u option follows the output path.
            RunConsole(hpf, c3dPath, "-u");
            float[][] data;
            C3DHeader c3d = ReadC3D(c3dPath, out data);
            Assert.Equal(new[] { "Ch1", "Ch2" }, c3d.Labels);
            // The C3D keeps all 12000 input frames. Sample(1, 1500) is 351.5, so the check below
            // needs 346.5 to 351.5; the input climbs 0.5 per frame there, so up to ten frames of
            // lag pass.
            Assert.Equal(Frames, data[0].Length);
            // Low-pass filtered: along a ramp of the input the output follows it a sample or so behind.
            Assert.InRange(data[1][1500], Sample(1, 1500) - 5, Sample(1, 1500));
        }

        // --- Readers of the written files ---

        static void ReadCsv(string path, int skip, out string[] names, out float[][] data, out double[] time)
        {
            // Splits lines on commas, so it relies on fields holding no commas. Every column
            // headed X[s] is a time column and skipped: X[s],"Ch1","Ch2" yields columns 1 and 2,
            // while the paired X[s],"Ch1",X[s],"Ch2" yields 1 and 3.
            string[][] rows = File.ReadLines(path).Skip(skip).Select(l => l.Split(',')).ToArray();
            int[] columns = Enumerable.Range(0, rows[0].Length).Where(c => rows[0][c] != "X[s]").ToArray();
            names = columns.Select(c => rows[0][c].Trim('"')).ToArray();
            data = columns.Select(c => rows.Skip(1).Select(r => float.Parse(r[c])).ToArray()).ToArray();
            // Time is taken from column 0 only, the first channel's in the paired layout.
            time = rows.Skip(1).Select(r => double.Parse(r[0])).ToArray();
        }

        /// <summary>
        /// Reads Frames rows below the header row of the first sheet; pairs picks value columns 2
        /// and 4 instead of 2 and 3, and time always comes from column 1.
        /// </summary>
        static void ReadXlsx(string path, int headerRow, bool pairs, out string[] names, out float[][] data, out double[] time)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];
                int[] columns = pairs ? new[] { 2, 4 } : new[] { 2, 3 };
                names = columns.Select(c => (string)sheet.Cells[headerRow, c].Value).ToArray();
                // Convert.ToSingle accepts whatever numeric type the cell holds.
                data = columns.Select(c => Enumerable.Range(headerRow + 1, Frames).Select(r => Convert.ToSingle(sheet.Cells[r, c].Value)).ToArray()).ToArray();
                time = Enumerable.Range(headerRow + 1, Frames).Select(r => Convert.ToDouble(sheet.Cells[r, 1].Value)).ToArray();
                // The cell just below the last frame must be empty, so a sheet with extra rows
                // fails.
                Assert.Null(sheet.Cells[headerRow + Frames + 1, 2].Value);
            }
        }

        /// <summary>
        /// One MAT variable: M×N dimensions with either numeric Values or, for a character array,
        /// one string per row.
        /// </summary>
        class MatVariable
        {
            public int M, N;
            public double[] Values;
            public string[] Text;
            public float[][] Rows()
            {
                // MAT stores matrices column by column, so element (r, c) sits at c × M + r: for M
                // = 2, N = 3 Values runs a00, a10, a01, a11, a02, a12.
                return Enumerable.Range(0, M).Select(r => Enumerable.Range(0, N).Select(c => (float)Values[c * M + r]).ToArray()).ToArray();
            }
        }

        // MAT level 5: a 128-byte header, then miMATRIX elements of flags, dimensions, name, data.
        static Dictionary<string, MatVariable> ReadMat(string path)
        {
            Dictionary<string, MatVariable> vars = new Dictionary<string, MatVariable>();
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                // The 116-byte text field must begin with the level 5 identifier; the following 8
                // bytes are skipped.
                Assert.StartsWith("MATLAB 5.0 MAT-file", Encoding.ASCII.GetString(r.ReadBytes(116)));
                r.ReadBytes(8);
                // Version 0x0100 and "IM" read in this order confirm a little-endian file, which
                // BinaryReader assumes.
                Assert.Equal(0x0100, r.ReadUInt16());
                Assert.Equal("IM", Encoding.ASCII.GetString(r.ReadBytes(2)));
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    // Every top-level element must be miMATRIX (type 14); its byte count fixes
                    // where the next one starts.
                    Assert.Equal(14, r.ReadInt32());
                    long end = r.ReadInt32() + r.BaseStream.Position;
                    // Skips the array-flags tag; the low byte of the first flags word is the array
                    // class, and the second word is skipped.
                    r.ReadBytes(8);
                    int flags = r.ReadInt32();
                    r.ReadInt32();
                    r.ReadBytes(8);
                    // After skipping the dimensions tag only two dimensions are read, so only
                    // two-dimensional arrays are handled.
                    MatVariable v = new MatVariable { M = r.ReadInt32(), N = r.ReadInt32() };
                    r.ReadInt32();
                    int nameLength = r.ReadInt32();
                    // The name is expected with a full 8-byte tag and padded to a multiple of 8:
                    // "Fs" reads 8 bytes and keeps 2.
                    string name = Encoding.ASCII.GetString(r.ReadBytes((nameLength + 7) / 8 * 8), 0, nameLength);
                    int type = r.ReadInt32(), bytes = r.ReadInt32();
                    // Class 4 is a character array stored as 16-bit characters (type 4) in column
                    // order; each row is one channel name, space-padded and trimmed by TrimEnd.
                    if ((flags & 0xFF) == 4)
                    {
                        Assert.Equal(4, type);
                        char[] chars = Enumerable.Range(0, bytes / 2).Select(i => (char)r.ReadUInt16()).ToArray();
                        v.Text = Enumerable.Range(0, v.M).Select(row => new string(Enumerable.Range(0, v.N).Select(c => chars[c * v.M + row]).ToArray()).TrimEnd()).ToArray();
                    }
                    else
                    {
                        // Any other class must carry doubles (type 9).
                        Assert.Equal(9, type);
                        v.Values = Enumerable.Range(0, bytes / 8).Select(i => r.ReadDouble()).ToArray();
                    }
                    vars[name] = v;
                    // Jumping to end skips padding and anything not read.
                    r.BaseStream.Position = end;
                }
            }
            return vars;
        }

        class C3DHeader
        {
            public float Rate;
            public string[] Labels;
        }

        // C3D: header block (16-bit words: 3 analog values per frame, 5 last frame, 9 data block,
        // 11-12 rate), ANALOG:LABELS among the parameters, then float frames.
        static C3DHeader ReadC3D(string path, out float[][] data)
        {
            byte[] file = File.ReadAllBytes(path);
            // word takes a 1-based 16-bit word number: word 9 is at bytes 16 and 17, and the rate
            // float at byte 20 spans words 11 and 12.
            Func<int, int> word = w => BitConverter.ToUInt16(file, (w - 1) * 2);
            Assert.Equal(0x50, file[1]);
            Assert.Equal(-1.0f, BitConverter.ToSingle(file, 12));
            // The data block number counts 512-byte blocks from 1, so block 3 starts at byte 1024;
            // the parameters are searched from byte 512 up to there.
            int channels = word(3), frames = word(5), start = (word(9) - 1) * 512;
            int labels = Encoding.ASCII.GetString(file, 512, start - 512).IndexOf("LABELS");
            // After the six letters of LABELS come a 2-byte offset and a 1-byte data type, so at
            // points at the dimension count; the two dimensions after it are label length and
            // label count.
            int at = 512 + labels + 6 + 2 + 1;
            int length = file[at + 1];
            Assert.Equal(channels, file[at + 2]);
            // Labels are fixed-width and space-padded.
            string[] names = Enumerable.Range(0, channels).Select(i => Encoding.ASCII.GetString(file, at + 3 + i * length, length).TrimEnd()).ToArray();
            // Frames are read as interleaved floats, sample ch of frame f at start + (f × channels
            // + ch) × 4, which takes the data block as analog values only.
            data = Enumerable.Range(0, channels).Select(ch => Enumerable.Range(0, frames).Select(f => BitConverter.ToSingle(file, start + (f * channels + ch) * 4)).ToArray()).ToArray();
            return new C3DHeader { Rate = BitConverter.ToSingle(file, 20), Labels = names };
        }

        static HPFFileManager ReadHpf(string path, out string[] names, out float[][] data)
        {
            // DSN names the file before OpenFileForRead, and each channel is read from time 0 to
            // LastAvailableTime before CloseFile. The manager is returned so callers can still
            // inspect ChannelInfo after the file is closed.
            HPFFileManager hpf = new HPFFileManager(new DFStorageManager(), EMMFileType.eHpf);
            hpf.DSN = path;
            hpf.OpenFileForRead();
            names = hpf.ChannelInfo.Select(c => c.Name).ToArray();
            data = Enumerable.Range(0, names.Length).Select(ch => hpf.ReadDataMerge(ch, 0, (int)hpf.LastAvailableTime)).ToArray();
            hpf.CloseFile();
            return hpf;
        }
    }
}

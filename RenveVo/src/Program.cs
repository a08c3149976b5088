using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace RenveVo
{
    static class Program
    {
        /// <summary>
        /// Without arguments the converter's window opens. With arguments it runs once in the
        /// console:
        ///   RenveVo.exe input-file-or-folder CSV|HPF|MAT|XLS|XLSX|C3D [-r] [-h] [-u]
        ///     (-r: include subfolders, -h: header lines, -u: upsample for C3D)
        ///   RenveVo.exe in1.hpf in2.hpf out.hpf       merges two HPF files
        ///   RenveVo.exe frequency in.csv out.hpf      CSV to HPF at the given rate
        ///   RenveVo.exe in.hpf out.c3d [-u]           HPF to C3D
        ///   RenveVo.exe in.jsonlite out.hpf           JSON-lite to HPF
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // LogFile appends to a file in the application data folder, which Windows always has.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            if (args.Length == 0)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
                return;
            }

            OutputFormat format = OutputFormat.CSV;
            float frequency;
            bool recurse = Array.IndexOf(args, "-r") >= 0;
            bool header = Array.IndexOf(args, "-h") >= 0;
            bool upSample = Array.IndexOf(args, "-u") >= 0;
            bool batch = args.Length >= 2 && Enum.TryParse(args[1], true, out format);
            // The MAT writer takes its tool path from a Form1 invoker, whose window handle the
            // converter's Invoke calls need.
            Form1 invoker = null;
            if (batch && format == OutputFormat.MAT)
            {
                invoker = new Form1();
                IntPtr handle = invoker.Handle;
            }
            FormatConverter converter = new FormatConverter(args[0], format, recurse, header, invoker);
            converter.Status = Console.WriteLine;
            converter.SetUpSampleFlag(upSample);

            if (batch)
                converter.Convert();
            else if (args.Length == 3 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out frequency))
                converter.Convert(frequency, args[1], args[2]);
            else if (args.Length >= 2 && Path.GetExtension(args[1]).Equals(".c3d", StringComparison.OrdinalIgnoreCase))
                converter.Convert(args[0], args[1]);
            else if (args.Length == 2 && Path.GetExtension(args[0]).Equals(".jsonlite", StringComparison.OrdinalIgnoreCase))
                converter.ConvertJsonLiteToHpf(args[0], args[1]);
            else if (args.Length == 3)
                converter.Convert(args[0], args[1], args[2]);
            else
                Console.WriteLine("Usage: RenveVo.exe input-file-or-folder CSV|HPF|MAT|XLS|XLSX|C3D [-r] [-h] [-u]\n" +
                    "       RenveVo.exe in1.hpf in2.hpf out.hpf\n" +
                    "       RenveVo.exe frequency in.csv out.hpf\n" +
                    "       RenveVo.exe in.hpf out.c3d [-u]\n" +
                    "       RenveVo.exe in.jsonlite out.hpf");
        }
    }
}

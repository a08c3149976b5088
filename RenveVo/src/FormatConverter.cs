/*
 * Converts data files between formats and reports to the caller through status, progress and done
 * callbacks. The parameterless Convert takes a file, or a directory's files, and picks a writer
 * from the chosen output format. It checks each input and output pair with FileFormatCheck, then
 * hands the file to a reader chosen by its extension. The other overloads each do one fixed job:
 * merge two HPF files, CSV to HPF at a given rate, HPF to C3D, or jsonlite to HPF. Each of them
 * checks extensions, logs through LogFile, renames the output so no existing file is overwritten,
 * and then ends the application. Callbacks go through the invoker control when one is given, so
 * the work can run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DF.HPFInterface;
using FileUtilComs;
using Newtonsoft.Json;

namespace RenveVo {
    public class FormatConverter {
        /// <summary>
        /// Holds a single file or a directory; Convert reads its attributes to tell which.
        /// </summary>
        private string mInputFile;
        private OutputFormat mOutputFormat;
        /// <summary>
        /// When true, AddDirectory also descends into subdirectories.
        /// </summary>
        private bool mRecurse;
        /// <summary>
        /// Passed only to the HPF reader calls; the other readers called here never receive it.
        /// </summary>
        private bool mHeader;
        /// <summary>
        /// May be null. When set, callbacks are marshaled through it, and a MAT conversion also
        /// casts it to Form1 to read matPath.
        /// </summary>
        private Control mInvoker;
        /// <summary>
        /// The constructor does not set it, so it stays false until SetUpSampleFlag is called; only
        /// the HPF-to-C3D overload reads it.
        /// </summary>
        private bool mUpSample;

        public delegate void StatusMessageCallback (string message);

        /// <summary>
        /// These are public delegate fields, not events: callers assign them directly, and a null
        /// field means that kind of notice is silently dropped.
        /// </summary>
        public StatusMessageCallback Status;

        public delegate void ProgressMessageCallback (int progress);

        public ProgressMessageCallback Progress;

        public delegate void DoneMessageCallback ();

        public DoneMessageCallback Done;

        public FormatConverter (string inputFile, OutputFormat outputFormat, bool recurse, bool header, Control invoker) {
            mInputFile = inputFile;
            mOutputFormat = outputFormat;
            mRecurse = recurse;
            mHeader = header;
            mInvoker = invoker;
        }

        /// <summary>
        /// Control.Invoke runs the callback on the control's thread and waits for it to return. A
        /// worker thread running Convert therefore never touches the form directly and never runs
        /// ahead of the status it posts. Without an invoker the callback runs on the calling
        /// thread.
        /// </summary>
        private void DoStatus (string message) {
            if (Status != null) {
                if (mInvoker != null)
                    mInvoker.Invoke (Status, new object[] { message });
                else
                    Status (message);
            }
        }

        /// <summary>
        /// Uses the same marshaling as DoStatus but is public, so code holding this converter can
        /// report progress.
        /// </summary>
        public void DoProgress (int progress) {
            if (Progress != null) {
                if (mInvoker != null)
                    mInvoker.Invoke (Progress, new object[] { progress });
                else
                    Progress (progress);
            }
        }

        /// <summary>
        /// Done takes no arguments, so Invoke is called without an argument array.
        /// </summary>
        private void DoDone () {
            if (Done != null) {
                if (mInvoker != null)
                    mInvoker.Invoke (Done);
                else
                    Done ();
            }
        }

        public bool UpSample {
            get {
                return mUpSample;
            }
        }

        /// <summary>
        /// Must be called before the HPF-to-C3D Convert overload for up-sampling to take effect.
        /// </summary>
        public void SetUpSampleFlag (bool up) {
            mUpSample = up;
        }

        //used for converting a file directory
        public void Convert () {
            List<string> fileList = new List<string> ();
            DoStatus ("Locating files...");
            //gather the list before doing anything else
            try {
                // Reading Attributes throws when the path cannot be found. The catch below then
                // reports it, and the list stays empty or keeps whatever AddDirectory gathered
                // before it failed. The loop then has nothing or less to do, and the run still
                // ends with Completed and Done.
                DirectoryInfo root = new DirectoryInfo (mInputFile);
                if ((root.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    AddDirectory (root, fileList, mRecurse);
                else
                    fileList.Add (mInputFile);
            }
            catch (Exception ex) {
                DoStatus ("Error: " + ex.Message);
            }

            try {
                // An exception while handling one file leaves this loop at once. The catch reports
                // it and still fires Done, and the remaining files are not converted.
                foreach (string inputFile in fileList) {
                    DoStatus ("Processing " + inputFile);
                    //check that it exists first (if we reach here this should always succeed)
                    if (!File.Exists (inputFile)) {
                        DoStatus ("File " + inputFile + " does not exist.");
                        continue;
                    }

                    // Cuts the path at its last dot, so C:\data\run1.hpf becomes C:\data\run1 and
                    // the CSV writer gets C:\data\run1.csv. For a name with no dot, LastIndexOf
                    // returns -1 and Substring throws, which stops the whole batch in the outer
                    // catch.
                    string noExtension = inputFile.Substring (0, inputFile.LastIndexOf ('.'));

                    //determine output format
                    FormatWriterBase outputFile = null;
                    switch (mOutputFormat) {
                    case OutputFormat.CSV:
                        outputFile = new CsvFormatWriter (noExtension + ".csv");
                        break;

                    case OutputFormat.HPF:
                        outputFile = new HpfFormatWriter (noExtension + ".hpf");
                        break;

                    case OutputFormat.MAT:
                        // Needs mInvoker to be a Form1; a null or different control makes this
                        // line throw, which ends the batch.
                        outputFile = new MatFormatWriter (noExtension + ".mat", ((Form1)(mInvoker)).matPath);
                        break;

                    case OutputFormat.XLS:
                        outputFile = new XlsFormatWriter (noExtension + ".xls");
                        break;

                    case OutputFormat.XLSX:
                        outputFile = new XlsxFormatWriter (noExtension + ".xlsx");
                        break;

                    case OutputFormat.C3D:
                        outputFile = new C3DFormatWriter (noExtension + ".c3d");
                        break;

                    // Leaves outputFile null, and such a format still goes on to FileFormatCheck
                    // and the readers.
                    default:
                        //remaining are input only formats for 'Convert 2 Files'
                        break;
                    }

                    //determine input format
                    FileInfo inputFileInfo = new FileInfo (inputFile);
                    // A failed check skips the file, so one mismatched file in a folder does not
                    // stop the rest of the batch.
                    if (!FileFormatCheck (inputFileInfo, mOutputFormat)) {
                        DoStatus ("File " + inputFile + ": Inapproriate Input or Ouput File Format, Skip");
                        continue;
                    }
                    // Extension keeps the leading dot and is compared ignoring case, so RUN1.HPF
                    // is read as HPF. Only five extensions are read. Anything else is reported
                    // below and skipped, including an .xlsx input that passed FileFormatCheck.
                    if (inputFileInfo.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase))
                        HpfFormatReader.Go (this, inputFile, outputFile, mHeader);
                    else if (inputFileInfo.Extension.Equals (".emg", StringComparison.CurrentCultureIgnoreCase))
                        EmgFormatReader.Go (this, inputFile, outputFile);
                    else if (inputFileInfo.Extension.Equals (".csv", StringComparison.CurrentCultureIgnoreCase))
                        CsvFormatReader.Go (this, inputFile, outputFile);
                    else if (inputFileInfo.Extension.Equals (".raw", StringComparison.CurrentCultureIgnoreCase))
                        RawFormatReader.Go (this, inputFile, outputFile);
                    else if (inputFileInfo.Extension.Equals (".shpf", StringComparison.CurrentCultureIgnoreCase))
                        ShpfFormatReader.Go (this, inputFile, outputFile);
                    else {
                        DoStatus ("File " + inputFile + " is not a known input format.");
                        continue;
                    }

                    // Reached only after a reader returns without throwing.
                    DoStatus ("Success");
                }

                DoStatus ("Completed.");
                DoDone ();
            }
            catch (Exception ex) {
                Console.WriteLine ("exception message is {0}", ex.Message);
                DoStatus ("Error: " + ex.Message);
                DoDone ();
            }
        }

        /// <summary>
        /// Returns false, so the file is skipped, in two cases. The first is C3D output with any
        /// input that is not .hpf. The second is an input extension that matches the output format
        /// for HPF, CSV, XLS or MAT. Every other pair passes. For example, run1.csv with CSV output
        /// gives false, and run1.csv with HPF output gives true.
        /// </summary>
        private bool FileFormatCheck (FileInfo inputFileInfo, OutputFormat outputFileFormat) {
            if (outputFileFormat.Equals (OutputFormat.C3D) & !inputFileInfo.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("File Not match, C3D take HPF file only as Input");
                return false;
            }
            if (outputFileFormat.Equals (OutputFormat.C3D) & inputFileInfo.Extension.Equals (".c3d", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input/Ouput File Format are Same, Skip");
                return false;
            }
            if (outputFileFormat.Equals (OutputFormat.HPF) & inputFileInfo.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input/Ouput File Format are Same, Skip");
                return false;
            }
            if (outputFileFormat.Equals (OutputFormat.CSV) & inputFileInfo.Extension.Equals (".csv", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input/Ouput File Format are Same, Skip");
                return false;
            }
            if (outputFileFormat.Equals (OutputFormat.XLS) & inputFileInfo.Extension.Equals (".xls", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input/Ouput File Format are Same, Skip");
                return false;
            }
            if (outputFileFormat.Equals (OutputFormat.MAT) & inputFileInfo.Extension.Equals (".mat", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input/Ouput File Format are Same, Skip");
                return false;
            }
            if (outputFileFormat.Equals (OutputFormat.C3D) & inputFileInfo.Extension.Equals (".c3d", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input/Ouput File Format are Same, Skip");
                return false;
            }

            Console.WriteLine ("File Match");

            return true;
        }

        //used for converting two files into one
        public void Convert (string inputFile1, string inputFile2, string outputFile) {
            // Merges two HPF inputs into one HPF output. All three paths must end in .hpf and both
            // inputs must exist. A failed check is only written to the log, and the method goes on
            // to Completed, Done and application exit either way.
            List<string> fileList = new List<string> ();
            DoStatus ("Locating files...");
            FileInfo inputFileInfo1 = new FileInfo (inputFile1);
            FileInfo inputFileInfo2 = new FileInfo (inputFile2);
            FileInfo outputFileInfo1 = new FileInfo (outputFile);
            //Write information in log txt file
            LogFile.LogMsg ("Merge: " + inputFile1 + " & " + inputFile2 + " to " + outputFile);
            if (!inputFileInfo1.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase) ||
                !inputFileInfo2.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase) ||
                !outputFileInfo1.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input Must be HPF file");
                LogFile.LogMsg ("Failure: Must be HPF file");
            }
            else if (!File.Exists (inputFile1)) {
                LogFile.LogMsg ("Failure: " + inputFile1 + " does not exist.");
            }
            else if (!File.Exists (inputFile2)) {
                LogFile.LogMsg ("Failure: " + inputFile2 + " does not exist.");
            }
            else {
                DoStatus ("Processing " + inputFile1 + inputFile2);

                // Every path here ends in .hpf, so cutting the last four characters removes just
                // the extension. If out.hpf exists the name becomes out_NewMerged.hpf, then
                // out_NewMerged_NewMerged.hpf, and so on until a free name is found.
                while (File.Exists (outputFile)) {
                    outputFile = outputFile.Substring (0, outputFile.Length - 4) + "_NewMerged.hpf";
                }
                //determine output format
                FormatWriterBase outputFileInfo = null;
                outputFileInfo = new HpfFormatWriter (outputFile);
                // This overload has no try/catch, so an exception from the reader propagates to
                // the caller and skips the log line, Done and the exit below.
                HpfFormatReader.Go (this, inputFile1, inputFile2, outputFileInfo, mHeader);
                LogFile.LogMsg ("Succeed: OutputFile is " + outputFile);
            }

            DoStatus ("Completed.");
            DoDone ();

            // Ends the program after every run, whether it succeeded or not. With a WinForms
            // message loop running it calls Application.Exit; otherwise Environment.Exit ends the
            // process with code 1 and never returns to the caller.
            if (Application.MessageLoop)
                //WINFORMS APP, just Exit
                Application.Exit ();
            else
                // Console app, Exit with return value
                Environment.Exit (1);
        }

        //converts a CSV file to HPF at the given sample rate
        public void Convert (float frequency, string inputFile2, string outputFile) {
            // Converts one CSV file to one HPF file, passing frequency to the CSV reader as the
            // sample rate. The input must end in .csv and the output in .hpf.
            List<string> fileList = new List<string> ();
            DoStatus ("Locating files...");
            FileInfo inputFileInfo = new FileInfo (inputFile2);
            FileInfo outputFileInfo = new FileInfo (outputFile);
            //Write information in log txt file
            LogFile.LogMsg ("CSV to HPF: " + inputFile2 + " to " + outputFile);
            if (!inputFileInfo.Extension.Equals (".csv", StringComparison.CurrentCultureIgnoreCase) ||
                !outputFileInfo.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input Must be CSV file");
                LogFile.LogMsg ("Failure: Must be HPF file");
            }
            else if (!File.Exists (inputFile2)) {
                LogFile.LogMsg ("Failure: " + inputFile2 + " does not exist.");
            }
            else {
                DoStatus ("Processing " + inputFile2);
                int index = 1;
                // The counter makes each retry distinct, but each pass strips only the .hpf, so
                // the suffixes pile up. out.hpf becomes out(1).hpf, and if that exists,
                // out(1)(2).hpf.
                while (File.Exists (outputFile)) {
                    outputFile = outputFile.Substring (0, outputFile.Length - 4) + "(" + index + ")" + ".hpf";
                    index++;
                }
                //determine output format
                FormatWriterBase outputFileInfo1 = null;
                outputFileInfo1 = new HpfFormatWriter (outputFile);
                CsvFormatReader.GoByCommandLine (this, inputFile2, outputFileInfo1, frequency);
                LogFile.LogMsg ("Succeed: OutputFile is " + outputFile);
            }

            DoStatus ("Completed.");
            DoDone ();

            if (Application.MessageLoop)
                //WINFORMS APP, just Exit
                Application.Exit ();
            else
                // Console app, Exit with return value
                Environment.Exit (1);
        }

        //converts an HPF file to C3D
        public void Convert (string inputFile1, string outputFile) {
            // Converts one HPF file to C3D, passing mHeader and the flag from SetUpSampleFlag to
            // the reader. The input must end in .hpf and the output in .c3d.
            List<string> fileList = new List<string> ();
            DoStatus ("Locating files...");
            FileInfo inputFileInfo1 = new FileInfo (inputFile1);
            FileInfo outputFileInfo = new FileInfo (outputFile);
            //Write information in log txt file
            LogFile.LogMsg ("C3D: " + inputFile1 + " to " + outputFile);
            if (!inputFileInfo1.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase) ||
                !outputFileInfo.Extension.Equals (".c3d", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input Must be HPF file, Ouput must C3D");
                LogFile.LogMsg ("Failure: Must be HPF file, Ouput must C3D");
            }
            else if (!File.Exists (inputFile1)) {
                LogFile.LogMsg ("Failure: " + inputFile1 + " does not exist.");
            }
            else {
                DoStatus ("Processing " + inputFile1);

                // .c3d is also four characters, so out.c3d becomes out_NewC3D.c3d, then
                // out_NewC3D_NewC3D.c3d.
                while (File.Exists (outputFile)) {
                    outputFile = outputFile.Substring (0, outputFile.Length - 4) + "_NewC3D.c3d";
                }
                //determine output format
                FormatWriterBase outputFileInfo1 = null;
                outputFileInfo1 = new C3DFormatWriter (outputFile);
                HpfFormatReader.ConvertC3D (this, inputFile1, outputFileInfo1, mHeader, mUpSample);
                LogFile.LogMsg ("Succeed: OutputFile is " + outputFile);
            }

            DoStatus ("Completed.");
            DoDone ();

            if (Application.MessageLoop)
                //WINFORMS APP, just Exit
                Application.Exit ();
            else
                // Console app, Exit with return value
                Environment.Exit (1);
        }

        //converts jsonlite to HPF
        public void ConvertJsonLiteToHpf (string inputFile1, string outputFile) {
            // Reads a .jsonlite file and writes HPF. The output must end in .hpf and the input
            // must exist. Unlike the other overloads, no success line is written to the log.
            List<string> fileList = new List<string> ();
            DoStatus ("Locating files...");
            FileInfo inputFileInfo1 = new FileInfo (inputFile1);
            FileInfo outputFileInfo = new FileInfo (outputFile);
            //Write information in log txt file
            LogFile.LogMsg ("C3D: " + inputFile1 + " to " + outputFile);
            if (!inputFileInfo1.Extension.Equals (".jsonlite", StringComparison.CurrentCultureIgnoreCase) ||
                !outputFileInfo.Extension.Equals (".hpf", StringComparison.CurrentCultureIgnoreCase)) {
                Console.WriteLine ("Input Must be jsonlite file, Ouput must hpf");
                LogFile.LogMsg ("Failure: Input Must be jsonlite file, Ouput must hpf");
            }
            else if (!File.Exists (inputFile1)) {
                LogFile.LogMsg ("Failure: " + inputFile1 + " does not exist.");
            }
            else {
                DoStatus ("Processing " + inputFile1);

                // The checked .hpf extension is four characters, so out.hpf becomes
                // out_NewHPF.hpf, then out_NewHPF_NewHPF.hpf.
                while (File.Exists (outputFile)) {
                    outputFile = outputFile.Substring (0, outputFile.Length - 4) + "_NewHPF.hpf";
                }
                //determine output format
                FormatWriterBase outputFileInfo1 = null;
                outputFileInfo1 = new HpfFormatWriter (outputFile);
                JsonLiteFormatReader.Go (this, inputFile1, outputFileInfo1);
            }

            DoStatus ("Completed.");
            DoDone ();

            if (Application.MessageLoop)
                //WINFORMS APP, just Exit
                Application.Exit ();
            else
                // Console app, Exit with return value
                Environment.Exit (1);
        }

        /// <summary>
        /// Adds the full path of every file directly in root. If recurse is set, it then goes
        /// depth-first into each subdirectory, so a folder's own files come before its subfolders'
        /// files. Files are added whatever their extension; Convert filters them later.
        /// </summary>
        private void AddDirectory (DirectoryInfo root, List<string> fileList, bool recurse) {
            foreach (FileInfo file in root.GetFiles())
                fileList.Add (file.FullName);
            if (recurse) {
                foreach (DirectoryInfo dir in root.GetDirectories())
                    AddDirectory (dir, fileList, recurse);
            }
        }
    }
}

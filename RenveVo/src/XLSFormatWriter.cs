/*
 * Exports sampled channel data to an Excel .xls workbook by driving a running Excel instance
 * through COM late binding, where every property and method is reached with Type.InvokeMember. A
 * Start method launches Excel, adds a workbook, takes its first worksheet and writes the header
 * rows. The matching Write method is then called once per buffer and places the whole block with
 * one Range.Value assignment. EndWrite saves to mFilePath, quits Excel and releases the COM
 * objects. The samplesWritten counter is shared by all of these methods: it positions each buffer
 * and gives every row its time stamp, while mCell holds whichever range was last selected.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RenveVo
{
    /// <summary>
    /// Single-rate output uses one time column followed by one column per channel. The two
    /// multi-rate layouts give each channel its own pair of time and value columns, and the header
    /// variant adds channel information rows above them.
    /// </summary>
    public class XlsFormatWriter : FormatWriterBase
    {
        /// <summary>
        /// Late-bound Excel.Application instance created by a Start method and quit in EndWrite;
        /// all COM access goes through reflection on these object fields.
        /// </summary>
        private object mExcelApp;
        private object mWorksheet;
        private object mWorkbook;
        /// <summary>
        /// Range most recently selected; Start methods walk it across the header row and Write
        /// methods replace it with the block they fill.
        /// </summary>
        private object mCell;
        /// <summary>
        /// Rows of data written so far, not counting header rows; it sets the next buffer's first
        /// row and each row's time value.
        /// </summary>
        private long samplesWritten;
        /// <summary>
        /// Sampling frequency used by StartWrite, WriteBuffer and WriteBufferLocale.
        /// </summary>
        private float mFs;
        /// <summary>
        /// Per-channel sampling frequencies for the multi-rate methods, indexed like the data
        /// arrays.
        /// </summary>
        private float[] mFsMultiple;
        /// <summary>
        /// Rows the header variant reserves after the channel info block;
        /// WriteBufferAllSampleRates_Header adds it to the row address.
        /// </summary>
        private int linesAdditionalInfo;
        /// <summary>
        /// True until the first multi-rate row with time 0 has been written; while it is true,
        /// samplesWritten does not advance and the row address gets no extra 1.
        /// </summary>
        private bool isInitialZeroSample;

        // Maximum Row and Column count for Excel .xls files - https://superuser.com/questions/366468/what-is-the-maximum-allowed-rows-in-a-microsoft-excel-xls-and-xlsx-file
        private readonly int XLS_MAXIMUM_ROW = 65536;
        /// <summary>
        /// The Start checks halve this, allowing at most 128 channels, since the multi-rate layouts
        /// use two columns per channel.
        /// </summary>
        private readonly int XLS_MAXIMUM_COL = 256;

        /// <summary>
        /// Sanitizes the path, stores the result in mFilePath in place of the base value, and
        /// deletes any file already at that path before any workbook exists.
        /// </summary>
        public XlsFormatWriter(string filePath)
            :base(filePath)
        {
            // Each of < > ? [ ] | * becomes an underscore, so "run[1].xls" is stored as
            // "run_1_.xls".
            filePath = filePath.Replace('<', '_').Replace('>', '_').Replace('?', '_').Replace('[', '_').Replace(']', '_').Replace('|', '_').Replace('*', '_');
            mFilePath = filePath; //override base version of this

            //remove any existing file with same name
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
        }

        /// <summary>
        /// Single-rate setup: validates the size, starts Excel and writes "Time (s)" in A1 followed
        /// by the channel names in B1, C1 and so on.
        /// </summary>
        public override void StartWrite(string[] channels, float Fs, int totalSamples)
        {
            //settings
            mFs = Fs;
            samplesWritten = 0;

            // A request over 65536 rows or over 128 channels throws before Excel is started.
            if (totalSamples > XLS_MAXIMUM_ROW || channels.Length > (XLS_MAXIMUM_COL / 2))
            {
                throw new Exception("Input HPF file Exceeds Xls Maximum Row or Col Limit");
            }

            // Looks up Excel's registered COM class by ProgID; if it is not registered, the lookup
            // returns null and CreateInstance throws.
            Type ExcelType = Type.GetTypeFromProgID("Excel.Application");
            mExcelApp = Activator.CreateInstance(ExcelType);

            // Workbooks is a property get and Add is a method call, hence the different binding
            // flags.
            object objBooks = mExcelApp.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, mExcelApp, null);

            mWorkbook = objBooks.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objBooks, null);
            object objSheets = mWorkbook.GetType().InvokeMember("Worksheets", BindingFlags.GetProperty, null, mWorkbook, null);

            //make the active worksheet our worksheet
            mWorksheet = objSheets.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, objSheets, new object[] { 1 });

            // Missing.Value fills Range's optional second argument, so the range is just cell A1.
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A1", Missing.Value });

            //write some static info up top
            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { "Time (s)" });
            // Column A, the time column, is set 10 characters wide.
            mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { 10 });

            //For each channnel
            foreach (string ch in channels)
            {
                // Offset(0, 1) returns the cell one column to the right, so each name lands one
                // column after the previous one. A 14-character name widens its column to 14,
                // while a shorter name keeps 10.
                mCell = mCell.GetType().InvokeMember("Offset", BindingFlags.GetProperty, null, mCell, new object[] { 0, 1 });
                mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { ch });
                mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { Math.Max(ch.Length, 10) });
            }

        }

        // For sensor with multiple sample rates
        public override void StartWriteAllSampleRates(string[] channels, float[] Fs, int totalSamples)
        {
            //settings
            mFsMultiple = Fs;
            // Channel i gets "X[s]" and its name in columns 2i+1 and 2i+2, so two channels fill
            // A1:D1; data starts at row 2.
            samplesWritten = 0;
            // Makes the first buffer begin with a time-0 row.
            isInitialZeroSample = true;

            if (totalSamples > XLS_MAXIMUM_ROW || channels.Length > (XLS_MAXIMUM_COL / 2))
            {
                throw new Exception("Input HPF file Exceeds Xls Maximum Row or Col Limit");
            }

            Type ExcelType = Type.GetTypeFromProgID("Excel.Application");
            mExcelApp = Activator.CreateInstance(ExcelType);

            object objBooks = mExcelApp.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, mExcelApp, null);

            mWorkbook = objBooks.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objBooks, null);
            object objSheets = mWorkbook.GetType().InvokeMember("Worksheets", BindingFlags.GetProperty, null, mWorkbook, null);

            //make the active worksheet our worksheet
            mWorksheet = objSheets.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, objSheets, new object[] { 1 });

            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A1", Missing.Value });

            // Each pass writes the time header, steps right, writes the name and steps right
            // again, leaving mCell one past the pair. The Write methods select their own ranges,
            // so this final position is not reused.
            foreach (string ch in channels)
            {
                mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { "X[s]" });
                mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { 10 });

                mCell = mCell.GetType().InvokeMember("Offset", BindingFlags.GetProperty, null, mCell, new object[] { 0, 1 });
                mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { ch });
                mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { Math.Max(ch.Length, 10) });
                mCell = mCell.GetType().InvokeMember("Offset", BindingFlags.GetProperty, null, mCell, new object[] { 0, 1 });
            }
        }

        // For sensor with multiple sample rates
        public override void StartWriteAllSampleRates_Header(FileUtilComs.HPFAccess hpf, int totalSamples)
        {
            // Settings
            samplesWritten = 0;
            // Counts rows after the channel info block; each increment below moves the next write
            // one row down.
            linesAdditionalInfo = 0;
            isInitialZeroSample = true;
            string channelInfo = string.Empty;
            // One info row per channel is written in column A, rows 1 to n.
            string[] channels = new string[hpf.GetChannelCount()];
            mFsMultiple = new float[hpf.GetChannelCount()];

            Type ExcelType = Type.GetTypeFromProgID("Excel.Application");
            mExcelApp = Activator.CreateInstance(ExcelType);

            object objBooks = mExcelApp.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, mExcelApp, null);

            mWorkbook = objBooks.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objBooks, null);
            object objSheets = mWorkbook.GetType().InvokeMember("Worksheets", BindingFlags.GetProperty, null, mWorkbook, null);

            //make the active worksheet our worksheet
            mWorksheet = objSheets.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, objSheets, new object[] { 1 });

            // For Each Channel
            for (int i = 0; i < hpf.GetChannelCount(); i++)
            {
                // Rates are stored as float for the time arithmetic in
                // WriteBufferAllSampleRates_Header.
                mFsMultiple[i] = (float)hpf.GetPerChannelSampleRate(i);

                channels[i] = hpf.GetChannelName(i);
                // Sampling frequency and start time use exponent format with six decimals; the
                // point count is the raw GetChannelLastAvailibleTime value.
                channelInfo = "Label: " + hpf.GetChannelName(i) + " Sampling frequency: " + hpf.GetPerChannelSampleRate(i).ToString("e6") + " Number of points: "
                    + hpf.GetChannelLastAvailibleTime(i).ToString() + " start: " + hpf.GetFirstAvailibleTime().ToString("e6")
                    + " Unit: " + hpf.GetChannelUnit(i) + " Domain Unit: s";

                mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (i + 1), Missing.Value });
                mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { channelInfo });
                // The width set here is overwritten by every later write to column A; the first
                // "X[s]" header finally sets it to 10.
                mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { Math.Max(channelInfo.Length, 10) });
            }

            // Trigger methods are read for channel 0 only; with n channels they land in rows n+1
            // and n+2.
            channelInfo = "Start Trigger Method: " + hpf.GetStartTrigger(0);
            linesAdditionalInfo++;
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (channels.Length + linesAdditionalInfo), Missing.Value });
            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { channelInfo });
            mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { Math.Max(channelInfo.Length, 10) });

            channelInfo = "Stop Trigger Method: " + hpf.GetStopTrigger(0);
            linesAdditionalInfo++;
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (channels.Length + linesAdditionalInfo), Missing.Value });
            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { channelInfo });
            mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { Math.Max(channelInfo.Length, 10) });

            // Two increments leave row n+3 empty and put the column headers on row n+4. For 3
            // channels this gives info rows 1-3, triggers on rows 4-5, a blank row 6 and headers
            // on row 7.
            linesAdditionalInfo++;
            linesAdditionalInfo++;
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (channels.Length + linesAdditionalInfo), Missing.Value });

            // For Each Channel
            foreach (string ch in channels)
            {
                mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { "X[s]" });
                mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { 10 });

                mCell = mCell.GetType().InvokeMember("Offset", BindingFlags.GetProperty, null, mCell, new object[] { 0, 1 });
                mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { ch });
                mCell.GetType().InvokeMember("ColumnWidth", BindingFlags.SetProperty, null, mCell, new object[] { Math.Max(ch.Length, 10) });
                mCell = mCell.GetType().InvokeMember("Offset", BindingFlags.GetProperty, null, mCell, new object[] { 0, 1 });
            }

            // The final increment gives 5. WriteBufferAllSampleRates_Header adds this and the
            // channel count to samplesWritten to reach the first data row, which is 8 in the
            // 3-channel case.
            linesAdditionalInfo++;

            // Here the size check comes after the header is written and counts the reserved rows:
            // totalSamples + 5 must not exceed 65536, so at most 65531 samples pass.
            if (totalSamples + linesAdditionalInfo > XLS_MAXIMUM_ROW || channels.Length > (XLS_MAXIMUM_COL / 2))
            {
                throw new Exception("Input HPF file Exceeds Xls Maximum Row or Col Limit");
            }
        }

        /// <summary>
        /// Writes one buffer in the single-rate layout; data holds one array per channel, and
        /// data[0].Length sets the row count for all of them.
        /// </summary>
        public override void WriteBuffer(float[][] data)
        {
            //select the range
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (samplesWritten + 2), Missing.Value });
            // Cell A(samplesWritten+2) is grown to rows × (channels+1). With 3 channels and 500
            // samples, the first buffer fills A2:D501 and the next starts at A502.
            mCell = mCell.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, mCell, new object[] { data[0].Length, data.Length + 1 });

            //build the data as object
            float[,] _data = new float[data[0].Length, data.Length + 1];
            for (int r = 0; r < data[0].Length; r++)
            {
                // Time is (rows written + 1) / mFs, so the first data row at 1000 Hz reads 0.001
                // rather than 0.
                _data[r, 0] = ((samplesWritten + 1) / mFs); //row is writte at time
                for (int c = 0; c < data.Length; c++)
                    _data[r, c + 1] = data[c][r];

                samplesWritten++;
            }
            // One Value assignment sends the whole array to Excel in a single COM call.
            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { _data });
        }

        /// <summary>
        /// Same layout and row arithmetic as WriteBuffer, but cells are strings and channel values
        /// are written exactly as given.
        /// </summary>
        public override void WriteBufferLocale(string[][] data)
        {
            //select the range
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (samplesWritten + 2), Missing.Value });
            mCell = mCell.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, mCell, new object[] { data[0].Length, data.Length + 1 });

            //build the data as object
            string[,] _data = new string[data[0].Length, data.Length + 1];
            for (int r = 0; r < data[0].Length; r++)
            {
                // The time is formatted with the current culture and every '.' is then replaced by
                // ',', so 0.001 becomes "0,001"; a culture that already uses a comma is
                // unaffected.
                _data[r, 0] = ((samplesWritten + 1) / mFs).ToString().Replace(".", ","); //row is writte at time
                for (int c = 0; c < data.Length; c++)
                    _data[r, c + 1] = data[c][r];

                samplesWritten++;
            }
            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { _data });
        }

        /// <summary>
        /// Writes a buffer in the paired layout of StartWriteAllSampleRates; index 0 marks the
        /// buffer whose first row gets time 0.
        /// </summary>
        public override void WriteBufferAllSampleRates(float[][] data, int index)
        {
            // Calculate how much time passed at each channel to determine the end of recording for sensor with lower sampling rate
            float[] cumSumTime = new float[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Elapsed time at the end of each channel's buffer, counted from the first row.
                // For example, a first buffer of 200 samples at 100 Hz ends at 2 s. The largest
                // of these values decides where time stamps stop.
                cumSumTime[i] = (samplesWritten + data[i].Length) / mFsMultiple[i];
            }

            //select the range
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (samplesWritten + 2 + (isInitialZeroSample ? 0 : 1)), Missing.Value });
            // The first buffer starts at row 2; afterwards the +1 makes up for the time-0 row that
            // did not advance samplesWritten. After a first buffer of N rows the counter is N-1,
            // and the next buffer starts at row N+2, right below it.
            mCell = mCell.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, mCell, new object[] { data[0].Length, data.Length * 2 });

            //build the data as object
            float[,] _data = new float[data[0].Length, data.Length * 2];
            for (int r = 0; r < data[0].Length; r++)
            {
                // Only the r = 0 pass of the first index-0 call takes this branch, since the flag
                // is cleared at once; that row pairs time 0 with each channel's first value.
                if (index == 0 && isInitialZeroSample)
                {
                    // Start empty time at first index
                    for (int c = 0; c < data.Length; c++)
                    {
                        _data[0, c * 2] = 0;
                        _data[0, (c * 2) + 1] = data[c][r];
                    }

                    isInitialZeroSample = false;
                }
                else
                {
                    for (int c = 0; c < data.Length; c++)
                    {
                        bool isNonZeroDataFound = false;
                        // Looks ahead up to 15 rows, bounded by data[0].Length, for a nonzero
                        // value in channel c; finding one keeps the time stamp whatever the time
                        // test gives.
                        for (int i = 0; i < 15; i++)
                        {
                            if (r + i < data[0].Length && data[c][r + i] != 0)
                            {
                                isNonZeroDataFound = true;
                            }
                        }

                        // Time is counted in each channel's own rate from the shared row counter.
                        // Past the latest buffer end time, a zero-padded row gets time 0, so
                        // the unused tail of a slower channel reads as 0/0.
                        if (((samplesWritten + 1f) / mFsMultiple[c]) <= cumSumTime.Max() || isNonZeroDataFound)
                            _data[r, c * 2] = ((samplesWritten + 1f) / mFsMultiple[c]);
                        else
                            _data[r, c * 2] = 0;

                        _data[r, (c * 2) + 1] = data[c][r];
                    }

                    // samplesWritten advances only once the time-0 row exists; a first call with a
                    // nonzero index leaves it at 0, so every row of that buffer gets time 1/rate.
                    if (!this.isInitialZeroSample)
                    {
                        samplesWritten++;
                    }
                }
            }

            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { _data });
        }

        /// <summary>
        /// Same time stamps and row advance as WriteBufferAllSampleRates, but placed below the
        /// header block of StartWriteAllSampleRates_Header.
        /// </summary>
        public override void WriteBufferAllSampleRates_Header(float[][] data, int index)
        {
            // Calculate how much time passed at each channel to determine the end of recording for sensor with lower sampling rate
            float[] cumSumTime = new float[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Each channel's end time for this buffer; the largest of them bounds the time
                // stamps written below.
                cumSumTime[i] = (samplesWritten + data[i].Length) / mFsMultiple[i];
            }

            //select the range
            mCell = mWorksheet.GetType().InvokeMember("Range", BindingFlags.GetProperty, null, mWorksheet, new object[] { "A" + (samplesWritten + data.Length + linesAdditionalInfo + (isInitialZeroSample ? 0 : 1)), Missing.Value });
            // The start row is samplesWritten + channel count + linesAdditionalInfo, plus 1 after
            // the time-0 row. With 3 channels the first buffer begins at row 8, just under the
            // headers on row 7.
            mCell = mCell.GetType().InvokeMember("Resize", BindingFlags.GetProperty, null, mCell, new object[] { data[0].Length, data.Length * 2 });

            //build the data as object
            float[,] _data = new float[data[0].Length, data.Length * 2];
            for (int r = 0; r < data[0].Length; r++)
            {
                if (index == 0 && isInitialZeroSample)
                {
                    // Start empty time at first index
                    for (int c = 0; c < data.Length; c++)
                    {
                        _data[0, c * 2] = 0;
                        _data[0, (c * 2) + 1] = data[c][r];
                    }

                    isInitialZeroSample = false;
                }
                else
                {
                    for (int c = 0; c < data.Length; c++)
                    {
                        bool isNonZeroDataFound = false;
                        for (int i = 0; i < 15; i++)
                        {
                            if (r + i < data[0].Length && data[c][r + i] != 0)
                            {
                                isNonZeroDataFound = true;
                            }
                        }

                        // Each channel's time uses its own rate with the shared row counter, so
                        // one row can hold different times: a counter of 10 reads 0.1 s at 100 Hz
                        // and 0.2 s at 50 Hz.
                        if (((samplesWritten + 1f) / mFsMultiple[c]) <= cumSumTime.Max() || isNonZeroDataFound)
                            _data[r, c * 2] = ((samplesWritten + 1f) / mFsMultiple[c]);
                        else
                            _data[r, c * 2] = 0;

                        _data[r, (c * 2) + 1] = data[c][r];
                    }

                    if (!this.isInitialZeroSample)
                    {
                        samplesWritten++;
                    }
                }
            }

            mCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, mCell, new object[] { _data });
        }

        /// <summary>
        /// OptionalParamBinding lets SaveAs take only the file name and leave its other parameters
        /// at their defaults; Excel is then quit.
        /// </summary>
        public override void EndWrite()
        {
            //saveas (filename)
            mWorkbook.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod | BindingFlags.OptionalParamBinding, null, mWorkbook, new object[] { this.mFilePath });
            mExcelApp.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, mExcelApp, null);

            // ReleaseComObject decrements the runtime callable wrapper's reference count for each
            // of the three held objects.
            Marshal.ReleaseComObject(mWorksheet);
            Marshal.ReleaseComObject(mWorkbook);
            Marshal.ReleaseComObject(mExcelApp);
        }
    }
}

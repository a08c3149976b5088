/*
 * Exports sampled channel data to an .xlsx workbook with EPPlus. A Start method creates an
 * ExcelPackage with one worksheet named "Sheet1" and writes the header rows. Each Write call then
 * sets cell values one at a time. EndWrite adds a print header and footer, switches to page layout
 * view, sets a workbook property and saves. Layouts, row positions and time stamps match the .xls
 * writer: samplesWritten counts data rows and yields times, isInitialZeroSample gives the first
 * multi-rate row time 0, and gap holds the first multi-rate data row. Nothing reaches disk before
 * EndWrite.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace RenveVo
{
    /// <summary>
    /// Writes through EPPlus into an in-memory package. The COM fields, left from the .xls
    /// writer, are not used.
    /// </summary>
    public class XlsxFormatWriter : FormatWriterBase
    {
        /// <summary>
        /// In-memory workbook bound to mFilePath; written out by Save in EndWrite.
        /// </summary>
        private ExcelPackage package;
        private ExcelWorksheet worksheet;
        /// <summary>
        /// First multi-rate data row before the counter is added: 2 after StartWriteAllSampleRates,
        /// and channel count + 5 after StartWriteAllSampleRates_Header on a new writer.
        /// </summary>
        private int gap;

        private object mExcelApp;
        private object mWorksheet;
        private object mWorkbook;
        private object mCell;
        /// <summary>
        /// Data rows written so far, excluding header rows; gives each buffer's first row and each
        /// row's time.
        /// </summary>
        private long samplesWritten;
        private float mFs;
        private float[] mFsMultiple;
        private int linesAdditionalInfo;
        /// <summary>
        /// True until the first multi-rate row with time 0 is written; until then samplesWritten
        /// does not advance.
        /// </summary>
        private bool isInitialZeroSample;

        // Maximum Row and Column count for Excel .xlsx files - https://superuser.com/questions/366468/what-is-the-maximum-allowed-rows-in-a-microsoft-excel-xls-and-xlsx-file
        private readonly int XLSX_MAXIMUM_ROW = 1048576;
        /// <summary>
        /// Only the multi-rate checks halve this, allowing 8192 channel pairs.
        /// </summary>
        private readonly int XLSX_MAXIMUM_COL = 16384;

        /// <summary>
        /// Same sanitizing as the .xls writer: &lt; &gt; ? [ ] | * become underscores in mFilePath,
        /// and any file already at that path is deleted.
        /// </summary>
        public XlsxFormatWriter(string filePath) : base(filePath)
        {
            filePath = filePath.Replace('<', '_').Replace('>', '_').Replace('?', '_').Replace('[', '_').Replace(']', '_').Replace('|', '_').Replace('*', '_');
            mFilePath = filePath;

            // Remove any existing file with same name
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
        }

        /// <summary>
        /// The single-rate layout of the .xls writer: "Time (s)" in A1, one column per channel
        /// after it, data from row 2.
        /// </summary>
        public override void StartWrite(string[] channels, float Fs, int totalSamples)
        {
            mFs = Fs;
            samplesWritten = 0;

            // The +1s count the header row and the time column, so up to 1048575 samples and 16383
            // channels pass.
            if (totalSamples + 1 > XLSX_MAXIMUM_ROW || channels.Length + 1 > XLSX_MAXIMUM_COL)
            {
                throw new Exception("Input File Exceeds Xlsx Maximum Row or Col Limit");
            }

            package = new ExcelPackage(new FileInfo(mFilePath));
            worksheet = package.Workbook.Worksheets.Add("Sheet1");
            worksheet.Cells[1, 1].Value = "Time (s)";
            for (int i = 0; i < channels.Length; i++)
            {
                worksheet.Cells[1, i + 2].Value = channels[i];
            }
        }

        public override void WriteBuffer(float[][] data)
        {
            for (int r = 0; r < data[0].Length; r++)
            {
                // Cells is 1-based, so row samplesWritten+2 sits under the header row; at 50 Hz
                // the second data row reads 2/50 = 0.04.
                worksheet.Cells[(int)(samplesWritten + 2), 1].Value = (samplesWritten + 1) / mFs;
                for (int c = 0; c < data.Length; c++)
                {
                    worksheet.Cells[(int)(samplesWritten + 2), c + 2].Value = data[c][r];
                }
                samplesWritten++;
            }
        }

        // For sensor with multiple sample rates
        public override void StartWriteAllSampleRates(string[] channels, float[] Fs, int totalSamples)
        {
            // Channel i gets "X[s]" in column 2i+1 and its name in column 2i+2 of row 1.
            mFsMultiple = Fs;
            samplesWritten = 0;
            isInitialZeroSample = true;

            if (totalSamples > XLSX_MAXIMUM_ROW || channels.Length > (XLSX_MAXIMUM_COL / 2))
            {
                throw new Exception("Input HPF file Exceeds Xlsx Maximum Row or Col Limit");
            }
          
            // Deleting again here makes EPPlus create a new package rather than load a file
            // written since the constructor ran.
            var newFile = new FileInfo(mFilePath);
            if (newFile.Exists)
            {
                newFile.Delete();  // Delete existing file
                newFile = new FileInfo(mFilePath);
            }
            package = new ExcelPackage(newFile);
            worksheet = package.Workbook.Worksheets.Add("Sheet1");

            for (int i = 0; i < channels.Length; i++)
            {
                worksheet.Cells[1, (i * 2) + 1].Value = "X[s]";
                worksheet.Cells[1, (i * 2) + 2].Value = channels[i];
            }
            // Data starts right under the header row.
            gap = 2;
        }

        // For sensor with multiple sample rates
        public override void StartWriteAllSampleRates_Header(FileUtilComs.HPFAccess hpf, int totalSamples)
        {
            // gap is not reset here; it is counted up from its current value, which is 0 on a new
            // writer.
            samplesWritten = 0;
            isInitialZeroSample = true;
            string channelInfo = string.Empty;
            string[] channels = new string[hpf.GetChannelCount()];
            mFsMultiple = new float[hpf.GetChannelCount()];

            var newFile = new FileInfo(mFilePath);
            if (newFile.Exists)
            {
                newFile.Delete();
                newFile = new FileInfo(mFilePath);
            }
            package = new ExcelPackage(newFile);
            worksheet = package.Workbook.Worksheets.Add("Sheet1");

            // For Each Channel
            for (int i = 0; i < hpf.GetChannelCount(); i++)
            {             
                mFsMultiple[i] = (float)hpf.GetPerChannelSampleRate(i);

                channels[i] = hpf.GetChannelName(i);
                channelInfo = "Label: " + hpf.GetChannelName(i) + " Sampling frequency: " + hpf.GetPerChannelSampleRate(i).ToString("e6") + " Number of points: "
                    + hpf.GetChannelLastAvailibleTime(i).ToString() + " start: " + hpf.GetFirstAvailibleTime().ToString("e6")
                    + " Unit: " + hpf.GetChannelUnit(i) + " Domain Unit: s";

                // Channel i's info text goes to A(i+1); gap ends this loop at the channel count n.
                worksheet.Cells[i + 1, 1].Value = channelInfo;
                gap++;
            }

            // Trigger methods are read for channel 0 only and go to rows n+1 and n+2.
            channelInfo = "Start Trigger Method: " + hpf.GetStartTrigger(0);
            worksheet.Cells[gap + 1, 1].Value = channelInfo;
            gap++;
            channelInfo = "Stop Trigger Method: " + hpf.GetStopTrigger(0);
            worksheet.Cells[gap + 1, 1].Value = channelInfo;
            // These three increments bring gap to n+4, so row n+3 stays empty and the column
            // headers go on row n+4. With 3 channels, info fills rows 1-3, triggers rows 4-5 and
            // headers row 7.
            gap++;
            gap++;
            gap++;

            // The check counts the reserved rows: with 3 channels gap is 7, allowing at most
            // 1048569 samples.
            if (totalSamples + gap > XLSX_MAXIMUM_ROW || channels.Length > (XLSX_MAXIMUM_COL / 2))
            {
                throw new Exception("Input HPF file Exceeds Xlsx Maximum Row or Col Limit");
            }

            // For Each Channel
            for (int i = 0; i < channels.Length; i++)
            {
                worksheet.Cells[gap, (i * 2) + 1].Value = "X[s]";
                worksheet.Cells[gap, (i * 2) + 2].Value = channels[i];
            }
            // gap becomes n+5, the first data row (8 for 3 channels).
            gap++;
        }

        /// <summary>
        /// Same values as the .xls version, but each one is set on its own cell.
        /// </summary>
        public override void WriteBufferLocale(string[][] data)
        {
            // The first row of this buffer, as WriteBuffer starts it.
            long rowToWrite = samplesWritten + 2;

            //build the data as object
            string[,] _data = new string[data[0].Length, data.Length + 1];
            for (int r = 0; r < data[0].Length; r++)
            {
                _data[r, 0] = ((samplesWritten + 1) / mFs).ToString().Replace(".", ","); //row is writte at time
                for (int c = 0; c < data.Length; c++)
                    _data[r, c + 1] = data[c][r];

                samplesWritten++;
            }

            // Write to Excel File
            for (int i = 0; i < _data.GetLength(0); i++)
            {
                for (int j = 0; j < _data.GetLength(1); j++)
                {
                    // The cells receive strings, so time and channel values are stored as text,
                    // not numbers.
                    worksheet.Cells[(int)(rowToWrite + i), j + 1].Value = _data[i, j];
                }
            }
        }

        // For sensor with multiple sample rates
        public override void WriteBufferAllSampleRates(float[][] data, int index)
        {
            // The first buffer starts at row gap; afterwards the +1 makes up for the time-0 row
            // that did not advance samplesWritten. With gap 2 and a first buffer of 100 rows, the
            // counter ends at 99 and the next buffer starts at row 102.
            long rowToWriteExtraInfo = samplesWritten + gap + (isInitialZeroSample ? 0 : 1);

            // Calculate how much time passed at each channel to determine the end of recording for sensor with lower sampling rate
            float[] cumSumTime = new float[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Buffer end time per channel; the largest of them bounds which rows keep a time
                // stamp.
                cumSumTime[i] = (samplesWritten + data[i].Length) / mFsMultiple[i];
            }

            // Build the data as object
            float[,] _data = new float[data[0].Length, data.Length * 2];
            for (int r = 0; r < data[0].Length; r++)
            {
                // Runs only at r = 0 of the first index-0 call; that row gets time 0 for every
                // channel.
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
                        // Fifteen-row lookahead within the buffer for a nonzero value in channel
                        // c.
                        for (int i = 0; i < 15; i++)
                        {
                            if (r + i < data[0].Length && data[c][r + i] != 0)
                            {
                                isNonZeroDataFound = true;
                            }
                        }

                        // Each channel's time comes from its own rate and the shared counter: a
                        // counter of 25 reads 0.1 s at 250 Hz and 0.5 s at 50 Hz.
                        if (((samplesWritten + 1f) / mFsMultiple[c]) <= cumSumTime.Max() || isNonZeroDataFound)
                            _data[r, c * 2] = ((samplesWritten + 1f) / mFsMultiple[c]);
                        else
                            _data[r, c * 2] = 0;

                        _data[r, (c * 2) + 1] = data[c][r];
                    }

                    // No advance while the time-0 row is still pending.
                    if (!this.isInitialZeroSample)
                    {
                        samplesWritten++;
                    }
                }                
            }

            // Write to Excel File
            for (int i = 0; i < _data.GetLength(0); i++)
            {
                for (int j = 0; j < _data.GetLength(1); j++)
                {
                    // Array column j goes to sheet column j+1, since EPPlus cells are 1-based.
                    worksheet.Cells[(int)(rowToWriteExtraInfo + i), j + 1].Value = _data[i, j];
                }
            }
        }

        // For sensor with multiple sample rates
        public override void WriteBufferAllSampleRates_Header(float[][] data, int index)
        {
            // In the header layout gap is n+5, so with 3 channels the first buffer starts at row
            // 8.
            long rowToWriteExtraInfo = samplesWritten + gap + (isInitialZeroSample ? 0 : 1);

            // Calculate how much time passed at each channel to determine the end of recording for sensor with lower sampling rate
            float[] cumSumTime = new float[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                cumSumTime[i] = (samplesWritten + data[i].Length) / mFsMultiple[i];
            }

            // Build the data as object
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

            // Write to Excel File
            for (int i = 0; i < _data.GetLength(0); i++)
            {
                for (int j = 0; j < _data.GetLength(1); j++)
                {
                    worksheet.Cells[(int)(rowToWriteExtraInfo + i), j + 1].Value = _data[i, j];
                }
            }
        }

        public override void EndWrite()
        {
            // The leading & codes are Excel header formatting (size, underline, font) applied to
            // the text "sheet".
            worksheet.HeaderFooter.OddHeader.CenteredText = "&24&U&\"Arial,Regular Bold\" sheet";
            // The ExcelHeaderFooter constants are codes that Excel replaces with page number, page
            // count, sheet name, path and file name when printing.
            worksheet.HeaderFooter.OddFooter.RightAlignedText = string.Format("Page {0} of {1}", ExcelHeaderFooter.PageNumber, ExcelHeaderFooter.NumberOfPages);
            worksheet.HeaderFooter.OddFooter.CenteredText = ExcelHeaderFooter.SheetName;
            worksheet.HeaderFooter.OddFooter.LeftAlignedText = ExcelHeaderFooter.FilePath + ExcelHeaderFooter.FileName;

            // Opens the sheet in page layout view so the header and footer are visible; Save then
            // writes the package to mFilePath.
            worksheet.View.PageLayoutView = true;
            package.Workbook.Properties.Company = "Evrelix Inc.";
            package.Save();
        }
    }
}

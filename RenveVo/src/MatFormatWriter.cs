/*
 * Writes multichannel signal data to a MATLAB MAT file through libmat and libmx, which are loaded
 * and bound at run time in the constructor. One of three start methods opens the file, stores
 * "Channels" and "Fs", and allocates two native double matrices sized from totalSamples, one for
 * data and one for time. The buffer methods then interleave samples into native memory at running
 * offsets kept in shared counters. EndWrite stores "Time" and "Data", closes the file and frees
 * both matrices. A start method must run before any buffer call, and each buffer method relies on
 * fields that only some start methods set.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveVo
{
    /// <summary>
    /// Overrides the FormatWriterBase start, buffer and end hooks so that each write session maps
    /// onto native MAT file calls.
    /// </summary>
    public class MatFormatWriter : FormatWriterBase
    {
        /// <summary>
        /// Set from the constructor's filePath argument; matPath is not stored.
        /// </summary>
        public string m_matPath;

        /// <summary>
        /// Module handles returned by LoadLibrary, which is IntPtr.Zero when a library cannot be
        /// loaded; the constructor looks up every export in them.
        /// </summary>
        public IntPtr dll_libMat, dll_libmx;

        /// <summary>
        /// Typed delegates over the native exports, all bound once in the constructor and shared by
        /// every write path.
        /// </summary>
        private p_matOpen matOpen = null;
        private p_matClose matClose = null;
        private p_matPutVariable matPutVariable = null;
        private p_mxCreateCharMatrixFromStrings mxCreateCharMatrixFromStrings = null;
        private p_mxCreateDoubleScalar mxCreateDoubleScalar = null;
        private p_mxCreateDoubleMatrix mxCreateDoubleMatrix = null;
        private p_mxGetPr mxGetPr = null;
        private p_mxDestroyArray mxDestroyArray = null;

        /// <summary>
        /// Count of doubles, across all channels, already copied into the data matrix; times 8 it
        /// gives the byte offset, and WriteBuffer also uses it as the time offset.
        /// </summary>
        private long samplesWritten = 0;
        /// <summary>
        /// Element offset into the time array for WriteBuffer_CsvToMat and
        /// WriteBuffer_CsvToMatLocale.
        /// </summary>
        private long samplesWritten_timeArray = 0;
        /// <summary>
        /// Running per-sample count from which the CSV paths compute time values.
        /// </summary>
        private long samplesWritten_time = 0;


        /// <summary>
        /// Native handles created by a start method and released by EndWrite.
        /// </summary>
        private IntPtr mMxArray;
        private IntPtr mTimeArray;
        private IntPtr mMatFile;

        /// <summary>
        /// Capacities are counted in doubles and held as long; 64 channels times 40,000,000 samples
        /// is 2,560,000,000, which is more than int can hold.
        /// </summary>
        private long mDataCapacity;
        private long mTimeCapacity;

        /// <summary>
        /// mFs is set only by StartWrite, mFsMultiple holds per-channel rates, and
        /// mSamplesWrittenArray holds per-channel counts and is allocated only by StartWriteMatlab.
        /// </summary>
        private float mFs;
        private float[] mFsMultiple;
        private long[] mSamplesWrittenArray;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        public MatFormatWriter(string filePath, string matPath) : base(filePath)
        {
            m_matPath = filePath;

            dll_libMat = LoadLibrary("libmat.dll");
            dll_libmx = LoadLibrary("libmx.dll");
            // If an export is missing, GetProcAddress returns IntPtr.Zero and the delegate
            // conversion throws, so the constructor fails instead of returning a half-bound
            // writer.
            IntPtr myDelegate = GetProcAddress(dll_libMat, "matOpen");
            // cast the void ptr to a typed delegate
            matOpen = (p_matOpen)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_matOpen));

            myDelegate = GetProcAddress(dll_libMat, "matClose");
            // cast the void ptr to a typed delegate
            matClose = (p_matClose)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_matClose));

            myDelegate = GetProcAddress(dll_libMat, "matPutVariable");
            // cast the void ptr to a typed delegate
            matPutVariable = (p_matPutVariable)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_matPutVariable));

            myDelegate = GetProcAddress(dll_libmx, "mxCreateCharMatrixFromStrings");
            // cast the void ptr to a typed delegate
            mxCreateCharMatrixFromStrings = (p_mxCreateCharMatrixFromStrings)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_mxCreateCharMatrixFromStrings));

            myDelegate = GetProcAddress(dll_libmx, "mxCreateDoubleScalar");
            // cast the void ptr to a typed delegate
            mxCreateDoubleScalar = (p_mxCreateDoubleScalar)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_mxCreateDoubleScalar));

            myDelegate = GetProcAddress(dll_libmx, "mxCreateDoubleMatrix");
            // cast the void ptr to a typed delegate
            mxCreateDoubleMatrix = (p_mxCreateDoubleMatrix)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_mxCreateDoubleMatrix));

            myDelegate = GetProcAddress(dll_libmx, "mxGetPr");
            // cast the void ptr to a typed delegate
            mxGetPr = (p_mxGetPr)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_mxGetPr));

            myDelegate = GetProcAddress(dll_libmx, "mxDestroyArray");
            // cast the void ptr to a typed delegate
            mxDestroyArray = (p_mxDestroyArray)Marshal.GetDelegateForFunctionPointer(
                myDelegate, typeof(p_mxDestroyArray));
        }


        /// <summary>
        /// Single-rate session that pairs with WriteBuffer_CsvToMat, because that method divides by
        /// mFs.
        /// </summary>
        public override void StartWrite(string[] channels, float Fs, int totalSamples)
        {
            mFs = Fs;
            samplesWritten = 0;
            samplesWritten_time = 0;
            samplesWritten_timeArray = 0;

            mMatFile = matOpen(mFilePath, "w");
            IntPtr chnPtr = mxCreateCharMatrixFromStrings(channels.Length, channels);
            matPutVariable(mMatFile, "Channels", chnPtr);
            // Temporary arrays are freed right after storing, so only the data and time matrices
            // live until EndWrite.
            mxDestroyArray(chnPtr);

            IntPtr FsArray = mxCreateDoubleScalar(Fs);
            matPutVariable(mMatFile, "Fs", FsArray);
            mxDestroyArray(FsArray);

            // The data matrix has channels as rows and samples as columns. The time row has one
            // extra column because WriteBuffer_CsvToMat writes numSamples+1 values per buffer;
            // with 6 samples in buffers of 3, the writes cover indices 0..3 and then 3..6, filling
            // all 7.
            mMxArray = mxCreateDoubleMatrix(channels.Length, totalSamples, false);
            mTimeArray = mxCreateDoubleMatrix(1, totalSamples + 1, false);
            mDataCapacity = (long)channels.Length * totalSamples;
            mTimeCapacity = (long)totalSamples + 1;

        }

        
        /// <summary>
        /// Reads per-channel rates from hpf and allocates the per-channel counters that WriteBuffer
        /// needs; mFs is not set.
        /// </summary>
        public override void StartWriteMatlab(string[] channels, FileUtilComs.HPFAccess hpf, int totalSamples)
        {
                

            mFsMultiple = new float[hpf.GetChannelCount()];
            for (int i = 0; i < hpf.GetChannelCount(); i++)
            {
                mFsMultiple[i] = (float)hpf.GetPerChannelSampleRate(i);

            }
            mSamplesWrittenArray = new long[hpf.GetChannelCount()];
            samplesWritten = 0;
            samplesWritten_time = 0;
            samplesWritten_timeArray = 0;

            mMatFile = matOpen(mFilePath, "w");
            IntPtr chnPtr = mxCreateCharMatrixFromStrings(channels.Length, channels);
            matPutVariable(mMatFile, "Channels", chnPtr);
            mxDestroyArray(chnPtr);

            // Fs is stored as a column vector with one rate per channel, widened to double and
            // copied straight into the buffer from mxGetPr; for example, rates of 1000 and 250
            // become [1000; 250].
            IntPtr FsArray = mxCreateDoubleMatrix(mFsMultiple.Length, 1, false);
            IntPtr FsPtr = mxGetPr(FsArray);
            double[] mFsMultiple_dou = new double[mFsMultiple.Length];
            for(int i = 0; i < mFsMultiple.Length; i++)
            {
                mFsMultiple_dou[i] = mFsMultiple[i];
            }
            Marshal.Copy(mFsMultiple_dou, 0, Offset(FsPtr, 0), mFsMultiple_dou.Length);
            matPutVariable(mMatFile, "Fs", FsArray);
            mxDestroyArray(FsArray);

            mMxArray = mxCreateDoubleMatrix(channels.Length, totalSamples, false);
            // Here the time matrix has the same shape as the data, so each data value has its own
            // time value.
            mTimeArray = mxCreateDoubleMatrix(channels.Length, totalSamples, false);
            mDataCapacity = (long)channels.Length * totalSamples;
            mTimeCapacity = (long)channels.Length * totalSamples;
        }

        /// <summary>
        /// Keeps a reference to the caller's Fs array, so later changes to it show up here; mFs and
        /// mSamplesWrittenArray are not set.
        /// </summary>
        public override void StartWrite_CsvToMatlab(string[] channels, float[] Fs, int totalSamples)
        {


            mFsMultiple = Fs;
            samplesWritten = 0;
            samplesWritten_time = 0;
            samplesWritten_timeArray = 0;

            mMatFile = matOpen(mFilePath, "w");
            IntPtr chnPtr = mxCreateCharMatrixFromStrings(channels.Length, channels);
            matPutVariable(mMatFile, "Channels", chnPtr);
            mxDestroyArray(chnPtr);

            IntPtr FsArray = mxCreateDoubleMatrix(mFsMultiple.Length, 1, false);
            IntPtr FsPtr = mxGetPr(FsArray);
            double[] mFsMultiple_dou = new double[mFsMultiple.Length];
            for (int i = 0; i < mFsMultiple.Length; i++)
            {
                mFsMultiple_dou[i] = mFsMultiple[i];
            }
            Marshal.Copy(mFsMultiple_dou, 0, Offset(FsPtr, 0), mFsMultiple_dou.Length);
            matPutVariable(mMatFile, "Fs", FsArray);
            mxDestroyArray(FsArray);

            mMxArray = mxCreateDoubleMatrix(channels.Length, totalSamples, false);
            mTimeArray = mxCreateDoubleMatrix(channels.Length, totalSamples, false);
            mDataCapacity = (long)channels.Length * totalSamples;
            mTimeCapacity = (long)channels.Length * totalSamples;
        }



        /// <summary>
        /// Every data[ch] is assumed to have data[0].Length samples, and an empty data array fails
        /// on data[0].
        /// </summary>
        public override void WriteBuffer(float[][] data)
        {
            IntPtr data_Ptr = mxGetPr(mMxArray);
            IntPtr time_Ptr = mxGetPr(mTimeArray);


            int numCh = data.Length;
            int numSamples = data[0].Length;
            double[] data_double = new double[numCh*numSamples];
            double[] time_double = new double[numCh * (numSamples+1)];



            // Lays values out column-major, one column per sample; with 2 channels and 3 samples
            // the order is c0s0, c1s0, c0s1, c1s1, c0s2, c1s2.
            for (int ch = 0; ch < numCh; ch++)
            {

                for (int samp = 0; samp < numSamples; samp++)
                {
                    data_double[numCh * samp + ch] = data[ch][samp];
                }
            }

            // The capacity check runs before the copy, so a buffer that would overrun the native
            // matrix throws and nothing is written.
            CheckDataCapacity(data_double.Length);
            Marshal.Copy(data_double, 0, Offset(data_Ptr, 8 * samplesWritten), data_double.Length);

            for (int ch = 0; ch < numCh; ch++)
            {
                // One time value per sample; time_double has room for one more column.
                for (int samp=0; samp < numSamples;samp++)
                {
                    // Each channel keeps its own count across buffers, so for a 250 Hz channel the
                    // first value is 1/250 = 0.004 and the next buffer continues from there.
                    time_double[numCh * samp + ch] = (mSamplesWrittenArray[ch]+1) / mFsMultiple[ch];
                    mSamplesWrittenArray[ch]++;
                    samplesWritten_time++;


                }
                samplesWritten_time = 0;
            }

            // Copied at the data offset, so each time value lines up with its data value. The
            // unfilled zero tail is overwritten by the next buffer, or clamped off at capacity.
            CopyTimeValues(time_double, time_Ptr, samplesWritten);

            // Stores the time array as it stands after every buffer; EndWrite stores it again.
            matPutVariable(mMatFile, "Time", mTimeArray);

            // Advanced only after both copies, because both use the offset this buffer started at.
            samplesWritten += numCh * numSamples;
        }

        /// <summary>
        /// Same data layout as WriteBuffer, but time is one row shared by all channels.
        /// </summary>
        public override void WriteBuffer_CsvToMat(float[][] data)
        {


            int numCh = data.Length;
            int numSamples = data[0].Length;
            IntPtr dataArrayPtr = mxGetPr(mMxArray);
            IntPtr timeArrayPtr = mxGetPr(mTimeArray);

            double[] double_data = new double[numCh * numSamples];
            double[] double_time = new double[numSamples + 1];

            for (int ch = 0; ch < numCh; ch++)
            {
                for (int samp = 0; samp < numSamples; samp++)
                {
                    double_data[numCh * samp + ch] = data[ch][samp];
                }
            }

            CheckDataCapacity(double_data.Length);
            Marshal.Copy(double_data, 0, Offset(dataArrayPtr, 8 * samplesWritten), double_data.Length);

            // The first entry is the time reached so far (0 for the first buffer), and later
            // entries are (running count + 1) / mFs. For example, at 50 Hz the first buffer
            // yields 0, 0.02, 0.04 and so on. mFs is set only by StartWrite.
            for (int samp= 0; samp < numSamples+1; samp++)
            {
                if(samp == 0)
                {
                    double_time[samp] = samplesWritten_time / mFs;
                }
                else
                {
                    double_time[samp] =( samplesWritten_time+1 )/ mFs;
                    samplesWritten_time++;
                }
            }
            // The copy is clamped to mTimeCapacity, so with a channels × totalSamples time matrix
            // the later values of the final buffer can be dropped.
            CopyTimeValues(double_time, timeArrayPtr, samplesWritten_timeArray);

            // This column offset advances by numSamples, not numSamples+1, so the next buffer
            // starts on this buffer's last value, which it writes again.
            samplesWritten_timeArray += numSamples;
            samplesWritten += numCh * numSamples;

        }



        /// <summary>
        /// Builds interleaved string copies and time strings, whose first entry is always "0" and
        /// whose other entries use float.ToString in the current culture; the counters advance
        /// exactly as in WriteBuffer_CsvToMat.
        /// </summary>
        public override void WriteBuffer_CsvToMatLocale(string[][] data)
        {


            int numCh = data.Length;
            int numSamples = data[0].Length;
            IntPtr dataArrayPtr = mxGetPr(mMxArray);
            IntPtr timeArrayPtr = mxGetPr(mTimeArray);

            string[] double_data = new string[numCh * numSamples];
            string[] double_time = new string[numSamples + 1];

            for (int ch = 0; ch < numCh; ch++)
            {
                for (int samp = 0; samp < numSamples; samp++)
                {
                    double_data[numCh * samp + ch] = data[ch][samp];
                }
            }

            for (int samp = 0; samp < numSamples + 1; samp++)
            {
                if (samp == 0)
                {
                    double_time[samp] = "0";
                }
                else
                {
                    double_time[samp] = ((samplesWritten_time + 1) / mFs).ToString();
                    samplesWritten_time++;
                }
            }

            samplesWritten_timeArray += numSamples;
            samplesWritten += numCh * numSamples;

        }


        /// <summary>
        /// Both variables must be stored before matClose and freed only after it; after this call,
        /// a new start method is needed before writing again.
        /// </summary>
        public override void EndWrite()
        {
            matPutVariable(mMatFile, "Time", mTimeArray);
            matPutVariable(mMatFile, "Data", mMxArray);
            matClose(mMatFile);
            // matPutVariable writes a copy, so the native arrays are freed once stored.
            mxDestroyArray(mTimeArray);
            mxDestroyArray(mMxArray);
        }
        private void CheckDataCapacity(long count)
        {
            // The check is written as a subtraction so that samplesWritten + count cannot
            // overflow; with capacity 6, 4 written and a count of 4, it throws since 4 > 2.
            if (samplesWritten < 0 || count > mDataCapacity - samplesWritten)
                throw new ArgumentException("Buffer exceeds the number of samples given at the start of writing.", "data");
        }

        private void CopyTimeValues(double[] values, IntPtr basePtr, long offset)
        {
            // Clamps instead of throwing; with capacity 10, offset 8 and 5 values, it copies 2,
            // and it copies nothing when offset is negative or no room remains.
            long count = Math.Min((long)values.Length, mTimeCapacity - offset);
            if (offset >= 0 && count > 0)
                Marshal.Copy(values, 0, Offset(basePtr, 8 * offset), (int)count);
        }

        /// <summary>
        /// Adds a byte offset to a native pointer. With 4-byte pointers the sum is formed as a
        /// long, and the IntPtr constructor throws OverflowException if the result does not fit in
        /// 32 bits.
        /// </summary>
        public static IntPtr Offset(IntPtr src, long offset)
        {
            switch (IntPtr.Size)
            {
                case 4:
                    return new IntPtr(src.ToInt32() + offset);
                case 8:
                    return new IntPtr(src.ToInt64() + offset);
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// These delegates use Cdecl, and their signatures must match the native exports, since
        /// GetDelegateForFunctionPointer cannot check them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int p_matClose(IntPtr matFile);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr p_matOpen(string filename, string mode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int p_matPutVariable(IntPtr matFile, string name, IntPtr mxArray);

        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr p_mxCreateCharMatrixFromStrings(int m, string[] str);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr p_mxCreateDoubleMatrix(int m, int n, bool ComplexFlag);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr p_mxCreateDoubleScalar(double value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr p_mxGetPr(IntPtr mxArray);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void p_mxDestroyArray(IntPtr mxArray);



    }
}

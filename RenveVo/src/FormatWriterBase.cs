using DF.HPFInterface;
using Base;
using System.Windows.Forms;
using FileUtilComs;

namespace RenveVo{
    /// <summary>
    /// Base for every output format: each hook is a no-op here, so a writer overrides only the
    /// calls its readers make and silently ignores the rest.
    /// </summary>
    public class FormatWriterBase
    {
        /// <summary>
        /// Set once by the constructor; derived writers open or create their output at this path.
        /// </summary>
        public string mFilePath;
        /// <summary>
        /// Readers pull and push this many samples per pass, which bounds memory for long
        /// recordings.
        /// </summary>
        public const int kChunkSize = 5000; // number of points to read/write from HPF file at a time
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath"></param>
        public FormatWriterBase(string filePath)
        {
            mFilePath = filePath;
        }

        /// <summary>
        /// CSV Writer files are called.
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="Fs"></param>
        /// <param name="totalSamples"></param>
        public virtual void StartWrite(string[] channels, float Fs, int totalSamples)
        {
        }

        /// <summary>
        /// for Emg to CSV
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="Fs"></param>
        /// <param name="totalSamples"></param>
        public virtual void StartWriteEmgToCsv(string[] channels, float Fs, int totalSamples)
        {
        }

        /// <summary>
        /// Takes one sample rate per channel, for inputs whose channels are recorded at different
        /// rates.
        /// </summary>
        public virtual void StartWriteAllSampleRates(string[] channels, float[] Fs, int totalSamples)
        {
        }

        public virtual void StartWriteAllSampleRates_Header(HPFAccess hpf, int totalSamples)
        {
        }

        public virtual void StartWriteAllSampleRates_Units_Gains(int totalSamples, HPFAccess hpf)
        {
        }

        public virtual void StartWriteMatlab(string[] channels, HPFAccess hpf, int totalSamples)
        {
        }
        public virtual void StartWrite_CsvToMatlab(string[] channels, float[] Fs, int totalSamples)
        {
        }
        /// <summary>
        /// mat, C3D ,hpf 
        /// </summary>
        /// <param name="hpfFileManager"></param>
        public virtual void StartWrite(HPFFileManager hpfFileManager)
        {
        }

        public virtual void StartWriteUpSample(HPFFileManager inputHpfManager)
        {
        }

        /// <summary>
        /// Entry point for merging two HPF sources into this writer, paired with WriteBufferMerge.
        /// </summary>
        public virtual void StartWrite(HPFFileManager inputHpfManager1, HPFFileManager inputHpfManager2)
        {
        }
        
        public virtual void StartWriteJsonLite(JsonLiteReader jlr)
        {
        }

        public virtual void StartWriteShpf(ShpfReader sfr)
        {
        }
        /// <summary>
        /// CSV Write buffer is called
        /// </summary>
        /// <param name="data"></param>
        public virtual void WriteBuffer(float[][] data)
        {
        }

        /// <summary>
        /// For JsonLite 
        /// </summary>
        /// <param name="data"></param>
        public virtual void WriteBufferJsonLite(float[][] data, int size)
        {
        }

        //Write buffer for merge
        public virtual void WriteBufferMerge(float [][] data)
        {
        }

        public virtual void WriteBufferAllSampleRates(float[][] data)
        {
        }

        /// <summary>
        /// The index lets a writer place a chunk at an offset in its output instead of appending.
        /// </summary>
        public virtual void WriteBufferAllSampleRates(float[][] data, int index)
        {
        }

        public virtual void WriteBufferAllSampleRates_Header(float[][] data)
        {
        }

        public virtual void WriteBufferAllSampleRates_Header(float[][] data, int index)
        {
        }

        public virtual void WriteBuffer_CsvToMat(float[][] data)
        {
        }
        /// <summary>
        /// Carries values as text, so a writer can keep locale formatting from the source rather
        /// than parse to floats.
        /// </summary>
        public virtual void WriteBufferLocale(string[][] data)
        {
        }
        public virtual void WriteBuffer_CsvToMatLocale(string[][] data)
        {
        }

        /// <summary>
        /// Called once after the last buffer so a writer can flush and close its output.
        /// </summary>
        public virtual void EndWrite()
        {
        }
    }
}

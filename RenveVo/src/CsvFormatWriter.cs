/*
 * Writes channel samples as comma-separated text. A caller first uses one of the start methods,
 * which open a StreamWriter on the base path and write a header. It then passes blocks of samples
 * to the matching buffer method and finally calls EndWrite to flush and close the file. Each row
 * holds time values and sample values; the times come from samplesWritten, which counts rows
 * across calls, divided by either the single rate mFs or each channel's own rate in mFsMultiple.
 * The multi-rate variants give every channel its own time column and leave that cell blank past
 * the longest duration when the sample is zero.
 */
using System;
using System.Linq;

namespace RenveVo
{
    //writes as text file of rate 1
    public class CsvFormatWriter : FormatWriterBase
    {
        /// <summary>
        /// Row text shared by the buffer methods and rebuilt from scratch for every row.
        /// </summary>
        private string mThisLine;
        private System.IO.StreamWriter mWriter;
        long samplesWritten = 0;
        float mFs;
        float[] mFsMultiple;
        /// <summary>
        /// True until the first row of multi-rate output is written. In the indexed buffer method
        /// that row gets time 0 and is not counted in samplesWritten.
        /// </summary>
        bool isInitialZeroSample;
        public CsvFormatWriter( string filePath) : base( filePath )
        {
           
        }

        public override void StartWrite(string[] channels, float Fs, int totalSamples)
        {
            mFs = Fs;
            samplesWritten = 0;

            mWriter = new System.IO.StreamWriter(mFilePath);

            string hdr = "X[s],"; //every channel has its own time base
            foreach (string ch in channels)
            {
                hdr = hdr + "\"" + ch + "\",X[s],";
            }

            // Dropping five characters removes the final X[s], so channels A and B give
            // X[s],"A",X[s],"B", with a trailing comma.
            hdr = hdr.Substring(0, hdr.Length - 5);
            mWriter.WriteLine(hdr);

        }       
        public override void StartWriteEmgToCsv(string[] channels, float Fs, int totalSamples)
        {
            mFs = Fs;
            samplesWritten = 0;

            mWriter = new System.IO.StreamWriter(mFilePath);

            string hdr = "X[s],"; //every channel has its own time base
            foreach (string ch in channels)
            {
                hdr = hdr + "\"" + ch + "\"" + ",";
            }

            // One time column is shared by all channels, and dropping the last character removes
            // the final comma, giving X[s],"A","B".
            hdr = hdr.Substring(0, hdr.Length - 1);
            mWriter.WriteLine(hdr);

        }
        public override void StartWriteAllSampleRates(string[] channels, float[] Fs, int totalSamples)
        {
            mFsMultiple = Fs;
            samplesWritten = 0;
            isInitialZeroSample = true;

            mWriter = new System.IO.StreamWriter(mFilePath);

            string hdr = "X[s],"; //every channel has its own time base
            foreach (string ch in channels)
            {
                hdr = hdr + "\"" + ch + "\",X[s],";
            }

            // Dropping six characters removes the final ,X[s], so A and B give X[s],"A",X[s],"B".
            // With no channels the header is only 5 characters long and Substring throws.
            hdr = hdr.Substring(0, hdr.Length - 6);//length is longer for this version of the CVT
            mWriter.WriteLine(hdr);

        }
        /// <summary>
        /// Before the column header, writes one description line per channel, then the trigger
        /// methods taken from channel 0, then a line holding a single space. The channel rates are
        /// stored in mFsMultiple for the buffer methods.
        /// </summary>
        public override void StartWriteAllSampleRates_Header(FileUtilComs.HPFAccess hpf,int totalSamples)
        {

            samplesWritten = 0;
            isInitialZeroSample = true;

            string hdr = string.Empty;
                      
            string[] ch = new string[hpf.GetChannelCount()];
            mFsMultiple = new float[hpf.GetChannelCount()];          
           
            mWriter = new System.IO.StreamWriter(mFilePath);

            for (int i = 0; i < hpf.GetChannelCount(); i++)
            {
                mFsMultiple[i] = (float)hpf.GetPerChannelSampleRate(i);
                ch[i] = hpf.GetChannelName(i);
                // Each line gives the channel's name, its rate in exponent form with six decimals,
                // its last available time as the point count, the file's first available time and
                // the channel's unit.
                hdr ="Label: "+ hpf.GetChannelName(i) + " Sampling frequency: " + hpf.GetPerChannelSampleRate(i).ToString("e6") +" Number of points: "+ hpf.GetChannelLastAvailibleTime(i).ToString() +" start: "+hpf.GetFirstAvailibleTime().ToString("e6") +" Unit: " +hpf.GetChannelUnit(i)+ " Domain Unit: s";
                mWriter.WriteLine(hdr);
            }

            hdr = "Start Trigger Method: "+hpf.GetStartTrigger(0);
            mWriter.WriteLine(hdr);
            hdr = "Stop Trigger Method: " + hpf.GetStopTrigger(0);
            mWriter.WriteLine(hdr);
            hdr =" " ;
            mWriter.WriteLine(hdr);

             hdr = "X[s],"; //every channel has its own time base
            foreach (string chItem in ch) { hdr = hdr + "\"" + chItem + "\",X[s],"; }

            hdr = hdr.Substring(0, hdr.Length - 6);//length is longer for this version of the CVT
            mWriter.WriteLine(hdr);            
        
        }

        public override void WriteBuffer(Single[][] data)
        {
            

            // All channels share one time column. A row's time is (samplesWritten + 1) / mFs, so
            // at 2000 Hz the first row is 0.0005 s, and the count continues across calls. Every
            // channel must hold at least data[0].Length samples.
            for (int i = 0; i < data[0].Length; i++)//write each tuple
            {
                mThisLine = ((samplesWritten + 1) / mFs).ToString() + ",";

                for (int ch = 0; ch < data.Length; ch++) { mThisLine = mThisLine + data[ch][i].ToString() + ","; }

                mThisLine = mThisLine.Substring(0, mThisLine.Length - 1);
                mWriter.WriteLine(mThisLine);
                samplesWritten++;

            }
        }

        public override void WriteBufferAllSampleRates(Single[][] data)
        {
            float[] minSeconds = new float[data.Length];
            for (int ch = 0; ch < data.Length; ch++)
            {
                // Duration of each channel's buffer; for example, 2000 samples at 1000 Hz give 2
                // s. The largest of these values decides which rows always get a time.
                minSeconds[ch] = (data[ch].Length) / mFsMultiple[ch];
            }
            
           
            

            for (int i = 0; i < data[0].Length; i++)//write each tuple
            {
                mThisLine = string.Empty;
                for (int ch = 0; ch < data.Length; ch++)
                {
                    // Row 0 of each call gets time zero in every channel and does not advance
                    // samplesWritten, so row 1 is stamped 1 / rate.
                    if (i == 0)
                    {
                        mThisLine = mThisLine + "0.000000,";
                    }                    
                    else if ((samplesWritten + 1) / mFsMultiple[ch] <= minSeconds.Max() || data[ch][i] != 0)
                    {                        
                        mThisLine = mThisLine + ((samplesWritten + 1) / mFsMultiple[ch]).ToString() + ",";
                    }
                    else
                    {
                        // Beyond the longest duration, a zero sample leaves its time cell empty.
                        mThisLine = mThisLine + ",";
                    }
                    
                    mThisLine = mThisLine + data[ch][i].ToString() + ",";
                }
                mThisLine = mThisLine.Substring(0, mThisLine.Length - 1);
                mWriter.WriteLine(mThisLine);
                if (i != 0)
                {
                    samplesWritten++;
                }
                     

            }
        }

        public override void WriteBufferAllSampleRates(Single[][] data, int index)
        {
             float[] minSeconds = new float[data.Length];
            for (int ch = 0; ch < data.Length; ch++)
            {
                // Here the bound includes rows already written, so it is this buffer's end time
                // measured from the start of the file. For example, 4000 rows written plus 2000
                // samples at 1000 Hz give 6 s.
                minSeconds[ch] = (samplesWritten + data[ch].Length) / mFsMultiple[ch];
            }
            
           
            

            for (int i = 0; i < data[0].Length; i++)//write each tuple
            {
                mThisLine = string.Empty;
                for (int ch = 0; ch < data.Length; ch++)
                {                   
                   
                    //if we arent at our first index, we will have i=0 set with an initial timestamp.
                    //we want to print Info for the time stamp
                    if (index == 0 && isInitialZeroSample == true)
                    {
                        if (ch*2%2 == 0)
                        {
                            mThisLine = mThisLine + "0.000000,";
                        }
                    }
                    else //not the first channel, but may be the first sample
                    {
                        //we want to print the timestamp

                        //generate bool for whether to print time stamp
                        bool nonZero = false;
                        // A zero sample still gets a time if this row or any of the next 14 rows
                        // of the channel is nonzero. Rows past the buffer's end are skipped.
                        for(int check=0;check<15;check++)//We do this test on 15 samples, as this is the max decimation we do on the file
                        {
                            if(i+check<data[0].Length)//no error going too large with indexing
                            {
                                if(data[ch][i+check]!=0)
                                {
                                    nonZero = true;
                                }
                            }
                        }
                        
                        
                        if ((samplesWritten + 1) / mFsMultiple[ch] <= minSeconds.Max() || nonZero == true)
                        {                        
                            mThisLine = mThisLine + ((samplesWritten + 1) / mFsMultiple[ch]).ToString() + ",";
                        }
                        else
                        {
                            mThisLine = mThisLine + ",";
                        }                                               
                    
                    }                                      
                    mThisLine = mThisLine + data[ch][i].ToString() + ",";
                }
                mThisLine = mThisLine.Substring(0, mThisLine.Length - 1);
                mWriter.WriteLine(mThisLine);
                // Only the initial zero row goes uncounted. The flag is false after the first row
                // of any call, so every later row is stamped and counted.
                if (isInitialZeroSample == false)
                {
                    samplesWritten++;
                }
                isInitialZeroSample = false;                    

            }



        }
        public override void EndWrite()
        {
            // Flush pushes the buffered rows to the file before Close releases it. A start method
            // must have opened mWriter first, or this line throws.
            mWriter.Flush();
            mWriter.Close();
        }
    }
}

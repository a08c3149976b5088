/*
 * Converts the channels of an HPF recording into one or more C3D files. Each start method copies
 * every channel's settings into a DF block channel, groups the channels by sample rate into
 * C3DFileInfo objects, reads each group's samples through the HPF manager, and then calls
 * CreateC3DFile to write one file per group. StartWrite keeps each channel's own rate, so channels
 * with different rates end up in separate files. StartWriteUpSample gives every channel the
 * highest rate, then filters and upsamples each one, so on a fresh writer they share a single
 * group. The groups build up in mC3DFileInfoList from step to step, and the outcome goes to the
 * console and the log rather than being returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DF.HPFInterface;
using NationalInstruments.Analysis.Dsp.Filters;
namespace RenveVo
{
    public class C3DFormatWriter : FormatWriterBase
    {        
        long samplesWritten = 0;
        float mFs;
        DF.HPFInterface.HPFFileManager mHpfManager;        
        float[] mFsMultiple;
        /// <summary>
        /// Groups of channels keyed by sample rate. It is created in the constructor, filled by
        /// either start method and read by CreateC3DFile. No shown code clears it, so a second
        /// start call on the same writer adds to the groups already present.
        /// </summary>
        private List<C3DFileInfo> mC3DFileInfoList;
        private string mOutputFilePath;
        /// <summary>
        /// Highest per-channel sample rate seen so far. StartWrite sets it from the first channel
        /// when no group exists yet and raises it for faster channels; StartWriteUpSample only ever
        /// raises it.
        /// </summary>
        private float mMaxFrequency;
        public C3DFormatWriter( string filePath) : base( filePath )
        {
            mC3DFileInfoList = new List<C3DFileInfo>();
            // Kept so that CreateC3DFile can derive every output file name from it.
            mOutputFilePath = filePath;

        }

        public override void StartWrite(DF.HPFInterface.HPFFileManager inputHpfManager)
        {
            Console.WriteLine("C3DFormatWriter StartWrite now");

            samplesWritten = 0;
            
            //set static info about the file
            DF.DFController.Get().EDList = new DF.EventDefinitionList();
            // This reads channel 0, so an input with no channels throws here before any grouping
            // happens.
            DF.DFController.Get().SampleRate = (double)inputHpfManager.ChannelInfo[0].PerChannelSampleRate;


            List<DF.ChannelBase> toSMList = new List<DF.ChannelBase>();
            


            for (int i = 0; i < inputHpfManager.ChannelInfo.Count(); i++)
            {
                //I need a block channel for  the StorageManager
                DF.AnalogInputBlockChannel tmpBlockChannel = new DF.AnalogInputBlockChannel(null);
                tmpBlockChannel.Name = inputHpfManager.ChannelInfo[i].Name;
                tmpBlockChannel.PerChannelSampleRate = (double)inputHpfManager.ChannelInfo[i].PerChannelSampleRate;
                // Overwritten further down by PhysicalChannelNumber, just as PerChannelSampleRate
                // is set again without the cast. The later values are the ones the groups receive.
                tmpBlockChannel.HardwareChannel = i + 1;
                tmpBlockChannel.Unit = inputHpfManager.ChannelInfo[i].Unit;
                tmpBlockChannel.ExternalGain = inputHpfManager.ChannelInfo[i].ExternalGain;
                tmpBlockChannel.ExternalOffset = inputHpfManager.ChannelInfo[i].ExternalOffset;

                tmpBlockChannel.InternalGain = inputHpfManager.ChannelInfo[i].InternalGain;
                tmpBlockChannel.InternalOffset = inputHpfManager.ChannelInfo[i].InternalOffset;

                tmpBlockChannel.RequestedNumberOfSamples = inputHpfManager.ChannelInfo[i].RequestedNumberOfSamples;
                tmpBlockChannel.RequestedPerChannelSampleRate = inputHpfManager.ChannelInfo[i].RequestedPerChannelSampleRate;
                tmpBlockChannel.StartTriggerSource = inputHpfManager.ChannelInfo[i].StartTrigger;
                tmpBlockChannel.StopTriggerSource = inputHpfManager.ChannelInfo[i].StopTrigger;

                tmpBlockChannel.RangeMax = inputHpfManager.ChannelInfo[i].RangeMax;
                tmpBlockChannel.RangeMin = inputHpfManager.ChannelInfo[i].RangeMin;
                tmpBlockChannel.Color = inputHpfManager.ChannelInfo[i].Color;

                tmpBlockChannel.HpfChannelType = inputHpfManager.ChannelInfo[i].ChannelType;
                tmpBlockChannel.StoredDataType = inputHpfManager.ChannelInfo[i].DataType;

                tmpBlockChannel.PerChannelSampleRate = inputHpfManager.ChannelInfo[i].PerChannelSampleRate;
                tmpBlockChannel.HardwareChannel = inputHpfManager.ChannelInfo[i].PhysicalChannelNumber;
                tmpBlockChannel.PerChannelBaseFrequencyDivider = inputHpfManager.ChannelInfo[i].PerChannelBaseFrequencyDivider;

                //wrap our block channel with the Datafoundation channel
                DF.StorageManagerChannel tmp = new DF.StorageManagerChannel(tmpBlockChannel);
                tmp.OriginChannel = tmpBlockChannel;
                tmp.Creator = DF.EChannelCreator.ECC_StorageManagerWrapper;
                toSMList.Add(tmp);

                // Sample count used only if this channel opens a new group: the divider times the
                // manager's last available time, with any fractional part dropped by the Int32
                // cast. For example, divider 2 and 1000.7 give 2001.
                Int32 TotalSampleCount = (Int32)(tmpBlockChannel.PerChannelBaseFrequencyDivider * inputHpfManager.LastAvailableTime);
                
                
                if(mC3DFileInfoList == null)
                {
                    throw new NullReferenceException("fileinfo List is null");
                }

                // When no group exists yet, this channel opens the first group and seeds
                // mMaxFrequency. Channels after it are compared against the rates of the existing
                // groups.
                if(mC3DFileInfoList.Count == 0)
                {
                    C3DFileInfo info = new C3DFileInfo((float)tmpBlockChannel.PerChannelSampleRate, TotalSampleCount);   
                     
                    mMaxFrequency = (float)tmpBlockChannel.PerChannelSampleRate;
                    info.AddChannel(tmpBlockChannel, i);

                    mC3DFileInfoList.Add(info);
                    
                }
                else
                {
                    if (tmpBlockChannel.PerChannelSampleRate > mMaxFrequency)
                    {
                        mMaxFrequency = (float)tmpBlockChannel.PerChannelSampleRate;
                    }
                    bool added = false;
                    // The channel joins any group whose frequency matches. The original index i is
                    // stored with it so its samples can be read back from the HPF file later.
                    foreach (C3DFileInfo info in mC3DFileInfoList)
                    {
                        //if already a file created with the same frequency, add this channel to it, otherwise create a new one
                        if (info.IsSameFrequency((float)tmpBlockChannel.PerChannelSampleRate))
                        {
                            info.AddChannel(tmpBlockChannel, i);
                            added = true;
                        }
                       

                    }
                    // No group matched, so this rate starts its own group, which later becomes its
                    // own file.
                    if(added== false)
                    {
                        C3DFileInfo info = new C3DFileInfo((float)tmpBlockChannel.PerChannelSampleRate, TotalSampleCount);
                        info.AddChannel(tmpBlockChannel, i);
                        mC3DFileInfoList.Add(info);
                    }                    
                }     

               

               
            }
            // Data is read only after every channel is grouped, because each group's final channel
            // count sizes its array. data[k] holds the k-th channel added to that group.
            foreach (C3DFileInfo info in mC3DFileInfoList)
            {              
                float[][] data = new float[info.ChannelNum][];
                {
                    for (int channel = 0; channel < info.ChannelNum; channel++)
                    {
                        
                        // Reads info.Frames samples, starting at sample 0, for the channel's
                        // original index.
                        data[channel]=inputHpfManager.ReadDataMerge(info.ChannelIndexAt(channel), 0, info.Frames);
                    }
                }
                info.AddData(data);                
                
                
            }

         

           
            // A false result is only logged and printed; nothing is thrown for it.
            if(CreateC3DFile()== true)
            {
                Console.WriteLine("C3D Creation Success, Task is Complete ");
                LogFile.LogMsg("C3D Creation Success, Task is Complete");
               
            }
            else
            {
                Console.WriteLine("Error in Builing C3DFile, Task Not Complete");
                LogFile.LogMsg("Error in Builing C3DFile, Task Not Complete");
            }


        }
        

        public override void StartWriteUpSample(DF.HPFInterface.HPFFileManager inputHpfManager)
        {
            Console.WriteLine("C3DFormatWriter StartWrite now");

            samplesWritten = 0;


            //set static info about the file
            DF.DFController.Get().EDList = new DF.EventDefinitionList();
            DF.DFController.Get().SampleRate = (double)inputHpfManager.ChannelInfo[0].PerChannelSampleRate;


            List<DF.ChannelBase> toSMList = new List<DF.ChannelBase>();

            // This first pass only finds the highest rate, so that every filter and channel built
            // below can use it.
            for (int i = 0; i < inputHpfManager.ChannelInfo.Count(); i++)
            {
                //need this for those xdata values


                if(inputHpfManager.ChannelInfo[i].PerChannelSampleRate > mMaxFrequency)
                {
                    mMaxFrequency = (float)inputHpfManager.ChannelInfo[i].PerChannelSampleRate;
                }
            }

            ButterworthLowpassFilter[] filterArray = new ButterworthLowpassFilter[inputHpfManager.ChannelInfo.Count()];
            for (int i = 0; i < inputHpfManager.ChannelInfo.Count(); i++)
            {
                //allows us to get through the nyquist frequency
                filterArray[i] = new ButterworthLowpassFilter(4, mMaxFrequency, mMaxFrequency / 2.2);

                
            }
            Console.WriteLine( "maxFrequency is {0}", mMaxFrequency ) ;

            for (int i = 0; i < inputHpfManager.ChannelInfo.Count(); i++)
            {
                
                //I need a block channel for  the StorageManager
                DF.AnalogInputBlockChannel tmpBlockChannel = new DF.AnalogInputBlockChannel(null);
                tmpBlockChannel.Name = inputHpfManager.ChannelInfo[i].Name;
                tmpBlockChannel.Unit = inputHpfManager.ChannelInfo[i].Unit;
                tmpBlockChannel.ExternalGain = inputHpfManager.ChannelInfo[i].ExternalGain;
                tmpBlockChannel.ExternalOffset = inputHpfManager.ChannelInfo[i].ExternalOffset;

                tmpBlockChannel.InternalGain = inputHpfManager.ChannelInfo[i].InternalGain;
                tmpBlockChannel.InternalOffset = inputHpfManager.ChannelInfo[i].InternalOffset;

                tmpBlockChannel.RequestedNumberOfSamples = inputHpfManager.ChannelInfo[i].RequestedNumberOfSamples;
                tmpBlockChannel.RequestedPerChannelSampleRate = inputHpfManager.ChannelInfo[i].RequestedPerChannelSampleRate;
                tmpBlockChannel.StartTriggerSource = inputHpfManager.ChannelInfo[i].StartTrigger;
                tmpBlockChannel.StopTriggerSource = inputHpfManager.ChannelInfo[i].StopTrigger;

                tmpBlockChannel.RangeMax = inputHpfManager.ChannelInfo[i].RangeMax;
                tmpBlockChannel.RangeMin = inputHpfManager.ChannelInfo[i].RangeMin;
                tmpBlockChannel.Color = inputHpfManager.ChannelInfo[i].Color;

                tmpBlockChannel.HpfChannelType = inputHpfManager.ChannelInfo[i].ChannelType;
                tmpBlockChannel.StoredDataType = inputHpfManager.ChannelInfo[i].DataType;
                tmpBlockChannel.HardwareChannel = inputHpfManager.ChannelInfo[i].PhysicalChannelNumber;
                // Divider 1 and the highest rate on every channel make all rates equal. On a fresh
                // writer the channels therefore fall into one group and one output file, and the
                // group's sample count is just the last available time.
                tmpBlockChannel.PerChannelBaseFrequencyDivider = 1;

                // need Fs to be absolute value
                tmpBlockChannel.PerChannelSampleRate = mMaxFrequency;
                                       
                //wrap our block channel with the Datafoundation channel
                DF.StorageManagerChannel tmp = new DF.StorageManagerChannel(tmpBlockChannel);
                tmp.OriginChannel = tmpBlockChannel;
                tmp.Creator = DF.EChannelCreator.ECC_StorageManagerWrapper;
                toSMList.Add(tmp);                                
                Int32 TotalSampleCount = (Int32)(tmpBlockChannel.PerChannelBaseFrequencyDivider * inputHpfManager.LastAvailableTime);
                

                if (mC3DFileInfoList == null)
                {
                    throw new NullReferenceException("fileinfo List is null");
                }

                if (mC3DFileInfoList.Count == 0)
                {
                    C3DFileInfo info = new C3DFileInfo((float)tmpBlockChannel.PerChannelSampleRate, TotalSampleCount);

                   
                    info.AddChannel(tmpBlockChannel, i);

                    mC3DFileInfoList.Add(info);

                }
                else
                {
                    bool added = false;
                    foreach (C3DFileInfo info in mC3DFileInfoList)
                    {
                        //if already a file created with the same frequency, add this channel to it, otherwise create a new one
                        if (info.IsSameFrequency((float)tmpBlockChannel.PerChannelSampleRate))
                        {
                            info.AddChannel(tmpBlockChannel, i);
                            added = true;
                        }


                    }
                    if (added == false)
                    {
                        C3DFileInfo info = new C3DFileInfo((float)tmpBlockChannel.PerChannelSampleRate, TotalSampleCount);
                        info.AddChannel(tmpBlockChannel, i);
                        mC3DFileInfoList.Add(info);
                    }
                }
            }

            foreach (C3DFileInfo info in mC3DFileInfoList)
            {
                float[][] data = new float[info.ChannelNum][];
                {
                    
                    
                    for (int channel = 0; channel < info.ChannelNum; channel++)
                    {
                       
                        // Index in the HPF file. It is used to read the channel and also to pick
                        // its original rate and its filter.
                        int realChannel = info.ChannelIndexAt(channel);

                        data[channel] = inputHpfManager.ReadDataMerge(realChannel, 0, info.Frames);

                        //technically only emg is upsampled
                        //0.0135 denotes the time in seconds between when trigno 2 emg sensors report data
                    
                        data[channel] = DF.Trigno.WS.UpsampleEMG((float)(inputHpfManager.ChannelInfo[realChannel].PerChannelSampleRate*0.0135f), data[channel].ToList(), filterArray[realChannel]).ToArray();                            
                            
                        
                        

                    }
                }
                info.AddData(data);
            }

          

           
           



               

         

           
            if(CreateC3DFile()== true)
            {
                Console.WriteLine("C3D Creation Success, Task is Complete ");
                LogFile.LogMsg("C3D Creation Success, Task is Complete");
               
            }
            else
            {
                Console.WriteLine("Error in Builing C3DFile, Task Not Complete");
                LogFile.LogMsg("Error in Builing C3DFile, Task Not Complete");
            }

        }

        /// <summary>
        /// Writes one C3D file per group. It returns false only when the group list or the output
        /// path is null, and returns true once the loop finishes.
        /// </summary>
        private bool CreateC3DFile()
        {
            if (mC3DFileInfoList == null)
                return false;
            if (mOutputFilePath == null)
                return false;
            
            
            foreach (C3DFileInfo info in mC3DFileInfoList)
            {
                String strFreq = Convert.ToString(info.Frequency);
                // Dots in the rate become underscores so the file name keeps a single extension;
                // for example, 148.5 becomes 148_5.
                strFreq = strFreq.Replace(".", "_");
                 String  strCHFilePath ;

                // With one group, the name is the output path with its last four characters
                // replaced by .c3d, so run1.abc becomes run1.c3d. With several groups the rate is
                // added, giving run1_148_5Hz.c3d. A path shorter than four characters makes
                // Substring throw.
                if (mC3DFileInfoList.Count == 1)
                {
                     strCHFilePath= mOutputFilePath.Substring(0, mOutputFilePath.Length - 4) + ".c3d";
                }
                else
                {

                    strCHFilePath = mOutputFilePath.Substring(0, mOutputFilePath.Length - 4) + "_" + strFreq + "Hz.c3d";
                }
                C3DFile c3d = new C3DFile();
               
                c3d.CreateByC3DFileInfo(strCHFilePath, info);
            }


            return true;
        }
        

    }
}

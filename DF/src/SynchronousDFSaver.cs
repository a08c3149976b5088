/*
 * Saves a time range of one or more channels to an HPF file and blocks until the write is done.
 * For each channel it reads the samples with SynchronousDataGetter and the events with
 * SynchronousEventGetter. It then wraps each channel as an output storage channel and hands all
 * the data to the HPF file manager as a single buffer. Finally it polls until the write queue is
 * empty, and only then writes the index and closes the file.
 */
using System;
using System.Collections.Generic;
using Utilities;
using System.Windows.Forms;
using System.Threading;
using Base;

namespace DF
{
    /// <summary>
    /// Takes its channels from ChannelList; these constructors never set the inherited Channel
    /// property.
    /// </summary>
    public class SynchronousDFSaver : SynchronousDFOperation
    {
        private string mSaveLocation;
        private List<ChannelBase> mChanList;

        public SynchronousDFSaver() : base()
        {
        }

        public SynchronousDFSaver(ChannelBase inChan, SampleTime inT1, SampleTime inT2, string inSaveLocation)
        {
            ChannelList = new List<ChannelBase>();
            ChannelList.Add(inChan);
            StartTime = inT1;
            EndTime = inT2;
            SaveLocation = inSaveLocation;
        }

        public SynchronousDFSaver(List<ChannelBase> inChanList, SampleTime inT1, SampleTime inT2, string inSaveLocation)
        {
            ChannelList = inChanList;
            StartTime = inT1;
            EndTime = inT2;
            SaveLocation = inSaveLocation;
        }

        public string SaveLocation
        {
            get { return mSaveLocation; }
            set { mSaveLocation = value; }
        }

        public List<ChannelBase> ChannelList
        {
            get { return mChanList; }
            set { mChanList = value; }
        }

        public void SaveData()
        {
            // Slot i of both arrays belongs to ChannelList[i], and each getter call blocks until
            // it has walked its whole range.
            float[][] mData = new float[ChannelList.Count][];
            EventOccuranceList[] mEvents = new EventOccuranceList[ChannelList.Count];

            for (int i = 0; i < ChannelList.Count; i++)
            {
                SynchronousDataGetter dataGetter = new SynchronousDataGetter(ChannelList[i], StartTime, EndTime);
                mData[i] = dataGetter.RetrieveData();
                SynchronousEventGetter eventGetter = new SynchronousEventGetter(ChannelList[i], StartTime, EndTime);
                mEvents[i] = eventGetter.RetrieveRawEvents();
            }

            HPFInterface.HPFFileManager theHPFWriter = new HPFInterface.HPFFileManager(DFController.Get().DFStorageManagerBlock, EMMFileType.eHpf);
            theHPFWriter.DSN = SaveLocation;
            List<ChannelBase> theChannelsForWriting = new List<ChannelBase>();
            for (int i = 0; i < ChannelList.Count; i++)
            {
                StorageManagerChannel theWriteChannel = new StorageManagerChannel(ChannelList[i]);
                theWriteChannel.Creator = EChannelCreator.eOutput;
                theChannelsForWriting.Add(theWriteChannel);
            }
            theHPFWriter.PrepareBufferingForSave(theChannelsForWriting);
            theHPFWriter.OpenFileForReadWrite(DateTime.Now, new DBTestRun(), new DBSetRun(), new DBRepRun(),"");

            // Every channel is written from offset 0, and the length is taken from the first
            // channel. Every data array is EndTime - StartTime long, so the range 1000 to 3000
            // gives 2000 samples for each channel.
            theHPFWriter.HandleBufferDone(mData, mEvents, 0, mData[0].Length);
            // Flushes and sleeps 1 ms on each pass until the queue is drained, so the index is
            // written only after all queued data has gone out.
            while (theHPFWriter.WriteDataQueue.Count > 0)
            {
                theHPFWriter.FlushWdc(false);
                Thread.Sleep(1);
            }
            theHPFWriter.WriteIndexAndCloseFile();
            theHPFWriter.CloseFile();
        }
    }
}

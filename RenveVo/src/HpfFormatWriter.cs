/*
 * Builds a list of storage channels from the source given to a Start method: name and rate arrays,
 * two open HPF files, a JSON-lite reader or an .shpf reader. It then opens a new HPF file for that
 * list. Each write call passes a chunk and its sample count to the file manager and moves a
 * running sample offset forward, and EndWrite flushes and closes. The order is one Start call, any
 * number of writes, then EndWrite; a write before Start finds the manager null. Every channel's
 * base-frequency divider is its rate divided by the fastest rate among all channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using DF;
using DF.HPFInterface;

namespace RenveVo
{
    /// <summary>
    /// Writes an HPF file through the data-flow engine's file manager, the way a recording is
    /// stored: each input channel becomes a storage channel, buffers go in through the file
    /// manager's data-logger path, and EndWrite writes the index and closes the file.
    /// Channels slower than the fastest one store their samples at the start of the common time
    /// axis, as recordings do.
    /// </summary>
    public class HpfFormatWriter : FormatWriterBase
    {
        /// <summary>
        /// Created in Open and used by Append and EndWrite.
        /// </summary>
        private HPFFileManager mHpfManager;
        /// <summary>
        /// Storage wrapper channels in input order; a channel's position in the list is its default
        /// hardware channel number.
        /// </summary>
        private List<ChannelBase> mChannels;
        /// <summary>
        /// One empty event list per channel, passed with every buffer because no events are
        /// written.
        /// </summary>
        private EventOccuranceList[] mNoEvents;
        /// <summary>
        /// Sample offset of the next buffer, reset to 0 by Open and advanced by Append.
        /// </summary>
        private long mSamplesWritten;

        public HpfFormatWriter(string filePath) : base(filePath)
        {
        }

        public override void StartWrite(string[] channels, float Fs, int totalSamples)
        {
            // Every channel gets the same rate, so every divider is 1.
            StartWriteAllSampleRates(channels, Enumerable.Repeat(Fs, channels.Length).ToArray(), totalSamples);
        }

        /// <summary>
        /// Fs must have at least as many entries as channels. The fastest rate is the divisor for
        /// every channel's divider.
        /// </summary>
        public override void StartWriteAllSampleRates(string[] channels, float[] Fs, int totalSamples)
        {
            BeginChannels();
            for (int i = 0; i < channels.Length; i++)
                AddChannel(channels[i], "", Fs[i], Fs.Max());
            Open();
        }

        public override void StartWrite(HPFFileManager inputHpfManager1, HPFFileManager inputHpfManager2)
        {
            BeginChannels();
            // The fastest rate is taken over both files together, so dividers are comparable
            // across the merged channels. If both files have no channels, Max throws.
            double maxRate = inputHpfManager1.ChannelInfo.Concat(inputHpfManager2.ChannelInfo).Max(ci => ci.PerChannelSampleRate);
            foreach (ChannelInformation ci in inputHpfManager1.ChannelInfo.Concat(inputHpfManager2.ChannelInfo))
            {
                // The source channel's calibration, range, colour and trigger settings are copied
                // so the merged file keeps them.
                AnalogInputBlockChannel abc = AddChannel(ci.Name, ci.Unit, ci.PerChannelSampleRate, maxRate);
                abc.Color = ci.Color;
                abc.RangeMin = ci.RangeMin;
                abc.RangeMax = ci.RangeMax;
                abc.InternalGain = ci.InternalGain;
                abc.InternalOffset = ci.InternalOffset;
                abc.ExternalGain = ci.ExternalGain;
                abc.ExternalOffset = ci.ExternalOffset;
                abc.RequestedPerChannelSampleRate = ci.RequestedPerChannelSampleRate;
                abc.StartTriggerSource = ci.StartTrigger;
                abc.StopTriggerSource = ci.StopTrigger;
                abc.RequestedNumberOfSamples = ci.RequestedNumberOfSamples;
            }
            Open();
        }

        public override void StartWriteJsonLite(JsonLiteReader jlr)
        {
            BeginChannels();
            // A reader with no channels makes Max throw before any channel is added.
            double maxRate = Enumerable.Range(0, jlr.ChannelCount).Max(i => jlr.GetSampleRate(i));
            for (int i = 0; i < jlr.ChannelCount; i++)
                AddChannel(jlr.GetChannelName(i), jlr.GetChannelUnit(i), jlr.GetSampleRate(i), maxRate);
            Open();
        }

        public override void StartWriteShpf(ShpfReader sfr)
        {
            BeginChannels();
            // After this call the reader is positioned for ReadDataFrame.
            List<ShpfChannelParameter> parameters = sfr.ReadParameterList();
            double maxRate = parameters.Max(p => p.PerChannelSampleRate);
            foreach (ShpfChannelParameter p in parameters)
            {
                AnalogInputBlockChannel abc = AddChannel(p.Name, p.Unit, p.PerChannelSampleRate, maxRate);
                abc.RangeMin = p.RangeMin;
                abc.RangeMax = p.RangeMax;
                abc.InternalGain = p.InternalGain;
                abc.InternalOffset = p.InternalOffset;
                abc.ExternalGain = p.ExternalGain;
                abc.ExternalOffset = p.ExternalOffset;
                abc.RequestedPerChannelSampleRate = p.RequestedPerChannelSampleRate;
                // The file's own hardware channel number replaces the list position that
                // AddChannel set.
                abc.HardwareChannel = p.HardwareChannel;
                abc.StartTriggerSource = p.StartTrigger;
                abc.StopTriggerSource = p.StopTrigger;
                abc.RequestedNumberOfSamples = p.RequestedNumberOfSamples;
            }
            Open();
        }

        public override void WriteBuffer(float[][] data)
        {
            // All channels are taken to be as long as the first. The other write paths count by
            // the longest array, so chunks of 1000 and 250 samples count as 1000.
            Append(data, data[0].Length);
        }

        public override void WriteBufferAllSampleRates(float[][] data, int index)
        {
            // The offset comes from mSamplesWritten, not from index.
            Append(data, data.Max(d => d.Length));
        }

        public override void WriteBufferMerge(float[][] data)
        {
            Append(data, data.Max(d => d.Length));
        }

        public override void WriteBufferJsonLite(float[][] data, int size)
        {
            // The caller supplies the sample count instead of having it taken from the arrays.
            Append(data, size);
        }

        public override void EndWrite()
        {
            // Writes what the background writer has not yet written, then the last buffer and the
            // index.
            mHpfManager.WriteDataChunks();
            mHpfManager.WriteIndexAndCloseFile();
            mHpfManager.CloseFile();
        }

        private void BeginChannels()
        {
            mChannels = new List<ChannelBase>();
            // The controller's process-wide event definition list is replaced with an empty one
            // before the channels are built.
            DFController.Get().EDList = new EventDefinitionList();
        }

        private AnalogInputBlockChannel AddChannel(string name, string unit, double rate, double maxRate)
        {
            // The channel is built with a null argument and configured only through its
            // properties.
            AnalogInputBlockChannel abc = new AnalogInputBlockChannel(null);
            abc.Name = name;
            abc.Unit = unit;
            abc.HardwareChannel = mChannels.Count;
            abc.PerChannelSampleRate = rate;
            abc.RequestedPerChannelSampleRate = rate;
            // The fastest channel gets 1 and slower ones a fraction; 500 Hz beside 2000 Hz gives
            // 0.25.
            abc.PerChannelBaseFrequencyDivider = rate / maxRate;
            abc.HpfChannelType = HpfChannelType.randomDataChannel;
            abc.StoredDataType = ChannelDataType.Float;
            abc.StartTriggerSource = "";
            abc.StopTriggerSource = "";

            // The file manager stores the storage channel's name up to its "->".
            StorageManagerChannel smc = new StorageManagerChannel(abc);
            // A channel named "EMG 1" becomes "EMG 1->HPF" here and is stored as "EMG 1".
            smc.Name = name + "->HPF";
            smc.OriginChannel = abc;
            smc.Creator = EChannelCreator.ECC_StorageManagerWrapper;
            mChannels.Add(smc);
            return abc;
        }

        private void Open()
        {
            mHpfManager = new HPFFileManager(new DFStorageManager(), EMMFileType.eHpf);
            // The manager gets an absolute path even when a relative path was passed in.
            mHpfManager.DSN = System.IO.Path.GetFullPath(mFilePath);
            // Buffering is prepared from mChannels, so every channel must be added before Open
            // runs.
            mHpfManager.PrepareBufferingForSaveMerge(mChannels);
            // The run records are new, empty objects, and the file is stamped with the current
            // time.
            mHpfManager.OpenFileForReadWrite_FileUtil_ONLY(DateTime.Now, new DBTestRun(), new DBSetRun(), new DBRepRun(), "");
            mNoEvents = new EventOccuranceList[mChannels.Count];
            for (int i = 0; i < mNoEvents.Length; i++)
                mNoEvents[i] = new EventOccuranceList();
            mSamplesWritten = 0;
        }

        private void Append(float[][] data, int samples)
        {
            // A chunk of only empty arrays, such as past the end of both merged files, writes
            // nothing and leaves the offset unchanged.
            if (samples <= 0)
                return;
            // The offset tells the manager where this buffer starts on the time axis, and it then
            // grows by the buffer's sample count.
            mHpfManager.HandleDataLoggerDataDone(data, mNoEvents, mSamplesWritten, samples);
            mSamplesWritten += samples;
        }
    }
}

using System;
using NationalInstruments.DAQmx;
using Utilities;

namespace DF
{
    // The read completion half of DaqMxAInSS.
    public partial class DaqMxAInSS
    {
        /// <summary>
        /// Ends the read started by the read thread, hands each channel's samples on as a buffer,
        /// advances the subsystem time and wakes the read thread for the next read.
        /// </summary>
        void ReadCallBack(IAsyncResult ar)
        {
            try
            {
                double[,] data = mReader.EndReadMultiSample(ar);
                if (mReadThreadExiting)
                    return;

                int chanCount = data.GetLength(0);
                int sampleCount = data.GetLength(1);
                if (sampleCount > 0)
                {
                    DFController.Get().WaitingForTrigger = false;

                    float[][] fdata = new float[chanCount][];
                    for (int j = 0; j < chanCount; j++)
                    {
                        fdata[j] = new float[sampleCount];
                        for (int i = 0; i < sampleCount; i++)
                            fdata[j][i] = (float)data[j, i];
                    }
                    HandleInputBufferDone(fdata);

                    CurrentTime += new SampleTime(sampleCount * (DFController.Get().SampleRate / PerChannelSampleRate));
                    DFController.Get().RaiseTimeAdvancedRunning(this, CurrentTime);
                    if (CurrentTime > DFController.Get().LastAvailableTime)
                        DFController.Get().StopDF();
                }
            }
            catch (DaqException e)
            {
                System.Diagnostics.Trace.WriteLine("DAQmx read failed: " + e.Message);
            }
            finally
            {
                mReadThreadSignal.Set();
            }
        }
    }
}

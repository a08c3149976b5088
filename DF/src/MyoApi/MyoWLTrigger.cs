/*
 * Sends start and stop trigger pulses to a remote unit by switching three digital output lines on
 * a DAQmx device. The constructor looks through the local devices for one whose ID is "GPIO" and
 * whose product number is 0x718A. If it finds one, it resets that device and drives every DO line
 * low once through a temporary task. It then builds the lasting three-line task and writer. Both
 * pulse methods do nothing when no matching device was found.
 */
using Base;
using DF;
using NationalInstruments;
using NationalInstruments.DAQmx;

namespace MyoApi {
    public class MyoWLTrigger {

        private bool mTriggerOutEnabled;
        //DAQmx channel we'll use to send the start signal out (to the remote unit)
        private Task mTask;
        private DigitalMultiChannelWriter mDOWriter;

        public MyoWLTrigger() {
            //find the device (for those with multiple DAQmx devices, they will be numbered somehow.
            string[] deviceNames = DaqSystem.Local.Devices;

            Device mDevice = null;
            foreach (string dev in deviceNames) {
                mDevice = DaqSystem.Local.LoadDevice(dev);
                if (mDevice.DeviceID == "GPIO" && mDevice.ProductNumber == 0x718A) {
                    break;
                } else {
                    // Clearing the reference on each mismatch keeps mDevice null when the loop
                    // ends without a match, which turns trigger output off.
                    mDevice = null;
                    continue;
                }
            }
            if (mDevice != null) {
                //the device exists in the system
                mDevice.Reset();
                Task dTask = new Task();
                foreach (string DOLine in mDevice.DOLines) {
                    dTask.DOChannels.CreateChannel(DOLine, "", ChannelLineGrouping.OneChannelPerLine);
                }
                dTask.Control(TaskAction.Verify);
                dTask.Control(TaskAction.Commit);
                DigitalMultiChannelWriter dWriter = new DigitalMultiChannelWriter(dTask.Stream);
                // A new bool array is all false, so this single write drives every DO line of the
                // device low.
                bool[] doData = new bool[mDevice.DOLines.Length];
                dWriter.WriteSingleSampleSingleLine(true, doData);
                dTask.Dispose();
            }
            mTriggerOutEnabled = (mDevice != null);
            if (mTriggerOutEnabled) {
                SetupTrigger();
            }
        }

        private void SetupTrigger() {
            //Trigger out: dio port0/line0: start, dio port0/line1: stop, dio port0/line2: generic
            mTask = new Task("MyoTriggerOut");

            // The order of channel creation sets the array index in each write: index 0 is line0,
            // 1 is line1 and 2 is line2.
            mTask.DOChannels.CreateChannel("GPIO/port0/line0", "STO", ChannelLineGrouping.OneChannelPerLine);
            mTask.DOChannels.CreateChannel("GPIO/port0/line1", "SPO", ChannelLineGrouping.OneChannelPerLine);
            mTask.DOChannels.CreateChannel("GPIO/port0/line2", "ACQ", ChannelLineGrouping.OneChannelPerLine);

            mDOWriter = new DigitalMultiChannelWriter(mTask.Stream);
        }

        public void ReleaseTrigger() {
            if (mTask != null) {
                mTask.Dispose();
            }
        }

        public void OutputStartTriggerPulse() {
            if (!mTriggerOutEnabled) {
                return;
            }
            // Clears all lines, raises line0 and line2 together, then drops line0 so that only
            // line2 stays high.
            bool[] doData;
            doData = new bool[] { false, false, false };
            mDOWriter.WriteSingleSampleSingleLine(true, doData);
            doData = new bool[] { true, false, true };
            mDOWriter.WriteSingleSampleSingleLine(true, doData);
            doData = new bool[] { false, false, true };
            mDOWriter.WriteSingleSampleSingleLine(true, doData);
        }

        public void OutputStopTriggerPulse() {
            if (!mTriggerOutEnabled) {
                return;
            }
            // Starts from the state a start pulse leaves (line2 high), raises line1 while dropping
            // line2, then drives all three lines low.
            bool[] doData;
            doData = new bool[] { false, false, true };
            mDOWriter.WriteSingleSampleSingleLine(true, doData);
            doData = new bool[] { false, true, false };
            mDOWriter.WriteSingleSampleSingleLine(true, doData);
            doData = new bool[] { false, false, false };
            mDOWriter.WriteSingleSampleSingleLine(true, doData);
        }
    }
}

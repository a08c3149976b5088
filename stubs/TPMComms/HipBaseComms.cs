// Stands in for TPMComms.HipBaseComms (the TPM's USB HID link) over the stand-in device TpmDevice:
// reports written here reach the device, and the reports the device sends wait in an input queue
// until read. No Windows device notifications arrive here, so the notification calls only keep
// their form.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace TPMComms
{
    public class HipBaseComms
    {
        private readonly TpmDevice mDevice = TpmDevice.Instance;
        private bool mOpen;
        private Form mNotificationForm;

        public object SyncRoot = new object();

        /// <summary>The HID serial string of the unit: the hex after index 6 is its radio address.</summary>
        public string SerialNumber
        {
            get { return mDevice.HidSerialNumber; }
        }

        public bool FindHidDevice()
        {
            if (!mDevice.Present)
                return false;
            mDevice.Attach(this);
            mOpen = true;
            return true;
        }

        public void CloseHidDevice()
        {
            mOpen = false;
            mDevice.Detach(this);
        }

        public void SetInputReportBufferSize()
        {
        }

        public bool SendReport(byte[] report)
        {
            if (!mOpen)
                return false;
            return mDevice.Receive(report);
        }

        /// <summary>
        /// Waits up to timeoutMs for input reports and returns all that have arrived.
        /// </summary>
        public bool ReceiveReportAsync(int timeoutMs, out List<byte[]> reports)
        {
            reports = new List<byte[]>();
            if (!mOpen)
            {
                Thread.Sleep(timeoutMs);
                return false;
            }
            return mDevice.Read(timeoutMs, reports);
        }

        public void RegisterForDeviceChangedNotification(Form form)
        {
            mNotificationForm = form;
        }

        public void UnregisterForDeviceNotifications()
        {
            mNotificationForm = null;
        }

        /// <summary>
        /// A removal message leaves connected false once the unit is gone.
        /// </summary>
        public void OnDeviceChange(Message m, ref bool connected)
        {
            if ((int)m.WParam == USBNative.DBT_DEVICEREMOVECOMPLETE && !mDevice.Present)
                connected = false;
        }
    }
}

using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Base;
using TPMComms;
using Xunit;

namespace TPMSupport.Tests
{
    /// <summary>
    /// The TPM connected on the stand-in (stubs/TPMComms) as the acquisition program connects it: its main
    /// window runs a message loop (Sysout.MF), then TPM.Init takes the TPM out of its menu, reads its flash
    /// and starts monitor mode. The stand-in's volume is a fresh folder.
    /// </summary>
    public sealed class ConnectedTpm : IDisposable
    {
        public readonly TPM Tpm = new TPM();
        private Form mMainForm;

        public ConnectedTpm()
        {
            MassStorageDevices.VolumePath = Path.Combine(Path.GetTempPath(), "TPMVolume-" + Guid.NewGuid().ToString("N"));

            // The TPM's sensor cache and settings go to the acquisition program's folder, which that program
            // makes: three levels above this program's data folder.
            string appData = Application.UserAppDataPath;
            for (int i = 0; i < 3; i++)
                appData = appData.Substring(0, appData.LastIndexOf(Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.Combine(appData, "EW4App", "EW4App", "4.0.0.0"));

            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() => {
                mMainForm = new Form();
                IntPtr handle = mMainForm.Handle;
                Sysout.MF = mMainForm;
                ready.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();

            Tpm.DiasbleStatWin = true;
            Assert.True(Tpm.Init(true, true));
            // Monitor mode brings each sensor's info: the IMU in slot 3 is known once its type is.
            Wait(() => Tpm.GetSensorType(2) == 11);
        }

        public static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }

        public void Dispose()
        {
            Tpm.StopMonitorMode();
            Tpm.Disconnect(false);
            mMainForm.Invoke(new MethodInvoker(Application.ExitThread));
            Directory.Delete(MassStorageDevices.VolumePath, true);
        }
    }
}

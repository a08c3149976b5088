// Example program of TPMSupport: creates the TPM on the TPM stand-in (stubs/TPMComms) as the acquisition
// program does (its main window is Sysout.MF, TPM.Init connects and reads the sensors), then opens the
// TPM status window with the sensor tiles, pairing and power, as a click on the tray icon does.
// Usage: TPMSupportExample.exe [folder of the stand-in's mass-storage volume]
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Base;
using TPMSupport;

// The TPM keeps its settings and sensor cache in the acquisition program's data folder (EW4App/EW4App/4.0.0.0).
[assembly: AssemblyCompany("EW4App")]
[assembly: AssemblyProduct("EW4App")]
[assembly: AssemblyVersion("4.0.0.0")]

namespace TPMSupportExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                TPMComms.MassStorageDevices.VolumePath = args[0];

            Application.EnableVisualStyles();
            Form main = new Form();
            main.Text = "TPM example";
            main.ClientSize = new Size(320, 80);
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = "Connecting to the Trigno Personal Monitor...";
            main.Controls.Add(label);
            Sysout.MF = main;

            TPM tpm = new TPM();
            main.Shown += (sender, e) => {
                if (!tpm.Init(false, true))
                    label.Text = "No Trigno Personal Monitor found.";
            };

            // Init finishes on its own threads and then starts monitor mode on this one.
            Timer waitForInit = new Timer();
            waitForInit.Interval = 250;
            waitForInit.Tick += (sender, e) => {
                if (tpm.InMonitorMode()) {
                    waitForInit.Stop();
                    label.Text = "Trigno Personal Monitor connected.";
                    tpm.IconClickDisplayStatusWindows();
                }
            };
            waitForInit.Start();

            main.FormClosing += (sender, e) => {
                if (tpm.IsConnected()) {
                    tpm.StopMonitorMode();
                    tpm.CloseStatusWindow();
                    tpm.Disconnect(true);
                }
            };
            Application.Run(main);
        }
    }
}

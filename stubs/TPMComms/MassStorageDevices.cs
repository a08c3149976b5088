// Stands in for the host side of the TPM's USB mass-storage volume (on Windows: the PnP/WMI drive list
// and the volume lock): the volume is a folder, VolumePath (default: TPMVolume in the temp folder). A new
// folder is laid out as the unit keeps its storage and holds one wireless protocol and one datalogger file
// recorded with it (Data/Walk_1_1_20240315093000.dat: a header {0xFF, length, set, rep, 0, 0, 0,
// protocol path} followed by the 64-byte sensor-data reports of 40 frames of the known signal).
using System;
using System.IO;

namespace TPMComms
{
    public static class MassStorageDevices
    {
        public static string VolumePath = Path.Combine(Path.GetTempPath(), "TPMVolume");

        /// <summary>
        /// Fills the first entries with the drives present: the unit's drive, its USB PnP ID and its volume.
        /// </summary>
        public static void Find(string[] deviceIDs, string[] pnpDeviceIDs, string[] volumeNames)
        {
            if (!TpmDevice.Instance.Present)
                return;
            if (!Directory.Exists(VolumePath))
                Create(VolumePath);
            deviceIDs[0] = @"USBSTOR\DISK&VEN_TPM&PROD_DATALOGGER&REV_0100\" + TpmDevice.Instance.HidSerialNumber + "&0";
            pnpDeviceIDs[0] = @"USB\VID_24B2&PID_0001\" + TpmDevice.Instance.HidSerialNumber;
            volumeNames[0] = VolumePath;
        }

        /// <summary>A folder needs no lock; only a volume that is there can be locked.</summary>
        public static bool Lock(string volumeName)
        {
            return Directory.Exists(volumeName);
        }

        public static void Unlock(string volumeName)
        {
        }

        private static void Create(string root)
        {
            Directory.CreateDirectory(Path.Combine(root, "Protocols", "Tethered"));
            Directory.CreateDirectory(Path.Combine(root, "Sounds"));
            string wireless = Path.Combine(root, "Protocols", "Wireless");
            Directory.CreateDirectory(wireless);
            File.WriteAllText(Path.Combine(wireless, "Walk.prot"), "Walk: sensors 1-3, 40 frames, internal ACC on\n");
            string data = Path.Combine(root, "Data");
            Directory.CreateDirectory(data);
            File.WriteAllBytes(Path.Combine(data, "Walk_1_1_20240315093000.dat"),
                TpmDevice.Instance.RecordedFile("Protocols/Wireless/Walk.prot", 1, 1, 40));
        }

        internal static void Format()
        {
            string data = Path.Combine(VolumePath, "Data");
            if (Directory.Exists(data))
                foreach (string file in Directory.GetFiles(data))
                    File.Delete(file);
        }

        internal static void WriteErrorLog(DateTime now)
        {
            if (Directory.Exists(VolumePath))
                File.WriteAllText(Path.Combine(VolumePath, "ErrorLog.txt"), now.ToString("s") + " no errors logged\n");
        }
    }
}

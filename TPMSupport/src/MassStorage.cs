using System.IO;
using TPMComms;

namespace TPMSupport
{
    /// <summary>
    /// The TPM's datalogger volume on the USB mass-storage side: finds the drives present and locks
    /// the TPM's volume so that only this program reaches it while the TPM is connected.
    /// </summary>
    public static class MassStorage
    {
        public static void FindMassStorageDevices(ref string[] deviceIDs, ref string[] pnpDeviceIDs, ref string[] volumeNames)
        {
            MassStorageDevices.Find(deviceIDs, pnpDeviceIDs, volumeNames);
        }

        /// <summary>
        /// Locates the datalogger directories on the volume and locks it. A directory that is not
        /// found stays unset, so TpmMassStorage asks the user for it when it is needed.
        /// </summary>
        public static TpmMassStorage LockVolume(string volumeName)
        {
            if (!Directory.Exists(volumeName))
                return null;

            TpmMassStorage volume = new TpmMassStorage();
            volume.DriveLetter = volumeName;
            volume.DataDirectory = Find(volumeName, "Data");
            volume.ProtocolWirelessDirectory = Find(volumeName, Path.Combine("Protocols", "Wireless"));
            volume.ProtocolTetheredDirectory = Find(volumeName, Path.Combine("Protocols", "Tethered"));
            volume.SoundDirectory = Find(volumeName, "Sounds");
            volume.Lock();
            return volume;
        }

        public static bool LockVolume(TpmMassStorage volume)
        {
            return MassStorageDevices.Lock(volume.DriveLetter);
        }

        public static void UnlockVolume(TpmMassStorage volume)
        {
            MassStorageDevices.Unlock(volume.DriveLetter);
        }

        private static DirectoryInfo Find(string volumeName, string path)
        {
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(volumeName, path));
            return directory.Exists ? directory : null;
        }
    }
}

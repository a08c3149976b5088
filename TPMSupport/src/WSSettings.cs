using System;

namespace TPMSupport
{
    /// <summary>
    /// TPM settings kept in TPMSettings.xml by WSSettingsManager.
    /// </summary>
    public class WSSettings
    {
        /// <summary>
        /// The six RF frequency sets the TPM offers, four channels each.
        /// </summary>
        public static byte[,] FREQ_SETS = new byte[6, 4]
        {
            { 1, 9, 17, 25 },
            { 3, 11, 19, 27 },
            { 5, 13, 21, 29 },
            { 2, 10, 18, 26 },
            { 4, 12, 20, 28 },
            { 6, 14, 22, 30 }
        };

        /// <summary>
        /// Row of FREQ_SETS in use; -1 until it is matched against the TPM's default set.
        /// </summary>
        public int CurrentFrequencySet = -1;
        public Boolean CustomFrequencySet;
        public byte[] CustomFreqs = new byte[4];
        public Boolean DGMSimulatedData;
        public Boolean DGMRfTestMode;
        public Boolean AudibleWarnings = true;
        /// <summary>
        /// 0 sends the TPM back to its own menu on disconnect; otherwise it is powered down.
        /// </summary>
        public int PowerDownMode;
        public byte[] FirmwareVersion;
        public byte[] SerialAddress;
    }
}

/*
 * Loads the TPM settings from an XML file in the user's application data, pushes the frequency and
 * gathering options to the TPM, and writes the settings back. The static tpm must be set before
 * the first call to Get. The constructor queries it for the default frequency set, and
 * SaveSettings reads its firmware version and serial.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace TPMSupport
{
    public class WSSettingsManager
    {
        public WSSettings Settings;
        public static TPM tpm;
        private byte status;

        ///////////////////////
        // Singleton implementation:
        ///////////////////////

        class Nested
        {
            /// <summary>
            /// An explicit static constructor delays building the instance until Get first touches
            /// Nested.
            /// </summary>
            static Nested()
            {
            }
            internal static readonly WSSettingsManager instance = new WSSettingsManager();
        }

        /// <summary>
        /// Returns the one shared instance; calling the public constructor instead builds a
        /// separate object that loads and saves the same file.
        /// </summary>
        public static WSSettingsManager Get()
        {
            return Nested.instance;
        }

        public WSSettingsManager()
        {
            string path = GetSettingsBasePath();
            path += "TPMSettings.xml";

            byte[] fs;
            try
            {
                using (StreamReader reader = new StreamReader(new FileStream(path.ToString(), FileMode.Open, FileAccess.Read)))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(WSSettings));
                    Settings = (WSSettings)xmlSerializer.Deserialize(reader);
                }
            }
            catch
            {
                Settings = new WSSettings();
            }

            Settings.DGMSimulatedData = false;
            fs = tpm.GetDefaultFrequencySet();
            // Searches the six rows of FREQ_SETS for the device's default set, and a match
            // overrides the stored choice. If nothing matches, the stored index is kept, except
            // that -1 becomes 0.
            for (int s = 0; s < 6; ++s)
            {
                if (WSSettings.FREQ_SETS[s,0] == fs[0] && WSSettings.FREQ_SETS[s,1] == fs[1] &&
                    WSSettings.FREQ_SETS[s,2] == fs[2] && WSSettings.FREQ_SETS[s,3] == fs[3])
                {
                    Settings.CurrentFrequencySet = s;
                    break;
                }
            }
            if (Settings.CurrentFrequencySet == -1)
                Settings.CurrentFrequencySet = 0;

            // Saves straight away, so the file holds the device's current values after the first
            // load.
            SaveSettings(true);

            Base.ErrorConditionWarning.SetAudibleWarnings(Settings.AudibleWarnings);
        }

        /////////////////////////////////////////////////////
        // get the base path to the settings file
        /////////////////////////////////////////////////////
        private static string GetSettingsBasePath()
        {
            string basePath = Application.UserAppDataPath;
            if (basePath.Contains("EW4App"))
            {
                return basePath + Path.DirectorySeparatorChar;
            }

            int lastSep = basePath.LastIndexOf(Path.DirectorySeparatorChar);
            String s = basePath.Substring(0, lastSep);
            lastSep = s.LastIndexOf(Path.DirectorySeparatorChar);
            s = s.Substring(0, lastSep);
            lastSep = s.LastIndexOf(Path.DirectorySeparatorChar);
            s = s.Substring(0, lastSep);
            basePath = s + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "4.0.0.0";

            return basePath + Path.DirectorySeparatorChar;
        }

        /////////////////////////////////////////////////////
        // saving settings file
        /////////////////////////////////////////////////////
        public void SaveSettings(Boolean persist)
        {
            // The device is updated even when persist is false; only the file write depends on
            // that flag.
            tpm.SetGatheringOptions(Settings.DGMSimulatedData, false, Settings.DGMRfTestMode, false);
            byte[] freqs = new byte[4];
            // CustomFreqs must hold at least four entries whenever CustomFrequencySet is true.
            if (Settings.CustomFrequencySet == false)
            {
                for (int f = 0; f < 4; ++f)
                {
                    freqs[f] = WSSettings.FREQ_SETS[Settings.CurrentFrequencySet, f];
                }
            }
            else
            {
                for (int f = 0; f < 4; ++f)
                {
                    freqs[f] = Settings.CustomFreqs[f];
                }
            }
            tpm.SetFrequencySet(freqs);

            Settings.FirmwareVersion = tpm.GetFirmwareVersion();
            Settings.SerialAddress = new byte[6];
            // The serial text after its first six characters is read as hex, and its low three
            // bytes are stored big-endian in SerialAddress. For example, "0A0B0C" gives 0A, 0B and
            // 0C in elements 0 to 2, with elements 3 to 5 left zero.
            UInt32 serial = Convert.ToUInt32(tpm.GetSerialNumber().Substring(6), 16);
            Settings.SerialAddress[2] = (byte)serial;
            serial >>= 8;
            Settings.SerialAddress[1] = (byte)serial;
            serial >>= 8;
            Settings.SerialAddress[0] = (byte)serial;

            string path = GetSettingsBasePath();
            path += "TPMSettings.xml";

            if(persist)
            {
                // FileMode.Create replaces any existing file, so the file holds only what is
                // written here.
                StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(WSSettings));
                xmlSerializer.Serialize(writer, Settings);
                writer.Close();
                writer.Dispose();
            }

        }
    }
}

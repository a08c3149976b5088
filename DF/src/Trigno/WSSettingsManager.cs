using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DF.Trigno
{
    /// <summary>
    /// Holds one WSSettings per base, in the order the bases are found, and keeps them in
    /// WSSettings.xml beside the acquisition application's other settings. Base firmware and
    /// serial address are read from each base once, on its first SaveSettings, while no reader
    /// thread is running.
    /// </summary>
    public class WSSettingsManager
    {
        public List<WSSettings> Settings;
        public bool DoUsageCollection { get; set; } = true;

        private readonly List<bool> baseInfoRead = new List<bool>();

        ///////////////////////
        // Singleton implementation:
        ///////////////////////

        class Nested
        {
            /// <summary>
            /// The empty static constructor delays creating the instance until Get() is first
            /// called.
            /// </summary>
            static Nested()
            {
            }
            internal static readonly WSSettingsManager instance = new WSSettingsManager();
        }

        public static WSSettingsManager Get()
        {
            return Nested.instance;
        }

        /// <summary>
        /// Any failure to open or parse the XML falls back to default settings. There is always an
        /// entry for each connected base and at least one.
        /// </summary>
        public WSSettingsManager()
        {
            string path = GetSettingsBasePath() + "WSSettings.xml";
            try
            {
                using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read)))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<WSSettings>));
                    Settings = (List<WSSettings>)xmlSerializer.Deserialize(reader);
                }
            }
            catch
            {
                Settings = new List<WSSettings>();
            }

            int bases = Math.Max(1, BaseComms.CountConnectedBases());
            while (Settings.Count < bases)
                Settings.Add(new WSSettings());

            // Simulated data is switched off on every load, whatever the file held.
            foreach (WSSettings s in Settings)
                s.DGMSimulatedData = false;
        }

        /////////////////////////////////////////////////////
        // get the base path to the settings file
        /////////////////////////////////////////////////////
        public static string GetSettingsBasePath()
        {
            string basePath = Application.UserAppDataPath;
            if (!basePath.Contains("EW4App"))
            {
                int lastSep = basePath.LastIndexOf(Path.DirectorySeparatorChar);
                String s = basePath.Substring(0, lastSep);
                lastSep = s.LastIndexOf(Path.DirectorySeparatorChar);
                s = s.Substring(0, lastSep);
                lastSep = s.LastIndexOf(Path.DirectorySeparatorChar);
                s = s.Substring(0, lastSep);
                basePath = s + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "4.0.0.0";
            }
            Directory.CreateDirectory(basePath);
            return basePath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Reads the base's firmware and serial address into its settings if this session has not
        /// yet done so, and writes the settings file when persist is set. Returns false when the
        /// base did not answer the firmware request, which the caller takes as firmware too old.
        /// </summary>
        public bool SaveSettings(bool persist, int baseIndex)
        {
            while (Settings.Count <= baseIndex)
                Settings.Add(new WSSettings());
            while (baseInfoRead.Count <= baseIndex)
                baseInfoRead.Add(false);

            bool ok = true;
            if (!baseInfoRead[baseIndex])
            {
                ok = ReadBaseInfo(baseIndex, Settings[baseIndex]);
                baseInfoRead[baseIndex] = ok;
            }

            SaveSensorSettingsFile(persist, baseIndex);
            return ok;
        }

        /// <summary>
        /// Writes the settings of all bases to the file when persist is set.
        /// </summary>
        public void SaveSensorSettingsFile(bool persist, int baseIndex)
        {
            if (!persist)
                return;

            string path = GetSettingsBasePath() + "WSSettings.xml";
            lock (this)
            {
                // FileMode.Create truncates any existing file.
                using (StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<WSSettings>));
                    xmlSerializer.Serialize(writer, Settings);
                }
            }
        }

        /// <summary>
        /// Command 0xE2 returns the ten firmware bytes. The serial address is the hex after
        /// "base_" in the USB serial string, e.g. "base_F0F104" gives F0, F1, 04.
        /// </summary>
        private static bool ReadBaseInfo(int baseIndex, WSSettings settings)
        {
            BaseComms comms = new BaseComms(baseIndex);
            byte[] reply = new byte[34];
            int n;
            if (!comms.SendCommandWithReply(0xE2, 0, reply, out n) || n < 10)
                return false;
            settings.FirmwareVersion = new byte[10];
            Array.Copy(reply, settings.FirmwareVersion, 10);

            int numDevs = 0;
            int found = 0;
            StringBuilder productString = new StringBuilder(256);
            if (SLUSBXpressDLL.SI_GetNumDevices(ref numDevs) == SLUSBXpressDLL.SI_SUCCESS)
            {
                for (int device = 0; device < numDevs; device++)
                {
                    SLUSBXpressDLL.SI_GetProductString(device, productString, SLUSBXpressDLL.SI_RETURN_SERIAL_NUMBER);
                    string name = productString.ToString();
                    if (!name.StartsWith("base_"))
                        continue;
                    if (found++ != baseIndex)
                        continue;
                    uint serial;
                    if (UInt32.TryParse(name.Substring(5), System.Globalization.NumberStyles.HexNumber, null, out serial))
                    {
                        settings.SerialAddress = new byte[3];
                        settings.SerialAddress[0] = (byte)(serial >> 16);
                        settings.SerialAddress[1] = (byte)(serial >> 8);
                        settings.SerialAddress[2] = (byte)serial;
                    }
                    break;
                }
            }
            return true;
        }
    }
}

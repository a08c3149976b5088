/*
 * Keeps a table of sensor records (type, serial, firmware and four gain/offset pairs) in memory,
 * loaded from and saved to an XML file under the user's application data folder. The constructor
 * builds the file path and column schema, then reads any existing file. Add and AddIfMissing
 * change rows and set the modified flag, and SaveTable writes the file only when that flag is set,
 * so callers must call it to persist changes. Find rebuilds a SensorInfo from a stored row.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace TPMSupport
{
    /// <summary>
    /// Simple DataTable wrapper for caching TPM info for fast lookup when recreating TPM objects
    /// </summary>
    public class SmartCache
    {
        DataTable dt;
        bool modified;
        string fileName;
        public SmartCache()
        {
            // Determine where AppData dir is (end with backslash) normally
            string path = Application.UserAppDataPath;
            // A path containing "EW4App" is used as is; any other path is cut back three directory
            // levels and then given the fixed EW4App subfolders.
            if (path.Contains("EW4App"))
            { // VS mode
                path += Path.DirectorySeparatorChar; 
            }
            else
            { // Prod mode
                // strip of EW4App and version #s
                path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
                // UserAppDataPath ends in company, product and version folders, so these three
                // cuts remove all three before the fixed folders are appended.
                path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
                path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
                path += Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "4.0.0.0" + Path.DirectorySeparatorChar;
            }
            fileName = path + "SmartSensorCache.xml";
            dt = new DataTable("ssc");
            dt.Columns.Add("Type", Type.GetType("System.Byte"));
            dt.Columns.Add("Serial", Type.GetType("System.UInt32"));
            dt.Columns.Add("Firmware", Type.GetType("System.UInt16"));
            dt.Columns.Add("Gain0", Type.GetType("System.Single"));
            dt.Columns.Add("Offset0", Type.GetType("System.Int16"));
            dt.Columns.Add("Gain1", Type.GetType("System.Single"));
            dt.Columns.Add("Offset1", Type.GetType("System.Int16"));
            dt.Columns.Add("Gain2", Type.GetType("System.Single"));
            dt.Columns.Add("Offset2", Type.GetType("System.Int16"));
            dt.Columns.Add("Gain3", Type.GetType("System.Single"));
            dt.Columns.Add("Offset3", Type.GetType("System.Int16"));
            try
            { // if this fails, file doesn't exist. no problem. We'll make it.
                // If ReadXml throws, the table stays empty and modified is set, so the first
                // SaveTable call creates the file.
                dt.ReadXml(fileName);
            }
            catch { modified = true; }
        }
        public void SaveTable()
        {
            if (modified)
                dt.WriteXml(fileName);
        }
        public void Add(SensorInfo si, bool replace)
        {
            if (replace)
            {
                // Deleting every row with this serial first leaves the new row as the only entry;
                // with replace false, duplicate serials can build up.
                DataRow[] drFind = dt.Select("Serial = '" + si.Serial.ToString() + "'");
                if (drFind.Length != 0)
                {
                    foreach (DataRow dr in drFind)
                        dr.Delete(); // only delete if replacing
                }
            }
            // Values must follow the column order set in the constructor.
            object[] args = new object[] { si.Type, si.Serial, si.Firmware, si.Gain[0], si.Offset[0], si.Gain[1], si.Offset[1], si.Gain[2], si.Offset[2], si.Gain[3], si.Offset[3] };
            DataRow drAdd = dt.NewRow(); drAdd.ItemArray = args; dt.Rows.Add(drAdd);
            modified = true;
        }
        public SensorInfo Find(uint serial)
        { // returns null if not found, SensorInfo instance if found
            DataRow[] drFind = dt.Select("Serial = '" + serial.ToString() + "'");
            if (drFind.Length != 0)
            {
                SensorInfo si = new SensorInfo();
                object[] args = drFind[0].ItemArray;
                si.Type = (byte)args[0];
                si.Serial = (UInt32)args[1];
                si.Firmware = (UInt16)args[2];
                for (int i = 0; i < 4; i++)
                {
                    // Each channel takes two columns after the first three: i=0 reads columns 3
                    // and 4, and i=3 reads columns 9 and 10.
                    si.Gain[i] = (float)args[i * 2 + 3];
                    si.Offset[i] = (short)args[i * 2 + 4];
                    // Factory is set when any channel differs from gain 1 or offset 0.
                    if (si.Gain[i] != 1f) si.Factory = true;
                    if (si.Offset[i] != 0) si.Factory = true;
                }
                 // Only the first matching row is used.
                 return si;
            }
            return null;
        }
        public void AddIfMissing(SensorInfo si)
        {
            if (Find(si.Serial) == null) this.Add(si, false);
        }
    }
}

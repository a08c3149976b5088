using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SensorBaseControl
{
    /// <summary>
    /// Reads the orientation calibration file named by the SDK command ORIENTATION PATH.
    /// </summary>
    public static class CsvLoaders
    {
        /// <summary>
        /// Reads the file the calibration wizard saves (CaldaVel's FileManagement): a header with six
        /// columns per sensor, MAGX_n, MAGY_n, MAGZ_n, ACCOFFSETX_n, ACCOFFSETY_n, ACCOFFSETZ_n (n the
        /// slot from 0), then one row per magnetometer sample, the accelerometer offsets in the first
        /// row only. Fields are split by the culture's list separator and numbers read in the culture,
        /// as written. A sensor whose series is shorter is padded with zeros, which are not samples.
        /// Returns false when the file cannot be read or names no sensor.
        /// </summary>
        public static bool LoadCalCsv(string fileName, ref List<double>[] mx, ref List<double>[] my, ref List<double>[] mz,
            ref double[] ax, ref double[] ay, ref double[] az)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (Exception)
            {
                return false;
            }
            if (lines.Length == 0)
                return false;

            CultureInfo culture = CultureInfo.CurrentCulture;
            string[] separator = { culture.TextInfo.ListSeparator };
            string[] header = lines[0].Split(separator, StringSplitOptions.None);
            List<int> columns = new List<int>();
            List<int> slots = new List<int>();
            for (int c = 0; c < header.Length; c++)
            {
                int slot;
                if (header[c].StartsWith("MAGX_") && int.TryParse(header[c].Substring(5), out slot) && slot >= 0 && slot < mx.Length)
                {
                    columns.Add(c);
                    slots.Add(slot);
                }
            }
            if (columns.Count == 0)
                return false;

            for (int row = 1; row < lines.Length; row++)
            {
                string[] f = lines[row].Split(separator, StringSplitOptions.None);
                for (int i = 0; i < columns.Count; i++)
                {
                    int c = columns[i];
                    double x, y, z;
                    if (f.Length < c + 3 || !double.TryParse(f[c], NumberStyles.Float, culture, out x) ||
                        !double.TryParse(f[c + 1], NumberStyles.Float, culture, out y) ||
                        !double.TryParse(f[c + 2], NumberStyles.Float, culture, out z))
                        continue;
                    if (x != 0 || y != 0 || z != 0)
                    {
                        mx[slots[i]].Add(x);
                        my[slots[i]].Add(y);
                        mz[slots[i]].Add(z);
                    }
                    if (row == 1 && f.Length >= c + 6)
                    {
                        double.TryParse(f[c + 3], NumberStyles.Float, culture, out ax[slots[i]]);
                        double.TryParse(f[c + 4], NumberStyles.Float, culture, out ay[slots[i]]);
                        double.TryParse(f[c + 5], NumberStyles.Float, culture, out az[slots[i]]);
                    }
                }
            }
            return true;
        }
    }
}

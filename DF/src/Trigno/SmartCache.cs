/*
 * Keeps a per-user table of sensor calibration records, keyed by serial number, in an XML file
 * that is loaded when the object is built. Add and AddIfMissing put rows in memory and mark the
 * table as changed. SaveTable writes the file only after such a change. Find rebuilds a SensorInfo
 * from the first row with a given serial, relying on the column order set in the constructor.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace DF.Trigno
{
	public class SmartCache
	{
		private DataTable dt;

		private bool modified;

		private string fileName;

		public SmartCache()
		{
			string text = Application.UserAppDataPath;
			if (text.Contains("EW4App"))
			{
				text += Path.DirectorySeparatorChar;
			}
			else
			{
				text = text.Substring(0, text.LastIndexOf(Path.DirectorySeparatorChar));
				text = text.Substring(0, text.LastIndexOf(Path.DirectorySeparatorChar));
				text = text.Substring(0, text.LastIndexOf(Path.DirectorySeparatorChar));
				text = text + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "EW4App" + Path.DirectorySeparatorChar + "4.0.0.0";
				text += Path.DirectorySeparatorChar;
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
			}
			fileName = text + "SmartSensorCache.xml";
			dt = new DataTable("ssc");
			// Column positions matter because Add and Find address fields by index: Type is 0,
			// Serial 1, Firmware 2, then the gain and offset pairs.
			dt.Columns.Add("Type", System.Type.GetType("System.Byte"));
			dt.Columns.Add("Serial", System.Type.GetType("System.UInt32"));
			dt.Columns.Add("Firmware", System.Type.GetType("System.UInt16"));
			dt.Columns.Add("Gain0", System.Type.GetType("System.Single"));
			dt.Columns.Add("Offset0", System.Type.GetType("System.Int16"));
			dt.Columns.Add("Gain1", System.Type.GetType("System.Single"));
			dt.Columns.Add("Offset1", System.Type.GetType("System.Int16"));
			dt.Columns.Add("Gain2", System.Type.GetType("System.Single"));
			dt.Columns.Add("Offset2", System.Type.GetType("System.Int16"));
			dt.Columns.Add("Gain3", System.Type.GetType("System.Single"));
			dt.Columns.Add("Offset3", System.Type.GetType("System.Int16"));
			// Any read error is caught and ignored, so the constructor still completes and the
			// cache works with whatever rows were loaded.
			try
			{
				dt.ReadXml(fileName);
			}
			catch
			{
			}
		}

		public void SaveTable()
		{
			if (modified)
			{
				dt.WriteXml(fileName);
			}
		}

		public void Add(SensorInfo si, bool replace)
		{
			if (replace)
			{
				// With replace, every existing row for this serial is deleted first, leaving only
				// the new one. Without it, a second row with the same serial can be added.
				DataRow[] array = dt.Select("Serial = '" + si.Serial + "'");
				if (array.Length > 0)
				{
					DataRow[] array2 = array;
					foreach (DataRow dataRow in array2)
					{
						dataRow.Delete();
					}
				}
			}
			// The order must match the columns, and si needs at least four gains and four offsets.
			object[] itemArray = new object[11]
			{
				si.Type,
				si.Serial,
				si.Firmware,
				si.Gain[0],
				si.Offset[0],
				si.Gain[1],
				si.Offset[1],
				si.Gain[2],
				si.Offset[2],
				si.Gain[3],
				si.Offset[3]
			};
			DataRow dataRow2 = dt.NewRow();
			dataRow2.ItemArray = itemArray;
			dt.Rows.Add(dataRow2);
			modified = true;
		}

		public SensorInfo Find(uint serial)
		{
			DataRow[] array = dt.Select("Serial = '" + serial + "'");
			if (array.Length > 0)
			{
				SensorInfo sensorInfo = new SensorInfo();
				object[] itemArray = array[0].ItemArray;
				sensorInfo.Type = (byte)itemArray[0];
				sensorInfo.Serial = (uint)itemArray[1];
				sensorInfo.Firmware = (ushort)itemArray[2];
				for (int i = 0; i < 4; i++)
				{
					// Pair i sits at items 2i+3 and 2i+4. For i = 2, Gain2 is item 7 and Offset2
					// is item 8.
					sensorInfo.Gain[i] = (float)itemArray[i * 2 + 3];
					sensorInfo.Offset[i] = (short)itemArray[i * 2 + 4];
				}
				// Every record read back from the table is flagged as factory data.
				sensorInfo.Factory = true;
				return sensorInfo;
			}
			return null;
		}

		public void AddIfMissing(SensorInfo si)
		{
			if (Find(si.Serial) == null)
			{
				Add(si, replace: false);
			}
		}
	}
}

/*
 * Maps one row of the EWCalibration table to an object whose calibration payload is held only as
 * Base64 text of gzip-compressed BinaryFormatter output. That text is the single stored state:
 * setting CalibrationData encodes into it at once, reading it decodes a new object each time, and
 * the load constructor copies the column in without decoding. CommitModificationsInternal writes
 * the text back. It either inserts a row and takes the generated ID as the key, or updates the row
 * with the current key, and then reloads the database-assigned timestamps.
 */
using System;
using System.Data.SqlServerCe;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Base
{
	/// <summary>
	/// This class is a wrapper class around database operations on
	/// calibration data.
	/// </summary>
	public class DBCalibrationItem : DBItemBase
	{
		#region Attributes

		/// <summary>Identifies the class of the sensor; this association is used to
		/// ensure that new sensors still can be calibrated.</summary>
		string mSensorClass;

		/// <summary>The calibration data, whatever it looks like to the caller.</summary>
		string mCalibrationData;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Minimal initialization constructor
		/// </summary>
		public DBCalibrationItem()
			:
			this("", "", "", new object())
		{
		}

		/// <summary>
		/// Initialization constructor
		/// </summary>
		/// <param name="inName">The name.</param>
		/// <param name="inDescription">Description of this record.</param>
		/// <param name="inSensorClass">Sensor class.</param>
		/// <param name="inCalibrationData">The calibration data.</param>
		public DBCalibrationItem(string inName, string inDescription, string inSensorClass, object inCalibrationData)
		{
			// CalibrationData goes through its setter, so the object is serialized and compressed
			// here; the parameterless constructor passes a plain object instance, giving decodable
			// text rather than null.
			Name = inName;
			Description = inDescription;
			SensorClass = inSensorClass;
			CalibrationData = inCalibrationData;
		}

		/// <summary>
		/// Load constructor.
		/// </summary>
		/// <param name="key">The key of the to be loaded calibration item.</param>
		public DBCalibrationItem(long key)
		{
			mKey = key;

			SqlCeConnection conn = null;
			try
			{
				conn = DB.Get().GetConnection();
				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT 
                    Name, Description, SensorClass, CalibrationData,
                    DateCreated, DateModified FROM EWCalibration WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", key);
				SqlCeDataReader r = myCommand.ExecuteReader();

				r.Read(); // there either is a row, or it will throw

				// Columns are read by ordinal, so indexes 0 to 5 must follow the SELECT list
				// order, and each cast expects a non-null value of exactly that type.
				Name = (string)r[0];
				Description = (string)r[1];
				SensorClass = (string)r[2];
				// Writes the field directly instead of using the CalibrationData setter, so the
				// stored text is kept as is and only decoded when CalibrationData is read.
				mCalibrationData = (string)r[3];
				DateCreated = (DateTime)r[4];
				DateModified = (DateTime)r[5];
			}
			catch (SqlCeException e)
			{
				// Only SqlCeException is wrapped in DBException; other failures, such as an
				// invalid cast, propagate unchanged.
				throw new DBException(e);
			}
		}

		/// <summary>Checks wether a given key exists without loading the entire record.</summary>
		public static bool KeyExists(long calibrationRecordKey)
		{
			// A key of -1 returns false without querying; this is the key value
			// DBPipelineConfiguration treats as not yet stored.
			if (calibrationRecordKey == -1)
			{
				return false;
			}

			SqlCeConnection conn = null;
			try
			{
				conn = DB.Get().GetConnection();
				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT 
                    Name, Description, SensorClass, CalibrationData,
                    DateCreated, DateModified FROM EWCalibration WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", calibrationRecordKey);
				SqlCeDataReader r = myCommand.ExecuteReader();

				// Read is true only when a row with that ID exists; a database error also yields
				// false instead of an exception.
				return r.Read();
			}
			catch (SqlCeException)
			{
				return false;
			}
		}

		#endregion Constructors

		#region Properties

		/// <summary>Associates a sensor class with measurement.</summary>
		public string SensorClass
		{
			get
			{
				return mSensorClass;
			}
			set
			{
				mSensorClass = value;
			}
		}

		/// <summary>Base64-encoded and zipped version of the calibration data.</summary>
		public string CalibrationDataRaw
		{
			get
			{
				// Returns and accepts the encoded text without checking it, so malformed text only
				// fails later when CalibrationData is read.
				return mCalibrationData;
			}
			set
			{
				mCalibrationData = value;
			}
		}

		/// <summary>Gets the calibration data in a deserialized fashion.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public object CalibrationData
		{
			// Each read decodes and deserializes afresh, so edits to the returned object are kept
			// only if it is assigned back; XmlIgnore leaves CalibrationDataRaw as the form written
			// by XML serialization.
			get
			{
				// unzip and deserialize
				GZipStream cs = new GZipStream(new MemoryStream(Convert.FromBase64String(mCalibrationData)), System.IO.Compression.CompressionMode.Decompress);
				BinaryFormatter bf = new BinaryFormatter();
				// The formatter resolves serialized type names through this Binder instance while
				// deserializing.
				bf.Binder = new Binder();
				return bf.Deserialize(cs);
			}
			set
			{
				// serialize and zip
				MemoryStream ms = new MemoryStream();
				GZipStream cs = new GZipStream(ms, System.IO.Compression.CompressionMode.Compress);
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(cs, value);
				// Closing the GZipStream writes the final compressed block before the bytes are
				// taken; ToArray still works on the then-closed MemoryStream.
				cs.Flush();
				cs.Close();
				mCalibrationData = Convert.ToBase64String(ms.ToArray());
			}
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Commit modifications.
		/// </summary>
		protected override void CommitModificationsInternal()
		{
			SqlCeConnection conn = null;
			try
			{
				conn = DB.Get().GetConnection();
				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT COUNT(*) FROM EWCalibration
                    WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", Key);
				// Zero rows for the current key, as with a never-stored item, selects INSERT;
				// otherwise the existing row is updated in place.
				int nExisting = (int)myCommand.ExecuteScalar();

				if (nExisting == 0)
				{
					myCommand = new SqlCeCommand(
						@"INSERT INTO EWCalibration
                        (Name, Description, SensorClass, CalibrationData,
                        DateCreated, DateModified)
                        VALUES
                        (@name, @desc, @sensor, @data,
                        GETDATE(), GETDATE())", conn);
				}
				else
				{
					myCommand = new SqlCeCommand(
						@"UPDATE EWCalibration SET
                        Name=@name, Description=@desc, SensorClass=@sensor, CalibrationData=@data,
                        DateModified=GETDATE()
                        WHERE ID=@id", conn);
					myCommand.Parameters.Add("@id", Key);
				}
				myCommand.Parameters.Add("@name", Name);
				myCommand.Parameters.Add("@desc", Description);
				myCommand.Parameters.Add("@sensor", SensorClass);
				myCommand.Parameters.Add("@data", mCalibrationData);

				myCommand.ExecuteNonQuery();

				if (nExisting == 0)
				{
					myCommand = new SqlCeCommand("SELECT @@IDENTITY", conn);
					// @@IDENTITY yields the ID generated by the INSERT on this connection as a
					// decimal, so it is unboxed as decimal before conversion to the long key.
					mKey = (long)((decimal)myCommand.ExecuteScalar());
				}

				// Both dates are set by GETDATE() in the database, so they are read back to match
				// the row.
				myCommand = new SqlCeCommand(
					@"SELECT DateCreated, DateModified FROM
                    EWCalibration WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", Key);

				SqlCeDataReader r = myCommand.ExecuteReader();

				r.Read();
				DateCreated = (DateTime)r[0];
				DateModified = (DateTime)r[1];
			}
			catch (SqlCeException e)
			{
				throw new DBException(e);
			}
		}

		#endregion Public Methods
	}
}

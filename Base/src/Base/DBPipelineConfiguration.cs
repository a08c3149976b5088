/*
 * Maps a row of EWPipelineConfiguration to an object whose configuration payload is stored as
 * Base64 text of gzip-compressed BinaryFormatter output. Unlike the other columns, the payload
 * loads lazily. The load constructor leaves both the text and the deserialized object null, and
 * the first read of PipelineConfigurationData fetches and decodes it. The setters keep the two
 * forms in step: assigning text decodes it, and assigning an object clears the text.
 * CommitModificationsInternal ensures a payload exists and serializes it when only the object form
 * is present. It then inserts or updates the row and reads back the timestamps.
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
	/// pipeline configurations. It implements the set/get functionality between
	/// a C# object and a database row.
	/// </summary>
	public class DBPipelineConfiguration : DBItemBase
	{
		#region Attributes

		/// <summary>The data associated with the pipeline configuration - ziped and stored as
		/// a base64 encoded string, unless programmer has explictly set 
		/// PipelineConfigurationData to avoid db hit while the PipelineConfiguration is yet
		/// to commit.</summary>
		string mPipelineConfigurationData;

		/// <summary>The data associated with the pipeline configuration, deserialized.</summary>
		object mPipelineConfigurationDataDeserialized;

		/// <summary>Pointer to the operator.</summary>
		long mOperator;

		/// <summary>Pointer to the measuring machine used.</summary>
		long mMachine;

		/// <summary>Pointer to the project which this test belongs.</summary>
		long mProject;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Minimal initialization constructor
		/// </summary>
		public DBPipelineConfiguration() : this("Default", "", new object(), 0, 0, 0)
		{
		}

		/// <summary>
		/// Initialization constructor
		/// </summary>
		/// <param name="inName">The name.</param>
		/// <param name="inDescription">Description of test.</param>
		/// <param name="inData">Test data.</param>
		/// <param name="inOperator">Who ran the test?</param>
		/// <param name="inMachine">What machine ran the test?</param>
		/// <param name="inProject">What belongs to this proj?</param>
		public DBPipelineConfiguration(string inName, string inDescription, object inData, long inOperator, long inMachine, long inProject)
		{
			Name = inName;
			Description = inDescription;
			// The setter stores the object and clears the text, so serialization waits until
			// commit.
			PipelineConfigurationData = inData;
			Operator = inOperator;
			Machine = inMachine;
			Project = inProject;
		}

		/// <summary>
		/// Load constructor.
		/// </summary>
		/// <param name="key">The key of the to be loaded pipeline configuration.</param>
		public DBPipelineConfiguration(long key)
		{
			mKey = key;

			SqlCeConnection conn = null;
			try
			{
				conn = DB.Get().GetConnection();
				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT 
                    Name, Description, Operator, Machine, Project,
                    DateCreated, DateModified FROM EWPipelineConfiguration WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", key);
				SqlCeDataReader r = myCommand.ExecuteReader();

				r.Read();

				Name = (string)r[0];
				Description = (string)r[1];
				// The payload column is left out of the SELECT, and both payload fields are nulled
				// to mark it as not yet fetched.
				mPipelineConfigurationData = null;
				mPipelineConfigurationDataDeserialized = null;
				// These columns are unboxed as long, so they must hold non-null 64-bit integer
				// values.
				Operator = (long)r[2];
				Machine = (long)r[3];
				Project = (long)r[4];
				DateCreated = (DateTime)r[5];
				DateModified = (DateTime)r[6];
			}
			catch (SqlCeException e)
			{
				throw new DBException(e);
			}
		}

		#endregion Constructors

		#region Properties

		/// <summary>The data associated with the measurement is zipped and stored as
		/// a base64 encoded string.</summary>
		public string PipelineConfigurationDataRaw
		{
			get
			{
				return mPipelineConfigurationData;
			}
			set
			{
				// Assigning text decodes it at once and caches the object, so a later read of
				// PipelineConfigurationData needs no database query.
				mPipelineConfigurationData = value;

				// unzip and deserialize
				GZipStream cs = new GZipStream(new MemoryStream(Convert.FromBase64String(mPipelineConfigurationData)), System.IO.Compression.CompressionMode.Decompress);
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new Binder();
				mPipelineConfigurationDataDeserialized = bf.Deserialize(cs);
			}
		}

		/// <summary>The deserialized configuration data; loaded from the database on first access.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public object PipelineConfigurationData
		{
			get
			{
				// A null cache triggers a query by mKey. This happens after the load constructor
				// and also after null is assigned through the setter, in which case the stored
				// payload is fetched again.
				if (mPipelineConfigurationDataDeserialized == null)
				{
					SqlCeConnection conn = null;
					try
					{
						conn = DB.Get().GetConnection();
						SqlCeCommand myCommand = new SqlCeCommand(
							"SELECT PipelineConfigurationData FROM EWPipelineConfiguration WHERE ID=@id", conn);
						myCommand.Parameters.Add("@id", mKey);
						SqlCeDataReader r = myCommand.ExecuteReader();

						r.Read();

						// The fetched text is kept, so a later commit writes it back without
						// serializing again.
						mPipelineConfigurationData = (string)r[0];
					}
					catch (SqlCeException e)
					{
						throw new DBException(e);
					}

					// unzip and deserialize
					GZipStream cs = new GZipStream(new MemoryStream(Convert.FromBase64String(mPipelineConfigurationData)), System.IO.Compression.CompressionMode.Decompress);
					BinaryFormatter bf = new BinaryFormatter();
					bf.Binder = new Binder();
					mPipelineConfigurationDataDeserialized = bf.Deserialize(cs);
				}
				return mPipelineConfigurationDataDeserialized;
			}
			set
			{
				mPipelineConfigurationDataDeserialized = value;
				mPipelineConfigurationData = null; // prior serialized structure is out of sync now
			}
		}

		/// <summary>Pointer to this person.</summary>
		public long Operator
		{
			get
			{
				return mOperator;
			}
			set
			{
				mOperator = value;
			}
		}

		/// <summary>Pointer to this machine.</summary>
		public long Machine
		{
			get
			{
				return mMachine;
			}
			set
			{
				mMachine = value;
			}
		}

		/// <summary>Pointer to this project.</summary>
		public long Project
		{
			get
			{
				return mProject;
			}
			set
			{
				mProject = value;
			}
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Commit modifications.
		/// </summary>
		protected override void CommitModificationsInternal()
		{
			// if they are null, we have to retrieve the db entries
			if ((mPipelineConfigurationData == null) && (mPipelineConfigurationDataDeserialized == null))
			{
				// Both forms being null means the payload was never fetched. A stored item reads
				// the getter only for its side effect of loading the payload. An unsaved item with
				// key -1 gets a plain object so there is something to serialize.
				if (Key != -1)
				{
					object data = this.PipelineConfigurationData;
				}
				else
				{
					this.PipelineConfigurationData = new object();
				}
			}

			SqlCeConnection conn = null;

			// if the string is not set, then serialize commit it
			if (mPipelineConfigurationData == null)
			{
				// serialize and zip
				MemoryStream ms = new MemoryStream();
				GZipStream cs = new GZipStream(ms, System.IO.Compression.CompressionMode.Compress);
				BinaryFormatter bf = new BinaryFormatter();
				// Runs only when no text is present, so payloads loaded from the database or set
				// as raw text are written back unchanged.
				bf.Serialize(cs, mPipelineConfigurationDataDeserialized);
				cs.Flush();
				cs.Close();
				mPipelineConfigurationData = Convert.ToBase64String(ms.ToArray());
			}

			try
			{
				conn = DB.Get().GetConnection();
				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT COUNT(*) FROM EWPipelineConfiguration
                    WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", Key);
				// Zero rows for the current key selects INSERT, after which the new identity
				// becomes the key; otherwise the row is updated.
				int nExisting = (int)myCommand.ExecuteScalar();

				if (nExisting == 0)
				{
					myCommand = new SqlCeCommand(
						@"INSERT INTO EWPipelineConfiguration
                        (Name, Description, PipelineConfigurationData, Operator, Machine, Project, DateCreated, DateModified)
                        VALUES
                        (@name, @description, @data, @operator, @machine, @project, GETDATE(), GETDATE())", conn);
				}
				else
				{
					myCommand = new SqlCeCommand(
						@"UPDATE EWPipelineConfiguration SET 
                        Name=@name, Description=@description, 
                        PipelineConfigurationData=@data, Operator=@operator, Machine=@machine, Project=@project, DateModified=GETDATE()
                        WHERE ID=@id", conn);
					myCommand.Parameters.Add("@id", Key);
				}
				myCommand.Parameters.Add("@name", Name);
				myCommand.Parameters.Add("@description", Description);
				myCommand.Parameters.Add("@data", mPipelineConfigurationData);
				myCommand.Parameters.Add("@operator", Operator);
				myCommand.Parameters.Add("@machine", Machine);
				myCommand.Parameters.Add("@project", Project);

				myCommand.ExecuteNonQuery();

				if (nExisting == 0)
				{
					myCommand = new SqlCeCommand("SELECT @@IDENTITY", conn);
					// @@IDENTITY comes back as a decimal, hence the unboxing to decimal before the
					// conversion to long.
					mKey = (long)((decimal)myCommand.ExecuteScalar());
				}

				// The GETDATE() timestamps are read back so DateCreated and DateModified match the
				// row.
				myCommand = new SqlCeCommand(@"SELECT DateCreated, DateModified FROM
                    EWPipelineConfiguration WHERE ID=@id", conn);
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

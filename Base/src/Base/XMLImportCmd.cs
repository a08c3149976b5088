/*
 * Reads a .emtx file written by the export command back into a dictionary of TestRunExport records
 * keyed as on export, exposed through ExportCollection once Do has run. TestRunExport bundles a
 * test run with its description, subject and flat lists of set runs, rep runs, datasets and file
 * mappings. Export and import both serialize that shape with XmlSerializer. Nothing is written to
 * the database here.
 */
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace Base
{
	/// <summary>
	/// Handling the import of a set of tests.
	/// </summary>
	public class XMLImportCmd : CmdBase
	{
		#region Attributes

		/// <summary>Path to file to import.</summary>
		string mPath;

		/// <summary>Import resulting collection.</summary>
		SerializableDictionary<string, TestRunExport> mCollection;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inPath">Target filename (including path).</param>
		public XMLImportCmd(string inPath)
			:
			base()
		{
			mPath = inPath;
			// Starts empty, so ExportCollection is non-null even before Do runs.
			mCollection = new SerializableDictionary<string, TestRunExport>();
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Do the import.
		/// </summary>
		public override void Do()
		{
			base.Do();
			StreamReader sr = new StreamReader(
				new FileStream(mPath, FileMode.Open, FileAccess.Read));
			XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionary<string, TestRunExport>));
			// Deserialization replaces the whole collection; a file not in this XML shape makes
			// Deserialize throw.
			mCollection = (SerializableDictionary<string, TestRunExport>)serializer.Deserialize(sr);
			sr.Close();
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>Imported collection.</summary>
		public SerializableDictionary<string, TestRunExport> ExportCollection
		{
			get
			{
				return mCollection;
			}
		}

		#endregion Public Properties
	}

	/// <summary>
	/// Information on this export.
	/// </summary>
	public class TestRunExport
	{
		#region Attributes

		/// <summary>Desc of this test.</summary>
		public DBTestDescription TestDescription;

		/// <summary>Link to associated test run object from host database.</summary>
		public DBTestRun TestRun;

		/// <summary>Link to associated test subject object from host database.</summary>
		public DBUserItem TestSubject;

		/// <summary>All setruns of this test.</summary>
		public SerializableList<DBSetRun> SetRuns;

		/// <summary>All repruns of this test.</summary>
		public SerializableList<DBRepRun> RepRuns;

		/// <summary>All datasets of this test.</summary>
		public SerializableList<DBDataset> Datasets;

		/// <summary>All file mapping structures of this test.</summary>
		public SerializableList<DBFileMapping> FileMappings;

		#endregion Attributes

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor; the lists start empty so
		/// MakeExportCollection can append to them directly.
		/// </summary>
		public TestRunExport()
		{
			SetRuns = new SerializableList<DBSetRun>();
			RepRuns = new SerializableList<DBRepRun>();
			Datasets = new SerializableList<DBDataset>();
			FileMappings = new SerializableList<DBFileMapping>();
		}
	}
}

/*
 * Exports a set of test runs to a .emtx XML file, optionally packed with their data files into a
 * zip of the same base name. Do gathers, for each TestRuns entry under the same key, the run's
 * description, subject, set runs, rep runs, datasets and file mappings, then serializes the
 * dictionary with XmlSerializer. With MakeZip set, file paths are rewritten to relative form
 * before serialization, the XML and every data file still present are added to the archive, and
 * the standalone XML file is deleted.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Core;

namespace Base
{
	/// <summary>
	/// Handling the export of a set of tests.
	/// </summary>
	public class DBExportCmd : CmdBase
	{
		#region Attributes

		/// <summary>The test runs to export.</summary>
		Dictionary<string, DBTestRun> mTestRuns;

		/// <summary>Target path.</summary>
		string mPath;

		/// <summary>Name of this export.</summary>
		string mName;

		/// <summary>Put everything into a zip?</summary>
		bool mMakeZip;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inName">Name of the export.</param>
		/// <param name="inPath">Target filename (including path).</param>
		public DBExportCmd(string inName, string inPath) : base()
		{
			mTestRuns = new Dictionary<string, DBTestRun>();
			mName = inName;
			mPath = inPath;
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Do the export.
		/// </summary>
		public override void Do()
		{
			base.Do();

			SerializableDictionary<string, TestRunExport> exports = new SerializableDictionary<string, TestRunExport>();

			// create the exports
			foreach (KeyValuePair<string, DBTestRun> kvp in mTestRuns)
			{
				exports.Add(kvp.Key, MakeExportCollection(kvp.Value));
			}

			// replace pathnames for zipping
			List<string> filePathsToAdd = new List<string>();
			// Absolute paths are collected before rewriting so the files can still be found for
			// zipping. For example, a path ending in \run1.dat becomes .\run1.dat; the mappings
			// are changed in memory and not committed here.
			if (MakeZip)
			{
				foreach (TestRunExport tr in exports.Values)
				{
					foreach (DBFileMapping fm in tr.FileMappings)
					{
						filePathsToAdd.Add(fm.FullFilePath);
						int idx = fm.FullFilePath.LastIndexOf(Path.DirectorySeparatorChar);
						if (idx != -1)
						{
							fm.FullFilePath = "." + fm.FullFilePath.Substring(idx); // replace the absolute path with a relative one so its easier to map them upon import
						}
					}
				}
			}

			// dump object graph into file
			StreamWriter sw = new StreamWriter(
				new FileStream(mPath + "\\" + mName + ".emtx", FileMode.Create, FileAccess.Write));
			XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionary<string, TestRunExport>));
			serializer.Serialize(sw, exports);
			sw.Close();

			// zip it
			if (MakeZip)
			{
				ZipFile zf = ZipFile.Create(mPath + Path.DirectorySeparatorChar + mName + ".zip");
				zf.BeginUpdate();
				// Each entry's name transform is rooted at that file's directory, so files are
				// stored by bare name at the archive root, matching the .\name paths written into
				// the XML; files that no longer exist are skipped.
				zf.NameTransform = new ZipNameTransform(new FileInfo(TargetFilePath).DirectoryName);
				zf.Add(TargetFilePath);

				foreach (string str in filePathsToAdd)
				{
					if (File.Exists(str))
					{
						zf.NameTransform = new ZipNameTransform(new FileInfo(str).DirectoryName);
						zf.Add(str);
					}
				}

				zf.CommitUpdate();
				zf.Close();

				// Once archived, the XML file is removed so only the zip remains.
				File.Delete(TargetFilePath);
			}
		}

		/// <summary>Given a test run, returns all the associated object inside
		/// a testrunexport structure.</summary>
		private TestRunExport MakeExportCollection(DBTestRun tr)
		{
			TestRunExport ret = new TestRunExport();
			ret.TestRun = tr;
			// FindItemByKey returns null when a link has no row, so TestDescription or TestSubject
			// may be null in the export.
			ret.TestDescription = DB.Get().TestDescriptionCollection.FindItemByKey(tr.ForTestLink);
			ret.TestSubject = DB.Get().UserCollection.FindItemByKey(tr.TestSubjectLink);

			// The nested loops flatten test run, set runs, rep runs, datasets and file mappings
			// into one list per level.
			foreach (DBSetRun sr in DB.Get().SetRunCollection.FindForTestRun(tr))
			{
				ret.SetRuns.Add(sr);
				foreach (DBRepRun rr in DB.Get().RepRunCollection.FindForSetRun(sr))
				{
					ret.RepRuns.Add(rr);
					foreach (DBDataset ds in DB.Get().DatasetCollection.FindForRepRun(rr))
					{
						ret.Datasets.Add(ds);
						foreach (DBFileMapping fm in DB.Get().FileMappingCollection.FindForDataset(ds))
						{
							ret.FileMappings.Add(fm);
						}
					}
				}
			}

			return ret;
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>The test runs to export.</summary>
		public Dictionary<string, DBTestRun> TestRuns
		{
			get
			{
				return mTestRuns;
			}
		}

		/// <summary>Target path.</summary>
		public string TargetFilePath
		{
			get
			{
				// Must match the name Do writes, since zipping and deletion find the XML file
				// through this property.
				return mPath + "\\" + mName + ".emtx";
			}
		}

		/// <summary>Put everything into a zip?</summary>
		public bool MakeZip
		{
			get
			{
				return mMakeZip;
			}
			set
			{
				mMakeZip = value;
			}
		}

		#endregion Public Properties
	}
}

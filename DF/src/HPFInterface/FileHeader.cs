/*
 * File header: the shared GenericHeader, creator ID, version and IndexChunkOffset, then recording
 * metadata as ID and name pairs for test, set, rep, subject and operator, plus comments.
 */
namespace DF.HPFInterface
{
	public struct FileHeader
	{
		public GenericHeader GenericHeader;

		public int CreatorId;

		public long Version;

		public long IndexChunkOffset;

		public string RecordingDate;

		public long TestRunID;

		public string TestRunName;

		public long SetRunID;

		public string SetRunName;

		public long RepRunID;

		public string RepRunName;

		public string TestConfigName;

		public long SubjectID;

		public string SubjectName;

		public long OperatorID;

		public string OperatorName;

		public string Comments;
	}
}

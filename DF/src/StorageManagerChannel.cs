/*
 * A channel owned by the storage block. It carries the file manager it is recorded to or read
 * from, and for file channels a unit taken from the stored file's channel information.
 */
namespace DF
{
    public class StorageManagerChannel : ChannelBase
    {
        #region fields...
        private DFFileManager mFileManager;
        private string mUnit;
        #endregion fields...
        #region construction...
        public StorageManagerChannel()
        {
        }
        public StorageManagerChannel(ChannelBase inOriginalChan)
            : base(inOriginalChan)
        {
        }
        #endregion construction...
        #region properties...
        public DFFileManager FileManager
        {
            get { return mFileManager; }
            set { mFileManager = value; }
        }
        public string Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }
        #endregion properties...
    }
}

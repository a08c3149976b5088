/*
 * Base class for the managers that tie storage channels to one data file. It holds the file path
 * (DSN), the file type, the available time span and a cursor over the file's channel indices.
 * DFStorageManager builds one per recorded or replayed file, sets its DSN and binds it to
 * channels. Each StorageManagerCDS made for such a channel takes the next channel index from
 * CurrentFileManagerIndex and later calls ReadData to fill cache entries, which reads nothing
 * until a subclass overrides it.
 */
using Base;
using DF.SignalCache;
using Utilities;
using DF.HPFInterface;

namespace DF
{
    public class DFFileManager
    {
        #region fields...
        protected DF.DFStorageManager mOwnerBlock;  

        /// <summary>
        /// Next file channel index that MakeOneCDS hands to a new data source. It post-increments
        /// it, so a manager at 2 gives 2 to this source and 3 to the next. ConnectInputFile moves
        /// it to the first requested channel before sources are made.
        /// </summary>
        private int mCurrentFileManagerIndex;

        private int mLastChannelIndex;
        private int mStartChannelIndex;
        private EMMFileType mFileType;

        protected string mUserDSN = "unnamed";  // file name for dfc view to have reference to
        /// <summary>
        /// Default path, replaced by the CurrentDataset setter for recordings or by
        /// ConnectInputFile for files read back.
        /// </summary>
        protected string mDSN = @"c:\temp\test1.hpf";
        /// <summary>
        /// Only subclasses set the available span; PlaybackTimeTick reads LastAvailableTime to find
        /// where a replay ends.
        /// </summary>
        protected SampleTime mFirstAvailableTime;
        protected SampleTime mLastAvailableTime;
        #endregion fields...
        public DFFileManager(DFStorageManager inStm, EMMFileType inFileType)
        {
            mOwnerBlock = inStm;
            mCurrentFileManagerIndex = 0;
            mFileType = inFileType;
        }
        #region enums...
        public enum OpenState
        {
            Read = 0,
            Write = 1,
            ReadWrite = 2,
            NotOpen = 3
        }
        #endregion enums...

        #region properties...
        public DFStorageManager OwnerBlock
        {
            get
            {
                return mOwnerBlock;
            }
            set
            {
                mOwnerBlock = value;
            }
        }
        public int CurrentFileManagerIndex
        {
            get
            {
                return mCurrentFileManagerIndex;
            }
            set
            {
                mCurrentFileManagerIndex = value;
            }
        }
        public int LastChannelIndex {
            get
            {
                return mLastChannelIndex;
            }
            set
            {
                mLastChannelIndex = value;
            }
        }
        public int StartChannelIndex
        {
            get
            {
                return mStartChannelIndex;
            }
            set
            {
                mStartChannelIndex = value;
            }
        }
        public string UserDSN
        {
            get
            {
                return mUserDSN;
            }
            set
            {
                mUserDSN = value;
            }
        }
        public string DSN
        {
            get
            {
                return mDSN;
            }
            set
            {
                mDSN = value;
            }
        }
        public SampleTime FirstAvailableTime
        {
            get
            {
                return mFirstAvailableTime;
            }
        }
        public SampleTime LastAvailableTime
        {
            get
            {
                return mLastAvailableTime;
            }
        }
        public EMMFileType FileType
        {
            get
            {
                return mFileType;
            }
            set
            {
                mFileType = value;
            }
        }
        #endregion properties...

     
        #region methods...
     
        /// <summary>
        /// The base version reads nothing and reports the file as open, so StorageManagerCDS sees
        /// an unloaded entry and queues it for a retry.
        /// </summary>
        public virtual void ReadData(DF.SignalCache.CacheEntry cacheEntry, out bool fileNotOpen)
        {
            fileNotOpen = false;
        }
        #endregion methods...
    }
}

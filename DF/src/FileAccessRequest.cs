/*
 * Names one stored data file, through its database mapping, and the channels to read from it;
 * ConnectInputFile binds those names to file channels in order.
 */
using System;
using System.Collections.Generic;
using DF.HPFInterface;

namespace DF
{
    [Serializable()]
    public class FileAccessRequest
    {
        private Base.DBFileMapping mFileMapping;
        private List<string> mChannelNames;
        public FileAccessRequest(Base.DBFileMapping inFM, Utilities.StringList inNames)
        {
            FileMapping = inFM;
            ChannelNames = inNames;
        }
        /// <summary>
        /// Lists every channel name stored in an hpf file by reading its channel information and
        /// closing it. Other file types give an empty list. An open or read failure is shown as a
        /// fatal error, and the method then returns the names gathered before it.
        /// </summary>
        public Utilities.StringList GetAllChannelNames()
        {
            Utilities.StringList retList = new Utilities.StringList();
            if (FileMapping.FileType == Base.EMMFileType.eHpf)
            {
                try
                {
                    // The manager has no owning storage manager, since it is used only for this
                    // read.
                    HPFFileManager mFileManager = new HPFFileManager(null, Base.EMMFileType.eHpf);
                    mFileManager.DSN = FileMapping.FullFilePath;
                    mFileManager.ReadChannelInfoAndClose();
                    foreach (ChannelInformation ci in mFileManager.ChannelInfo)
                    {
                        retList.Add(ci.Name);
                    }
                }
                catch (Exception x)
                {
                    Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.eFatalError, "Unable to open file " + FileMapping.FullFilePath + " : " + x.Message);
                }
            }
            return retList;
        }
        public Base.DBFileMapping FileMapping
        {
            get
            {
                return mFileMapping;
            }
            set
            {
                mFileMapping = value;
            }
        }
        public List<string> ChannelNames
        {
            get
            {
                return mChannelNames;
            }
            set
            {
                mChannelNames = value;
            }
        }
    }
    [Serializable()]
    public class FileAccessRequestList : List<FileAccessRequest>
    {
        public FileAccessRequestList()
        {
        }
    }    
}

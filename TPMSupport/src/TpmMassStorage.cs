/*
 * Represents a TPM volume on a drive. It holds the data, wireless protocol, tethered protocol and
 * sound directories, a volume lock, and a search for recorded data tied to a protocol. When a
 * directory field is null, its getter asks the user to browse for the folder, with the dialogs run
 * through a form's Invoke. Lock and Unlock call MassStorage only when the lock flag changes, so
 * repeated calls do nothing. ContainsDataForProtocol reads the directory through DataDirectory, so
 * it may also bring up the prompt.
 */
using Base;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TPMSupport
{
    public class TpmMassStorage
    {
        private DirectoryInfo mDataDirectory;
        private DirectoryInfo mProtocolWirelessDirectory;
        private DirectoryInfo mProtocolTetheredDirectory;
        private DirectoryInfo mSoundDirectory;
        public DirectoryInfo DataDirectory
        {
            get 
            {
                // If the prompt returns null, the field stays null and the next read of the
                // property prompts again.
                if ( mDataDirectory == null )
                {
                    // on error, "manual" will select directory once if the depending code needs it
                    mDataDirectory = ManuallySelectDirectory( "data", false );
                }
                return mDataDirectory;
            }
            set
            {
                mDataDirectory = value;
            }
        }
        public DirectoryInfo ProtocolWirelessDirectory
        {
            get
            {
                if( mProtocolWirelessDirectory == null )
                {
                    // on error, "manual" will select directory once if the depending code needs it
                    mProtocolWirelessDirectory = ManuallySelectDirectory( "wireless protocol", false );
                }
                return mProtocolWirelessDirectory;
            }
            set
            {
                mProtocolWirelessDirectory = value;
            }
        }
        public DirectoryInfo ProtocolTetheredDirectory
        {
            get
            {
                if (mProtocolTetheredDirectory == null)
                {
                    // on error, "manual" will select directory once if the depending code needs it
                    mProtocolTetheredDirectory = ManuallySelectDirectory("tethered protocol", false);
                }
                return mProtocolTetheredDirectory;
            }
            set
            {
                mProtocolTetheredDirectory = value;
            }
        }
        public DirectoryInfo SoundDirectory
        {
            get
            {
                if ( mSoundDirectory == null )
                {
                     // on error, "manual" will select directory once if the depending code needs it
                     mSoundDirectory = ManuallySelectDirectory( "audio file", false );
                }
                return mSoundDirectory;
            }
            set
            {
                mSoundDirectory = value;
            }
        }

        /**
         * Asks the user to select the directory manually.
         * @param name The name of the directory ( data, sound, or application )
         * @return - The directory the user selected, or null if none was selected
         */
        private DirectoryInfo ManuallySelectDirectory(string name, bool invoked)
        {
            // The outer call with invoked false re-enters this method through Invoke on the last
            // form in Application.OpenForms. The nested call with invoked true shows the dialogs.
            if (!invoked)
            {
                // this method can be called from outside threads, so we have to invoke onto the main thread
                DirectoryInfo dataDirectory = null;
                // Invoke waits for the delegate to finish, so the captured dataDirectory already
                // holds the nested result when it is returned.
                Application.OpenForms[Application.OpenForms.Count - 1].Invoke( new MethodInvoker((
                    ) => {
                    dataDirectory = ManuallySelectDirectory( name, true );
                } ) );
                return dataDirectory;
            }
            else
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.Warning, "TPM " + name + " directory not found");
                string prompt = "There was a problem locating the " + name + " directory for the Trigno Personal Monitor.  Would you like to select it manually?";
                // Answering No returns null without opening the folder browser. A browser closed
                // without OK also gives null.
                if (MessageBox.Show( prompt, "TPM Directory Not Found", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return null;
                }
                FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
                folderBrowser.Description = "Select " + name + " directory";
                if (folderBrowser.ShowDialog() == DialogResult.OK)
                {
                    return new DirectoryInfo(folderBrowser.SelectedPath);
                }

                return null;
            }
        }

        public string DriveLetter;
        public IntPtr Handle;
        private bool mLocked;
        public void Lock()
        {
            // The flag makes Lock idempotent: LockVolume runs only on the change from unlocked to
            // locked, and Unlock mirrors this.
            if (!mLocked)
            {
                MassStorage.LockVolume(this);
                mLocked = true;
            }
        }
        public void Unlock()
        {
            if (mLocked)
            {
                MassStorage.UnlockVolume(this);
                mLocked = false;
            }
        }
        /// <summary>
        /// Both counts start at -1, a value no real file count can take.
        /// </summary>
        public int DataFileCount = -1;
        public int ProtocolWirelessFileCount = -1;
        /// <summary>
        /// Returns true at the first data file whose header names the protocol. Returns false if
        /// the data directory stays null or no file matches.
        /// </summary>
        public bool ContainsDataForProtocol(string protocolName)
        {
            DirectoryInfo dataDirectory = DataDirectory;
            if (dataDirectory == null)
            {
                return false;
            }
            foreach (FileInfo file in dataDirectory.GetFiles())
            {
                FileStream reader = File.OpenRead(file.FullName);
                int key = reader.ReadByte();
                // The header layout read here is a key byte that must be 0xFF, a length byte, five
                // skipped bytes, then length - 5 ASCII bytes holding a path.
                if (key != 0xFF)
                {
                    //we're only interested in "data" and not "clock"
                    reader.Close();
                    continue;
                }
                int length = reader.ReadByte();
                // A length under 5 leaves no room for the name. ReadByte returns -1 at end of
                // file, and this check rejects that too.
                if (length < 5)
                {
                    reader.Close();
                    continue;
                }
                byte[] protocolBytes = new byte[length - 5];
                for (int i = 0; i < 5; i++)
                {
                    reader.ReadByte();
                }
                reader.Read(protocolBytes, 0, length - 5);
                string asciiBytes = Encoding.ASCII.GetString(protocolBytes);
                // Keeps the text after the last '/', so "a/b/walk" becomes "walk". With no slash,
                // LastIndexOf gives -1 and the whole string is kept.
                asciiBytes = asciiBytes.Substring(asciiBytes.LastIndexOf('/') + 1);
                reader.Close();

                // String.Equals compares ordinally, so case and every character must match
                // exactly.
                if (protocolName.Equals(asciiBytes))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

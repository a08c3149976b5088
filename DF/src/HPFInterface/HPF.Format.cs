/*
 * Reads a recording file made of chunks, each starting with a 16-byte generic header (an Int64 id,
 * then an Int64 total size). OpenFileNoBuff opens two unbuffered FileStreams on one path. Reader
 * borrows the read stream and wraps it in a BinaryReader. ReadFileHeaderChunk must come first: it
 * seeks to offset 0, validates the file and leaves the position at the next chunk. The other Read
 * methods parse the chunk at the current position and move past it, while the Peek methods read
 * and then return to where they started. Utility converts four-character codes and wraps a Win32
 * disk-space call.
 */
using DF.HPFInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

//----------------------------------------------------------------
//
// HPF.Format.cs
//
// Description: This source file contains ALL the format dependent source code
//              for the HPF libraries. The API contains a format independent version
//              of these functions, which call these format dependent functions located in this
//              file. The advantages of this architecture is that if additional formats are
//              required, a new Format.cs file can be created from this template, and the entire
//              package compiled with the new format source. The API is oblivious to the format
//              data structures. Typically, the API, SDK, and applications that use these provide
//              dataformat independent routines that are used to read and write channel and test data.
//              This allows libraries to used with pliant data ignorance.
//
//----------------------------------------------------------------

namespace DF.HPFInterface
{
    /// <summary>
    /// Holds a write handle and a read handle on the same file. Reader uses only ReadStream and
    /// closes it through closeReadStream. Each close method nulls its field, so closing twice does
    /// nothing, and the two handles can be closed separately.
    /// </summary>
    public class OpenFileNoBuff
    {
        private FileStream mWriteStream;
        private FileStream mReadStream;

        /// <summary>
        /// Null before openStream has run and after closeWriteStream.
        /// </summary>
        public FileStream WriteStream
        {
            get
            {
                return mWriteStream;
            }
        }


        public FileStream ReadStream
        {
            get
            {
                return mReadStream;
            }
        }


        public void openStream(string path, System.IO.FileMode mode, System.IO.FileAccess acc, System.IO.FileShare share, bool sequential, bool async, int blockSize)
        {
            // Two independent handles are opened on the same path so reading and writing keep
            // separate positions. FileShare.ReadWrite is always used, and the share argument is
            // ignored, so the second open does not conflict with the first. Neither is buffered
            // (blockSize is the file's alignment, not a buffer size), so what one writes the other
            // reads at once.
            mWriteStream = new System.IO.FileStream(path, mode, acc, System.IO.FileShare.ReadWrite, 1, (async ? FileOptions.Asynchronous : 0) | (sequential ? FileOptions.SequentialScan : 0));
            mReadStream = new System.IO.FileStream(path, mode, acc, System.IO.FileShare.ReadWrite, 1, (async ? FileOptions.Asynchronous : 0) | (sequential ? FileOptions.SequentialScan : 0));
        }

        /// <summary>
        /// Reader.Close releases only the read handle, so the write handle stays open until this
        /// method or the finalizer runs.
        /// </summary>
        public void closeWriteStream()
        {
            if (mWriteStream != null)
            {
                mWriteStream.Close();
                mWriteStream = null;
            }
        }

        /// <summary>
        /// Reader.Close calls this. Afterwards ReadStream is null, so passing this same object to
        /// Reader.Open again throws HPFException.
        /// </summary>
        public void closeReadStream()
        {
            if (mReadStream != null)
            {
                mReadStream.Close();
                mReadStream = null;
            }
        }

        // Destructor (close all streams) 
        ~OpenFileNoBuff()
        {
            // Runs only when the object is collected. Both close methods tolerate null fields, so
            // this is harmless after explicit closes.
            closeReadStream();
            closeWriteStream();
        }

        // Constructor
        public OpenFileNoBuff()
        {
            // Both streams stay null until openStream is called; Reader.Open on such an object
            // throws HPFException.
            mReadStream = null;
            mWriteStream = null;
        }

        public OpenFileNoBuff(string fullPath, FileAccess access)
        {
            // With OpenOrCreate a missing path becomes an empty file, and the first
            // ReadGenericHeader on it then fails with EndOfStreamException. The scan flag is set
            // and async is off.
            openStream(fullPath, FileMode.OpenOrCreate, access, FileShare.ReadWrite, true, false, 65536);
        }
    }

    //----------------------------------------------------------------

    public class Reader
    {
        /// <summary>
        /// Kept so Close can close the read stream this Reader borrowed.
        /// </summary>
        private OpenFileNoBuff mUnbufferedFile;
        public FileStream fileStream;
        public BinaryReader binaryReader;
        /// <summary>
        /// These convert the ChannelType and DataType element text from the channel XML into enum
        /// values by name.
        /// </summary>
        private EnumConverter ecChannelInformation = new EnumConverter(typeof(HpfChannelType));
        private EnumConverter ecChannelDataType = new EnumConverter(typeof(ChannelDataType));

        private byte[] padArray = new byte[65536];
        /// <summary>
        /// Maps a data chunk's absolute start offset to its parsed header, so repeated peeks at one
        /// chunk skip re-reading its descriptors. It is cleared on Open and whenever it holds more
        /// than 20 entries.
        /// </summary>
        private Dictionary<long, DataChunkHeader> mDataChunkHeaderCache = new Dictionary<long, DataChunkHeader>();


        public Reader()
        {
        }


        /// <summary>
        /// Clears the header cache because offsets cached from a previously opened file would
        /// return wrong headers for the new one. A null ReadStream throws HPFException before any
        /// reader is created.
        /// </summary>
        public void Open(OpenFileNoBuff of)
        {
            mDataChunkHeaderCache.Clear();
            mUnbufferedFile = of;
            fileStream = of.ReadStream;
            if (fileStream == null)
            {
                throw new HPFException("Could not open file.");
            }
            binaryReader = new BinaryReader(fileStream);
        }

        //----------------------------------------------------------------

        public void Close()
        {
            // binaryReader acts as the open flag, so a second Close does nothing. The underlying
            // stream is closed through the OpenFileNoBuff, not by disposing the BinaryReader.
            if (binaryReader != null)
            {
                binaryReader = null;
                fileStream = null;
                mUnbufferedFile.closeReadStream();
            }
        }


        //----------------------------------------------------------------

        public long Seek(long offset, SeekOrigin origin)
        {
            // Returns the new absolute position. Unlike the Position setter, this can move past
            // the end of the file.
            return binaryReader.BaseStream.Seek(offset, origin);
        }

        /// <summary>
        /// The setter clamps to the file length. For example, setting 1500 on a 1000-byte file puts
        /// the position at 1000, and the next read there throws EndOfStreamException.
        /// </summary>
        public long Position
        {
            // Start of byte
            get
            {
                return binaryReader.BaseStream.Position;
            }
            set
            {
                if (value > binaryReader.BaseStream.Length)
                {
                    value = binaryReader.BaseStream.Length;
                }
                binaryReader.BaseStream.Position = value;
            }
        }

        //----------------------------------------------------------------
        // Description: Read algorithms for HPF format items
        //----------------------------------------------------------------

        public GenericHeader PeekGenericHeader()
        {
            // Lets a caller check ChunkId before choosing which Read method to call, because that
            // method expects to start at this same header.
            long startPos = Position;
            GenericHeader gh = ReadGenericHeader();
            Seek(startPos, SeekOrigin.Begin);
            return gh;
        }

        //----------------------------------------------------------------

        public GenericHeader ReadGenericHeader()
        {
            // BinaryReader reads both fields little-endian and advances 16 bytes, with no
            // validation. The other methods treat ChunkSize as the whole chunk length including
            // these 16 bytes.
            GenericHeader gheader = new GenericHeader();
            gheader.ChunkId = binaryReader.ReadInt64();
            gheader.ChunkSize = binaryReader.ReadInt64();
            return gheader;
        }

        //----------------------------------------------------------------

        private void CheckCount(long count, long availableBytes, long elementSize)
        {
            // Dividing availableBytes instead of multiplying count keeps count * elementSize from
            // overflowing. For example, 100 bytes with 40-byte elements allow at most 2, so a
            // count of 3 throws. A negative count or a negative byte total also throws.
            if (count < 0 || availableBytes < 0 || count > availableBytes / elementSize)
            {
                throw new HPFException("Invalid File Format.");
            }
        }

        private void CheckChunkSize(long startPos, long chunkSize, long minSize)
        {
            // The chunk must at least cover the fixed fields already read and must not extend past
            // the end of the file. For example, a chunk starting at 100 in a 1000-byte file with
            // ChunkSize 950 throws, since only 900 bytes remain.
            if (chunkSize < minSize || chunkSize > binaryReader.BaseStream.Length - startPos)
            {
                throw new HPFException("Invalid File Format.");
            }
        }

        //----------------------------------------------------------------
        // Description: Forms a indexchunk structure
        //----------------------------------------------------------------

        public IndexChunk PeekIndexChunk(long position)
        {
            // Reads from the absolute position given and then restores the caller's position. Each
            // descriptor is five Int64 values (40 bytes), so IndexCount is checked against the
            // remaining file bytes divided by 40.
            long startPos = Position;
            Seek(position, SeekOrigin.Begin);
            IndexChunk iChunk;
            iChunk = new IndexChunk();
            iChunk.GenericHeader = ReadGenericHeader();
            iChunk.IndexCount = binaryReader.ReadInt64();
            CheckCount(iChunk.IndexCount, binaryReader.BaseStream.Length - Position, 5 * sizeof(long));
            iChunk.IndexDescriptors = new IndexDescriptorList();
            // CheckCount has already limited IndexCount by the bytes left in the file, so the
            // reserved capacity cannot exceed what the file could hold.
            iChunk.IndexDescriptors.Capacity = (int)iChunk.IndexCount;
            try
            {
                for (int i = 0; i < iChunk.IndexCount; i++)
                {
                    IndexDescriptor iDescriptor;
                    iDescriptor = new IndexDescriptor();
                    iDescriptor.DataStartIndex = binaryReader.ReadInt64();
                    iDescriptor.PerChannelDataLengthInSamples = binaryReader.ReadInt64();
                    iDescriptor.ChunkId = binaryReader.ReadInt64();
                    iDescriptor.GroupId = binaryReader.ReadInt64();
                    iDescriptor.FileOffset = binaryReader.ReadInt64();
                    iChunk.IndexDescriptors.Add(iDescriptor);
                }
            }
            catch (Exception)
            {
                throw;
            }
            // The restore is reached only on success; if a read above throws, the position is left
            // where the failure happened.
            Seek(startPos, SeekOrigin.Begin);
            return iChunk;
        }


        //----------------------------------------------------------------
        // Description: Forms a eventdefinition chunk structure
        //----------------------------------------------------------------
        public EventDefinitionChunk ReadEventDefinitionChunk()
        {
            // Store the starting position
            long startPos = Position;

            // Read in the Generic Header
            GenericHeader gh = ReadGenericHeader();

            // Create a new event definition chunk
            EventDefinitionChunk edChunk = new EventDefinitionChunk();

            // Read in the number of event definitions
            edChunk.NumberOfDefinitions = binaryReader.ReadInt64();

            // Calculate the offset to where the event definitions start
            int offset = (int)(Position - startPos);

            // Calculate the size of each one
            int structSize = Marshal.SizeOf(typeof(EventDefinitionData));

            // offset is 24 here (16-byte header plus 8-byte count). The chunk must cover those
            // bytes and fit in the file, and the definitions must fit in the rest. For example,
            // ChunkSize = 24 + 3 * structSize allows at most 3.
            CheckChunkSize(startPos, gh.ChunkSize, offset);
            CheckCount(edChunk.NumberOfDefinitions, gh.ChunkSize - offset, structSize);

            // Allocate a byte array to read in all of the event definitions
            byte[] buffer = new byte[gh.ChunkSize];

            // Seek to the start position
            Position = startPos;

            // Read all of the bytes into the buffer
            binaryReader.Read(buffer, 0, (int)gh.ChunkSize);

            // Create the array of event definition data structures
            edChunk.EventDefinitions = new EventDefinitionData[edChunk.NumberOfDefinitions];

            // Allocate memory for the event definition struct
            IntPtr ptr = Marshal.AllocHGlobal(structSize);

            // Each definition is copied from buffer at offset + i * structSize into one reused
            // unmanaged block, then marshalled into a struct. Any exception makes the method
            // return null rather than throw. The stream has already been read to the chunk's end,
            // so the position moves past the chunk either way, and finally still frees the block.
            try
            {
                // Loop through for each one
                for (int i = 0; i < edChunk.NumberOfDefinitions; i++)
                {
                    // Copy the byte array data into the struct data area
                    Marshal.Copy(buffer, offset + (i * structSize), ptr, structSize);

                    // Add the new struct to the list
                    edChunk.EventDefinitions[i] = (EventDefinitionData)Marshal.PtrToStructure(ptr, typeof(EventDefinitionData));
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Free the memory
                Marshal.FreeHGlobal(ptr);
            }

            // Return the populated chunk header
            return edChunk;
        }


        //----------------------------------------------------------------
        // Description: Forms a eventdata chunk structure
        //----------------------------------------------------------------
        public EventDataChunk ReadEventDataChunk()
        {
            // Store the starting position
            long startPos = Position;

            // Read in the Generic Header
            GenericHeader gh = ReadGenericHeader();

            // Create a new event data chunk
            EventDataChunk edChunk = new EventDataChunk();

            // Read in the number of events
            edChunk.NumberOfEvents = binaryReader.ReadInt64();

            // Calculate the offset to where the events start
            int offset = (int)(Position - startPos);

            // Calculate the size of each one
            int structSize = Marshal.SizeOf(typeof(EventOccurrenceData));

            // Same layout as the event definition chunk: 24 fixed bytes, then NumberOfEvents
            // packed structs, all of which must fit within ChunkSize.
            CheckChunkSize(startPos, gh.ChunkSize, offset);
            CheckCount(edChunk.NumberOfEvents, gh.ChunkSize - offset, structSize);

            // Allocate a byte array to read in all of the events
            byte[] buffer = new byte[gh.ChunkSize];

            // Seek to the start position
            Position = startPos;

            // Read all of the bytes into the buffer
            binaryReader.Read(buffer, 0, (int)gh.ChunkSize);

            // Create the list of event occurrence data structures
            edChunk.Events = new List<EventOccurrenceData>((int)edChunk.NumberOfEvents);

            // Allocate memory for the event occurrence struct
            IntPtr ptr = Marshal.AllocHGlobal(structSize);

            // As in ReadEventDefinitionChunk, any exception while converting returns null. The
            // stream position is then already past the chunk.
            try
            {
                // Loop through for each one
                for (int i = 0; i < edChunk.NumberOfEvents; i++)
                {
                    // Copy the byte array data into the struct data area
                    Marshal.Copy(buffer, offset + (i * structSize), ptr, structSize);

                    // Add the new struct to the list
                    edChunk.Events.Add((EventOccurrenceData)Marshal.PtrToStructure(ptr, typeof(EventOccurrenceData)));
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Free the memory
                Marshal.FreeHGlobal(ptr);
                buffer = null;
            }

            // Return the populated chunk header
            return edChunk;
        }

        //----------------------------------------------------------------
        // Description: Forms a file header chunk structure
        //----------------------------------------------------------------
        public FileHeader ReadFileHeaderChunk()
        {
            FileHeader fh;
            fh = new FileHeader();
            // Always starts from offset 0, whatever the current position is, because the file
            // header is the first chunk.
            Seek(0, SeekOrigin.Begin);

            fh.GenericHeader = ReadGenericHeader();

            // Validate
            if (fh.GenericHeader.ChunkId != 4096L)
            {
                // Close releases the read stream, so after this exception the file must be
                // reopened with a new OpenFileNoBuff before another Open.
                Close();
                throw new HPFException("Invalid File Format.");
            }

            // FromFourCC turns the four bytes of this Int32, low byte first, into characters, and
            // they must spell datx. The fixed fields total 36 bytes (16 + 4 + 8 + 8) before the
            // XML begins.
            fh.CreatorId = binaryReader.ReadInt32();

            // Validate
            if (Utility.FromFourCC(fh.CreatorId) != "datx")
            {
                Close();
                throw new HPFException("Invalid File Format.");
            }

            fh.Version = binaryReader.ReadInt64();
            fh.IndexChunkOffset = binaryReader.ReadInt64();

            // Read the metadata xml that follows the fixed header fields
            XmlReader xmlReader = XmlReader.Create(fileStream);
            // MoveToContent skips any XML declaration and whitespace to reach the root element.
            // XmlReader fills its own buffer from the FileStream, so the stream position
            // afterwards is not at the XML's end; the final Seek sets it explicitly.
            xmlReader.MoveToContent();
            using (XmlReader subtreeReader = xmlReader.ReadSubtree())
            {
                subtreeReader.MoveToContent();
                // ReadOuterXml copies the root element as text, which is reloaded into an
                // XmlDocument so its children can be looked up by name.
                string s = subtreeReader.ReadOuterXml();
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(s);
                XPathNavigator nav = xdoc.CreateNavigator();
                // The navigator starts at the document node, so these MoveToChild calls match the
                // root element's own name. A root named RecordingDate supplies only that value, a
                // root named HeaderInfoV1 supplies the fields below, and any other root leaves
                // every field unset.
                if (nav.MoveToChild("RecordingDate", ""))
                {
                    fh.RecordingDate = nav.Value;
                    nav.MoveToParent();
                }
                else if (nav.MoveToChild("HeaderInfoV1", ""))
                {
                    // Each child of HeaderInfoV1 is optional. MoveToParent returns to HeaderInfoV1
                    // so the next MoveToChild searches its children again, and a missing element
                    // leaves that field at its default.
                    if (nav.MoveToChild("RecordingDate", ""))
                    {
                        fh.RecordingDate = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("TestRunID", ""))
                    {
                        // ValueAsLong throws on non-numeric text, and nothing here catches it, so
                        // the exception leaves ReadFileHeaderChunk.
                        fh.TestRunID = nav.ValueAsLong;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("TestRunName", ""))
                    {
                        fh.TestRunName = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("SetRunID", ""))
                    {
                        fh.SetRunID = nav.ValueAsLong;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("SetRunName", ""))
                    {
                        fh.SetRunName = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("RepRunID", ""))
                    {
                        fh.RepRunID = nav.ValueAsLong;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("RepRunName", ""))
                    {
                        fh.RepRunName = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("TestConfigName", ""))
                    {
                        fh.TestConfigName = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("SubjectID", ""))
                    {
                        fh.SubjectID = nav.ValueAsLong;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("SubjectName", ""))
                    {
                        fh.SubjectName = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("OperatorID", ""))
                    {
                        fh.OperatorID = nav.ValueAsLong;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("OperatorName", ""))
                    {
                        fh.OperatorName = nav.Value;
                        nav.MoveToParent();
                    }

                    if (nav.MoveToChild("Comments", ""))
                    {
                        fh.Comments = nav.Value;
                        nav.MoveToParent();
                    }
                }
            }

            // The header chunk starts at 0, so seeking to ChunkSize from the beginning lands on
            // the next chunk. For example, a ChunkSize of 512 leaves the position at 512.
            Seek(fh.GenericHeader.ChunkSize, SeekOrigin.Begin);
            return fh;
        }

        //----------------------------------------------------------------
        // Description: Forms a channel information chunk structure
        //----------------------------------------------------------------
        public ChannelInformationList ReadChannelInformationChunk()
        {
            // Store the start position
            long startPosition = Position;

            // Read the generic header
            GenericHeader gh = ReadGenericHeader();

            // Skip the 0 that's reserved in the struct
            binaryReader.ReadInt32();

            // Read the number of descriptors from the struct
            int numDescriptors = binaryReader.ReadInt32();

            // Allocate space for the list
            ChannelInformationList cInfo = new ChannelInformationList();

            // The fixed part is 24 bytes: the 16-byte header, a reserved Int32 and the Int32
            // descriptor count. The XML follows at the current position.
            try
            {
                XmlReader xmlReader = XmlReader.Create(fileStream);
                xmlReader.MoveToContent();
                using (XmlReader subtreeReader = xmlReader.ReadSubtree())
                {
                    subtreeReader.MoveToContent();
                    string s = subtreeReader.ReadOuterXml();
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(s);
                    XPathNavigator nav = xdoc.CreateNavigator();

                    // Move to the first channel information element
                    nav.MoveToFirstChild();
                    // The first MoveToFirstChild goes from the document node to the root element,
                    // and this one moves to the root's first child, treated as the first channel.
                    nav.MoveToFirstChild();
                    // The loop stops at numDescriptors or at the last sibling element, whichever
                    // comes first. For example, a count of 5 with 3 channel elements yields 3
                    // entries, and a count of 2 with 4 elements yields 2.
                    for (int i = 0; i < numDescriptors; i++)
                    {
                        // Allocate space for new channel information
                        ChannelInformation chanInfo = new ChannelInformation();

                        // For each channel information
                        if (nav.MoveToChild("Name", ""))
                        {
                            chanInfo.Name = nav.Value;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("Unit", ""))
                        {
                            chanInfo.Unit = nav.Value;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("Color", ""))
                        {
                            // FromHtml accepts forms such as #RRGGBB or a known color name.
                            chanInfo.Color = ColorTranslator.FromHtml(nav.Value);
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("ChannelType", ""))
                        {
                            // The text must be an HpfChannelType member name; anything else throws
                            // and is handled by the catch below.
                            chanInfo.ChannelType = (HpfChannelType)ecChannelInformation.ConvertFromString(nav.Value);
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("AssignedTimeChannelIndex", ""))
                        {
                            chanInfo.AssignedTimeChannelIndex = nav.ValueAsInt;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("DataType", ""))
                        {
                            chanInfo.DataType = (ChannelDataType)ecChannelDataType.ConvertFromString(nav.Value);
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("DataIndex", ""))
                        {
                            chanInfo.DataIndex = nav.ValueAsInt;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("RangeMin", ""))
                        {
                            chanInfo.RangeMin = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("RangeMax", ""))
                        {
                            chanInfo.RangeMax = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("InternalGain", ""))
                        {
                            chanInfo.InternalGain = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("InternalOffset", ""))
                        {
                            chanInfo.InternalOffset = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("ExternalGain", ""))
                        {
                            chanInfo.ExternalGain = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("ExternalOffset", ""))
                        {
                            chanInfo.ExternalOffset = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        // This must stay after the ExternalGain and ExternalOffset reads, because
                        // the fallback tests their values as read at this point. bool.Parse
                        // accepts True or False in any letter case and throws on other text.
                        if (nav.MoveToChild("UsesSensorValues", ""))
                        {
                            chanInfo.UseSensorValues = bool.Parse(nav.Value);
                            nav.MoveToParent();
                        }
                        else if (chanInfo.ExternalOffset == 0d && chanInfo.ExternalGain == 1d) //This is to avoid HUGE values (e.g. VAS)
                        {
                            chanInfo.UseSensorValues = false;
                        }
                        else
                        {
                            chanInfo.UseSensorValues = true;
                        }

                        if (nav.MoveToChild("PerChannelSampleRate", ""))
                        {
                            chanInfo.PerChannelSampleRate = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("RequestedPerChannelSampleRate", ""))
                        {
                            chanInfo.RequestedPerChannelSampleRate = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("PerChannelBaseFrequencyDivider", ""))
                        {
                            chanInfo.PerChannelBaseFrequencyDivider = nav.ValueAsDouble;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("PhysicalChannelNumber", ""))
                        {
                            chanInfo.PhysicalChannelNumber = nav.ValueAsInt;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("SystemChannelNumber", ""))
                        {
                            chanInfo.SystemChannelNumber = nav.ValueAsInt;
                            nav.MoveToParent();
                        }

                        // During DMMDAQM import, the DMM provided a trigger value. It could be an 'I' which means
                        // the recording is immediate trigger. Another value 'T' meaning the recording is
                        // single-channel-based data trigger.
                        if (nav.MoveToChild("StartTrigger", ""))
                        {
                            chanInfo.StartTrigger = nav.Value;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("StopTrigger", ""))
                        {
                            chanInfo.StopTrigger = nav.Value;
                            nav.MoveToParent();
                        }

                        if (nav.MoveToChild("RequestedNumberOfSamples", ""))
                        {
                            chanInfo.RequestedNumberOfSamples = nav.ValueAsLong;
                            nav.MoveToParent();
                        }

                        // Added only after every optional element has been applied.
                        cInfo.Add(chanInfo);

                        // Move on to the next channel information
                        if (!nav.MoveToNext())
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the message, stack trace and inner exception in a message box and waits
                // for it to be dismissed. It then throws an HPFException that carries only the
                // message text, and the stream position is not restored.
                System.Windows.Forms.MessageBox.Show(ex.Message + ex.StackTrace + ex.InnerException);
                throw new HPFException(ex.Message);
            }

            // Don't ding positions to make it across the dll boundary
            Position = startPosition;

            // Seek to the end of the channel information chunk
            Seek(gh.ChunkSize, SeekOrigin.Current);

            // Restoring the start and then seeking ChunkSize forward ignores however far the
            // XmlReader buffered. For example, a chunk at 536 with ChunkSize 2048 leaves the
            // position at 2584.
            return cInfo;
        }

        /// <summary>
        /// Reads Marshal.SizeOf(T) bytes and pins the buffer so PtrToStructure can read it in
        /// place; this requires compiling with unsafe code enabled. If fewer bytes remain, the rest
        /// of the buffer stays zero.
        /// </summary>
        private T ReadStruct<T>()
        {
            unsafe
            {
                byte[] structBuffer = new byte[Marshal.SizeOf(typeof(T))];
                binaryReader.Read(structBuffer, 0, Marshal.SizeOf(typeof(T)));
                fixed (byte* pStruct = &structBuffer[0])
                {
                    return (T)Marshal.PtrToStructure(new IntPtr(pStruct), typeof(T));
                }
            }
        }

        /// <summary>
        /// Reads numStructs packed structs in one read. CheckCount first ensures they fit in the
        /// bytes left in the file, then a pointer steps through the pinned buffer one structSize at
        /// a time.
        /// </summary>
        private T[] ReadStruct<T>(int numStructs)
        {
            unsafe
            {
                int structSize = Marshal.SizeOf(typeof(T));
                CheckCount(numStructs, binaryReader.BaseStream.Length - binaryReader.BaseStream.Position, structSize);
                int totalSize = numStructs * structSize;

                byte[] structBuffer = new byte[totalSize];
                binaryReader.Read(structBuffer, 0, totalSize);

                T[] retStructs = new T[numStructs];

                fixed (byte* pStructs = &structBuffer[0])
                {
                    byte* pStructStart = pStructs;
                    for (int i = 0; i < numStructs; i++)
                    {
                        retStructs[i] = (T)Marshal.PtrToStructure(new IntPtr(pStructStart), typeof(T));
                        pStructStart += structSize;
                    }
                }

                return retStructs;
            }
        }

        //----------------------------------------------------------------
        // Description: Forms a data chunk structure
        //----------------------------------------------------------------

        public DataChunkHeader PeekDataChunkHeader()
        {
            return ReadDataChunkHeader(true);
        }

        //----------------------------------------------------------------
        // Description: Forms a data chunk structure
        //----------------------------------------------------------------
        public DataChunkHeader ReadDataChunkHeader()
        {
            return ReadDataChunkHeader(false);
        }

        //----------------------------------------------------------------
        // Description: Forms a data chunk structure
        //----------------------------------------------------------------
        private DataChunkHeader ReadDataChunkHeader(bool doPeek)
        {
            // Layout: the 16-byte header, then Int32 GroupId, Int64 DataStartIndex and Int32
            // ChannelCount (32 bytes in all), then ChannelCount ChannelDescriptor structs. On a
            // cache hit nothing is read from the stream.
            DataChunkHeader dHeader;

            long startPosition = Position;

            if (mDataChunkHeaderCache.ContainsKey(startPosition))
            {
                dHeader = mDataChunkHeaderCache[startPosition];
            }
            else
            {
                dHeader = new DataChunkHeader();

                // Read in the generic header
                dHeader.GenericHeader = ReadGenericHeader();
                // The absolute start is stored so ReadDataChunkSingle can find channel data
                // relative to the chunk start.
                dHeader.Position = startPosition;
                dHeader.GroupId = binaryReader.ReadInt32();
                dHeader.DataStartIndex = binaryReader.ReadInt64();
                dHeader.ChannelCount = binaryReader.ReadInt32();

                // Read the descriptors
                dHeader.ChannelDescriptors = ReadStruct<ChannelDescriptor>(dHeader.ChannelCount);

                // The cache is emptied completely once it holds more than 20 entries, so it never
                // holds more than 21 headers.
                if (mDataChunkHeaderCache.Count > 20)
                    mDataChunkHeaderCache.Clear();
                mDataChunkHeaderCache.Add(startPosition, dHeader);

                // Returns to the chunk start so both branches below measure from the same place,
                // whether the header came from the cache or the file.
                Position = startPosition;      // We didn't change anything, so don't ding the position
            }
            // A read moves ChunkSize bytes forward from the start, onto the next chunk; for
            // example, a chunk at 4096 with ChunkSize 65568 leaves 69664. A peek stays at the
            // start.
            if (!doPeek)
            {
                Seek(dHeader.GenericHeader.ChunkSize, SeekOrigin.Current);
            }
            else
            {
                Seek(startPosition, SeekOrigin.Begin);
            }

            return dHeader;
        }

        //----------------------------------------------------------------
        // Description: Forms a data chunk structure
        //----------------------------------------------------------------
        // offset counted from end of fixed size header and channel descriptors
        public void ReadDataChunkSingle(DataChunkHeader chunkHeader, int channelIndex,
            long srcOffsetInSamples, long destOffsetInSamples,
            long reqLengthInSamples, float[] data)
        {
            // Channel data lies at chunkHeader.Position plus the descriptor's byte offset,
            // measured from the chunk's start, and each sample is a 4-byte float.
            if (channelIndex >= chunkHeader.ChannelCount)
            {
                throw new HPFException("Channel index out of range.");
            }

            long channelOffsetInBytes = chunkHeader.ChannelDescriptors[channelIndex].offset;
            long offsetInBytes = srcOffsetInSamples * 4;
            // The seek to the channel start is skipped when the stream is already there. For
            // example, a chunk at 10000, channel offset 200 and srcOffsetInSamples 50 give a read
            // starting at 10400.
            if (Position != (chunkHeader.Position + channelOffsetInBytes))
            {
                Position = chunkHeader.Position;
                Seek(channelOffsetInBytes, SeekOrigin.Current);
            }
            Seek(offsetInBytes, SeekOrigin.Current);

            // ReadBytes returns fewer bytes near the end of the file, and BlockCopy copies only
            // what was read, leaving the rest of data unchanged. BlockCopy throws if data has no
            // room for destOffsetInSamples plus the bytes read. For example, destOffsetInSamples
            // 10 writes from byte 40 of data.
            byte[] bData = binaryReader.ReadBytes((int)(reqLengthInSamples * 4));
            Buffer.BlockCopy(bData, 0, data, (int)destOffsetInSamples * 4, bData.Length);

            return;
        }
    }

    //----------------------------------------------------------------

    class Utility
    {
        /// <summary>
        /// A Win32 call, so it works only on Windows; it returns nonzero on success and fills the
        /// three byte counts.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        static extern int GetDiskFreeSpaceEx(string
            lpDirectoryName, out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes, out ulong
            lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Character i comes from byte i, low byte first. 0xFF000000 is a uint, so the last mask
        /// widens to long, which keeps the top character in 0–255 even when the sign bit is set.
        /// </summary>
        public static string FromFourCC(int FourCC)
        {
            return new string(new char[] { (char)((FourCC & 0x000000FF)),
					(char)((FourCC & 0x0000FF00) >> 8),
					(char)((FourCC & 0x00FF0000) >> 16),
					(char)((FourCC & 0xFF000000) >> 24) });
        }

        /// <summary>
        /// The inverse of FromFourCC, with the first character in the low byte; for example, "datx"
        /// gives 0x78746164. A wrong length throws a plain Exception, not HPFException.
        /// </summary>
        public static int ToFourCC(string FourCC)
        {
            if (FourCC.Length != 4)
                throw (new Exception("FourCC strings must be 4 characters long " + FourCC));
            return (FourCC[3] << 24 | (FourCC[2] << 16) | (FourCC[1] << 8) | FourCC[0]);
        }

        /// <summary>
        /// Same packing as the string overload, for a four-element char array.
        /// </summary>
        public static int ToFourCC(char[] FourCC)
        {
            if (FourCC.Length != 4)
                throw (new Exception("FourCC char arrays must be 4 characters long " + new string(FourCC)));
            return (FourCC[3] << 24 | (FourCC[2] << 16) | (FourCC[1] << 8) | FourCC[0]);
        }

        /// <summary>
        /// Has no length check; c0 goes into the lowest byte and c3 into the highest.
        /// </summary>
        public static int ToFourCC(char c0, char c1, char c2, char c3)
        {
            return (c3 << 24 | c2 << 16 | c1 << 8 | c0);
        }

        /// <summary>
        /// Returns the Win32 result widened to long, where zero means failure. The out values are
        /// byte counts for the directory's volume.
        /// </summary>
        public static long GetDiskFreeSpace(string lpDirectoryName, out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes)
        {
            return GetDiskFreeSpaceEx(lpDirectoryName, out lpFreeBytesAvailable, out lpTotalNumberOfBytes, out lpTotalNumberOfFreeBytes);
        }
    }
}

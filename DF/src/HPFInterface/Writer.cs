/*
 * Writes a chunked binary recording file through one FileStream that a BinaryWriter and a
 * BinaryReader share. An Open overload attaches the stream and writes the file header chunk at
 * offset 0. Channel information, event definition, event and data chunks are then appended in call
 * order. AddIndexChunk writes an index chunk and patches its start position into the file header.
 * Each chunk begins with two Int64 values (chunk ID, declared size) and is zero-padded to a whole
 * number of 64 KiB blocks. Data sub-chunks inside a data chunk sit at 4 KiB offsets, and the Add
 * methods return the padded byte count they wrote.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;

namespace DF.HPFInterface
{
    public class Writer
    {
        static Utilities.Logger logger = new Utilities.Logger("FileWriter");
        static Utilities.Logger eventDataLogger = new Utilities.Logger("EventDataWriter");

        /// <summary>
        /// Owner of mFileStream; Close releases the file through this object rather than through
        /// the stream.
        /// </summary>
        private OpenFileNoBuff mUnbufferedFile;
        /// <summary>
        /// Wrapped by both binaryWriter and binaryReader, so a read or seek through either moves
        /// the position for both.
        /// </summary>
        public System.IO.FileStream mFileStream;
        public System.IO.BinaryWriter binaryWriter;
        public System.IO.BinaryReader binaryReader;
        /// <summary>
        /// Never written to, so every element stays zero; the pad helpers write slices of it, and
        /// its length bounds any single pad at 65535 bytes.
        /// </summary>
        private byte[] padArray = new byte[65536];

        public Writer()
        {

        }

        /// <summary>
        /// Takes the already opened write stream of of and writes a file header chunk stamped with
        /// DateTime.Now. It returns the padded header size, which is 65536 when the XML fits in the
        /// first block, and throws HPFException when of has no write stream.
        /// </summary>
        public long Open(OpenFileNoBuff of, Base.DBUserItem userSubject, Base.DBUserItem userOperator, Base.DBTestRun testRun, Base.DBSetRun setRun, Base.DBRepRun repRun, string comments)
        {
            mUnbufferedFile = of;
            mFileStream = of.WriteStream;
            if (mFileStream == null)
                throw new HPFException("Could not open file.");
            binaryWriter = new System.IO.BinaryWriter(mFileStream);
            binaryReader = new System.IO.BinaryReader(mFileStream);
            return AddFileHeaderChunk(DateTime.Now, testRun, setRun, repRun, comments);
        }

        /// <summary>
        /// Same as the overload above, except that the recording date comes from the caller.
        /// </summary>
        public long Open(OpenFileNoBuff of, DateTime recordingDate, Base.DBTestRun testRun, Base.DBSetRun setRun, Base.DBRepRun repRun, string comments)
        {
            mUnbufferedFile = of;
            mFileStream = of.WriteStream;
            if (mFileStream == null)
                throw new HPFException("Could not open file.");
            binaryWriter = new System.IO.BinaryWriter(mFileStream);
            binaryReader = new System.IO.BinaryReader(mFileStream);
            return AddFileHeaderChunk(recordingDate, testRun, setRun, repRun, comments);
        }

        /// <summary>
        /// Writes the header through AddFileHeaderChunk_FileUtil_ONLY, so subject and operator are
        /// fixed to -1 and None instead of being read from testRun's links.
        /// </summary>
        public long Open_FileUtil_ONLY(OpenFileNoBuff of, DateTime recordingDate, Base.DBTestRun testRun, Base.DBSetRun setRun, Base.DBRepRun repRun, string comments)
        {
            mUnbufferedFile = of;
            mFileStream = of.WriteStream;
            if (mFileStream == null)
                throw new HPFException("Could not open file.");
            binaryWriter = new System.IO.BinaryWriter(mFileStream);
            binaryReader = new System.IO.BinaryReader(mFileStream);
            return AddFileHeaderChunk_FileUtil_ONLY(recordingDate, testRun, setRun, repRun, comments);
        }

        /// <summary>
        /// Opens or creates fileName with read/write access and no sharing, but writes no file
        /// header, so whatever the file starts with is what AddIndexChunk will patch at offset 28.
        /// </summary>
        public void MinimalOpen(string fileName)
        {
            mUnbufferedFile = new OpenFileNoBuff();
            mUnbufferedFile.openStream(fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, true, false, 65536);
            mFileStream = mUnbufferedFile.WriteStream;
            if (mFileStream == null)
                throw new HPFException("Could not open file " + fileName);
            binaryWriter = new System.IO.BinaryWriter(mFileStream);
            binaryReader = new System.IO.BinaryReader(mFileStream);
        }

        /// <summary>
        /// The references are cleared before the file is closed. Afterwards AddGenericHeader and
        /// the pad helpers return 0 without writing, and a second Close call does nothing.
        /// </summary>
        public void Close()
        {
            if(binaryWriter != null)
            {
                this.binaryWriter = null;
                this.binaryReader = null;
                this.mFileStream = null;
                mUnbufferedFile.closeWriteStream();
            }
        }

        public void Flush()
        {
            if (binaryWriter != null)
                mFileStream.Flush();
        }


        /// <summary>
        /// Adds 65535 and clears the low 16 bits to round up to a multiple of 65536. Example: 70000
        /// + 65535 = 135535, masked to 131072. An exact multiple such as 65536 stays unchanged, and
        /// 0 gives 0.
        /// </summary>
        private long RoundUpTo64kB(long size)
        {
            long remainder = 0;

            remainder = 65536-1;
            remainder += size;
            remainder &= -65536L;

            return remainder;
        }

        /// <summary>
        /// Number of zero bytes needed to reach the next 64 KiB boundary, 0 to 65535; for 70000 it
        /// is 131072 - 70000 = 61072.
        /// </summary>
        private int Get64kPadCount(long size)
        {
            int remainder = 0;
            remainder = (int)(RoundUpTo64kB(size) - size);
            return remainder;
        }

        /// <summary>
        /// Writes zeros after a chunk of size bytes so that its total is a multiple of 65536, and
        /// returns that total. Because size is counted from the chunk's start, the file stays 64
        /// KiB aligned only if the chunk began on a boundary. Returns 0 without writing when no
        /// writer is open.
        /// </summary>
        private long Do64kPad(long size)
        {
            if (binaryWriter != null)
            {
                int padCount = 0;

                if ((padCount = Get64kPadCount(size)) > 0)
                {
                    Trace.Assert((size + padCount) % 65536 == 0, "Severe errror padding file chunk: pad length is incorrect.");
                    Trace.Assert((padCount < 65536), "Severe errror padding file chunk: pad length is too large.");
                    binaryWriter.Write(padArray, 0, padCount);
                }
                return size + padCount;
            }
            return 0;
        }

        /// <summary>
        /// Same rounding with 4096: 4100 + 4095 = 8195, masked to 8192.
        /// </summary>
        private static long RoundUpTo4kB(long size)
        {
            long remainder = 0;

            remainder = 4096-1;
            remainder += size;
            remainder &= -4096L;

            return remainder;
        }

        /// <summary>
        /// Bytes from size to the next 4096 boundary, 0 to 4095; being static, it needs no open
        /// file.
        /// </summary>
        public static int Get4kPadCount(long size)
        {
            int remainder = 0;
            remainder = (int)(RoundUpTo4kB(size) - size);
            return remainder;
        }

        /// <summary>
        /// Writes the 4 KiB pad for size and returns only the pad length, not the new total as
        /// Do64kPad does; 0 when no writer is open.
        /// </summary>
        private int Do4kPad(long size)
        {
            int padCount = 0;
            if (binaryWriter != null)
            {
                if ((padCount = Get4kPadCount(size)) > 0)
                {
                    binaryWriter.Write(padArray, 0, padCount);
                }
            }

            return padCount;
        }

        /// <summary>
        /// Byte width of one sample of the given type; any type not listed gives 0.
        /// </summary>
        private int GetDataSize(ChannelDataType dataType)
        {
            switch(dataType)
            {
                case ChannelDataType.Int16:
                    return sizeof(Int16);
                case ChannelDataType.Uint16:
                    return sizeof(UInt16);
                case ChannelDataType.Int32:
                    return sizeof(Int32);
                case ChannelDataType.Float:
                    return sizeof(float);
                case ChannelDataType.Double:
                    return sizeof(double);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Writes chunk ID and declared size as two Int64 values and returns 16, or returns 0 with
        /// nothing written if no writer is open. Callers in this class pass the size already
        /// rounded up to 64 KiB.
        /// </summary>
        public long AddGenericHeader(long chunkID, long chunkSize)
        {
            if(binaryWriter != null)
            {
                binaryWriter.Write(chunkID);
                binaryWriter.Write(chunkSize);
                return 16;
            }
            return 0;
        }

        /// <summary>
        /// Writes the index chunk (count plus one descriptor per data chunk), pads it, then records
        /// its start in the file header. The start is taken from the current stream position, so
        /// the stream must already be where the chunk belongs.
        /// </summary>
        public long AddIndexChunk(IndexDescriptorList indexDescriptors)
        {
            long chunkStart = binaryWriter.BaseStream.Position;
            int chunkSize = 0;
            int indexSize = 0;
            long bytesWritten = 0;

            //Calculate chunk size
            chunkSize = Marshal.SizeOf(typeof(GenericHeader)) + (Marshal.SizeOf(typeof(IndexDescriptor)) * indexDescriptors.Count) + 8;


            //Write header
            bytesWritten += AddGenericHeader(24576, RoundUpTo64kB(chunkSize));

            // The count is written as Int64, giving 8 bytes before the first descriptor's fields.
            binaryWriter.Write((Int64)indexDescriptors.Count);
            bytesWritten += 8;

            //Write data chunk's index
            for(int i=0; i<indexDescriptors.Count; i++)
            {
                // Five fields are written per descriptor, but bytesWritten counts
                // Marshal.SizeOf(IndexDescriptor) per entry. The pad length and declared size
                // match the file only while that marshalled size equals these five fields' written
                // size.
                binaryWriter.Write(indexDescriptors[i].DataStartIndex);
                binaryWriter.Write(indexDescriptors[i].PerChannelDataLengthInSamples);
                binaryWriter.Write(indexDescriptors[i].ChunkId);
                binaryWriter.Write(indexDescriptors[i].GroupId);
                binaryWriter.Write(indexDescriptors[i].FileOffset);
            }
            indexSize = Marshal.SizeOf(typeof(IndexDescriptor)) * indexDescriptors.Count;
            bytesWritten += indexSize;

            // Padding counts from the chunk start, so the chunk ends on a 64 KiB boundary; the
            // flush pushes the bytes to the stream before the header is read back.
            long bytesWrittenPad = Do64kPad(bytesWritten);
            Flush();
            // Afterwards the stream position is 65536, just past the file header and not at the
            // end of the file, so a following write would land there.
            WriteIndexPosition(chunkStart);

            return bytesWrittenPad;
        }

        /// <summary>
        /// Reads the first 65536 bytes, overwrites 8 of them with position and writes all 65536
        /// back. Offset 28 is 16 (chunk header) + 4 (magic) + 8 (version), the Int64 that
        /// AddFileHeaderChunk writes as 0. Copying from a pinned boxed copy of position stores it
        /// in the machine's byte order.
        /// </summary>
        private void WriteIndexPosition(long position)
        {
            binaryReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] fileHeader = new byte[65536];
            // ReadBytes returns fewer bytes if the file is shorter than 65536, and only those are
            // written back.
            fileHeader = binaryReader.ReadBytes(65536);

            //Get handle to pinned object
            GCHandle handle = GCHandle.Alloc(position, GCHandleType.Pinned);

            //Copy pinned object into byte array at offset
            Marshal.Copy(handle.AddrOfPinnedObject(), fileHeader,
                28,//offset position,
                8);

            //Free pinned handle
            handle.Free();

            //Write buffer back to file
            binaryWriter.Seek(0, System.IO.SeekOrigin.Begin);
            binaryWriter.Write(fileHeader);
            Flush();
        }

        /// <summary>
        /// Escapes the five XML special characters for element text. &amp; is replaced first, or
        /// the &amp; of every entity added later would be escaped again; a&lt;b&amp;c becomes
        /// a&amp;lt;b&amp;amp;c. A null s throws NullReferenceException.
        /// </summary>
        public static string MakeStringValidXmlNorm(string s)
        {
            s = s.Replace("&", "&amp;");
            s = s.Replace("\"", "&quot;");
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            s = s.Replace("'", "&apos;");
            return s;
        }

        /// <summary>
        /// Writes the file header chunk: chunk header, the datx four-character code, version, an
        /// index pointer left at 0 for WriteIndexPosition, then null-terminated XML. The declared
        /// size is fixed at 65536, so it matches the padded size only while the 28 fixed bytes plus
        /// the encoded XML fit in one block.
        /// </summary>
        public long AddFileHeaderChunk(DateTime recordingDate, Base.DBTestRun testRun, Base.DBSetRun setRun, Base.DBRepRun repRun, string comments)
        {
            long bytesWritten = 0;

            //Write header
            bytesWritten += AddGenericHeader(4096, 65536);
            //Wrtie magic number
            binaryWriter.Write(Utility.ToFourCC("datx"));
            bytesWritten += 4;

            //Write file version
            binaryWriter.Write(65537L);
            bytesWritten += 8;

            //Write Pointer to second header chunk in file
            binaryWriter.Write((Int64)0);
            bytesWritten += 8;

            //Need subject and operator
            Base.DBUserItem subject = new Base.DBUserItem("None", "", "", "", true, DateTime.Now, 0, 0, false, "", "", null);
            Base.DBUserItem user = new Base.DBUserItem("None", "", "", "", true, DateTime.Now, 0, 0, true, "", "", null);
            // Both users start as None defaults, and any exception from the lookups is swallowed.
            // If only the operator lookup fails, the real subject is kept with the default
            // operator.
            try
            {
                subject = new Base.DBUserItem(testRun.TestSubjectLink);
                user = new Base.DBUserItem(testRun.TestOperatorLink);
            }
            catch
            {
            }
            // Year and month use the current culture while the rest is formatted invariantly,
            // giving yyyy/MM/dd HH:mm:ss.fffffff. Keys are not escaped; names and comments go
            // through MakeStringValidXmlNorm, so a null one throws. The trailing \0 is written as
            // part of the text.
            string textToWrite = "" +
            "<HeaderInfoV1>" +
            "<RecordingDate>" + recordingDate.ToString("yyyy") +
                "/" + recordingDate.ToString("MM") +
                "/" + recordingDate.ToString("dd HH:mm:ss.fffffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</RecordingDate>" +
            "<TestRunID>" + testRun.Key + "</TestRunID>" +
            "<TestRunName>" + MakeStringValidXmlNorm(testRun.Name) + "</TestRunName>" +
            "<SetRunID>" + setRun.Key + "</SetRunID>" +
            "<SetRunName>" + MakeStringValidXmlNorm(setRun.Name) + "</SetRunName>" +
            "<RepRunID>" + repRun.Key + "</RepRunID>" +
            "<RepRunName>" + MakeStringValidXmlNorm(repRun.Name) + "</RepRunName>" +
            "<TestConfigName>" + MakeStringValidXmlNorm(testRun.TestConfigName) + "</TestConfigName>" +
            "<SubjectID>" + subject.Key + "</SubjectID>" +
            "<SubjectName>" + MakeStringValidXmlNorm(subject.Name) + "</SubjectName>" +
            "<OperatorID>" + user.Key + "</OperatorID>" +
            "<OperatorName>" + MakeStringValidXmlNorm(user.Name) + "</OperatorName>" +
            "<Comments>" + MakeStringValidXmlNorm(comments) + "</Comments>" +
            "</HeaderInfoV1>\0";

            bytesWritten += WriteString(textToWrite, binaryWriter);

            long bytesWrittenPad = Do64kPad(bytesWritten);
            Flush();
            return bytesWrittenPad;
        }

        /// <summary>
        /// Same chunk as AddFileHeaderChunk, but without the user lookups: subject and operator are
        /// written as -1 and None.
        /// </summary>
        public long AddFileHeaderChunk_FileUtil_ONLY(DateTime recordingDate, Base.DBTestRun testRun, Base.DBSetRun setRun, Base.DBRepRun repRun, string comments)
        {
            long bytesWritten = 0;

            //Write header
            bytesWritten += AddGenericHeader(4096, 65536);
            //Wrtie magic number
            binaryWriter.Write(Utility.ToFourCC("datx"));
            bytesWritten += 4;

            //Write file version
            binaryWriter.Write(65537L);
            bytesWritten += 8;

            //Write Pointer to second header chunk in file
            binaryWriter.Write((Int64)0);
            bytesWritten += 8;

            string textToWrite = "" +
            "<HeaderInfoV1>" +
            "<RecordingDate>" + recordingDate.ToString("yyyy") +
                "/" + recordingDate.ToString("MM") +
                "/" + recordingDate.ToString("dd HH:mm:ss.fffffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</RecordingDate>" +
            "<TestRunID>" + testRun.Key + "</TestRunID>" +
            "<TestRunName>" + MakeStringValidXmlNorm(testRun.Name) + "</TestRunName>" +
            "<SetRunID>" + setRun.Key + "</SetRunID>" +
            "<SetRunName>" + MakeStringValidXmlNorm(setRun.Name) + "</SetRunName>" +
            "<RepRunID>" + repRun.Key + "</RepRunID>" +
            "<RepRunName>" + MakeStringValidXmlNorm(repRun.Name) + "</RepRunName>" +
            "<TestConfigName>" + MakeStringValidXmlNorm(testRun.TestConfigName) + "</TestConfigName>" +
            "<SubjectID>" + (-1) + "</SubjectID>" +
            "<SubjectName>" + MakeStringValidXmlNorm("None") + "</SubjectName>" +
            "<OperatorID>" + (-1) + "</OperatorID>" +
            "<OperatorName>" + MakeStringValidXmlNorm("None") + "</OperatorName>" +
            "<Comments>" + MakeStringValidXmlNorm(comments) + "</Comments>" +
            "</HeaderInfoV1>\0";

            bytesWritten += WriteString(textToWrite, binaryWriter);

            long bytesWrittenPad = Do64kPad(bytesWritten);
            Flush();
            return bytesWrittenPad;
        }
        //Will pad to correct size
        public long AddChannelInformationChunk(ChannelInformationList channelInformationList, int groupID)
        {
            // Writes groupID, the channel count, then each channel's ToString output inside a
            // null-terminated ChannelInformationData element, padded to 64 KiB.
            long bytesWritten = 0;
            string textToWrite = "<ChannelInformationData>";
            int chunkSize = 0;

            for (int i = 0; i < channelInformationList.Count; i++)
            {
                textToWrite += channelInformationList[i].ToString();
            }
            textToWrite += "</ChannelInformationData>\0";

            // Counts characters, so it equals the encoded byte count only while every character
            // takes one UTF-8 byte; the two Int32 are groupID and the channel count.
            chunkSize = Marshal.SizeOf(typeof(GenericHeader)) + textToWrite.Length + sizeof(Int32) + sizeof(Int32);

            //Write header
            bytesWritten += AddGenericHeader(8192, RoundUpTo64kB(chunkSize));

            //Add group id
            binaryWriter.Write(groupID);
            bytesWritten += 4;

            //Add number of channels in this chunk
            int informationListSize = channelInformationList.Count;
            binaryWriter.Write(informationListSize);
            bytesWritten += 4;

            //Add xml text to file
            bytesWritten += WriteString(textToWrite, binaryWriter);

            long bytesWrittenPad = Do64kPad(bytesWritten);
            Flush();
            return bytesWrittenPad;
        }

        /// <summary>
        /// Encodes text into memory with a BinaryWriter's default UTF-8 encoding, copies the bytes
        /// to writer and returns how many there were. For non-ASCII characters that count exceeds
        /// text.Length.
        /// </summary>
        public long WriteString(string text, System.IO.BinaryWriter writer)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms))
            {
                bw.Write(text.ToCharArray());
                writer.Write(ms.ToArray());

                return ms.Length;
            }
        }

        /// <summary>
        /// Writes the header and definition count, then marshals each EventDefinitionData to its
        /// unmanaged layout and copies it out byte for byte. Padding is computed from chunkSize,
        /// not from bytesWritten, so those two must agree for the chunk to end on a 64 KiB
        /// boundary.
        /// </summary>
        public long AddEventDefinitionChunk(EventDefinitionChunk edChunk)
        {
            long chunkStart = binaryWriter.BaseStream.Position;
            int eventSize = Marshal.SizeOf(typeof(EventDefinitionData));
            // Example: with a 16-byte GenericHeader and 3 definitions of 40 bytes, 16 + 8 + 120 =
            // 144, declared as 65536.
            int chunkSize = Marshal.SizeOf(typeof(GenericHeader)) + 8 + (eventSize * (int)edChunk.NumberOfDefinitions);
            int bytesWritten = 0;

            AddGenericHeader(16384, RoundUpTo64kB(chunkSize));
            bytesWritten += Marshal.SizeOf(typeof(GenericHeader));

            // 8 bytes are counted for the count, so its written size is expected to be 8.
            binaryWriter.Write(edChunk.NumberOfDefinitions);
            bytesWritten += 8;

            // One unmanaged buffer and one byte array serve every definition; the unmanaged buffer
            // is freed after the loop.
            IntPtr ptr = Marshal.AllocHGlobal(eventSize);
            byte[] buffer = new byte[eventSize];
            for (int i = 0; i < edChunk.NumberOfDefinitions; i++)
            {
                Marshal.StructureToPtr(edChunk.EventDefinitions[i], ptr, false);
                Marshal.Copy(ptr, buffer, 0, buffer.Length);
                binaryWriter.Write(buffer);
                bytesWritten += buffer.Length;
            }
            Marshal.FreeHGlobal(ptr);
            long bytesWrittenPad = Do64kPad(chunkSize);
            Flush();
            return bytesWrittenPad;
        }

        /// <summary>
        /// Same layout as AddEventDefinitionChunk, using EventOccurrenceData records and chunk ID
        /// 20480.
        /// </summary>
        public long AddEventChunk(EventDataChunk eventChunk)
        {
            long chunkStart = binaryWriter.BaseStream.Position;
            int eventSize = Marshal.SizeOf(typeof(EventOccurrenceData));
            int chunkSize = Marshal.SizeOf(typeof(GenericHeader)) + 8 + (eventSize * (int)eventChunk.NumberOfEvents);
            int bytesWritten = 0;

            AddGenericHeader(20480, RoundUpTo64kB(chunkSize));
            bytesWritten += Marshal.SizeOf(typeof(GenericHeader));

            binaryWriter.Write(eventChunk.NumberOfEvents);
            bytesWritten += 8;

            IntPtr ptr = Marshal.AllocHGlobal(eventSize);
            byte[] buffer = new byte[eventSize];
            for (int i = 0; i < eventChunk.NumberOfEvents; i++)
            {
                Marshal.StructureToPtr(eventChunk.Events[i], ptr, false);
                Marshal.Copy(ptr, buffer, 0, buffer.Length);
                binaryWriter.Write(buffer);
                bytesWritten += buffer.Length;
            }
            Marshal.FreeHGlobal(ptr);
            long bytesWrittenPad = Do64kPad(chunkSize);
            Flush();
            return bytesWrittenPad;
        }
        /// <summary>
        /// Fixes the layout first: a header region (chunk header, three fields, one offset/length
        /// pair per logged sub-chunk), then each sub-chunk's samples at the next 4 KiB offset from
        /// the chunk start. While writing, the same layout is walked again with Do4kPad filling the
        /// gaps. The table's offsets are right only if the header region's written bytes equal
        /// chunkSize.
        /// </summary>
        public long AddDataChunk(WriteDataChunk wdc)
        {
            int chunkSize = Marshal.SizeOf(typeof(GenericHeader)) + 4 + 8 + 4; //4 - totalNumberChannels, 8 - inTime, 4 - numberOfDataSubChunks
            int numberOfDataSubChunks = 0;
            // First pass sizes the header region; sub-chunks with LogThisChunk false get no table
            // entry and no data.
            for (int i = 0; i < wdc.DataChunks.Length; i++)
            {
                // Only encode this sub chunk if the user has not requested that we omit it.
                if (wdc.DataChunks[i].LogThisChunk)
                {
                    chunkSize += Marshal.SizeOf(typeof(ChannelDescriptor));
                    numberOfDataSubChunks += 1;
                }
            }

            int currentDataSize = chunkSize;

            // Indexed like wdc.DataChunks, so entries for unlogged sub-chunks keep default values
            // and are never written.
            ChannelDescriptor[] pad = new ChannelDescriptor[wdc.DataChunks.Length];

            for (int i = 0; i < wdc.DataChunks.Length; i++)
            {
                if (wdc.DataChunks[i].LogThisChunk)
                {
                    // Example: with a 48-byte header region and a first sub-chunk of 10000 bytes,
                    // it gets offset 4096 and ends at 14096, so the next starts at 16384.
                    currentDataSize += Get4kPadCount(currentDataSize);
                    pad[i].offset = currentDataSize;
                    // Sample count T2 - T1, cast to int, times the descriptor's SampleSizeInBytes.
                    pad[i].length = (int)(wdc.DataChunks[i].Descriptor.T2 - wdc.DataChunks[i].Descriptor.T1) * wdc.DataChunks[i].Descriptor.SampleSizeInBytes;
                    currentDataSize += pad[i].length;
                }
            }

            // The declared size is the whole layout rounded up to 64 KiB, which is what Do64kPad
            // brings the chunk to at the end.
            AddGenericHeader(12288, RoundUpTo64kB(currentDataSize));

            // The first field is written as 0, followed by InTime and the number of logged
            // sub-chunks.
            binaryWriter.Write(0);
            binaryWriter.Write(wdc.InTime);
            binaryWriter.Write(numberOfDataSubChunks);

            // Encode the channels...
            for (int i = 0; i < wdc.DataChunks.Length; i++)
            {
                // Only encode this sub chunk if the user has not requested that we omit it.
                if (wdc.DataChunks[i].LogThisChunk)
                {
                    binaryWriter.Write(pad[i].offset);
                    binaryWriter.Write(pad[i].length);
                }
            }

            // The walk restarts at the end of the header region so the padding reproduces the
            // offsets written above.
            currentDataSize = chunkSize;
            long bytesWritten = 0;

            try
            {
                for (int i = 0; i < wdc.DataChunks.Length; i++)
                {
                    // Only encode this sub chunk if the user has not requested that we omit it.
                    if (wdc.DataChunks[i].LogThisChunk)
                    {
                        currentDataSize += Do4kPad(currentDataSize);

                        // Holds length / SampleSizeInBytes samples at 4 bytes each, copied from
                        // the start of Data; BlockCopy throws ArgumentException if Data holds
                        // fewer.
                        byte[] tempArray = new byte[(pad[i].length / wdc.DataChunks[i].Descriptor.SampleSizeInBytes) * sizeof(float)];
                        Buffer.BlockCopy(wdc.DataChunks[i].Descriptor.Data, 0, tempArray, 0, tempArray.Length);

                        binaryWriter.Write(tempArray);

                        currentDataSize += pad[i].length;
                    }
                }
                // Returns the full chunk size, a multiple of 65536.
                bytesWritten = Do64kPad(currentDataSize);
            }
            catch (InvalidOperationException exc)
            {
                // I/O and invalid-operation failures are rethrown as HPFException carrying only
                // the message.
                throw new HPFException(exc.Message);
            }
            catch (System.IO.IOException exc)
            {
                throw new HPFException(exc.Message);
            }
            return bytesWritten;
        }
    }
}

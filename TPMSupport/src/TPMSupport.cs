using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using Utilities;

namespace TPMSupport
{
    public class Frame
    {
		public ushort frameNumber;
		public float[] data;

		public Frame( ushort inFrameNumber, float[] inData )
		{
			frameNumber = inFrameNumber;
			data = inData;
		}
	}

	public abstract class TPMUtilities
	{
		/// <summary>
		/// The shift is done on int and the result is cast to ushort, so positions 16 to 31 leave
		/// input unchanged.
		/// </summary>
		public static void SetBit( bool flag, byte position, ref ushort input )
		{
			if( flag ) input = (ushort)(input | (1 << position) );
			else input = (ushort)(input & (~(1 << position)));
		}

		/// <summary>
		/// Positions above 15 always return false.
		/// </summary>
		public static bool IsBitSet( byte position, ushort input )
		{
			return ((input >> position) & 1) == 1;
		}
	}

	#region HM Report and Parser
	[Serializable]
	public class HMReportBase
	{
		protected byte[] mData;
		public DateTime TimeStamp;
		public EDirection Direction;

        public HMReportBase()
        {
        }

		/// <summary>
		/// Keeps the caller's array itself, so later changes to that array show through Data.
		/// </summary>
		public HMReportBase( byte[] data )
		{
			mData = data;
			TimeStamp = DateTime.Now;
		}

		public override string ToString()
		{
			return "Report ID = 0x" + GetReportID().ToString( "X2" );
		}

		public byte GetReportID()
		{
			return mData[0];
		}

        public virtual byte[] Data
        {
            get { return mData; }
        }
	}

	public class HMReportParser
	{
		/// <summary>
		/// Collection of command response type reports
		/// </summary>
		public List<HMReportCommandResponse> CommandResponseReports;

		/// <summary>
		/// Collection of partial sensor data frames keyed by frame #
		/// </summary>
		public Dictionary<ushort, HMFrameSensorData> SensorFrames;

		/// <summary>
		/// Collection of complete frames waiting to be processed for display from received data stream.
		/// This is used to store complete frames while avoid having the UI thread process the frame.
		/// </summary>
		public List<HMFrameSensorData> SensorFramesCompletePendingProcessing;

		/// <summary>
		/// Collection of complete frames that have been parsed
		/// </summary>
		public List<HMFrameSensorData> SensorFramesComplete;

		/// <summary>
		/// Synchronization object for accessing SensorFramesCompletePendingProcessing
		/// </summary>
		public object SensorFramesCompleteSync = new object();

		/// <summary>
		/// Event to signal a worker thread that there are complete frames pending. This is used
		/// by the worker thread to parse frames off the UI thread.
		/// </summary>
		public AutoResetEvent mSensorFramesPendingProcessing = new AutoResetEvent( false );

		/// <summary>
		/// Each parser starts its own worker thread. The thread is a background thread, so it never
		/// keeps the process alive.
		/// </summary>
		public HMReportParser()
		{
			CommandResponseReports = new List<HMReportCommandResponse>();
			SensorFrames = new Dictionary<ushort, HMFrameSensorData>();
			SensorFramesComplete = new List<HMFrameSensorData>();
			SensorFramesCompletePendingProcessing = new List<HMFrameSensorData>();

			Thread workerThread = new Thread( ParseCompletedSensorFramesWorker );
			workerThread.Priority = ThreadPriority.Lowest;
			workerThread.IsBackground = true;
			workerThread.Start();
		}

		/// <summary>
		/// Worker thread for getting a complete frame and parsing off UI thread
		/// </summary>
		private void ParseCompletedSensorFramesWorker()
		{
			// Counts frames in the order they are parsed. A frame whose frameSequence was 0
			// becomes 0, 1, 2 and so on.
			ulong frameSequenceBase = 0;

			while ( true )
			{
				// AutoResetEvent collapses several Set calls into one wake-up. The inner loop
				// therefore drains the whole queue instead of taking one frame per signal.
				mSensorFramesPendingProcessing.WaitOne();

				// Count is read without the lock. Items are removed only under the lock, by this
				// worker, so the queue cannot shrink between this check and the take.
				while ( SensorFramesCompletePendingProcessing.Count > 0 )
				{
					HMFrameSensorData frame = null;

                    lock (SensorFramesCompleteSync)
					{
                        frame = SensorFramesCompletePendingProcessing[0];
                        SensorFramesCompletePendingProcessing.RemoveAt(0);
					}

                    // Parsing runs outside the lock, so AddReport is never blocked while a frame
                    // is decoded.
                    try
                    {
                        frame.ParseCompleteFrame();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    frame.frameSequence += frameSequenceBase++;

					// Readers of SensorFramesComplete must lock on the list itself, not on
					// SensorFramesCompleteSync.
					lock ( SensorFramesComplete )
					{
						SensorFramesComplete.Add( frame );
					}
				}
			}
		}

		/// <summary>
		/// Extracts the report type from the incoming response and creates the
		/// appropriate report. The following reports are created:
		///		HMReportCommandResponse - For command response reports
		///		HMFrameSensorData - For sensor data reports. When a complete frame is available it is queued for parsing
		/// </summary>
		/// <param name="data">The incoming data</param>
		/// <returns>True if it is a command response report, false otherwise</returns>
		public bool AddReport( byte[] data )
		{
			// data[0] is the report ID, so an empty array throws here.
			byte reportID = (byte)data[0];
			switch( (EHMReportType)reportID )
			{
				case EHMReportType.EReportType_CommandResponse:
				{
					HMReportCommandResponse reportCommandResponse = new HMReportCommandResponse( data );
					CommandResponseReports.Add( reportCommandResponse );
					return true;
				}
				case EHMReportType.EReportType_SensorData:
				{
					HMReportSensorData reportSensorData = new HMReportSensorData( data );
					ushort reportFrameNo = reportSensorData.GetReportFrame();

					if( SensorFrames.ContainsKey( reportFrameNo ) )
					{
						HMFrameSensorData frame = SensorFrames[ reportFrameNo ];
						frame.AddReportToFrame( reportSensorData );
						if( frame.IsFrameComplete() )
						{
							// The frame is removed before it is queued, so a later report with the
							// same frame number starts a new frame.
							SensorFrames.Remove( reportFrameNo ); // remove from the incomplete pending collection

                            lock(SensorFramesCompleteSync)
							{
								SensorFramesCompletePendingProcessing.Add( frame ); // add to the complete pending collection
								mSensorFramesPendingProcessing.Set();
							}
						}
					}
					else
					{
						// A frame starts with whichever report arrives first. frameBytes stays
						// 0xFFFF until the sequence-0 start-of-frame report sets it.
						HMFrameSensorData frame = new HMFrameSensorData();
						frame.frameNo = reportFrameNo;
						frame.AddReportToFrame( reportSensorData );

						// A frame that completes from a single report goes straight to the queue
						// and never enters SensorFrames.
						if( frame.IsFrameComplete() )
						{
							lock( SensorFramesCompleteSync )
							{
								SensorFramesCompletePendingProcessing.Add( frame ); // add to the complete pending collection
								mSensorFramesPendingProcessing.Set();
							}
						}
						else
						{
							// add to the pending collection
							SensorFrames.Add( reportFrameNo, frame ); 
						}
					}

					return false;
				}
				default:
					return false;
			}
		}
	}

	public class HMFrameSensorData
	{
		public ulong frameSequence;

		public ushort frameNo;
		public int currentFrameBytes;

		/// <summary>
		/// This start value keeps IsFrameComplete false until the real size is known or 65535
		/// payload bytes have accumulated.
		/// </summary>
		public ushort frameBytes = 0xFFFF;
		public List<HMReportSensorData> Reports = new List<HMReportSensorData>();
		public List<HMSensorDataGroup> Groups = new List<HMSensorDataGroup>();
        public bool isDisplayedInUI;

		/// <summary>
		/// Every report adds its payload bytes. Only a sequence-0 start-of-frame report sets
		/// frameBytes, and only then is true returned.
		/// </summary>
		public bool AddReportToFrame( HMReportSensorData report )
		{
			Reports.Add( report );
			currentFrameBytes += report.GetReportBytes();

			if( report.GetReportSequence() == 0 )
			{
				byte type = (byte)report.GetReportType();

				if( type == (byte)EReportType.ESenHMFrameType_StartOfFrame )
				{
					ushort bytes;
					report.ParseStartofFrame( out bytes );

					frameBytes = bytes;
					return true;
				}

				return false;
			}

			return false;
		}

		public bool IsFrameComplete()
		{
			// The total can overshoot the frame size. With frameBytes 100 and two 54-byte
			// payloads, 108 >= 100 completes the frame, and the copy below trims the extra 8
			// bytes.
			return currentFrameBytes >= frameBytes;
		}

		public void ParseCompleteFrame()
		{
			Trace.Assert( IsFrameComplete() );

			// sort by sequence number
			Reports.Sort(
				delegate( HMReportSensorData a, HMReportSensorData b )
				{
					return a.GetReportSequence().CompareTo( b.GetReportSequence() );
				}
			);

			// extract all report data into frame byte array
			byte[] frameData = new byte[ (int)frameBytes ];
			int readByte = 0;
			foreach( HMReportSensorData report in Reports )
			{
				// Report bytes 0 to 3 are ID, frame high, frame low and sequence. Min stops the
				// copy at frameBytes, so trailing payload past the frame end is dropped.
				int bytesToCopy = Math.Min( report.Data.Length - 4, frameBytes - readByte );
				Array.Copy( (byte[])report.Data, 4, frameData, readByte, bytesToCopy );
				readByte += bytesToCopy;
			}

			// extract each group from the byte array
			Groups.Clear();
			int idx = 0;
			// Groups sit back to back; any group type not listed below throws, and the rest of the
			// frame is not parsed.
			while ( idx < frameData.Length )
			{
				HMSensorDataGroup sensorDataGroup = null;
				switch( frameData[idx] )
				{
				case (byte)EGroupType.EHMClib_SensorGroup_StartOfFrame:
 					sensorDataGroup = new HMDataStartOfFrame( frameData, idx );
					break;
				case (byte)EGroupType.EHMClib_SensorGroup_EndOfFrame:
					sensorDataGroup = new HMDataEndOfFrame( frameData, idx );
					break;
                case (byte)EGroupType.EHMClib_SensorGroup_WSDataExists:
					sensorDataGroup = new HMDataWsDataExists( frameData, idx );
					break;
				case (byte)EGroupType.EHMClib_SensorGroup_WSData:
					sensorDataGroup = new HMDataWsData( frameData, idx );
					break;
				case (byte)EGroupType.EHMClib_SensorGroup_HipModules:
					sensorDataGroup = new HMDataHipModule( frameData, idx );
					break;
				case (byte)EGroupType.EHMClib_SensorGroup_StartTrigger:
					sensorDataGroup = new HMDataStartTrigger( frameData, idx );
					break;
				case (byte)EGroupType.EHMClib_SensorGroup_EndTrigger:
					sensorDataGroup = new HMDataStopTrigger( frameData, idx );
					break;
                case (byte)EGroupType.EHMClib_SensorGroup_RFDiag:
                    sensorDataGroup = new HMDataRfDiagnostic( frameData, idx );
                    break;
                case (byte)EGroupType.EHMClib_SensorGroup_GPS:
                    sensorDataGroup = new HMDataGPS( frameData, idx );
                    break;
                case (byte)EGroupType.EHMClib_SensorGroup_TPMAcc:
                    sensorDataGroup = new HMDataTPMAcc( frameData, idx );
                    break;
				}

				if( sensorDataGroup == null )
					throw new Exception( "Unknown sensor data group of type = " + frameData[idx] );

				// Each trigger is inserted at index 0, so several triggers end up in reverse order
				// of arrival.
				if( sensorDataGroup is HMDataStartTrigger || sensorDataGroup is HMDataStopTrigger )
					Groups.Insert( 0, sensorDataGroup ); // insert trigger frames at beginning so they are displayed
				else
					Groups.Add( sensorDataGroup );

				// Length is at least 2, so the loop always advances.
				idx += sensorDataGroup.Length;
			}
		}
	}

	#endregion

	#region HM Report Reports
	// 
	// CommandResponse Report
	// ============================
	//	Byte(s)		Description
	//	-------		-----------
	//	0			Report ID - 0x01
	//	1			Command ID
	//	2			Status
	//	3 - 57		Reserved space for HM command reply report
	//

	[Serializable]
	public class HMReportCommandResponse : HMReportBase
	{
		/// <summary>
		/// Constructor for received report
		/// </summary>
		/// <param name="data">The report data</param>
		public HMReportCommandResponse( byte[] data ) : base( data )
		{
			Direction = EDirection.RECV;
		}

		/// <summary>
		/// Constructor for sent report
		/// </summary>
		/// <param name="command">The command ID</param>
		/// <param name="status">The status ID</param>
		/// <param name="data">The additional command data</param>
		public HMReportCommandResponse( byte command, byte status, byte[] data )
		{
			// Three header bytes (ID, command, status) come before the caller's data.
			mData = new byte[ data.Length + 3 ];

			mData[ 0 ] = (byte)EHMReportType.EReportType_CommandResponse;
			mData[ 1 ] = command;
			mData[ 2 ] = status;

			Array.Copy( (byte[])data, 0, mData, 3, data.Length );

			Direction = EDirection.SENT;
		}

        /// <summary>
        /// Returns all report data
        /// </summary>
        public override byte[] Data
		{
            get { return mData; }
		}

		public byte GetReportCommand()
		{
			return mData[ 1 ];
		}

		public EStatus GetReportStatus()
		{
			return (EStatus)mData[ 2 ];
		}

		public override string ToString()
		{
			string strReport =	base.ToString() + 
								", Command = 0x" + GetReportCommand().ToString( "X2" ) + 
								", Status = " + GetReportStatus().ToString();

			int requiredCount = 4;

			// At most 4 data bytes are shown. A 58-byte report shows 4, and a 5-byte report shows
			// 2.
			if( requiredCount > Data.Length - 3 )
				requiredCount = Data.Length - 3;

			if( requiredCount > 0 )
			{
				strReport += ", Data = ";

				for( int i=0; i<requiredCount; i++ )
				{
					strReport += Data[i + 3].ToString( "X2" ) + " ";
				}
			}
			return strReport;
		}

		#region Command Response Parser

		public bool ParsePairSensor( out byte sensorNum, out UInt32 serialNum, out UInt16 fw, out byte sensorType )
		{
			sensorNum = 0;
			serialNum = 0;
			sensorType = (byte)ESenHMSensorType.RESERVED;
			fw = 0;

			if( (EHMReportType)GetReportCommand() != EHMReportType.EReportType_CommandPairSensor ||
				(EStatus)GetReportStatus() != EStatus.EOk )
			{
				return false;
			}

			sensorNum = (byte)mData[(int)CommandResponseOffset.EPairSensorNum];

			// The serial is 24-bit big-endian. Bytes 0x01, 0x02, 0x03 give 0x010203 = 66051.
			serialNum = (byte)mData[(int)CommandResponseOffset.EPairSensorSerialNum];
			serialNum <<= 8;
			serialNum += (byte)mData[(int)CommandResponseOffset.EPairSensorSerialNum + 1];
			serialNum <<= 8;
			serialNum += (byte)mData[(int)CommandResponseOffset.EPairSensorSerialNum + 2];

			// Each byte's decimal text is reparsed as hex. Byte 0x12 is decimal 18, so it becomes
			// 0x18.
			fw = Convert.ToUInt16( mData[(int)CommandResponseOffset.EPairSensorFWNum].ToString(), 16);
			fw <<= 8;
			fw += Convert.ToUInt16( mData[(int)CommandResponseOffset.EPairSensorFWNum + 1].ToString(), 16);

			sensorType = (byte)mData[(int)CommandResponseOffset.EPairSensorType];

			return true;
		}

		public bool ParseGetFreqs( out byte freq1, out byte freq2, out byte freq3, out byte freq4 )
		{
			freq1 = 0;
			freq2 = 0;
			freq3 = 0;
			freq4 = 0;

			if( (EHMReportType)GetReportCommand() != EHMReportType.EReportType_CommandGetFreqs ||
				(EStatus)GetReportStatus() != EStatus.EOk )
			{
				return false;
			}

			freq1 = (byte)mData[(int)CommandResponseOffset.EGetFreqsSync1];
			freq2 = (byte)mData[(int)CommandResponseOffset.EGetFreqsSync2];
			freq3 = (byte)mData[(int)CommandResponseOffset.EGetFreqsSync3];
			freq4 = (byte)mData[(int)CommandResponseOffset.EGetFreqsSync4];

			return true;
		}

		public bool ParseGetDIOControl( out ushort pin1, out ushort pin2 )
		{
			pin1 = 0;
			pin2 = 0;

			if( (EHMReportType)GetReportCommand() != EHMReportType.EReportType_CommandGetDIOControl ||
				(EStatus)GetReportStatus() != EStatus.EOk )
			{
				return false;
			}

			pin1 = (byte)mData[(int)CommandResponseOffset.EGetDIODigIn];
			pin1 <<= 8;
			pin1 += (byte)mData[(int)CommandResponseOffset.EGetDIODigOut];
 
			pin2 = (byte)mData[(int)CommandResponseOffset.EGetDIODigIn + 2];
			pin2 <<= 8;
			pin2 += (byte)mData[(int)CommandResponseOffset.EGetDIODigOut + 2];

			return true;
		}

        public bool ParseGetDataGatheringOptions(out ushort pin1, out ushort pin2)
        {
            pin1 = 0;
            pin2 = 0;

            if ((EHMReportType)GetReportCommand() != EHMReportType.EReportType_DataGatheringOptions ||
                (EStatus)GetReportStatus() != EStatus.EOk)
            {
                return false;
            }

            pin1 = (byte)mData[(int)CommandResponseOffset.EHMDataGatheringSensor1];
            pin1 <<= 8;
            pin1 += (byte)mData[(int)CommandResponseOffset.EHMDataGatheringSensor1 + 1];

            pin2 = (byte)mData[(int)CommandResponseOffset.EHMDataGatheringSensor2];
            pin2 <<= 8;
            pin2 += (byte)mData[(int)CommandResponseOffset.EHMDataGatheringSensor2 + 1];

            return true;
        }

        public bool ParseGetSystemMode(out byte sysMode)
        {
            sysMode = 0;

            if ((EHMReportType)GetReportCommand() != EHMReportType.EReportType_CommandGetSystemMode ||
                    (EStatus)GetReportStatus() != EStatus.EOk)
            {
                return false;
            }

            sysMode = (byte)mData[(int)CommandResponseOffset.EGetSystemModeFlag];
            return true;
        }

        public bool ParseGetFirmwareVersion(out string ARMversion, out string DSPversion, out string MSPversion)
        {
            ARMversion = "";
            DSPversion = "";
            MSPversion = "";

            if ((EHMReportType)GetReportCommand() != EHMReportType.EReportType_CommandGetFirmwareVersion ||
                    (EStatus)GetReportStatus() != EStatus.EOk)
            {
                return false;
            }

            // Each version is two lowercase hex pairs joined by a hyphen. Bytes 0x01, 0x2A give
            // "01-2a".
            ARMversion = string.Format("{0:x2}-{1:x2}", (byte)mData[(int)CommandResponseOffset.EGetFirmwareVersionARM], (byte)mData[(int)CommandResponseOffset.EGetFirmwareVersionARM + 1]);
            DSPversion = string.Format("{0:x2}-{1:x2}", (byte)mData[(int)CommandResponseOffset.EGetFirmwareVersionDSP], (byte)mData[(int)CommandResponseOffset.EGetFirmwareVersionDSP + 1]);
            MSPversion = string.Format("{0:x2}-{1:x2}", (byte)mData[(int)CommandResponseOffset.EGetFirmwareVersionMSP], (byte)mData[(int)CommandResponseOffset.EGetFirmwareVersionMSP + 1]);

            return true;
        }
		#endregion
	}

	// 
	// Sensor Data Report
	// ============================
	//	Byte(s)		Description
	//	-------		-----------
	//  0			Report ID - 0x02
	//	1			Frame # (High Byte)
	//	2			Frame # (Low Byte)
	//	3			Report Sequence #
	//	4			Report Packet Type
	//				0x01 - Start of Frame
	//				0x0F - Failed Packet
	//	5			Packet Value - Overloaded
	//				Start of Frame Packets:
	//					0x01 - New packet size of 0x0FFF
	//					0x02 - Frame fit without going over 4k size
	//					0x03 - New size for next frame in message queue
	//				Failed Packet Packets:
	//					0x0D - Bad sum check of data in message
	//					0x13 - Unknown packet type
	//	6			Group Length
	//	7			Group Type
	//	8 - 31		Group 1 Data
	//	32			Group Length
	//	32			Group Type
	//	33 - 56		Group 1 Data
	//

	[Serializable]
	public class HMReportSensorData : HMReportBase
	{
		public HMReportSensorData( byte[] data ) : base( data ) {}

		public ushort GetReportFrame()
		{
			// The frame number is big-endian from header bytes 1 and 2. Bytes 0x01, 0x00 give 256.
			return (ushort)( ( (byte)mData[(int)EHMReportHeader.EHeaderFrameNoHigh] << 8 ) | (byte)mData[(int)EHMReportHeader.EHeaderFrameNoLow] );
		}

		public byte GetReportSequence()
		{
			return (byte)mData[(int)EHMReportHeader.EHeaderSequenceNo];
		}

		public byte GetReportType()
		{
			return Convert.ToByte(Convert.ToInt32(mData[(int)EHMReportHeader.EHeaderPacketType]));
		}

		public int GetReportBytes()
		{
			// The 4 header bytes are ID, frame high, frame low and sequence. Everything after them
			// counts toward the frame.
			return mData.Length - 4;
		}

		public bool ParseStartofFrame( out ushort frameSize )
		{
			frameSize = 0;
			if( (EReportType)GetReportType() != EReportType.ESenHMFrameType_StartOfFrame )	
				return false;

			// The size's position depends on the packet value. For FrameSize it sits in the two
			// bytes right after the value, otherwise two bytes further on. Either way it is
			// big-endian, so 0x01, 0x2C gives 300.
			if( Convert.ToByte(mData[(int)EHMReportHeader.EHeaderPacketValue]) == (byte)EReportPacketValueStartOfFrame.ESenHMFrameStart_FrameSize )
			{
                int x1 = Convert.ToInt32(mData[(int)EHMReportHeader.EHeaderPacketValue + 1]);
                int x2 = Convert.ToInt32(mData[(int)EHMReportHeader.EHeaderPacketValue + 2]);

                frameSize = Convert.ToUInt16(x1);
				frameSize = (UInt16)( frameSize << 8 );
                frameSize = (UInt16)(frameSize + Convert.ToUInt16(x2));
			}
			else
			{
                int x1 = Convert.ToInt32(mData[(int)EHMReportHeader.EHeaderPacketValue + 3]);
                int x2 = Convert.ToInt32(mData[(int)EHMReportHeader.EHeaderPacketValue + 4]);

                frameSize = Convert.ToUInt16(x1);
				frameSize = (UInt16)( frameSize << 8 );
                frameSize = (UInt16)(frameSize + Convert.ToUInt16(x2));
			}

			return true;
		}
	}
	#endregion

	#region Sensor Data Groups
	public class HMSensorDataGroup
	{
		protected byte[] mData;
		public int Length;

		public HMSensorDataGroup( byte[] data, int startIdx )
		{
			// Byte 1 counts only the bytes after type and length. A length byte of 4 copies 6
			// bytes, and a group that runs past the array end throws.
			Length = data[startIdx + 1] + 2;
			mData = new byte[ Length ];
			Array.Copy( (byte[])data, startIdx, mData, 0, Length );
		}

		/// <summary>
		/// This hides object.GetType(). The string is returned only when the call is made through
		/// an HMSensorDataGroup-typed reference; through object it still returns a Type.
		/// </summary>
		public virtual string GetType()
		{
			return "Generic";
		}

		public virtual string GetDataDescriptor()
		{
			return "Unknown";
		}
	}

	// 
	// Start of frame data packet structure
	// ============================
	//	Byte(s)		Description
	//	-------		-----------
	//  0			Packet Type
	//	1			Length
	//	2			Frame # (High)
	//	3			Frame # (Low)
	//	4			Frame Size (High)
	//	5			Frame Size (Low)
	//

	public class HMDataStartOfFrame : HMSensorDataGroup
	{
		public HMDataStartOfFrame( byte[] data, int startIdx ) : base( data, startIdx ) {}

		public override string GetType()
		{
			return "Start of frame";
		}

		public override string GetDataDescriptor()
		{
			ushort frameNo = 0;
			ushort frameSize = 0;
			// In the normal-length layout, bytes 2 and 3 hold the size and the frame number is
			// reported as 0. In the other layout the number is in bytes 2 and 3 and the size in
			// bytes 4 and 5.
			if(Convert.ToInt32(mData[1]) == (int)ESenHMFrameStartLength.ESenHMClib_StartLengthNormal)
			{
                int x3 = Convert.ToInt32(mData[2]);
                int x4 = Convert.ToInt32(mData[3]);

				frameSize = Convert.ToUInt16(x3);
				frameSize <<= 8;
				frameSize += Convert.ToUInt16(x4);
			}
			else
			{
                int x1 = Convert.ToInt32(mData[2]);
                int x2 = Convert.ToInt32(mData[3]);

				frameNo = Convert.ToUInt16(x1);
				frameNo <<= 8;
				frameNo += Convert.ToUInt16(x2);

                int x3 = Convert.ToInt32(mData[4]);
                int x4 = Convert.ToInt32(mData[5]);

				frameSize = Convert.ToUInt16(x3);
				frameSize <<= 8;
				frameSize += Convert.ToUInt16(x4);
			}
			return "Frame number = " + frameNo + ", Frame size = " + frameSize + " bytes";
		}
	}

	// 
	// End of frame data packet structure
	// ============================
	//	Byte(s)		Description
	//	-------		-----------
	//  0			Packet Type
	//	1			Length
	//

	public class HMDataEndOfFrame : HMSensorDataGroup
	{
		public HMDataEndOfFrame( byte[] data, int startIdx ) : base( data, startIdx ) {}

		public override string GetType()
		{
			return "End of frame";
		}
	}

    // 
    // WS Data Exists data packet structure
    // ============================
    //	Byte(s)		Description
    //	-------		-----------
    //  0			Packet Type
    //	1			Length
    //	2			WS data flags (High Byte)
    //	3			WS data flags (Low Byte)
    //
	public class HMDataWsDataExists : HMSensorDataGroup
	{
		public HMDataWsDataExists( byte[] data, int startIdx ) : base( data, startIdx ) { }

		public override string GetType()
		{
			return "WS Data Exists";
		}

		public override string GetDataDescriptor()
		{
            int x1 = Convert.ToInt32(mData[2]);
            int x2 = Convert.ToInt32(mData[3]);

			ushort exist = Convert.ToUInt16(x1);
			exist <<= 8;
            exist += Convert.ToUInt16(x2);

            String strTemp = "Sensor data exists: ";
            // Bit 0 is printed first, so 0x0001 gives "Y" followed by fifteen "N".
            for (byte bit = 0; bit < 16; bit++)
                strTemp += TPMUtilities.IsBitSet(bit, exist) ? "Y" : "N";

            return strTemp;
		}

        /// <summary>
        /// Returns the internal array itself, not a copy.
        /// </summary>
        public byte[] GetData()
        {
            return mData;
        }
	}
    #endregion
}

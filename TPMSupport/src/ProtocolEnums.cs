namespace TPMSupport
{
    /// <summary>
    /// Report IDs (first byte of every HID report) and the command IDs the command response parsers
    /// check (second byte of a command response report).
    /// </summary>
    public enum EHMReportType
    {
        EReportType_CommandResponse = 0x01,
        EReportType_SensorData = 0x02,

        EReportType_CommandPairSensor = 0x01,
        EReportType_CommandGetDIOControl = 0x07,
        EReportType_DataGatheringOptions = 0x08,
        EReportType_CommandGetFreqs = 0x09,
        EReportType_CommandGetSystemMode = 0x24,
        EReportType_CommandGetFirmwareVersion = 0xE2
    }

    /// <summary>
    /// Packet type of a sensor data report (byte 4).
    /// </summary>
    public enum EReportType
    {
        ESenHMFrameType_StartOfFrame = 0x01
    }

    /// <summary>
    /// Packet value of a start of frame report (byte 5): with FrameSize the frame size follows at once.
    /// </summary>
    public enum EReportPacketValueStartOfFrame
    {
        ESenHMFrameStart_FrameSize = 0x02
    }

    /// <summary>
    /// Length byte of the start of frame group: normal length holds the frame size only.
    /// </summary>
    public enum ESenHMFrameStartLength
    {
        ESenHMClib_StartLengthNormal = 0x02
    }

    /// <summary>
    /// Group types inside a sensor data frame. A frame opens with the start of frame group, which is
    /// also the packet type and value of its first report.
    /// </summary>
    public enum EGroupType
    {
        EHMClib_SensorGroup_StartOfFrame = 0x01,
        EHMClib_SensorGroup_EndOfFrame = 0x02,
        EHMClib_SensorGroup_WSDataExists = 0x03,
        EHMClib_SensorGroup_WSData = 0x04,
        EHMClib_SensorGroup_HipModules = 0x05,
        EHMClib_SensorGroup_StartTrigger = 0x06,
        EHMClib_SensorGroup_EndTrigger = 0x07,
        EHMClib_SensorGroup_RFDiag = 0x08,
        EHMClib_SensorGroup_GPS = 0x09,
        EHMClib_SensorGroup_TPMAcc = 0x0A
    }

    /// <summary>
    /// Byte positions in a sensor data report.
    /// </summary>
    public enum EHMReportHeader
    {
        EHeaderFrameNoHigh = 1,
        EHeaderFrameNoLow = 2,
        EHeaderSequenceNo = 3,
        EHeaderPacketType = 4,
        EHeaderPacketValue = 5
    }

    /// <summary>
    /// Byte positions of the data in command response reports (ID, command and status come first).
    /// </summary>
    public enum CommandResponseOffset
    {
        EPairSensorNum = 3,
        EPairSensorSerialNum = 4,
        EPairSensorFWNum = 7,
        EPairSensorType = 9,

        EGetFreqsSync1 = 3,
        EGetFreqsSync2 = 4,
        EGetFreqsSync3 = 5,
        EGetFreqsSync4 = 6,

        EGetDIODigIn = 3,
        EGetDIODigOut = 4,

        EHMDataGatheringSensor1 = 3,
        EHMDataGatheringSensor2 = 5,

        EGetSystemModeFlag = 3,

        EGetFirmwareVersionARM = 3,
        EGetFirmwareVersionDSP = 5,
        EGetFirmwareVersionMSP = 7
    }

    /// <summary>
    /// Sensor types as the TPM reports them; RESERVED marks no sensor, and in data groups sensor info.
    /// </summary>
    public enum ESenHMSensorType
    {
        RESERVED = 31
    }
}

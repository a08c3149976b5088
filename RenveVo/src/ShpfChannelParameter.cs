/*
 * Builds one channel's parameter record as a byte array: a fixed 132-byte area of binary fields at
 * hard-coded positions, followed by six UTF-8 strings (name, unit, internal name, start trigger,
 * stop trigger, start time) packed back to back. The typed properties read and write the fixed
 * area in place through the BitConverter helpers, so the array is the only store for those values.
 * The strings are kept both as properties and as raw bytes, and their lengths sit in bytes
 * 126–131. The full constructor sizes the array from the string lengths before it sets any field.
 * The shorter constructor fills in unit gains, zero offsets, a time channel index of -1 and
 * hardware-channel-based numbering.
 */
using System;
using System.Text;

namespace RenveVo {
  public class ShpfChannelParameter {
    private readonly int PARAMETER_RESERVE = 1;
    private readonly int PARAMETER_OFFSET = 2;
    /// <summary>
    /// Never assigned, so it stays 0 and Offset reads the Int32 in bytes 0–3.
    /// </summary>
    private readonly int PARAMETER_START;
    private readonly int PARAMETER_SIZE = 6;
    private readonly int PARAMETER_HARDWARE_CHANNEL = 10;
    private readonly int PARAMETER_EXTERNAL_GAIN = 14;
    private readonly int PARAMETER_EXTERNAL_OFFSET = 22;
    private readonly int PARAMETER_INTERNAL_GAIN = 30;
    private readonly int PARAMETER_INTERNAL_OFFSET = 38;
    private readonly int PARAMETER_REQUEST_NUMBER_SAMPLE = 46;
    private readonly int PARAMETER_DATA_INDEX = 54;
    private readonly int PARAMETER_RANGE_MIN = 58;
    private readonly int PARAMETER_RANGE_MAX = 66;
    private readonly int PARAMETER_PERCHANNEL_SAMPLERATE = 74;
    private readonly int PARAMETER_REQUEST_PERCHANNEL_SAMPLERATE = 82;
    private readonly int PARAMETER_PERCHANNEL_BASE_FREQUENCY_DIVIDER = 90;
    private readonly int PARAMETER_PHYSICAL_CHANNEL_NUMBER = 98;
    private readonly int PARAMETER_SYSTEM_CHANNEL_NUMBER = 102;
    private readonly int PARAMETER_LOG_THIS_CHANNEL = 106;
    private readonly int PARAMETER_USE_SENSOR_VALUES = 107;
    private readonly int PARAMETER_ASSIGNED_TIME_CHANNEL_INDEX = 108;
    private readonly int PARAMETER_TIME_INCREMENT = 112;
    private readonly int PARAMETER_CHANNEL_WIDTH = 120;
    private readonly int PARAMETER_HPF_CHANNEL_TYPE = 124;
    private readonly int PARAMETER_CHANNEL_DATA_TYPE = 125;
    /// <summary>
    /// Bytes 126–131 each hold the UTF-8 byte length of one string, in the same order the strings
    /// follow the fixed area, so string k starts at 132 plus the lengths of the strings before it.
    /// </summary>
    private readonly int PARAMETER_NAME = 126;
    private readonly int PARAMETER_UNIT = 127;
    private readonly int PARAMETER_INTERNAL_NAME = 128;
    private readonly int PARAMETER_START_TRIGGER = 129;
    private readonly int PARAMETER_STOP_TRIGGER = 130;
    private readonly int PARAMETER_START_TIME = 131;
    /// <summary>
    /// Size of the fixed area and the position where string bytes begin; the last fixed field, the
    /// start time length byte at 131, ends just before it.
    /// </summary>
    private readonly int PARAMETER_FIXED_SIZE = 132;

    /// <summary>
    /// Backing store for every fixed-area property, sized once in the constructor to the fixed area
    /// plus all string bytes.
    /// </summary>
    private byte[] _data;
    private int _parameterSize;

    /// <summary>
    /// Constructor-time copies of the six string lengths, used to size the array and to step the
    /// copy position; the public *Offset properties read the same values back from the array.
    /// </summary>
    private byte _nameOffset;
    private byte _unitOffset;
    private byte _internalNameOffset;
    private byte _startTriggerOffset;
    private byte _stopTriggerOffset;
    private byte _startTimeOffset;

    /// <summary>
    /// Total record length: strings of 4, 2, 9, 12, 11 and 19 bytes give 132 + 57 = 189.
    /// </summary>
    public int ParameterByteSize { get { return _parameterSize; } }

    public int Offset {
      get { return GetInt32(PARAMETER_START); }
      private set { SetInt32(PARAMETER_START, value); }
    }
    public int HardwareChannel {
      get { return GetInt32(PARAMETER_HARDWARE_CHANNEL); }
      set { SetInt32(PARAMETER_HARDWARE_CHANNEL, value); }
    }
    public double ExternalGain {
      get { return GetDouble(PARAMETER_EXTERNAL_GAIN); }
      set { SetDouble(PARAMETER_EXTERNAL_GAIN, value); }
    }
    public double ExternalOffset {
      get { return GetDouble(PARAMETER_EXTERNAL_OFFSET); }
      set { SetDouble(PARAMETER_EXTERNAL_OFFSET, value); }
    }
    public double InternalGain {
      get { return GetDouble(PARAMETER_INTERNAL_GAIN); }
      set { SetDouble(PARAMETER_INTERNAL_GAIN, value); }
    }
    public double InternalOffset {
      get { return GetDouble(PARAMETER_INTERNAL_OFFSET); }
      set { SetDouble(PARAMETER_INTERNAL_OFFSET, value); }
    }
    public Int64 RequestedNumberOfSamples {
      get { return GetInt64(PARAMETER_REQUEST_NUMBER_SAMPLE); }
      set { SetInt64(PARAMETER_REQUEST_NUMBER_SAMPLE, value); }
    }
    public int DataIndex {
      get { return GetInt32(PARAMETER_DATA_INDEX); }
      set { SetInt32(PARAMETER_DATA_INDEX, value); }
    }
    public double RangeMin {
      get { return GetDouble(PARAMETER_RANGE_MIN); }
      set { SetDouble(PARAMETER_RANGE_MIN, value); }
    }
    public double RangeMax {
      get { return GetDouble(PARAMETER_RANGE_MAX); }
      set { SetDouble(PARAMETER_RANGE_MAX, value); }
    }
    public double PerChannelSampleRate {
      get { return GetDouble(PARAMETER_PERCHANNEL_SAMPLERATE); }
      set { SetDouble(PARAMETER_PERCHANNEL_SAMPLERATE, value); }
    }
    public double RequestedPerChannelSampleRate {
      get { return GetDouble(PARAMETER_REQUEST_PERCHANNEL_SAMPLERATE); }
      set { SetDouble(PARAMETER_REQUEST_PERCHANNEL_SAMPLERATE, value); }
    }
    public double PerChannelBaseFrequencyDivider {
      get { return GetDouble(PARAMETER_PERCHANNEL_BASE_FREQUENCY_DIVIDER); }
      set { SetDouble(PARAMETER_PERCHANNEL_BASE_FREQUENCY_DIVIDER, value); }
    }
    public int PhysicalChannelNumber {
      get { return GetInt32(PARAMETER_PHYSICAL_CHANNEL_NUMBER); }
      set { SetInt32(PARAMETER_PHYSICAL_CHANNEL_NUMBER, value); }
    }
    public int SystemChannelNumber {
      get { return GetInt32(PARAMETER_SYSTEM_CHANNEL_NUMBER); }
      set { SetInt32(PARAMETER_SYSTEM_CHANNEL_NUMBER, value); }
    }
    public DF.HPFInterface.HpfChannelType ChannelType {
      // Stored in a single byte, so only the low eight bits of the enum value survive a round
      // trip.
      get { return (DF.HPFInterface.HpfChannelType)_data[PARAMETER_HPF_CHANNEL_TYPE]; }
      private set { _data[PARAMETER_HPF_CHANNEL_TYPE] = (byte)value; }
    }
    public DF.HPFInterface.ChannelDataType DataType {
      get { return (DF.HPFInterface.ChannelDataType)_data[PARAMETER_CHANNEL_DATA_TYPE]; }
      private set { _data[PARAMETER_CHANNEL_DATA_TYPE] = (byte)value; }
    }
    public bool LogThisChannel {
      get { return GetBool(PARAMETER_LOG_THIS_CHANNEL); }
      set { SetBool(PARAMETER_LOG_THIS_CHANNEL, value); }
    }
    public bool UseSensorValues {
      get { return GetBool(PARAMETER_USE_SENSOR_VALUES); }
      set { SetBool(PARAMETER_USE_SENSOR_VALUES, value); }
    }
    public int AssignedTimeChannelIndex {
      get { return GetInt32(PARAMETER_ASSIGNED_TIME_CHANNEL_INDEX); }
      set { SetInt32(PARAMETER_ASSIGNED_TIME_CHANNEL_INDEX, value); }
    }
    public double TimeIncrement {
      get { return GetDouble(PARAMETER_TIME_INCREMENT); }
      set { SetDouble(PARAMETER_TIME_INCREMENT, value); }
    }
    public int ChannelWidth {
      get { return GetInt32(PARAMETER_CHANNEL_WIDTH); }
      set { SetInt32(PARAMETER_CHANNEL_WIDTH, value); }
    }

    /// <summary>
    /// The public setters change only the stored length byte, not Name or the string bytes, so
    /// assigning a new value makes the record disagree with the bytes after 132.
    /// </summary>
    public byte NameOffset {
      get { return _data[PARAMETER_NAME]; }
      set { _data[PARAMETER_NAME] = value; }
    }
    public byte UnitOffset {
      get { return _data[PARAMETER_UNIT]; }
      set { _data[PARAMETER_UNIT] = value; }
    }
    public byte InternalNameOffset {
      get { return _data[PARAMETER_INTERNAL_NAME]; }
      set { _data[PARAMETER_INTERNAL_NAME] = value; }
    }
    public byte StartTriggerOffset {
      get { return _data[PARAMETER_START_TRIGGER]; }
      set { _data[PARAMETER_START_TRIGGER] = value; }
    }
    public byte StopTriggerOffset {
      get { return _data[PARAMETER_STOP_TRIGGER]; }
      set { _data[PARAMETER_STOP_TRIGGER] = value; }
    }
    public byte StartTimeOffset {
      get { return _data[PARAMETER_START_TIME]; }
      set { _data[PARAMETER_START_TIME] = value; }
    }

    /// <summary>
    /// Kept as given; the array holds their UTF-8 bytes, and nothing re-encodes them after
    /// construction.
    /// </summary>
    public string Name { get; private set; }
    public string Unit { get; private set; }
    public string InternalName { get; private set; }
    public string StartTrigger { get; private set; }
    public string StopTrigger { get; private set; }
    public string StartTime { get; private set; }

    /// <summary>
    /// BitConverter uses the host's byte order, so records are little-endian only on little-endian
    /// machines; each write needs index plus its width to fit in the array, which the fixed layout
    /// guarantees.
    /// </summary>
    private void SetInt64(int index, Int64 value) {
      Array.Copy(BitConverter.GetBytes(value), 0, _data, index, 8);
    }

    private Int64 GetInt64(int index) {
      return BitConverter.ToInt64(_data, index);
    }

    private int GetInt32(int index) {
      return BitConverter.ToInt32(_data, index);
    }

    private void SetInt32(int index, int value) {
      Array.Copy(BitConverter.GetBytes(value), 0, _data, index, 4);
    }

    private void SetDouble(int index, double value) {
      Array.Copy(BitConverter.GetBytes(value), 0, _data, index, 8);
    }

    private double GetDouble(int index) {
      return BitConverter.ToDouble(_data, index);
    }

    /// <summary>
    /// Writes 1 for true and 0 for false.
    /// </summary>
    private void SetBool(int index, bool value) {
      _data[index] = Convert.ToByte(value);
    }

    /// <summary>
    /// Any nonzero byte reads as true, so a record holding 2 here still yields true.
    /// </summary>
    private bool GetBool(int index) {
      return BitConverter.ToBoolean(_data, index);
    }

    /// <summary>
    /// A null string makes Encoding.UTF8.GetByteCount throw ArgumentNullException before the array
    /// exists.
    /// </summary>
    public ShpfChannelParameter(
      int hardwareChannel,
      double externalGain,
      double externalOffset,
      double internalGain,
      double internalOffset,
      Int64 requestedNumberOfSamples,
      int dataIndex,
      double rangeMin,
      double rangeMax,
      double perChannelSampleRate,
      double requestedPerChannelSampleRate,
      double perChannelBaseFrequencyDivider,
      int physicalChannelNum,
      int systemChannelNum,
      bool logThisChannel,
      bool userSensorValues,
      int assignedTimeChannelIndex,
      double timeIncrement,
      int channelWidth,
      string name,
      string unit,
      string internalName,
      DF.HPFInterface.HpfChannelType channelType,
      DF.HPFInterface.ChannelDataType dataType,
      string startTrigger,
      string stopTrigger,
      string startTime
    ) {
      // Each length is cast to one byte, which keeps only the low eight bits: a 300-byte name
      // records 44, and only 44 bytes are copied below, so each string must encode to at most 255
      // bytes to be stored whole.
      _nameOffset = (byte)Encoding.UTF8.GetByteCount(name);
      _unitOffset = (byte)Encoding.UTF8.GetByteCount(unit);
      _internalNameOffset = (byte)Encoding.UTF8.GetByteCount(internalName);
      _startTriggerOffset = (byte)Encoding.UTF8.GetByteCount(startTrigger);
      _stopTriggerOffset = (byte)Encoding.UTF8.GetByteCount(stopTrigger);
      _startTimeOffset = (byte)Encoding.UTF8.GetByteCount(startTime);
      Name = name;
      Unit = unit;
      InternalName = internalName;
      StartTrigger = startTrigger;
      StopTrigger = stopTrigger;
      StartTime = startTime;

      // Must run before any property setter, because every setter writes into _data.
      _parameterSize = _nameOffset + _unitOffset + _internalNameOffset + _startTriggerOffset + _stopTriggerOffset + _startTimeOffset + PARAMETER_FIXED_SIZE;
      // New arrays are zero-filled, and bytes 0–9 are not written by this constructor, so they
      // stay zero.
      _data = new byte[_parameterSize];

      HardwareChannel = hardwareChannel;
      ExternalGain = externalGain;
      ExternalOffset = externalOffset;
      InternalGain = internalGain;
      InternalOffset = internalOffset;
      RequestedNumberOfSamples = requestedNumberOfSamples;
      DataIndex = dataIndex;
      RangeMin = rangeMin;
      RangeMax = rangeMax;
      PerChannelSampleRate = perChannelSampleRate;
      RequestedPerChannelSampleRate = requestedPerChannelSampleRate;
      PerChannelBaseFrequencyDivider = perChannelBaseFrequencyDivider;
      PhysicalChannelNumber = physicalChannelNum;
      SystemChannelNumber = systemChannelNum;
      LogThisChannel = logThisChannel;
      UseSensorValues = userSensorValues;
      AssignedTimeChannelIndex = assignedTimeChannelIndex;
      TimeIncrement = timeIncrement;
      ChannelWidth = channelWidth;
      ChannelType = channelType;
      DataType = dataType;
      // These length bytes must match the copy counts below, which is why both come from the same
      // fields.
      NameOffset = _nameOffset;
      UnitOffset = _unitOffset;
      InternalNameOffset = _internalNameOffset;
      StartTriggerOffset = _startTriggerOffset;
      StopTriggerOffset = _stopTriggerOffset;
      StartTimeOffset = _startTimeOffset;

      // Strings are laid out from byte 132 in this fixed order; with a 4-byte name and a 2-byte
      // unit, the unit starts at 136 and the internal name at 138.
      int start = PARAMETER_FIXED_SIZE;
      Array.Copy(Encoding.UTF8.GetBytes(name), 0, _data, start, _nameOffset);
      start += _nameOffset;
      Array.Copy(Encoding.UTF8.GetBytes(unit), 0, _data, start, _unitOffset);
      start += _unitOffset;
      Array.Copy(Encoding.UTF8.GetBytes(internalName), 0, _data, start, _internalNameOffset);
      start += _internalNameOffset;

      Array.Copy(Encoding.UTF8.GetBytes(startTrigger), 0, _data, start, _startTriggerOffset);
      start += _startTriggerOffset;
      Array.Copy(Encoding.UTF8.GetBytes(stopTrigger), 0, _data, start, _stopTriggerOffset);
      start += _stopTriggerOffset;
      // This last copy ends exactly at _parameterSize, since the six lengths sum to that size
      // minus 132.
      Array.Copy(Encoding.UTF8.GetBytes(startTime), 0, _data, start, _startTimeOffset);
    }

    //datatype = BT
    //channeltype = EMG
    //start_time = now
    public ShpfChannelParameter(
      int hardwareChannel, 
      double rangeMin,
      double rangeMax,
      double perChannelSampleRate,
      double requestedPerChannelSampleRate,
      double perChannelBaseFrequencyDivider,
      int channelWidth,
      string name,
      string unit
    ) : this(
      hardwareChannel, 1, 0, 1, 0, 1000, hardwareChannel,
      rangeMin, rangeMax,
      perChannelSampleRate, requestedPerChannelSampleRate, perChannelBaseFrequencyDivider,
      hardwareChannel, hardwareChannel, true, true, -1, 0, channelWidth,
      name, unit, "Trigno BT", DF.HPFInterface.HpfChannelType.EMG, DF.HPFInterface.ChannelDataType.BT,
      "StartTrigger", "StopTrigger", DateTime.Now.ToString()
    ) { }

    /// <summary>
    /// Returns the live array, not a copy, so later setter calls change bytes a caller already
    /// holds.
    /// </summary>
    internal byte[] ToByteArray() {
      return _data;
    }
  }
}

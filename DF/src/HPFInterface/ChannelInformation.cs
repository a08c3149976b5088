/*
 * Carries the stored description of one channel: its name, unit and colour, gains and offsets,
 * range, rates, channel numbers and triggers. The long constructor copies its arguments and turns
 * null triggers into empty strings; AssignedTimeChannelIndex and LogThisChannel are not among its
 * arguments and keep their field defaults. GetSampleSizeInBytes turns DataType into the byte width
 * of one sample. ToString writes each stored field as a child element in a fixed order, numbers
 * through XmlConvert and text through Writer.MakeStringValidXmlNorm.
 */
using System.Drawing;
using System.Text;
using System.Xml;

namespace DF.HPFInterface
{
    /// <summary>
    /// Header record of one stored channel. ToString gives the element that
    /// Writer.AddChannelInformationChunk puts into the ChannelInformationData chunk and that
    /// Reader.ReadChannelInformationChunk parses back.
    /// </summary>
    public class ChannelInformation
    {
        public string Name;
        public string Unit;
        public Color Color;
        /// <summary>
        /// These are the defaults the parameterless constructor leaves: a random data channel and
        /// Float samples, which GetSampleSizeInBytes counts as 4 bytes.
        /// </summary>
        public HpfChannelType ChannelType = HpfChannelType.randomDataChannel;
        public int AssignedTimeChannelIndex;
        public ChannelDataType DataType = ChannelDataType.Float;
        public int DataIndex;
        public double RangeMin;
        public double RangeMax;
        /// <summary>
        /// Gains start at 1 and offsets at 0 when the parameterless constructor is used.
        /// </summary>
        public double InternalGain = 1.0;
        public double InternalOffset;
        public double ExternalGain = 1.0;
        public double ExternalOffset;
        public bool UseSensorValues;
        public double PerChannelSampleRate;
        public double RequestedPerChannelSampleRate;
        public double PerChannelBaseFrequencyDivider = 1.0;
        public int PhysicalChannelNumber;
        public int SystemChannelNumber;
        public string StartTrigger = "";
        public string StopTrigger = "";
        public long RequestedNumberOfSamples;
        public bool LogThisChannel = true;

        public ChannelInformation()
        {
        }

        /// <summary>
        /// The display name is the one stored in the file as the channel's Name.
        /// </summary>
        public ChannelInformation(string displayName, string name, string unit, Color color,
            HpfChannelType channelType, ChannelDataType dataType, int dataIndex, double rangeMin, double rangeMax,
            double internalGain, double internalOffset, double externalGain, double externalOffset,
            double perChannelSampleRate, double requestedPerChannelSampleRate, double perChannelBaseFrequencyDivider,
            int physicalChan, int systemChan, bool useSensorValues, string startTrigger, string stopTrigger,
            long requestedNumberOfSamples)
        {
            Name = displayName;
            Unit = unit;
            Color = color;
            ChannelType = channelType;
            DataType = dataType;
            DataIndex = dataIndex;
            RangeMin = rangeMin;
            RangeMax = rangeMax;
            InternalGain = internalGain;
            InternalOffset = internalOffset;
            ExternalGain = externalGain;
            ExternalOffset = externalOffset;
            PerChannelSampleRate = perChannelSampleRate;
            RequestedPerChannelSampleRate = requestedPerChannelSampleRate;
            PerChannelBaseFrequencyDivider = perChannelBaseFrequencyDivider;
            PhysicalChannelNumber = physicalChan;
            SystemChannelNumber = systemChan;
            UseSensorValues = useSensorValues;
            // Null triggers become empty strings, so these fields hold the same empty default as
            // the field initialisers.
            StartTrigger = startTrigger ?? "";
            StopTrigger = stopTrigger ?? "";
            RequestedNumberOfSamples = requestedNumberOfSamples;
        }

        public int GetSampleSizeInBytes()
        {
            // The 16-bit types take two bytes and Double takes eight; Float and every other type
            // take four. For example, 1000 Int16 samples take 2000 bytes.
            switch (DataType)
            {
                case ChannelDataType.Int16:
                case ChannelDataType.Uint16:
                    return 2;
                case ChannelDataType.Double:
                    return 8;
                default:
                    return 4;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("<ChannelInformation>");
            // A null Name or Unit is written as an empty element.
            Add(sb, "Name", Writer.MakeStringValidXmlNorm(Name ?? ""));
            Add(sb, "Unit", Writer.MakeStringValidXmlNorm(Unit ?? ""));
            // ColorTranslator.ToHtml writes a known colour by its name and any other colour as
            // #RRGGBB, so the alpha channel is not stored.
            Add(sb, "Color", ColorTranslator.ToHtml(Color));
            Add(sb, "ChannelType", ChannelType.ToString());
            Add(sb, "AssignedTimeChannelIndex", XmlConvert.ToString(AssignedTimeChannelIndex));
            Add(sb, "DataType", DataType.ToString());
            Add(sb, "DataIndex", XmlConvert.ToString(DataIndex));
            // XmlConvert writes numbers independently of culture, so 0.5 is written as 0.5 even
            // where the current culture uses a decimal comma.
            Add(sb, "RangeMin", XmlConvert.ToString(RangeMin));
            Add(sb, "RangeMax", XmlConvert.ToString(RangeMax));
            Add(sb, "InternalGain", XmlConvert.ToString(InternalGain));
            Add(sb, "InternalOffset", XmlConvert.ToString(InternalOffset));
            Add(sb, "ExternalGain", XmlConvert.ToString(ExternalGain));
            Add(sb, "ExternalOffset", XmlConvert.ToString(ExternalOffset));
            // The element is named UsesSensorValues, and bool.ToString gives True or False rather
            // than XmlConvert's lowercase form.
            Add(sb, "UsesSensorValues", UseSensorValues.ToString());
            Add(sb, "PerChannelSampleRate", XmlConvert.ToString(PerChannelSampleRate));
            Add(sb, "RequestedPerChannelSampleRate", XmlConvert.ToString(RequestedPerChannelSampleRate));
            Add(sb, "PerChannelBaseFrequencyDivider", XmlConvert.ToString(PerChannelBaseFrequencyDivider));
            Add(sb, "PhysicalChannelNumber", XmlConvert.ToString(PhysicalChannelNumber));
            Add(sb, "SystemChannelNumber", XmlConvert.ToString(SystemChannelNumber));
            Add(sb, "StartTrigger", Writer.MakeStringValidXmlNorm(StartTrigger ?? ""));
            Add(sb, "StopTrigger", Writer.MakeStringValidXmlNorm(StopTrigger ?? ""));
            Add(sb, "RequestedNumberOfSamples", XmlConvert.ToString(RequestedNumberOfSamples));
            sb.Append("</ChannelInformation>");
            return sb.ToString();
        }

        private static void Add(StringBuilder sb, string tag, string value)
        {
            // Appends the value as given, without escaping. The text fields pass through
            // Writer.MakeStringValidXmlNorm before they get here; the other values are numbers,
            // enum names or colour strings.
            sb.Append('<').Append(tag).Append('>').Append(value).Append("</").Append(tag).Append('>');
        }
    }
}

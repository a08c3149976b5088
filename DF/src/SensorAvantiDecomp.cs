/*
 * Describes a four-slot wireless EMG decomposition sensor to the acquisition framework. The
 * constructor fixes its channel count, units, data type and starting sampling mode, and the
 * overrides answer the framework's per-channel questions about gain, units, names, colours and
 * plot ranges. Setting SensorSamplingMode also switches OrientationEnabled, and GetGain writes the
 * mode back, so asking for a gain can change that flag. Filter and subsystem lists are the base
 * lists extended with time-series entries, while channel allocation and default ranges are handed
 * to shared sensor utilities. Per-channel lookups first map a framework channel to an index
 * through OwnedCDPDs, then read Chans at that index.
 */
namespace DF
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Utilities;
    using Base;
    using NationalInstruments.DAQmx;
    using DF.Properties;

    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com" )]
    public class SensorAvantiDecomp : SensorBase, IEMGSnapIn
    {
        /// <summary>
        /// Holds the display name, long description and version given to the snap-in registry; the
        /// constructor attaches the icon afterwards.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Galileo Sensor", "Wireless sEMG decomposition sensor", 1);

        public SensorAvantiDecomp()
        {
            mDescription.Icon = Resources.SensorType17;
            // The sensor name and description are both taken from the snap-in description, so
            // changing its strings renames the sensor wherever either is shown.
            mName = ((IEMGSnapIn)this).Description.DisplayName;

            this.Description = ((IEMGSnapIn)this).Description.LongName;
            this.SensorChannelType = EDFChannelDataType.eTimeSeries;
            this.MaxNumChannels = 4;
            this.NumChannels = 4;
            this.VariableChannelCount = false;
            this.UserSetUnits = false;
            this.mUnits = "Volts";
            this.mUnitsShort = "V";

            this.UserAssignedName = "Galileo sensor 1";

            this.SensorDataType = SensorBase.ESensorDataType.EMG;

            this.CalibrationRepDuration = 5;

            // This goes through the overriding property, so OrientationEnabled is set here too;
            // 296 lies outside 30 to 39, which leaves it false.
            SensorSamplingMode = 296;

            IsMultiSlot = true;
            SlotCount = 4;
        }

        SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }

        public override int SensorSamplingMode { 
            get { return base.SensorSamplingMode;}
            set {
                base.SensorSamplingMode = value;

                // Only modes 30 through 39 enable orientation data: 35 turns it on, while 29, 40
                // or 296 turn it off. The base setter runs first, so the base class already holds
                // the new mode when the flag changes.
                if( value >= 30 && value <= 39 )
                    OrientationEnabled = true;
                else
                    OrientationEnabled = false;
            } }

        /// <summary>
        /// Adds the name of each registered filter whose required channel type is time series; the
        /// cast throws if a registered filter does not derive from DFFilterBase.
        /// </summary>
        public override StringList GetMatchingFilterList()
        {
            StringList filters = base.GetMatchingFilterList();

            foreach (SnapInInfo item in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase dfFilterBase = (DFFilterBase)item.Instance;

                if (dfFilterBase.ReqChannelType == EDFChannelDataType.eTimeSeries)
                    filters.Add(dfFilterBase.Name);
            }

            return filters;
        }
        
        /// <summary>
        /// Adds the name of every hardware input subsystem that delivers time-series channels to
        /// the base list.
        /// </summary>
        public override StringList GetMatchingSubsystemList()
        {
            StringList stringList = base.GetMatchingSubsystemList();

            foreach (InputSubsystemBase item in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (item.ChannelType == EDFChannelDataType.eTimeSeries)
                    stringList.Add(item.Name);
            }
            return stringList;
        }
        
        public override bool CheckChannelAllocation( DFChannelList chans, InputBlockChannel chan )
        {
            return SensorTrignoUtilities.CheckChannelAllocation( chans, chan );
        }
        
        public override void UpdateInputChanExternalGain( InputBlockChannel chan )
        {
            // The channel's position among this sensor's channels selects the gain, evaluated
            // under the current mode and digital line states.
            int index = OwnedCDPDs.FindIndexGivenChan( chan );
            chan.ExternalGain = GetGain( SensorSamplingMode, index, this.dio_1, this.dio_2, this.dio_3);
        }

        public override bool GetDefaultYRange( out double min, out double max, int chanIdx, bool reset )
        {
            return SensorTrignoUtilities.GetDefaultYRange_AvantiDecomp( this, out min, out max, chanIdx, reset );
        }

        public override string GetBareUnits( int chanIdx )
        {

            // Indices 0 to 3 are the EMG channels in volts, 4 to 6 report in g and 7 to 9 in
            // deg/sec, the same index ranges GetGain uses; any other index gives "??".
            switch (chanIdx)
            {
                case 0: case 1: case 2: case 3:
                    return "Volts";

                case 4: case 5: case 6:
                    return "g";

                case 7: case 8: case 9:
                    return "deg/sec";

                default:
                    return "??";
            }

        }

        /// <summary>
        /// The unit comes from the channel's own entry in Chans via GetChannelNameByIndex, not from
        /// mUnits.
        /// </summary>
        public override string Units( ChannelBase chan )
        {
            string units = "";
            string name = "";
            GetChannelNameByIndex( out name, out units, OwnedCDPDs.FindIndexGivenChan( chan ), 0 );
            return units;
        }
        
        public override string UnitsShort( ChannelBase chan )
        {
            string units = "";
            string name = "";
            GetChannelNameByIndex( out name, out units, OwnedCDPDs.FindIndexGivenChan( chan ), 0 );
            return units;
        }
        
        public override System.Drawing.Color ColorForChannel( int chanIdx )
        {
            return Utilities.MakeImuColor( ColorFamily, chanIdx );
        }

        /// <summary>
        /// An index outside Chans throws; otherwise the method returns true.
        /// </summary>
        public override bool GetChannelNameByIndex( out string name, out string units, int index, int sensNum )
        {
            units = Chans[index].Unit;
            name = SensorTrignoUtilities.FormatStringForChannelName( Chans[index].Name, "", sensNum, false );

            return true;
        }

        public override float GetGain( int mode, int chan, bool d0, bool d1, bool d2 )
        {
            // Writing the mode back runs the property setter, so a gain query also updates
            // OrientationEnabled.
            SensorSamplingMode = mode;

            // Any index below 4, including negatives, counts as EMG: 300 when d1 is set, otherwise
            // 150.
            if( chan < 4 ) // emg
            {
                if(d1)
                    return 300;

                return 150;
            }
            else // orientation
            {
                // Indices 4 to 6 give 16384, 7 to 9 give 131 and any higher index 1; channel 8,
                // for example, returns 131.
                switch( chan )
                {
                    case 4: case 5:  case 6:
                        return 16384;
                    

                    case 7: case 8: case 9:

                        return 131;
                   
                    default:
                        return 1;
                }
            }
        }
    }
}

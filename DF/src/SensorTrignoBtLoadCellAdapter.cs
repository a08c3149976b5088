/*
 * Models a load-cell adapter sensor whose channel list and per-sample bit layout are rebuilt from
 * a numeric sampling mode. Construction runs ConstructMe, which sets the force units and the two
 * dio flags and then assigns a mode. The SensorSamplingMode setter calls SetConfig and then
 * ConfigSensor. ConfigSensor rebuilds Chans from the myConfig attributes for that mode, then walks
 * Chans in order to lay out the bits of each sample in mBoundary. Later unit, range, colour and
 * gain queries either use fixed channel indexes or map a channel through
 * OwnedCDPDs.FindIndexGivenChan into Chans, so they depend on the order ConfigSensor builds.
 */
using System;
using System.Drawing;
using Base;
using DF.Trigno;
using static DF.Trigno.AvantiConfig;
using Utilities;
using static DF.Trigno.AvantiConfig.RfDictionary;
using static Utilities.Utilities;
using System.Linq;

namespace DF
{
  [Serializable]
  [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
  public class SensorTrignoBtLoadCellAdapter : SensorTrigno, IEMGSnapIn
  {
    /// <summary>
    /// Returned through the explicit IEMGSnapIn.Description property. ConstructMe sets its icon and
    /// copies its display name and long name into mName and Description.
    /// </summary>
    private SnapInDescription mDescription =
      new SnapInDescription("Load-Cell Adapter", "Wireless Load-Cell Adapter", 1);

    /// <summary>
    /// ConstructMe has already applied mode 0x41, so inMode replaces that layout. If inMode is
    /// 0x41, the setter sees no change with Init already true and does not rebuild.
    /// </summary>
    public SensorTrignoBtLoadCellAdapter(int inMode)
    {
      ConstructMe();
      SensorSamplingMode = inMode;
    }

    /// <summary>
    /// Leaves the sensor configured for mode 0x41, which ConstructMe applies.
    /// </summary>
    public SensorTrignoBtLoadCellAdapter()
    {
      ConstructMe();
    }

    /// <summary>
    /// Both constructors call this first, so mode 0x41 is always built once before any
    /// caller-supplied mode.
    /// </summary>
    public void ConstructMe()
    {
      mDescription.Icon = Properties.Resources.SensorType22;
      UserAssignedName = "Load-Cell adapter 1";

      SensorDataType = ESensorDataType.FORCE;
      mName = ((IEMGSnapIn)this).Description.DisplayName;
      Description = ((IEMGSnapIn)this).Description.LongName;
      SensorChannelType = EDFChannelDataType.eTimeSeries;
      // Set the initial max to 1 channel.

      MaxNumChannels = 1;
      // These counts are provisional. The mode assignment below overwrites both with the number of
      // channels ConfigSensor builds.
      NumChannels = 1;
      VariableChannelCount = false;

      UserSetUnits = false;
      mUnits = "Newtons";
      mUnitsShort = "N";

      IsBtGenSensor = true;

      // defaults
      dio_1 = false;
      // The dio flags must be set before the mode assignment, because ConfigSensor folds them into
      // each force channel's range argument. dio_1 false and dio_2 true give 0 + 2 = 2.
      dio_2 = true;

      // to get the sample rates, etc. setup
      SensorSamplingMode = 0x41;
      // The flags end with the same values after the layout has been built.
      dio_1 = false;
      dio_2 = true;
    }


    /// <summary>
    /// The setter rebuilds only when the value differs or Init is still false. Assigning the
    /// current mode a second time does nothing.
    /// </summary>
    public override int SensorSamplingMode
    {
      get { return base.SensorSamplingMode; }
      set
      {
        // only if it's changed or for the first time.
        if ((value != SensorSamplingMode) || (!Init))
        {
          // Init is raised before the rebuild, so later assignments of the same mode skip the
          // rebuild.
          Init = true;
          base.SensorSamplingMode = value;
          // SlotCount comes from SetConfig on the newly stored mode, before the channels are
          // rebuilt.
          SlotCount = SetConfig(SensorSamplingMode);
          // The returned count includes hidden and inactive channels.
          NumChannels = MaxNumChannels = ConfigSensor();
        }
      }
    }


    /// <summary>
    /// Each call starts from fresh Chans and mBoundary lists, so earlier channels and boundaries
    /// are dropped. Channels are appended in a fixed order: force groups 0 to 3, accelerometer,
    /// gyro, magnetometer, then orientation. chanIndex and the bit offsets both follow that order.
    /// </summary>
    public override int ConfigSensor()
    {
      Chans = new System.Collections.Generic.List<Channel>();
      mBoundary = new System.Collections.Generic.List<ByteBoundary>();

      // double wide emg/rms flags ----------------------
      bool isRms = false;
      // Accelerometer, gyro and magnetometer axes use entries 1 to 3 (X, Y, Z). Orientation
      // elements use entries 0 to 3.
      string[] axesNames = { "W", "X", "Y", "Z" };
      // RMS is detected by a substring of the mode description. The flag goes to every force
      // channel and selects the RMS boundary type below.
      if (myConfig.modeDescription.Contains("RMS"))
      {
        isRms = true;
      }

      // IM7 sensors need to know their type of section of their payload.

      sensorType = (byte)SensorBase.GetTrignoSensorType(this);

      // Running channel index shared by every group, so indexes stay contiguous across groups.
      int chcount = 0;
      // load up the mode structure so we can read off the info we need
      myConfig.LoadSampleModeInfo(SensorSamplingMode);
      // The following settings are for load-cell adapter.
      if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
      {
        // Group 0 yields one force channel per mux signal. If its sample rate is 0, no force
        // channel is created here.
        for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; i++)
        {
          var chan = new channelTrignoAnalog(
            myConfig.Attributes[RfDictionary.Sample_Rate],
            myConfig.Attributes[RfDictionary.Sample_Size],
            myConfig.Attributes[RfDictionary.Op_Update_Rate],
            channelTrignoAnalog.OpType.None, 
            range: (dio_1 ? 1 : 0) + (dio_2 ? 2 : 0),
            type: sensorType,
            rms: isRms);

          // Force channels report volts with a ±0.007 display span. The "Newtons" or "N" units
          // come only from GetBareUnits and UnitsShort.
          chan.Name = "Force";
          chan.Type = ChannelTypes.ANALOG;
          chan.Unit = "V";
          chan.MinValue = -0.007;
          chan.MaxValue = +0.007;
          chan.chanIndex = chcount++;
          Chans.Add(chan);
        }
      }

      // if mux 1 ... 
      if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
      {
        // Group 1 channels are built like group 0.
        for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; i++)
        {
          var chan = new channelTrignoAnalog(
            myConfig.Attributes[RfDictionary.Sample_Rate_1],
            myConfig.Attributes[RfDictionary.Sample_Size_1],
            myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
            channelTrignoAnalog.OpType.None,
            range: (dio_1 ? 1 : 0) + (dio_2 ? 2 : 0),
            type: sensorType,
            rms: isRms);

          chan.Name = "Force.B";
          chan.Type = ChannelTypes.ANALOG;
          chan.MinValue = -0.007;
          chan.MaxValue = +0.007;
          chan.Unit = "V";
          chan.chanIndex = chcount++;
          // Group 1 channels are inactive and hidden. They still take a chanIndex and bits in the
          // frame, but GetChannelNameByIndex skips them.
          chan.Active = false;
          chan.HideFromUser = true;
          Chans.Add(chan);
        }
      }

      // if mux 2 ... 
      if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
      {
        // Group 2 channels stay active and visible.
        for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; i++)
        {
          var chan = new channelTrignoAnalog(
            myConfig.Attributes[RfDictionary.Sample_Rate_2],
            myConfig.Attributes[RfDictionary.Sample_Size_2],
            myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
            channelTrignoAnalog.OpType.None,
            range: (dio_1 ? 1 : 0) + (dio_2 ? 2 : 0),
            type: sensorType,
            rms: isRms);

          chan.Name = "Force.C";
          chan.Type = ChannelTypes.ANALOG;
          chan.MinValue = -0.007;
          chan.MaxValue = +0.007;
          chan.Unit = "V";
          chan.chanIndex = chcount++;
          Chans.Add(chan);
        }
      }

      // if mux 3 ... 
      if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
      {
        // Group 3 channels stay active and visible.
        for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; i++)
        {
          var chan = new channelTrignoAnalog(
            myConfig.Attributes[RfDictionary.Sample_Rate_3],
            myConfig.Attributes[RfDictionary.Sample_Size_3],
            myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
            channelTrignoAnalog.OpType.None, 
            range: (dio_1 ? 1 : 0) + (dio_2 ? 2 : 0),
            type: sensorType,
            rms: isRms);

          chan.Name = "Force.D";
          chan.Type = ChannelTypes.ANALOG;
          chan.MinValue = -0.007;
          chan.MaxValue = +0.007;
          chan.Unit = "V";
          chan.chanIndex = chcount++;
          Chans.Add(chan);
        }
      }

      // Always three accelerometer axes. Modes above 7 use ChannelTrignoImAcc and the rest use the
      // legacy channel type.
      if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
      {
        // acc, gyro, mag, etc. but for IM9 sensor we don't have gyro, mag, determined by mode(is_rms)
        if (SensorSamplingMode > 7) // it is Im9 Sensor
        {
          for (int i = 0; i < 3; i++)
          {
            var chan = new ChannelTrignoImAcc(
              myConfig.Attributes[RfDictionary.Sample_Rate_4],
              myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
              myConfig.Attributes[RfDictionary.Range_4]);
            chan.Name = "ACC." + axesNames[i + 1];
            chan.Type = ChannelTypes.ACC;
            chan.Unit = "g";
            int range = myConfig.Attributes[RfDictionary.Range_4];
            // The display span is 1.5 times the reported range. For example, a Range_4 of 16 gives
            // −24 to +24 g.
            chan.MinValue = -1 * range * 1.5;
            chan.MaxValue = range * 1.5;
            chan.chanIndex = chcount++;
            Chans.Add(chan);
          }
        }
        else // legacy
        {
          for (int i = 0; i < 3; i++)
          {
            var chan = new ChannelTrignoLegacyAcc(
              myConfig.Attributes[RfDictionary.Sample_Rate_4],
              myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
              myConfig.Attributes[RfDictionary.Range_4]);
            chan.Name = "ACC." + axesNames[i + 1];
            chan.Type = ChannelTypes.ACC;
            chan.Unit = "g";
            int range = myConfig.Attributes[RfDictionary.Range_4];
            chan.MinValue = -1 * range * 1.5;
            chan.MaxValue = range * 1.5;
            chan.chanIndex = chcount++;
            Chans.Add(chan);
          }
        } // end else
      }

      // IM9 sensor can be ran in legacy mode, if it's in legacy mode then it will have this sample rate
      if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
      {
        // Modes up to 7 use unsigned gyro channels and higher modes use signed ones. The span is
        // again 1.5 times the range, so a Range_5 of 2000 gives ±3000 °/s.
        if (SensorSamplingMode <= 7)  // legacy gyro, unsigned
        {
          for (int i = 0; i < 3; i++)
          {
            var chan = new ChannelTrignoImGyroUnsigned(
              myConfig.Attributes[RfDictionary.Sample_Rate_5],
              myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
              myConfig.Attributes[RfDictionary.Range_5]);
            chan.Name = "GYRO." + axesNames[i + 1];
            chan.Type = ChannelTypes.GYRO;
            chan.Unit = "°/s";
            int range = myConfig.Attributes[RfDictionary.Range_5];
            chan.MinValue = -1 * range * 1.5;
            chan.MaxValue = range * 1.5;
            chan.chanIndex = chcount++;
            Chans.Add(chan);
          }
        }
        else // signed gyro
        {
          for (int i = 0; i < 3; i++)
          {
            var chan = new ChannelTrignoImGyro(
              myConfig.Attributes[RfDictionary.Sample_Rate_5],
              myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
              myConfig.Attributes[RfDictionary.Range_5]);
            chan.Name = "GYRO." + axesNames[i + 1];
            chan.Type = ChannelTypes.GYRO;
            chan.Unit = "°/s";
            int range = myConfig.Attributes[RfDictionary.Range_5];
            chan.MinValue = -1 * range * 1.5;
            chan.MaxValue = range * 1.5;
            chan.chanIndex = chcount++;
            Chans.Add(chan);
          }
        }
      }

      // only in oriented mode
      if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
      {
        // The three magnetometer axes get a fixed ±2000 uT span, independent of any range
        // attribute.
        for (int i = 0; i < 3; i++)
        {
          var chan = new ChannelTrignoImMagnetometer(
            myConfig.Attributes[RfDictionary.Sample_Rate_6],
            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6]);
          chan.Name = "MAG." + axesNames[i + 1];
          chan.Type = ChannelTypes.MAG;
          chan.Unit = "uT";
          chan.MinValue = -2000;
          chan.MaxValue = 2000;
          chan.chanIndex = chcount++;
          Chans.Add(chan);
        }
      }

      // only in oriented mode
      if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
      {
        // Four quaternion elements are created whenever group 7 has a sample rate.
        for (int i = 0; i < 4; i++)
        {
          var chan = new ChannelTrignoImOf(
            myConfig.Attributes[RfDictionary.Sample_Rate_7],
            myConfig.Attributes[RfDictionary.Element_Size_7],
            "Q");

          // With PryEnabled, elements 0 to 2 are renamed Pitch, Roll and Yaw with ±180° spans.
          // Element 3 becomes ORIENT.Z (axesNames[3]) and is hidden and inactive. Without it, all
          // four are ORIENT.W to ORIENT.Z with a ±2 quaternion span.
          if (PryEnabled)
          {
            chan.MinValue = -180;
            chan.MaxValue = 180;
            chan.Type = ChannelTypes.ORIENTATION;
            chan.Unit = "°";

            switch (i)
            {
              case 0:
                chan.Name = "Pitch";
                break;
              case 1:
                chan.Name = "Roll";
                break;
              case 2:
                chan.Name = "Yaw";
                break;
              case 3:
                chan.Name = "ORIENT." + axesNames[i];
                chan.Active = false;
                chan.HideFromUser = true;
                break;
            }
          }
          else
          {
            chan.MinValue = -2;
            chan.MaxValue = 2;
            chan.Name = "ORIENT." + axesNames[i];
            chan.Type = ChannelTypes.ORIENTATION;
            chan.Unit = "Q";
          }

          chan.chanIndex = chcount++;
          Chans.Add(chan);
        }

        // Accuracy
        var chan2 = new ChannelTrignoImOfAccuracy(
          myConfig.Attributes[RfDictionary.Sample_Rate_7],
          myConfig.Attributes[RfDictionary.Element_Size_7] / 2,
          "Qa");
        // The accuracy channel is built with half of Element_Size_7 and is always hidden and
        // inactive.
        chan2.Name = "ORIENTATION ACCURACY";
        chan2.Type = ChannelTypes.ACCURACY;
        chan2.Unit = "Qa";
        chan2.MinValue = -5;
        chan2.MaxValue = 5;
        chan2.Active = false;
        chan2.HideFromUser = true;
        chan2.chanIndex = chcount++;
        Chans.Add(chan2);
      }

      // configure the byte boundaries

      int mastByte = 0;
      // mastByte is a running bit offset across the whole frame, not a byte count. sensCnt is the
      // storage slot of the channel being processed and grows by one per channel.
      int sensCnt = 0;
      int accCnt = 0;
      int gyrCnt = 0;
      int accStart = -1;
      int gyrStart = -1;
      int imOfSampCount = 0;
      int imOfStart = -1;

      // For each sample, the start and stop byte and bit come from the running offset. Starting at
      // 0 with 16-bit samples gives start 0/0 and stop 1/7; a following 12-bit sample then spans
      // start 2/0 to stop 3/3.
      foreach (Channel chan in Chans)
      {
        // the EMG double wide, rms, plain emg types
        if (chan is channelTrignoEMG || chan is ChannelTrignoLegacyAnalog || chan is channelTrignoAnalog)
        {
          for (int i = 0; i < chan.SamplesPerFrame; i++)
          {
            int startByte = mastByte / 8;
            int startBit = mastByte % 8;
            mastByte = mastByte + chan.SampleSize;
            int stopByte = (mastByte - 1) / 8;
            int stopBit = (mastByte - 1) % 8;

            // RMS modes tag force samples with QuadraticMean and ArithmeticMean. Other modes use
            // the EMG native size and offset.
            if (isRms == true)
            {
              mBoundary.Add(new ByteBoundary(startByte, startBit, stopByte, stopBit, chan.SampleSize,
              NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, sensCnt));
            }
            else
            {
              mBoundary.Add(new ByteBoundary(startByte, startBit, stopByte, stopBit, chan.SampleSize,
              NativeSize.EMG, NativeOffset.EMG, sensCnt));
            }
          }
        }
        // the four axes of acc, etc
        if (chan is ChannelTrignoImAcc || chan is ChannelTrignoLegacyAcc)
        {
          // The first accelerometer channel fixes accStart. Every accelerometer sample's slot then
          // cycles accStart, +1, +2 via accCnt % 3, counted across all three axes.
          if (accStart == -1)
          {
            accStart = sensCnt;  // last storage location for the emg stuff
          }
          for (int i = 0; i < chan.SamplesPerFrame; i++)
          {
            int startByte = mastByte / 8;
            int startBit = mastByte % 8;
            mastByte = mastByte + chan.SampleSize;
            int stopByte = (mastByte - 1) / 8;
            int stopBit = (mastByte - 1) % 8;

            mBoundary.Add(new ByteBoundary(startByte, startBit, stopByte, stopBit, chan.SampleSize,
                NativeSize.EMG, NativeOffset.ArithmeticMean, accStart + (accCnt % 3)));
            accCnt++;
          }
        }

        // Gyro, Unsigned (Legacy) Sensors
        if (chan is ChannelTrignoImGyro || chan is ChannelTrignoImGyroUnsigned)
        {
          // Gyro samples use the same three-slot cycle, starting at the first gyro channel's slot.
          if (gyrStart == -1)
          {
            gyrStart = sensCnt;  // last storage location for the emg stuff
          }
          for (int i = 0; i < chan.SamplesPerFrame; i++)
          {
            int startByte = mastByte / 8;
            int startBit = mastByte % 8;
            mastByte = mastByte + chan.SampleSize;
            int stopByte = (mastByte - 1) / 8;
            int stopBit = (mastByte - 1) % 8;

            mBoundary.Add(new ByteBoundary(startByte, startBit, stopByte, stopBit, chan.SampleSize,
                NativeSize.EMG, NativeOffset.ArithmeticMean, gyrStart + (gyrCnt % 3)));
            gyrCnt++;
          }
        }

        // same story as acc, but should be a separate loop in case something changes in the future
        if (chan is ChannelTrignoImMagnetometer)
        {
          // Magnetometer samples go to the slot of the channel that owns them.
          for (int i = 0; i < chan.SamplesPerFrame; i++)
          {
            int startByte = mastByte / 8;
            int startBit = mastByte % 8;
            mastByte = mastByte + chan.SampleSize;
            int stopByte = (mastByte - 1) / 8;
            int stopBit = (mastByte - 1) % 8;

            mBoundary.Add(new ByteBoundary(startByte, startBit, stopByte, stopBit, chan.SampleSize,
                NativeSize.EMG, NativeOffset.ArithmeticMean, sensCnt));
          }
        }
        // quaternions
        if (chan is ChannelTrignoImOf)
        {
          // Only the first quaternion channel lays out bits. Per sample it emits all four
          // elements, in slots imOfStart to imOfStart+3, plus the accuracy value in slot
          // imOfStart+4. The other three quaternion channels add no bits.
          if (imOfStart == -1)
          {
            // this block only gets executed once
            imOfStart = sensCnt;
            // the following loop only executed once per group so it doesn't add that much time
            // construct each quaternion individually but all in the same run
            for (int i = 0; i < chan.SamplesPerFrame; i++)  // should be 1 sample per frame
            {
              // The slot counter restarts for each sample, so every sample reuses the same five
              // slots.
              imOfSampCount = 0;
              for (int k = 0; k < 4; k++)
              {
                int startByte = mastByte / 8;
                int startBit = mastByte % 8;
                mastByte = mastByte + chan.SampleSize;  // 32 bits, 31 to represet, one for sign
                int stopByte = (mastByte - 1) / 8;
                int stopBit = (mastByte - 1) % 8;
                mBoundary.Add(new ByteBoundary(startByte, startBit, stopByte, stopBit, chan.SampleSize,
                 NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, imOfSampCount + imOfStart));
                imOfSampCount++;
              }

              // the accuracy at the end
              int sb = mastByte / 8;
              int sbit = mastByte % 8;
              // The accuracy value always takes 16 bits, although its boundary records
              // chan.SampleSize. From offset 128 it spans byte 16 bit 0 to byte 17 bit 7.
              mastByte += 16;  // 16 bit float for accuracy, we support this case in ByteBoundary.cs
              int stopByte2 = (mastByte - 1) / 8;
              int stopBit2 = (mastByte - 1) % 8;
              mBoundary.Add(new ByteBoundary(sb, sbit, stopByte2, stopBit2, chan.SampleSize,
               NativeSize.EMG, NativeOffset.ArithmeticMean, imOfSampCount + imOfStart));
            }
          }
        }
        // Every channel advances the slot, including hidden ones and quaternion channels that
        // added no bits.
        sensCnt++;
      }

      // This count becomes both NumChannels and MaxNumChannels in the setter.
      return Chans.Count;
    }


    /// <summary>
    /// index counts active channels only. With Force, a hidden Force.B and an active Force.C, index
    /// 1 names Force.C. index must be below the active count or the list indexer throws. Units are
    /// always reported as "V".
    /// </summary>
    public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
    {
      var activeChans = Chans.Where(x => x.Active).ToList();
      units = "V";
      name = SensorTrignoUtilities.FormatStringForChannelName(activeChans[index].Name, "", sensNum, false);
      return true;
    }

    public override Utilities.StringList GetMatchingFilterList()
    {
      return SensorTrignoUtilities.GetMatchingFilterList();
    }

    public override Utilities.StringList GetMatchingSubsystemList()
    {
      return SensorTrignoUtilities.GetMatchingSubsystemList();
    }
    /// <summary>
    /// Explicit interface implementation, used by ConstructMe through the IEMGSnapIn casts.
    /// </summary>
    SnapInDescription IEMGSnapIn.Description
    {
      get { return mDescription; }
    }

    /// <summary>
    /// A fixed index map that does not consult Chans. 0 is Newtons, 1–3 g, 4–6 deg/sec, 7–9 uT, and
    /// any other index "??".
    /// </summary>
    public override string GetBareUnits(int chanIdx)
    {
      switch (chanIdx)
      {
        case 0:
          return "Newtons";
        case 1:

        case 2:

        case 3:
          return "g";

        case 4:

        case 5:

        case 6:
          return "deg/sec";

        case 7:

        case 8:

        case 9:
          return "uT";
        default:
          return "??";
      }
    }

    /// <summary>
    /// A null channel yields the first channel's unit. Otherwise the channel's position in
    /// OwnedCDPDs selects the Chans entry.
    /// </summary>
    public override string Units(ChannelBase chan)
    {
      if (chan == null)
      {
        return Chans[0].Unit.ToString();
      }

      return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
    }

    /// <summary>
    /// Channel 0 reports mUnitsShort ("N") only when not calibrating and KnownPositions is set.
    /// Otherwise it reports its Chans unit ("V"). Other channels always use their Chans unit.
    /// </summary>
    public override string UnitsShort(ChannelBase chan)
    {
      int index = OwnedCDPDs.FindIndexGivenChan(chan);
      if (index == 0)
      {
        if (!DoingCalibration && KnownPositions != null)
        {
          return mUnitsShort;
        }
        else
        {
          return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }
      }
      
      return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
    }

    public override Color ColorForChannel(int chanIdx)
    {
      // Colour depends on ColorFamily and the channel index.
      return MakeImuColor(ColorFamily, chanIdx);
    }

    public override void UpdateInputChanExternalGain(InputBlockChannel chan)
    {
      // The mode and dio flags passed here are ignored by the GetGain override below, which
      // forwards only the index.
      int index = OwnedCDPDs.FindIndexGivenChan(chan);
      chan.ExternalGain = GetGain(SensorSamplingMode, index, dio_1, dio_2, dio_3);
    }

    /// <summary>
    /// This is an interface function that gets overridden by each sensor that needs it. It returns the
    /// default y range associated with the specified channel index.
    /// </summary>
    public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
    {
      // For force channel.
      if (chanIdx == 0)
      {
        // Stored defaults win unless reset is requested, and only when both lists exist.
        if (DefaultYMinList != null && DefaultYMaxList != null && !reset)
        {
          min = DefaultYMinList[chanIdx];
          max = DefaultYMaxList[chanIdx];
          return true;
        }

        // With a calibration record, mode 1 gives ±100, mode 2 ±500, and mode 0 or any other ±250.
        // Without one, the force channel falls back to ±5.
        if (CalibrationRecordKey != -1)
        {
          switch (CurrentMode)
          {
            case 0:
              min = -250;
              max = +250;
              break;
            case 1:
              min = -100;
              max = +100;
              break;

            case 2:
              min = -500;
              max = +500;
              break;

            default:
              min = -250;
              max = 250;
              break;
          }
          return true;
        }
        min = -5;
        max = 5;
        return true;
      }
      else
      {
        // Non-force channels use stored defaults when allowed and otherwise ±5. The accelerometer
        // and gyro spans set in ConfigSensor are not used here.
        if (DefaultYMinList != null && DefaultYMaxList != null && !reset)
        {
          min = DefaultYMinList[chanIdx];
          max = DefaultYMaxList[chanIdx];
          return true;
        }
        min = -5;
        max = 5;
        return true;
      }
    }

    /// <summary>
    /// This is an interface function that gets overridden by each sensor that needs it.
    /// </summary>
    public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
    {
      // Allocation checks are delegated unchanged to the shared Trigno utilities.
      return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
    }

    /// <summary>
    /// This is an interface function that gets overridden by each sensor that needs it. It returns the external gain
    /// associated with the specific channel passed in.
    /// </summary>
    public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
    {
      // Only the channel index reaches the one-argument GetGain. The mode and the three flags do
      // not affect the result.
      return GetGain(chan);
    }
  }
}

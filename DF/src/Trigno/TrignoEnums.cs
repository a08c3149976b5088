using System;

namespace DF.Trigno
{
    /// <summary>
    /// Sensor type codes as the base reports them (flash record byte 0, base frame byte 9, data
    /// frame byte 2). Type L (11, printed by the SDK as 'A' + type) is the IMU; 0x1F is the code
    /// of an unpaired slot. The adapter names are the legacy types the analog channels scale by.
    /// </summary>
    public enum SensorTypes
    {
        SENSOR_TYPE_L = 11,
        SENSOR_TYPE_INVALID = 0x1F,

        EmgAdapterNormal = 0,
        EmgAdapterFasterAna = 1,
        EmgAdapterFasterDiff = 2,
        EmgAdapterIR_8ch = 3,
        FsrAdapter = 4,
        EmgAdapterPOP = 5,
        LoadCellSensor = 6,
        GoniometerAdapter = 7,
        EmgAdapterIR = 9,
        AnalogInputAdapter = 10,
        Triggerable = 12,
        DRSensor = 13
    }

    /// <summary>
    /// Frame types the base sends in answer to a pair request: each reply is the command plus one
    /// (0xA0 pair gives 0xA1, 0xA4 abort gives 0xA5); pair data comes as 0xA3 (no type) or 0xA7.
    /// </summary>
    public enum keys
    {
        KEYS_PAIR_REPLY = 0xA1,
        KEYS_PAIR_REPLY_DATA = 0xA3,
        KEYS_ABORT_REPLY = 0xA5,
        KEYS_PAIR_REPLY_DATA_GOOD = 0xA7
    }

    /// <summary>
    /// The sensor type codes below FIRST_SETTABLE_SENSOR_TYPE (14), as the SDK server groups them
    /// for the old SDK's modes and channel counts (ConvertModeToNew/ConvertModeToOld, CHANNELCOUNT?):
    /// EMG the standard EMG sensor (0), IM its variant with a selectable range (3), ZZZ_IM the
    /// inertial sensor (11, SensorTrignoIMU, the one the orientation filter runs for), FLEX the flex
    /// sensor (12), FAV_EMG_IM the goniometer (7) and IM_PLUS_EMG the load cell adapter (6), the
    /// adapters without a settable mode (FSR 4, analog input 10, trigger 13), and the two-mode
    /// sensors (spring contact 1, snap lead 2, EKG 5, mini 9). 31 is the empty slot.
    /// </summary>
    public enum TrignoSensorTypes
    {
        EMG = 0,
        FAV = 1,
        FAV_IM = 2,
        IM = 3,
        ADAPT_MON = 4,
        LEGACY_ANALOG = 5,
        IM_PLUS_EMG = 6,
        FAV_EMG_IM = 7,
        ANALOG = 9,
        ADAPT_PLUS_IM = 10,
        ZZZ_IM = 11,
        FLEX = 12,
        ADAPT_TRAIN = 13,
        VOID = 31
    }

    /// <summary>Sampling modes of the EMG sensor kinds.</summary>
    public enum EmgMode
    {
        HiFi = 0,
        Advanced = 1,
        Combined = 2
    }

    /// <summary>Sampling modes of the EMG plus IMU sensor kinds.</summary>
    public enum FavEmgImuMode
    {
        Advanced = 0,
        HiFi = 1,
        BW370 = 2
    }

    /// <summary>Sampling modes of the IMU sensor kinds; there is no mode 4, Mode5 is 3.</summary>
    public enum ImuMode
    {
        Mode1 = 0,
        Mode2 = 1,
        Mode3 = 2,
        Mode5 = 3
    }

    /// <summary>Sampling modes of the rod IMU kind, numbered as ImuMode.</summary>
    public enum RodMode
    {
        Mode1 = 0,
        Mode2 = 1,
        Mode3 = 2,
        Mode5 = 3
    }
}

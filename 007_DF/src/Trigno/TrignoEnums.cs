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
    /// Sensor kinds of the types from FIRST_SETTABLE_SENSOR_TYPE (14) on, as the SDK server groups
    /// them for modes and channel counts. FAV is the Avanti (14) and EMG the quad EMG (16); 31 is
    /// the empty slot.
    /// </summary>
    public enum TrignoSensorTypes
    {
        FAV = 14,
        FAV_IM = 15,
        EMG = 16,
        FAV_EMG_IM = 17,
        LEGACY_ANALOG = 18,
        ANALOG = 19,
        IM = 20,
        IM_PLUS_EMG = 21,
        FLEX = 22,
        ZZZ_IM = 23,
        ADAPT_MON = 24,
        ADAPT_PLUS_IM = 25,
        ADAPT_TRAIN = 26,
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

/*
 * Declares plain value types shared by signal and device code: a Y min/max pair, plus enumerations
 * for channel kinds, per-kind native size and offset, binding, selection state, tree node kind,
 * configuration kind, units and RF sample configurations. The types hold no behavior. Except for
 * NativeSize and NativeOffset, the enums use default numbering from zero, so member order fixes
 * their stored numbers.
 */
namespace DF.SignalCache {
#pragma warning disable CA1815
    /// <summary>
    /// This is a mutable struct, so each assignment copies both values; a default instance has MinY
    /// and MaxY at 0.
    /// </summary>
    public struct PointMinMax {
        public float MinY;
        public float MaxY;
    };
#pragma warning restore
}

namespace DF.Trigno {
    /// <summary>
    /// Members are numbered from EMG = 0 to Debug = 11, so inserting a member shifts every later
    /// value.
    /// </summary>
    public enum ChannelTypes
    {
        EMG,
        ANALOG,
        RMS,
        ArithmeticMean,
        MedianFrequency,
        ACC,
        GYRO,
        MAG,
        ORIENTATION,
        ACCURACY,
        SKINIMP,
        Debug,
    };

    /// <summary>
    /// Several names share one value (EMG, ArithmeticMean, MedianFrequency, ACC, GYRO, MAG and
    /// Accuracy are all 16), so Enum.ToString on 16 cannot tell which kind was meant; look values
    /// up by name.
    /// </summary>
    public enum NativeSize
    {
        EMG = 16,
        ArithmeticMean = 16,
        QuadraticMean = 32,
        MedianFrequency = 16,
        RMS = 32,
        ACC = 16,
        GYRO = 16,
        MAG = 16,
        Orientation = 32,
        Accuracy = 16,
    };

    /// <summary>
    /// Only EMG has a nonzero offset; the other members are all 0 and share that value, as in
    /// NativeSize.
    /// </summary>
    public enum NativeOffset
    {
        EMG = 32768,
        ArithmeticMean = 0,
        QuadraticMean = 0,
        MedianFrequency = 0,
        RMS = 0,
        ACC = 0,
        GYRO = 0,
        MAG = 0,
        Orientation = 0,
        Accuracy = 0,
    };

    public enum ChannelBindingOptions
    {
        DEFAULT,
        CUSTOM,
    };

    public enum SelectionState
    {
        Available,
        Allocated,
        Invalid
    };

    /// <summary>
    /// NOT_SET is 3, so default(NodeType) is ROOT, not NOT_SET.
    /// </summary>
    public enum NodeType
    {
        ROOT,
        PARENT,
        LEAF,
        NOT_SET
    };

    public enum ConfigType
    {
        Simulated,
        TrignoBle,
        TrignoRf,
        Other
    };

    public enum Units
    {
        VOLTS,
        G,
        MICROTESLA,
        DEG_S,
        DEGS,
        Quaternion,
        Accuracy,
        Orientation,
        OrientationAccuracy,
        QuadraticMean,
        ArithmeticMean,
        MedianFrequency,
        FFT,
    }

    public enum RfSampleConfigurations
    {
        None,
        Trigno2509_SELFTEST_DISABLE,
        Trigno2509_SELFTEST_ENABLE,
        EMG_ACC_2G,
        EMG_ACC_4G,
        EMG_ACC_8G,
        EMG_ACC_16G,
        EMG_IM_2G_250DPS,
        EMG_IM_4G_250DPS,
        EMG_IM_8G_250DPS,
        EMG_IM_16G_250DPS,
        EMG_IM_2G_500DPS,
        EMG_IM_4G_500DPS,
        EMG_IM_8G_500DPS,
        EMG_IM_16G_500DPS,
        EMG_IM_2G_1000DPS,
        EMG_IM_4G_1000DPS,
        EMG_IM_8G_1000DPS,
        EMG_IM_16G_1000DPS,
        EMG_IM_2G_2000DPS,
        EMG_IM_4G_2000DPS,
        EMG_IM_8G_2000DPS,
        EMG_IM_16G_2000DPS,
        EMG_IM_SELFTEST,
        EMG_IM_OFFSET,
        EMG_IM_ORIENTATION_1,
        EMG_IM_ORIENTATION_5,
        EMG_IM_ORIENTATION_15,
        EMG_IM_ORIENTATION_30,
        EMG_IM_ORIENTATION_51,
        EMG_IM_ORIENTATION_56,
        EMG_IM_ORIENTATION_60,
        EMG_IM_ORIENTATION_102,
        EMG_IM_ORIENTATION_112,
        EMG_IM_ORIENTATION_225,
        SINGLE_BANDWIDTH_TEST,
        DOUBLE_BANDWIDTH_TEST,
        TRIPLE_BANDWIDTH_TEST,
        QUADRUPLE_BANDWIDTH_TEST,
        MULTIPLEX_1CH_2SIG,
        MULTIPLEX_2CH_4SIG,
        MULTIPLEX_3CH_2SIG,
        MULTIPLEX_4CH_4SIG,
        MULTIPLEX_4CH_4SIG_MAX,
        MEAN_4SIG_DIFF,
        RMS_4SIG_DIFF,
        RMS_16SIG_500
    }
}

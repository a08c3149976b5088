#if COMPILING_IN_VISUALSTUDIO
using DotNetDataAcquisition;
#endif

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DF.Trigno
{
    [Serializable]
    public class channelTrignoAnalog : ChannelTrigno
    {
        public enum OpType { None = 0, Mean = 1, Rms = 2 }
        readonly private OpType Type;

        readonly private Int32 NumMuxSignals;
        readonly private Int32 OpWindowSize;
        readonly private Int32 OpUpdateRate;

        readonly internal float[] FSRAdapterGain = { 0.0325F, 0.0325F, 0.0325F, 0.0325F };
        readonly internal float[] FSRAdapterInternalOffset = { 1.6F, 1.6F, 1.6F, 1.6F };
        readonly internal float[] FSRAdapterExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] TriggerAdapterGain = { -0.32100052F, -0.32100052F, -0.32100052F, -0.32100052F };
        readonly internal float[] TriggerAdapterInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] TriggerAdapterExternalOffset = { 0.0747664F, 0.0747664F, 0.0747664F, 0.0747664F };
        readonly internal float[] AnalogInputAdapterGain = { -0.321F, -0.321F, -0.321F, -0.321F };
        readonly internal float[] AnalogInputAdapterInternalOffset = { -1.674F, -1.674F, -1.674F, -1.674F };
        readonly internal float[] AnalogInputAdapterExternalOffset = { -5F, -5F, -5F, -5F };
        readonly internal float[] GoniometerAdapterGain = { 1813F, 2221F, 1413F, 2221F };
        readonly internal float[] GoniometerAdapterInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] GoniometerAdapterExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] LoadCellSensorGain = { 1015F, 2025F, 506F, 2025F };
        readonly internal float[] LoadCellSensorInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] LoadCellSensorExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] DRSensorGain = { 150F, 150F, 300F, 300F };
        readonly internal float[] DRSensorInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] DRSensorExternalOffset = { 0F, 0F, 0F, 0F };

        readonly Int32 ConversionFactor;
        readonly Single InternalOffset;
        readonly Single ExternalOFfset;
        public Boolean IsRms;

        internal channelTrignoAnalog(Int32 samplesPerFrame, Int32 sampleSize, Int32 opUpdateRate, channelTrignoAnalog.OpType opType, Int32 range, Int32 type, bool rms)
            : base(samplesPerFrame, sampleSize, "V")
        {
            switch (type)
            {
                case 20:
                    InternalGain = FSRAdapterGain[range];
                    InternalOffset = FSRAdapterInternalOffset[range];
                    ExternalOFfset = FSRAdapterExternalOffset[range];
                    break;
                case 26:
                    InternalGain = TriggerAdapterGain[range];
                    InternalOffset = TriggerAdapterInternalOffset[range];
                    ExternalOFfset = TriggerAdapterExternalOffset[range];
                    break;
                case 25:
                    InternalGain = AnalogInputAdapterGain[range];
                    InternalOffset = AnalogInputAdapterInternalOffset[range];
                    ExternalOFfset = AnalogInputAdapterExternalOffset[range];
                    break;
                case 23:
                    InternalGain = GoniometerAdapterGain[range];
                    InternalOffset = GoniometerAdapterInternalOffset[range];
                    ExternalOFfset = GoniometerAdapterExternalOffset[range];
                    break;
                case 22:
                    InternalGain = LoadCellSensorGain[range];
                    InternalOffset = LoadCellSensorInternalOffset[range];
                    ExternalOFfset = LoadCellSensorExternalOffset[range];
                    break;
                default:
                    break;
            }
            OpUpdateRate = opUpdateRate;
            Type = opType;
            scaleFactor = InternalGain;

            IsRms = rms;
            if (OpUpdateRate > 0 && Type != OpType.None)
            {
                // Adjust sampling rate to the update rate
                SamplesPerFrame = OpUpdateRate;
                NativeSampleRate = samplesPerFrame / FrameInterval;
            }
        }


        internal override double GetScaledSample(double sample)
        {
            if (IsRms)
            {
                sample = Math.Sqrt(sample);
            }            
            return (((Int16)(sample - 32768) * 3.3 / 65535) + InternalOffset) / InternalGain + ExternalOFfset;
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            if (IsRms)
            {
                sample = Math.Sqrt(sample);
            }
            return ((((Int16)(sample - 32768) * 3.3 / 65535) + InternalOffset) / InternalGain + ExternalOFfset)*calFac+calOff;
        }

    }

    [Serializable]
    public class channelTrignoADS : ChannelTrigno
    {
        public enum OpType { None = 0, Mean = 1, Rms = 2 }
        readonly OpType Type;

        readonly internal float[] ScaleFactor = { 6.0F };
        readonly Int32 NumMuxSignals;
        readonly Int32 OpWindowSize;
        readonly Int32 OpUpdateRate;

        readonly Int32 ConversionFactor;
        public Boolean IsRms;
        public int sSize;

        internal channelTrignoADS(Int32 samplesPerFrame, Int32 sampleSize, Int32 opUpdateRate, channelTrignoADS.OpType opType, Int32 range,
            Int32 type, bool rms)
            : base(samplesPerFrame, sampleSize, "V")
        {
                scaleFactor = ScaleFactor[0];
            
            ConversionFactor = 1000;
                sSize = sampleSize;
                OpUpdateRate = opUpdateRate;
                Type = opType;

            IsRms = rms;
                if (OpUpdateRate > 0)
                {
                    // Adjust sampling rate to the update rate
                    SamplesPerFrame = OpUpdateRate;
                    NativeSampleRate = 500;
                }
            }
        

        internal override double GetScaledSample(double sample)
        {
            double WhichHalf = (int)Math.Pow(2, sSize - 1);
            double MaxChannelValue = (int)Math.Pow(2, sSize);
            if (sample >= WhichHalf)
                sample = sample - MaxChannelValue;
            return ((sample * (2.5/WhichHalf)) / 6) ;
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            double WhichHalf = (int)Math.Pow(2, sSize - 1);
            double MaxChannelValue = (int)Math.Pow(2, sSize);
            if (sample >= WhichHalf)
                sample = sample - MaxChannelValue;
            if (IsRms)
            {
                return Math.Sqrt(sample * (2.5 / WhichHalf) / 6);
            }
            else
            {
                return ((sample * (2.5 / WhichHalf)) / 6) ;
            }
            
        }
    }

    [Serializable]
    public class channelTrignoEMG : ChannelTrigno
    {
        public enum OpType { None = 0, Mean = 1, Rms = 2 }
        readonly OpType Type;

        readonly internal float[] ScaleFactor = { 150, 150, 300, 300 };
        readonly Int32 NumMuxSignals;
        readonly Int32 OpWindowSize;
        readonly Int32 OpUpdateRate;

        readonly Int32 ConversionFactor;
        public Boolean IsRms;

        internal channelTrignoEMG(Int32 samplesPerFrame, Int32 sampleSize, Int32 opUpdateRate, channelTrignoEMG.OpType opType, Int32 range,
            Int32 type, bool rms)
            : base(samplesPerFrame, sampleSize, "V")
        {
            if (type == 30 || type == 15)
            {
                scaleFactor = 1;
                ConversionFactor = 1000;
            }
            else
            {
                scaleFactor = ScaleFactor[range];
                ConversionFactor = 1000;
            }
            OpUpdateRate = opUpdateRate;
            Type = opType;

            IsRms = rms;
            if (OpUpdateRate > 0)
            {
                // Adjust sampling rate to the update rate
                SamplesPerFrame = OpUpdateRate;
                NativeSampleRate = samplesPerFrame / FrameInterval;
            }
        }


        internal override double GetScaledSample(double sample)
        {
            if (IsRms)
            {
                return ((Math.Sqrt(sample) * 3.3 / 65535) / scaleFactor);
            }
            else
            {
                return (((Int16)(sample - 32768) * 3.3 / 65535) / scaleFactor);
            }
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            if (IsRms)
            {
                return ((Math.Sqrt(sample) * 3.3 / 65535) / scaleFactor);
            }
            else
            {
                return ((Int16)(sample - 32768) * 3.3 / 65535) / scaleFactor;
            }
        }
    }

    [Serializable]
    public class ChannelTrignoImGyroUnsigned : ChannelTrigno
    {
        readonly internal float[] ScaleFactor = { 131.0F, 65.5F, 32.8F, 16.4F };
        readonly Int32 Range;
        readonly Int32 mRange;
        readonly Int32 OdrDivider;
        readonly Int32 Odr;
        readonly Int32 DLPF;
        readonly Int32 Decimator;
        readonly Boolean SelfTest;

        internal ChannelTrignoImGyroUnsigned(Int32 samplesPerFrame, Int32 sampleSize, Int32 range)
            : base(samplesPerFrame, sampleSize, "°/s")
        {
            Range = range;
            if (Range == 250)
                mRange = 0;
            else if (Range == 500)
                mRange = 1;
            else if (Range == 1000)
                mRange = 2;
            else if (Range == 2000)
                mRange = 3;
            else
                throw new System.Exception("Error: mode not available");
            scaleFactor = ScaleFactor[mRange];
        }
        internal override double GetScaledSample(double sample)
        {
            sample = sample - 32768;
            return SelfTest ? (Int16)sample : ((Int16)sample / ScaleFactor[mRange]);
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            sample = sample - 32768;
            return SelfTest ? (Int16)sample : ((Int16)sample / ScaleFactor[mRange]);
        }
    }

    [Serializable]
    public class ChannelTrignoLegacyAcc : ChannelTrigno
    {
        readonly internal float[] ScaleFactor = new float[4] { 0.8F, 0.308F, 0.206F, 0.0836F };
        public Int32 Range;
        readonly Int32 mRange;
        readonly Int32 OdrDivider;
        readonly Int32 Odr;
        readonly Int32 DLPF;
        readonly Int32 Decimator;
        readonly Boolean SelfTest;

        internal ChannelTrignoLegacyAcc(Int32 samplesPerFrame, Int32 sampleSize, Int32 range)
            : base(samplesPerFrame, sampleSize, "g")
        {
            Range = range;
            if (Range == 2)
                mRange = 0;
            else if (Range == 4)
                mRange = 1;
            else if (Range == 8)
                mRange = 2;
            else if (Range == 16)
                mRange = 3;
            else
                throw new System.Exception("Error: mode not available");
            scaleFactor = ScaleFactor[mRange];
        }
        internal override double GetScaledSample(double sample)
        {
            sample = sample - 32768;
            return SelfTest ? (Int16)sample : ((Int16)sample * 3.3 / 65535 / ScaleFactor[mRange]);
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            sample = sample - 32768;
            return SelfTest ? (Int16)sample : ((Int16)sample * 3.3 / 65535 * ((float)calFac / ScaleFactor[mRange]));
        }
    }

    [Serializable]
    public class ChannelTrignoImAcc : ChannelTrigno
    {
        readonly internal float[] ScaleFactor = { 16384.0F, 8192F, 4096F, 2048F };
        public Int32 Range;
        readonly Int32 mRange;
        readonly Int32 OdrDivider;
        readonly Int32 Odr;
        readonly Int32 DLPF;
        readonly Int32 Decimator;
        readonly Boolean SelfTest;

        internal ChannelTrignoImAcc(Int32 samplesPerFrame, Int32 sampleSize, Int32 range)
            : base(samplesPerFrame, sampleSize, "g")
        {
            Range = range;
            if (Range == 2)
                mRange = 0;
            else if (Range == 4)
                mRange = 1;
            else if (Range == 8)
                mRange = 2;
            else if (Range == 16)
                mRange = 3;
            else
                throw new System.Exception("Error: mode not available");
            scaleFactor = ScaleFactor[mRange];
        }
        internal override double GetScaledSample(double sample)
        {
            return SelfTest ? (Int16)sample : ((Int16)sample / ScaleFactor[mRange]);
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            return SelfTest ? (Int16)sample : (((Int16)sample * calFac / ScaleFactor[mRange]) + calOff);
        }
    }

    [Serializable]
    public class ChannelTrignoImGyro : ChannelTrigno
    {
        readonly internal float[] ScaleFactor = { 131.0F, 65.5F, 32.8F, 16.4F };
        readonly Int32 Range;
        readonly Int32 mRange;
        readonly Int32 OdrDivider;
        readonly Int32 Odr;
        readonly Int32 DLPF;
        readonly Int32 Decimator;
        readonly Boolean SelfTest;

        internal ChannelTrignoImGyro(Int32 samplesPerFrame, Int32 sampleSize, Int32 range)
            : base(samplesPerFrame, sampleSize, "°/s")
        {
            Range = range;
            if (Range == 250)
                mRange = 0;
            else if (Range == 500)
                mRange = 1;
            else if (Range == 1000)
                mRange = 2;
            else if (Range == 2000)
                mRange = 3;
            else
                throw new System.Exception("Error: mode not available");
            scaleFactor = ScaleFactor[mRange];
        }
        internal override double GetScaledSample(double sample)
        {
            return SelfTest ? (Int16)sample : ((Int16)sample / ScaleFactor[mRange]);
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            return SelfTest ? (Int16)sample : ((Int16)sample / ScaleFactor[mRange]);
        }
    }

    [Serializable]
    public class ChannelTrignoImMagnetometer : ChannelTrigno
    {
        readonly Boolean SelfTest;

        internal ChannelTrignoImMagnetometer(Int32 samplesPerFrame, Int32 sampleSize)
            : base(samplesPerFrame, sampleSize, "uT")
        {
            scaleFactor = 10;
        }
        internal override double GetScaledSample(double sample)
        {
            return SelfTest ? (Int16)sample : ((Int16)sample * 9800.0 / 65535);
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            return SelfTest ? (Int16)sample : ((Int16)sample * 9800.0 / 65535);
        }
    }

    [Serializable]
    public class ChannelTrignoImOf : ChannelTrigno
    {
        readonly Int32 Odr;

        internal ChannelTrignoImOf(Int32 samplesPerFrame, Int32 sampleSize, string unit)
            : base(samplesPerFrame, sampleSize, unit)
        {
            scaleFactor = (float)Math.Pow(2, -30);
        }
        internal override double GetScaledSample(double sample)
        {
            sample = sample >= 0x80000000 ? sample - 0x100000000 : sample;
            return (Int32)sample * scaleFactor;
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            sample = sample >= 0x80000000 ? sample - 0x100000000 : sample;
            return (Int32)sample * scaleFactor;
        }
    }

    [Serializable]
    public class ChannelTrignoImOfAccuracy : ChannelTrigno
    {
        internal ChannelTrignoImOfAccuracy(Int32 samplesPerFrame, Int32 sampleSize, string unit)
            : base(samplesPerFrame, sampleSize, unit)
        {
            scaleFactor = (float)Math.Pow(2, -13);
        }
        internal override double GetScaledSample(double sample)
        {
            return ((Int32)sample * Math.Pow(2, -13));
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            return ((Int32)sample * Math.Pow(2, -13));
        }
    }

    [Serializable]
    public class ChannelTrignoLegacyAnalog : ChannelTrigno
    {
        public enum OpType { None = 0, Mean = 1, Rms = 2 }
        readonly OpType Type;

        readonly internal float[] FSRAdapterGain = { 0.0325F, 0.0325F, 0.0325F, 0.0325F };
        readonly internal float[] FSRAdapterInternalOffset = { 1.6F, 1.6F, 1.6F, 1.6F };
        readonly internal float[] FSRAdapterExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] TriggerAdapterGain = { -0.32100052F, -0.32100052F, -0.32100052F, -0.32100052F };
        readonly internal float[] TriggerAdapterInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] TriggerAdapterExternalOffset = { 0.0747664F, 0.0747664F, 0.0747664F, 0.0747664F };
        readonly internal float[] AnalogInputAdapterGain = { -0.321F, -0.321F, -0.321F, -0.321F };
        readonly internal float[] AnalogInputAdapterInternalOffset = { -1.674F, -1.674F, -1.674F, -1.674F };
        readonly internal float[] AnalogInputAdapterExternalOffset = { -5F, -5F, -5F, -5F };
        readonly internal float[] GoniometerAdapterGain = { 1813F, 2221F, 1413F, 2221F };
        readonly internal float[] GoniometerAdapterInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] GoniometerAdapterExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] LoadCellSensorGain = { 1015F, 2025F, 506F, 2025F };
        readonly internal float[] LoadCellSensorInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] LoadCellSensorExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] DRSensorGain = { 150F, 150F, 300F, 300F };
        readonly internal float[] DRSensorInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] DRSensorExternalOffset = { 0F, 0F, 0F, 0F };

        readonly Int32 NumMuxSignals;
        readonly Int32 OpWindowSize;
        readonly Int32 OpUpdateRate;

        readonly Int32 ConversionFactor;
        readonly Single InternalOffset;
        readonly Single ExternalOFfset;
        internal ChannelTrignoLegacyAnalog(Int32 samplesPerFrame, Int32 sampleSize, Int32 opUpdateRate, ChannelTrignoLegacyAnalog.OpType opType, Int32 range,
            Int32 type)
            : base(samplesPerFrame, sampleSize, "V")
        {
            switch (type)
            {
                case (Int32)SensorTypes.EmgAdapterFasterAna:
                case (Int32)SensorTypes.EmgAdapterFasterDiff:
                case (Int32)SensorTypes.EmgAdapterIR:
                case (Int32)SensorTypes.EmgAdapterNormal:
                case (Int32)SensorTypes.EmgAdapterIR_8ch:
                    InternalGain = 300;
                    break;
                case (Int32)SensorTypes.EmgAdapterPOP:
                    InternalGain = 270;
                    break;
                case (Int32)SensorTypes.FsrAdapter:
                    InternalGain = FSRAdapterGain[range];
                    InternalOffset = FSRAdapterInternalOffset[range];
                    ExternalOFfset = FSRAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.Triggerable:
                    InternalGain = TriggerAdapterGain[range];
                    InternalOffset = TriggerAdapterInternalOffset[range];
                    ExternalOFfset = TriggerAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.AnalogInputAdapter:
                    InternalGain = AnalogInputAdapterGain[range];
                    InternalOffset = AnalogInputAdapterInternalOffset[range];
                    ExternalOFfset = AnalogInputAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.GoniometerAdapter:
                    InternalGain = GoniometerAdapterGain[range];
                    InternalOffset = GoniometerAdapterInternalOffset[range];
                    ExternalOFfset = GoniometerAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.LoadCellSensor:
                    InternalGain = LoadCellSensorGain[range];
                    InternalOffset = LoadCellSensorInternalOffset[range];
                    ExternalOFfset = LoadCellSensorExternalOffset[range];
                    break;
                case (Int32)SensorTypes.DRSensor:
                    InternalGain = DRSensorGain[range];
                    InternalOffset = DRSensorInternalOffset[range];
                    ExternalOFfset = DRSensorExternalOffset[range];
                    break;
                default:
                    break;
            }
            OpUpdateRate = opUpdateRate;
            Type = opType;
            scaleFactor = InternalGain;
            if (OpUpdateRate > 0 && Type != OpType.None)
            {
                // Adjust sampling rate to the update rate
                SamplesPerFrame = OpUpdateRate;
                NativeSampleRate = samplesPerFrame / FrameInterval;
            }
        }


        internal override double GetScaledSample(double sample)
        {
            return (((Int16)(sample - 32768) * 3.3 / 65535) + InternalOffset) / InternalGain + ExternalOFfset;
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            return ((((Int16)(sample - 32768) * 3.3 / 65535) + InternalOffset) / InternalGain + ExternalOFfset)*calFac+calOff;
        }
    }

    [Serializable]
    public class ChannelTrignoLegacyAnalogFSR : ChannelTrigno
    {
        public enum OpType { None = 0, Mean = 1, Rms = 2 }
        readonly OpType Type;

        readonly internal float[] FSRAdapterGain = { 0.0325F, 0.0325F, 0.0325F, 0.0325F };
        readonly internal float[] FSRAdapterInternalOffset = { 1.6F, 1.6F, 1.6F, 1.6F };
        readonly internal float[] FSRAdapterExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] TriggerAdapterGain = { -0.32100052F, -0.32100052F, -0.32100052F, -0.32100052F };
        readonly internal float[] TriggerAdapterInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] TriggerAdapterExternalOffset = { 0.0747664F, 0.0747664F, 0.0747664F, 0.0747664F };
        readonly internal float[] AnalogInputAdapterGain = { -0.321F, -0.321F, -0.321F, -0.321F };
        readonly internal float[] AnalogInputAdapterInternalOffset = { -1.674F, -1.674F, -1.674F, -1.674F };
        readonly internal float[] AnalogInputAdapterExternalOffset = { -5F, -5F, -5F, -5F };
        readonly internal float[] GoniometerAdapterGain = { 1813F, 2221F, 1413F, 2221F };
        readonly internal float[] GoniometerAdapterInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] GoniometerAdapterExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] LoadCellSensorGain = { 1015F, 2025F, 506F, 2025F };
        readonly internal float[] LoadCellSensorInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] LoadCellSensorExternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] DRSensorGain = { 150F, 150F, 300F, 300F };
        readonly internal float[] DRSensorInternalOffset = { 0F, 0F, 0F, 0F };
        readonly internal float[] DRSensorExternalOffset = { 0F, 0F, 0F, 0F };

        readonly Int32 NumMuxSignals;
        readonly Int32 OpWindowSize;
        readonly Int32 OpUpdateRate;

        readonly Int32 ConversionFactor;
        readonly Single InternalGain;
        readonly Single InternalOffset;
        readonly Single ExternalOFfset;
        internal ChannelTrignoLegacyAnalogFSR(Int32 samplesPerFrame, Int32 sampleSize, Int32 opUpdateRate, ChannelTrignoLegacyAnalogFSR.OpType opType, Int32 range,
            Int32 type)
            : base(samplesPerFrame, sampleSize, "V")
        {
            switch (type)
            {
                case (Int32)SensorTypes.EmgAdapterFasterAna:
                case (Int32)SensorTypes.EmgAdapterFasterDiff:
                case (Int32)SensorTypes.EmgAdapterIR:
                case (Int32)SensorTypes.EmgAdapterNormal:
                case (Int32)SensorTypes.EmgAdapterIR_8ch:
                    InternalGain = 300;
                    break;
                case (Int32)SensorTypes.EmgAdapterPOP:
                    InternalGain = 0.27F;
                    break;
                case (Int32)SensorTypes.FsrAdapter:
                    InternalGain = FSRAdapterGain[range];
                    InternalOffset = FSRAdapterInternalOffset[range];
                    ExternalOFfset = FSRAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.Triggerable:
                    InternalGain = TriggerAdapterGain[range];
                    InternalOffset = TriggerAdapterInternalOffset[range];
                    ExternalOFfset = TriggerAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.AnalogInputAdapter:
                    InternalGain = AnalogInputAdapterGain[range];
                    InternalOffset = AnalogInputAdapterInternalOffset[range];
                    ExternalOFfset = AnalogInputAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.GoniometerAdapter:
                    InternalGain = GoniometerAdapterGain[range];
                    InternalOffset = GoniometerAdapterInternalOffset[range];
                    ExternalOFfset = GoniometerAdapterExternalOffset[range];
                    break;
                case (Int32)SensorTypes.LoadCellSensor:
                    InternalGain = LoadCellSensorGain[range];
                    InternalOffset = LoadCellSensorInternalOffset[range];
                    ExternalOFfset = LoadCellSensorExternalOffset[range];
                    break;
                case (Int32)SensorTypes.DRSensor:
                    InternalGain = DRSensorGain[range];
                    InternalOffset = DRSensorInternalOffset[range];
                    ExternalOFfset = DRSensorExternalOffset[range];
                    break;
                default:
                    break;
            }
            OpUpdateRate = opUpdateRate;
            Type = opType;
            scaleFactor = InternalGain;
            if (OpUpdateRate > 0 && Type != OpType.None)
            {
                // Adjust sampling rate to the update rate
                SamplesPerFrame = OpUpdateRate;
                NativeSampleRate = samplesPerFrame / FrameInterval;
            }
        }


        internal override double GetScaledSample(double sample)
        {
            return ((Int16)(sample - 32768) * 3.3 / 65535 + InternalOffset) / InternalGain + ExternalOFfset;
        }
        internal override double GetScaledSample(double sample, double calFac, double calOff)
        {
            return ((Int16)(sample - 32768) * 3.3 / 65535 + InternalOffset) / InternalGain * calFac + ExternalOFfset + calOff;
        }
    }

    [Serializable]
    public class AvantiConfig
    {
        public bool SetSampleMode(Int32 sampleMode)
        {
            Attributes = new Dictionary<string, int>();
            return LoadSampleModeInfo(sampleMode);
        }
        public AvantiConfig(Int32 sampleMode)
        {
            Attributes = new Dictionary<string, int>();
            LoadSampleModeInfo(sampleMode);
        }

        public static class RfDictionary
        {
            internal static readonly string Mode = "Mode";
            internal static readonly string Description = "Description";
            internal static readonly string Data_Size = "Data_Size";
            internal static readonly string Packets_per_Frame = "Packets_per_Frame";
            internal static readonly string Sample_Rate = "Sample_Rate";
            internal static readonly string Sample_Freq = "Sample_Freq";
            internal static readonly string Sample_Size = "Sample_Size";
            internal static readonly string Num_Mux_Signals = "Num_Mux_Signals";
            internal static readonly string Op_Type = "Op_Type";
            internal static readonly string Op_Window_Size = "Op_Window_Size";
            internal static readonly string Op_Update_Rate = "Op_Update_Rate";
            internal static readonly string Op_Update_Freq = "Op_Update_Freq";
            internal static readonly string Op_Window_Overlap = "Op_Window_Overlap";
            internal static readonly string Sample_Rate_1 = "Sample_Rate_1";
            internal static readonly string Sample_Freq_1 = "Sample_Freq_1";
            internal static readonly string Sample_Size_1 = "Sample_Size_1";
            internal static readonly string Num_Mux_Signals_1 = "Num_Mux_Signals_1";
            internal static readonly string Op_Type_1 = "Op_Type_1";
            internal static readonly string Op_Window_Size_1 = "Op_Window_Size_1";
            internal static readonly string Op_Update_Rate_1 = "Op_Update_Rate_1";
            internal static readonly string Op_Update_Freq_1 = "Op_Update_Freq_1";
            internal static readonly string Op_Window_Overlap_1 = "Op_Window_Overlap_1";
            internal static readonly string Sample_Rate_2 = "Sample_Rate_2";
            internal static readonly string Sample_Freq_2 = "Sample_Freq_2";
            internal static readonly string Sample_Size_2 = "Sample_Size_2";
            internal static readonly string Num_Mux_Signals_2 = "Num_Mux_Signals_2";
            internal static readonly string Op_Type_2 = "Op_Type_2";
            internal static readonly string Op_Window_Size_2 = "Op_Window_Size_2";
            internal static readonly string Op_Update_Rate_2 = "Op_Update_Rate_2";
            internal static readonly string Op_Update_Freq_2 = "Op_Update_Freq_2";
            internal static readonly string Op_Window_Overlap_2 = "Op_Window_Overlap_2";
            internal static readonly string Sample_Rate_3 = "Sample_Rate_3";
            internal static readonly string Sample_Freq_3 = "Sample_Freq_3";
            internal static readonly string Sample_Size_3 = "Sample_Size_3";
            internal static readonly string Num_Mux_Signals_3 = "Num_Mux_Signals_3";
            internal static readonly string Op_Type_3 = "Op_Type_3";
            internal static readonly string Op_Window_Size_3 = "Op_Window_Size_3";
            internal static readonly string Op_Update_Rate_3 = "Op_Update_Rate_3";
            internal static readonly string Op_Update_Freq_3 = "Op_Update_Freq_3";
            internal static readonly string Op_Window_Overlap_3 = "Op_Window_Overlap_3";
            internal static readonly string Sample_Rate_4 = "Sample_Rate_4";
            internal static readonly string Sample_Freq_4 = "Sample_Freq_4";
            internal static readonly string Sample_Size_Per_Axis_4 = "Sample_Size_Per_Axis_4";
            internal static readonly string Range_4 = "Range_4";
            internal static readonly string ODR_Divider_4 = "ODR_Divider_4";
            internal static readonly string ODR_4 = "ODR_4";
            internal static readonly string DLPF_4 = "DLPF_4";
            internal static readonly string Decimator_4 = "Decimator_4";
            internal static readonly string SelftestEnable_4 = "SelftestEnable_4";
            internal static readonly string Sample_Rate_5 = "Sample_Rate_5";
            internal static readonly string Sample_Freq_5 = "Sample_Freq_5";
            internal static readonly string Sample_Size_Per_Axis_5 = "Sample_Size_Per_Axis_5";
            internal static readonly string Range_5 = "Range_5";
            internal static readonly string ODR_Divider_5 = "ODR_Divider_5";
            internal static readonly string ODR_5 = "ODR_5";
            internal static readonly string DLPF_5 = "DLPF_5";
            internal static readonly string Decimator_5 = "Decimator_5";
            internal static readonly string SelftestEnable_5 = "SelftestEnable_5";
            internal static readonly string Sample_Rate_6 = "Sample_Rate_6";
            internal static readonly string Sample_Freq_6 = "Sample_Freq_6";
            internal static readonly string Sample_Size_Per_Axis_6 = "Sample_Size_Per_Axis_6";
            internal static readonly string Selftest_Enable_6 = "Selftest_Enable_6";
            internal static readonly string Sample_Rate_7 = "Sample_Rate_7";
            internal static readonly string Sample_Freq_7 = "Sample_Freq_7";
            internal static readonly string Element_Size_7 = "Element_Size_7";
            internal static readonly string ODR_Selection_7 = "ODR_Selection_7";
            internal static readonly string MemoryUsage = "MemoryUsage";
        }

        public String modeDescription;
        public Dictionary<string, int> Attributes;
        public int ChanCount;

        internal bool LoadSampleModeInfo(Int32 mode)
        {
            try
            {
                Attributes = new Dictionary<String, Int32>();
                using (System.IO.Stream tableStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream("DF.RfSampleModes.xml"))
                {
                    XDocument doc = XDocument.Load(tableStream);
                    var modeRow = doc.Descendants("row").Where(i => (String)i.Attribute("Mode") == mode.ToString());
                    foreach (XAttribute attrib in modeRow.Attributes())
                    {
                        if (attrib.Name.LocalName == "Description")
                            modeDescription = attrib.Value;
                        Int32 value;
                        if (Int32.TryParse(attrib.Value, out value))
                            Attributes.Add(attrib.Name.LocalName, value);
                        else
                            Attributes.Add(attrib.Name.LocalName, -1);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Defines the abstract base for one data channel: its settings, a unique key and buffers for
 * samples and lost-frame flags. Subclasses must say how raw samples are scaled.
 */
using System;
using System.Collections.Generic;


namespace DF.Trigno
{
    /// <summary>
    /// Marked serializable, so every field below, including the sample lists, is part of the
    /// serialized state.
    /// </summary>
    [Serializable]
    public abstract class Channel
    {
        public int chanIndex;
        public double FrameInterval;
        public bool HideFromUser;
        public string Name;
        public int Range;
        public ChannelTypes Type;
        public int SamplesPerFrame { get; set; }
        public int SampleSize { get; set; }
        /// <summary>
        /// Derived rate: samples per frame divided by the frame interval, e.g. 2 samples every 0.01
        /// gives 200; an interval of 0 gives infinity.
        /// </summary>
        public double Fs
        { 
            get { return (double)SamplesPerFrame / FrameInterval; } 
        }
        public double NativeSampleRate { get; set; }
        public double BaseFs { get; set; }
        public double MaxValue;
        public double MinValue;
        public float scaleFactor;
        public string Unit { get; set; }
        internal bool IsBound { get; set; }
        internal Guid Id { get; set; }
        /// <summary>
        /// Read-only view of Id, which the constructor sets to a new Guid so each instance gets its
        /// own key.
        /// </summary>
        public Guid Key
        {
            get { return Id; }
        }
        public bool Active = true;
        protected Channel(string unit)
        {
            Unit = unit;
            Id = Guid.NewGuid();
            Samples = new List<double>();
            LostFrameFlag = new List<bool>();
        }
        public float InternalGain;
        internal List<double> Samples { get; set; }
        internal List<bool> LostFrameFlag { get; set; }
        /// <summary>
        /// Stops storing once more than 5000 samples are held, so at most 5001 are kept; later
        /// samples are dropped silently.
        /// </summary>
        internal virtual void AddSample(double sample)
        {
            if (Samples.Count > 5000) return;
            Samples.Add(sample);
        } 
        /// <summary>
        /// Unlike AddSample this list has no cap, so its count can drift from the number of
        /// samples.
        /// </summary>
        internal virtual void AddLostFrameFlag(bool flag)
        {
            LostFrameFlag.Add(flag);
        }

        internal abstract double GetScaledSample(double sample);

        internal abstract double GetScaledSample(double sample, double calFac, double calOff);
    }
}

/*
 * Bundles start and stop trigger flags and positions in a mutable struct, so assignments copy it;
 * frames and times hold 0–65535, samples 0–255.
 */
#pragma warning disable CA1001, CA1815, CA0000
using System;
using DF.SignalCache;

namespace DF.Trigno {
    public struct TriggerStatus {
        public bool startTrig;
        public bool stopTrig;
        public bool startTrigReceived;
        public bool stopTrigReceived;
        public UInt16 startFrame;
        public byte startSample;
        public UInt16 stopFrame;
        public byte stopSample;
        public bool startFlag;
        public UInt16 startTime;
        public UInt16 stopTime;
    };
}

/*
 * Describes a synthetic waveform as an ordered list of segments on a normalized time axis from 0
 * to 1, where each segment covers [T1, T2] and computes its own shape. MakeNextSegment and
 * MakeRemainingSegment append segments end to end. AddInitialDelay and AddEndingDelay rescale the
 * existing segments to make room for a zero-valued leading or trailing ramp. Rasterize samples the
 * whole waveform, and the validation and quiescent searches step through it in 50 µs increments,
 * converted to normalized time by dividing by the duration in seconds. Descriptors are saved to
 * and loaded from XML with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

using Base;

using NationalInstruments;
using NationalInstruments.DAQmx;

namespace DF
{
    [Serializable]
    public class SyntheticWaveformDescriptor
    {
        /// <summary>
        /// Kept in time order: the append methods start each new segment at the last segment's T2.
        /// </summary>
        private WaveformSegmentList mSegments;
        private string mName;

        public SyntheticWaveformDescriptor()
        {
            mSegments = new WaveformSegmentList();
        }

        public SyntheticWaveformDescriptor(string inName)
        {
            Name = inName;
            mSegments = new WaveformSegmentList();
        }

        public WaveformSegmentList Segments
        {
            get { return mSegments; }
            set { mSegments = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// time is a normalized length, and the end is not clamped to 1. Example: on an empty list,
        /// 0.25 gives [0, 0.25]; a following 0.5 gives [0.25, 0.75].
        /// </summary>
        public WaveformSegment MakeNextSegment(double time)
        {
            WaveformSegment segment = new WaveformSegment();

            double T1 = 0;
            
            if (Segments.Count > 0)
            {
                T1 = Segments[Segments.Count - 1].T2;
            }

            segment.T1 = T1;
            segment.T2 = T1 + time;
            Segments.Add(segment);

            return segment;
        }

        /// <summary>
        /// Fills from the last T2 up to 1. It returns null only when the last T2 equals 1 exactly.
        /// </summary>
        public WaveformSegment MakeRemainingSegment()
        {
            WaveformSegment segment = new WaveformSegment();

            double T1 = 0;

            if (Segments.Count > 0)
            {
                T1 = Segments[Segments.Count - 1].T2;
            }

            if (T1 == 1)
            {
                return null;
            }

            segment.T1 = T1;
            segment.T2 = 1;
            Segments.Add(segment);

            return segment;
        }

        /// <summary>
        /// Example: delay 2 and run 8 give factorRunTime 0.8 and factorDelayTime 0.2, so a segment
        /// [0, 0.5] becomes [0.2, 0.6]. A flat zero ramp [0, 0.2] is then inserted at the front.
        /// </summary>
        public void AddInitialDelay(int inDelayTime, int inRunTime)
        {
            int totalTime = inDelayTime + inRunTime;

            double factorRunTime = (double)inRunTime / totalTime;
            double factorDelayTime = (double)inDelayTime / totalTime;
         
            foreach (WaveformSegment segment in Segments)
            {
                segment.T1 = factorDelayTime + factorRunTime * segment.T1;
                segment.T2 = factorDelayTime + factorRunTime * segment.T2;
            }

            WaveformSegment newSegment = new WaveformSegment();
            newSegment.WaveformType = ESynthesizedWaveformType.eRamp;
            newSegment.V1 = 0;
            newSegment.V2 = 0;
            newSegment.T1 = 0;
            newSegment.T2 = factorDelayTime;

            Segments.Insert(0, newSegment);
        }

        /// <summary>
        /// Example: delay 2 and run 8 give factorRunTime 0.8, so [0.5, 1] becomes [0.4, 0.8]. A
        /// flat zero ramp from 0.8 to 1 is then appended.
        /// </summary>
        public void AddEndingDelay(int inDelayTime, int inRunTime)
        {
            int totalTime = inDelayTime + inRunTime;

            double factorRunTime = (double)inRunTime / totalTime;

            double T1 = 0;

            foreach (WaveformSegment segment in Segments)
            {
                segment.T1 = factorRunTime * segment.T1;
                segment.T2 = factorRunTime * segment.T2;
                
                // Tracks the largest scaled end time so the trailing delay starts where the
                // waveform finishes. On an empty list it stays 0, and the delay spans the whole
                // range.
                T1 = System.Math.Max(segment.T2, T1);
            }

            WaveformSegment newSegment = new WaveformSegment();
            newSegment.WaveformType = ESynthesizedWaveformType.eRamp;
            newSegment.V1 = 0;
            newSegment.V2 = 0;
            newSegment.T1 = T1;
            newSegment.T2 = 1;

            Segments.Add(newSegment);
        }

        /// <summary>
        /// A boundary time shared by two neighbours goes to the earlier segment in list order. A
        /// time covered by no segment yields 0.
        /// </summary>
        public float Rasterize(float time)
        {
            foreach (WaveformSegment segment in Segments)
            {
                if (time >= segment.T1 && time <= segment.T2)
                {
                    return segment.Rasterize(time);
                }
            }

            return 0;
        }

        public void WriteToFile(string path)
        {
            // FileMode.Create replaces any existing file at path.
            StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));

            XmlSerializer serializer = new XmlSerializer(typeof(SyntheticWaveformDescriptor));

            serializer.Serialize(writer, this);

            writer.Close();
        }

        public static SyntheticWaveformDescriptor ReadFromFile(string path)
        {
            StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read));

            XmlSerializer serializer = new XmlSerializer(typeof(SyntheticWaveformDescriptor));

            SyntheticWaveformDescriptor wave = (SyntheticWaveformDescriptor)serializer.Deserialize(reader);

            reader.Close();

            return wave;
        }

        /// <summary>
        /// Each failed rule appends a line to reason and clears result. duration is the whole
        /// waveform's length in seconds, and segment times are multiplied by it to get seconds.
        /// </summary>
        public bool ValidateDecompTrajectory(float duration, out string reason)
        {
            reason = "";

            bool result = true;

            // 50 µs expressed in normalized units; for a 20 s waveform this is 2.5e-6.
            double stepSize = 50e-6 / duration;

            // check the total duration

            if (duration > 45.0)
            {
                reason += " - The overall duration must be less than " + 45.0 + " sec." + Environment.NewLine;
                result = false;
            }

            // each segment must be a linear ramp

            foreach (WaveformSegment segment in Segments)
            {
                if (segment.WaveformType != ESynthesizedWaveformType.eRamp)
                {
                    reason += " - The trajectory can only contain linear segments." + Environment.NewLine;
                    result = false;
                    break;
                }
            }

            // measure the beginning quiescent period

            for (double t = 0; t < 3.0 / duration; t += stepSize)
            {
                // Scans the first 3 s (3/duration in normalized time) and fails on any sample
                // whose magnitude exceeds 0.001.
                if (System.Math.Abs(Rasterize((float)t) - 0f) > 0.001)
                {
                    reason += " - A minimum inital quiescent period of " + 3.0 + " sec is required." + Environment.NewLine;
                    result = false;
                    break;
                }
            }

            // measure the ending quiescent period

            for (double t = 1.0; t > 1.0 - (3.0 / duration); t -=stepSize)
            {
                // Walks backward from the end over the last 3 s, using the same tolerance.
                if (System.Math.Abs(Rasterize((float)t) - 0f) > 0.001)
                {
                    reason += " - A minimum final quiescent period of " + 3.0 + " sec is required." + Environment.NewLine;
                    result = false;
                    break;
                }
            }

            // the waveform must be trapezoidal

            WaveformSegment rampUp = null;
            WaveformSegment rampDown = null;
            WaveformSegment steadyArea = null;

            // Each segment is classed as rising, falling or flat above 0.001. Flat zero segments,
            // such as the delay ramps, match none of these classes. A second segment of any one
            // class ends the scan.
            foreach (WaveformSegment segment in Segments)
            {
                if (segment.V1 < segment.V2)
                {
                    if (rampUp != null)
                    {
                        reason += " - The trajectory cannot contain two ramp up periods." + Environment.NewLine;
                        result = false;
                        break;
                    }

                    rampUp = segment;
                }

                if (segment.V1 > segment.V2)
                {
                    if (rampDown != null)
                    {
                        reason += " - The trajectory cannot contain two ramp down periods." + Environment.NewLine;
                        result = false;
                        break;
                    }

                    rampDown = segment;
                }

                if (segment.V1 > 0.001 &&
                    System.Math.Abs(segment.V1 - segment.V2) < 0.001)
                {
                    if (steadyArea != null)
                    {
                        reason += " - The trajectory cannot contain two constant-force regions." + Environment.NewLine;
                        result = false;
                        break;
                    }
                    
                    steadyArea = segment;
                }
            }

            // Any earlier failure, including the duration or linearity checks, also adds this
            // message and returns here, so the slope and steady checks run only when everything
            // before them passed.
            if (!result || rampUp == null || rampDown == null || steadyArea == null )
            {
                reason += " - The trajectory must be trapeziodal in shape." + Environment.NewLine;
                return false;
            }

            // check the slopes of the ramp sections

            if ((rampUp.V2 - rampUp.V1) / ((rampUp.T2 - rampUp.T1) * duration) > 0.201 )
            {
                // Slope is the change in V per second. Example: a rise from 0 to 0.5 over 0.1 of a
                // 30 s run is 0.5/3 ≈ 0.167, which lies inside the 0.049 to 0.201 band.
                reason += " - The trajectory ramp cannot increase more than " + 20.1 + "%MVC/sec." + Environment.NewLine;
                result = false;
            }

            if ((rampUp.V2 - rampUp.V1) / ((rampUp.T2 - rampUp.T1) * duration) < 0.049)
            {
                reason += " - The trajectory ramp cannot increase less than " + 4.9 + "%MVC/sec." + Environment.NewLine;
                result = false;
            }

            if ((rampDown.V1 - rampDown.V2) / ((rampDown.T2 - rampDown.T1) * duration) > 0.201)
            {
                reason += " - The trajectory ramp cannot decrease more than " + 20.1 + "%MVC/sec." + Environment.NewLine;
                result = false;
            }

            if ((rampDown.V1 - rampDown.V2) / ((rampDown.T2 - rampDown.T1) * duration) < 0.049)
            {
                reason += " - The trajectory ramp cannot decrease less than " + 4.9 + "%MVC/sec." + Environment.NewLine;
                result = false;
            }

            // check the steady sections

            if (Utilities.Utilities.RoundI(100 * (steadyArea.T2 - steadyArea.T1) * duration) / 100 < 9.999)
            {
                // The steady length in seconds is scaled by 100, passed through RoundI and divided
                // back before it is compared with 9.999.
                reason += " - The steady region must be at least " + 9.999 + " sec long." + Environment.NewLine;
                result = false;
            }

            // The level must lie within 0.001 of the range 0 to 0.8. For example, 0.8005 passes
            // and 0.802 fails.
            if (Math.Max(steadyArea.V1 - 0.8, 0.0) > 0.001 ||
                Math.Max(0.0 - steadyArea.V1, 0.0) > 0.001)
            {
                reason += " - The steady region must be between " + 0 + " and " + 80 + "% MVC." + Environment.NewLine;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns, in seconds, the length of the leading output that stays within 0.001 of zero,
        /// backing off one step from the first sample above that. Example: for duration 20 with the
        /// first such sample at 0.15, it returns (0.15 − 2.5e-6) × 20 ≈ 3.0. A nonzero first sample
        /// gives −50e-6.
        /// </summary>
        public double FindInitialQuiescentRegion(float duration)
        {
            double stepSize = 50e-6 / duration;

            double t = 0;

            for (; t < 1; t += stepSize)
            {
                if (System.Math.Abs(Rasterize((float)t) - 0f) > 0.001)
                {
                    break;
                }
            }

            return (t - stepSize) * duration;
        }
    }

    /// <summary>
    /// One piece of the waveform on [T1, T2]. For a ramp, V1 and V2 are its end values. For the
    /// periodic shapes, V1 scales the shape and V2 is added as an offset, Omega sets the cycles
    /// across the segment, and Theta shifts the phase in radians.
    /// </summary>
    [Serializable]
    public class WaveformSegment
    {
        private double mT1 = 0;
        private double mT2 = 0.1;
        private ESynthesizedWaveformType mWaveformType = ESynthesizedWaveformType.eRamp;
        private float mV1 = 0.0f;
        private float mV2 = 0.1f;
        private float mOmega;
        private float mTheta;

        public double T1
        {
            get { return mT1; }
            set { mT1 = value; }
        }

        public double T2
        {
            get { return mT2; }
            set { mT2 = value; }
        }

        public ESynthesizedWaveformType WaveformType
        {
            get { return mWaveformType; }
            set { mWaveformType = value; }
        }

        public float V1
        {
            get { return mV1; }
            set { mV1 = value; }
        }

        public float V2
        {
            get { return mV2; }
            set { mV2 = value; }
        }

        public float Omega
        {
            get { return mOmega; }
            set { mOmega = value; }
        }

        public float Theta
        {
            get { return mTheta; }
            set { mTheta = value; }
        }

        /// <summary>
        /// Maps time to a local t from 0 to 1 across the segment. A zero-length segment returns 0
        /// before any division. Ramp example: with T1 0.2, T2 0.6, V1 0 and V2 1, time 0.4 gives t
        /// 0.5 and output 0.5.
        /// </summary>
        public float Rasterize(float time)
        {
            if (T1 == T2)
            {
                return 0;
            }

            double t = (time - T1) / (T2 - T1);

            double result = 0;

            switch (WaveformType)
            {
                case ESynthesizedWaveformType.eRamp:
                    {
                        result = t * (V2 - V1) + V1;
                        break;
                    }
                case ESynthesizedWaveformType.eTriangle:
                    {
                        result = V1 * TriangleWave(2 * System.Math.PI * Omega * t + Theta) + V2;
                        break;
                    }
                case ESynthesizedWaveformType.eSineWave:
                    {
                        // The sine is shifted into 0 to 1 before scaling, so the output spans V2
                        // to V2 + V1.
                        result = V1 * (0.5 * System.Math.Sin(2 * System.Math.PI * Omega * t + Theta) + 0.5) + V2;
                        break;
                    }
                case ESynthesizedWaveformType.eSquare:
                    {
                        result = V1 * SquareWave(2 * System.Math.PI * Omega * t + Theta) + V2;
                        break;
                    }
            }

            return (float)result;
        }

        private static double SquareWave(double input)
        {
            // Yields 1 for the first half of each 2π period and 0 for the second half.
            if (input % (2 * System.Math.PI) / (2 * System.Math.PI) < 0.5)
            {
                return 1;
            }

            return 0;
        }

        // the triangle wave has the following form
        /*
         * 
         * /\  /\  /\ /
         *   \/  \/  \/
         */

        private static double TriangleWave(double input)
        {
            // With p as the fraction of the period, the wave rises from 0.5 to 1 up to p 0.25,
            // falls to 0 at p 0.75, then climbs back toward 0.5. Its output therefore stays in the
            // range 0 to 1.
            double testT = (input % (2 * System.Math.PI));

            testT /= (2 * System.Math.PI);

            if (testT < 0.25)
            {
                return 2 * testT + 0.5;
            }
            else if (testT < 0.75)
            {
                return -2 * testT + 1.5;
            }
            else
            {
                return 2 * testT - 1.5;
            }
        }
    }

    /// <summary>
    /// Gives the segment list its own named type for the Segments property and its XML form.
    /// </summary>
    [Serializable]
    public class WaveformSegmentList : SerializableList<WaveformSegment>
    {
    }
}

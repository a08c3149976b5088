/*
 * Describes one kind of event to look for in a sampled signal, and supplies the per-sample test
 * for it. A definition holds its type and two thresholds, V1 and V2. GetEventAtDelegate picks the
 * matching EventAt method as a delegate bound to this instance. A caller then hands that delegate
 * the sample array, the index to test and that sample's time. Each test returns a new
 * EventOccurrence holding the sample value, or null when the sample doesn't qualify.
 * RequiredDataHistory gives how far back a test reads, and the tests that look back return null
 * until the index reaches it.
 */
using System;

namespace DF
{
    [Serializable]
    public class EventDefinition : IEquatable<EventDefinition>
    {
        private string mName = "Default";
        private EEventType mType = EEventType.eGTRV1;
        private bool mHasDuration = false;
        private string mDescription = "Greater than 1 Volt";
        private float mV1 = 1.0f;
        private float mV2;
        /// <summary>
        /// Left out of serialization, so a deserialized definition has a count of zero.
        /// </summary>
        [NonSerialized]
        private long mOccurrenceCount = 0;

        /// <summary>
        /// Holds 31 coefficients, indices 0 to 30, which the inner loop of EventAtSineAtV1 reads in
        /// full; that loop bound has to match this length.
        /// </summary>
        private double[] mSine60HzKernel = new double[] { -3.85500011997643E-19, 7.52806324716177E-05, 0.000112095147212705, -0.000273648759971599, -0.00152348879319374, -0.00393549898893142,
            -0.00737051924405901, -0.0110103610872867, -0.0133700384445759, -0.0126923177184004, -0.00765976412672715, 0.00185451068230972, 0.0143778827996194,
            0.027055135543991, 0.0365034462418014, 0.04, 0.0365034462418014, 0.027055135543991, 0.0143778827996194, 0.00185451068230972, -0.00765976412672715,
            -0.0126923177184004, -0.0133700384445759, -0.0110103610872867, -0.00737051924405902, -0.00393549898893142, -0.00152348879319374, -0.000273648759971599,
            0.000112095147212705, 7.52806324716182E-05, -3.85500011997643E-19};

        /// <summary>
        /// Keeps the field defaults: an eGTRV1 definition named Default with V1 of 1.0 and V2 of
        /// zero.
        /// </summary>
        private EventDefinition()
        {
        }


        /// <summary>
        /// Assigns through the properties; OccurrenceCount stays at zero.
        /// </summary>
        public EventDefinition(EEventType inType, bool inHasDuration, string inName, string inDescription, float inV1, float inV2)
        {
            this.Type = inType;
            this.HasDuration = inHasDuration;
            this.Name = inName;
            this.Description = inDescription;
            this.V1 = inV1;
            this.V2 = inV2;
        }

        public string Name { get => mName; set => mName = value; }
        public EEventType Type { get => mType; set => mType = value; }
        public bool HasDuration { get => mHasDuration; set => mHasDuration = value; }
        public string Description { get => mDescription; set => mDescription = value; }
        public float V1 { get => mV1; set => mV1 = value; }
        public float V2 { get => mV2; set => mV2 = value; }
        public long OccurrenceCount { get => mOccurrenceCount; set => mOccurrenceCount = value; }

        /// <summary>
        /// The number of positions a test reads back from the index it is given: 41 for eSineAtV1,
        /// 10 for the two slope types and zero for every other type, so the point tests read only
        /// the current sample.
        /// </summary>
        public Utilities.SampleTime RequiredDataHistory
        {
            get
            {
                switch (Type)
                {
                    case EEventType.eUnknown:
                        return Utilities.SampleTime.Zero;

                    case EEventType.eGTRV1:
                        return Utilities.SampleTime.Zero;
                    case EEventType.eLEQV1:
                        return Utilities.SampleTime.Zero;
                    case EEventType.eGTV1_LTV2:
                        return Utilities.SampleTime.Zero;
                    case EEventType.eLTV1_GTV2:
                        return Utilities.SampleTime.Zero;
                    case EEventType.eEQV1:
                        return Utilities.SampleTime.Zero;
                    case EEventType.eSineAtV1:
                        return new Utilities.SampleTime(41);
                    case EEventType.eSaturation:
                        return Utilities.SampleTime.Zero;
                    case EEventType.ePosSlope:
                        return new Utilities.SampleTime(10);
                    case EEventType.eNegSlope:
                        return new Utilities.SampleTime(10);

                    case EEventType.eOther:
                        return Utilities.SampleTime.Zero;
                    default:
                        return Utilities.SampleTime.Zero;
                }
            }
        }

        /// <summary>
        /// Returns just Name, and EventOccurrence.ToString embeds this text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two definitions are equal when type, V1, V2, HasDuration and Name all match; Description
        /// and OccurrenceCount are ignored. EDList.IndexOf in EventStatus uses this, so a
        /// definition equal to an earlier one resolves to the earlier index.
        /// </summary>
        public bool Equals(EventDefinition otherED)
        {
            if (this.Type != otherED.Type)
                return false;
            if (this.V1 != otherED.V1)
                return false;
            if (this.V2 != otherED.V2)
                return false;
            if (this.HasDuration != otherED.HasDuration)
                return false;
            if (this.Name != otherED.Name)
                return false;
            return true;
        }

        // For storing delegates, this routine returns a pointer to the actual routine corresponding to this particular event type and values
        public EventAtDelegate GetEventAtDelegate()
        {
            // eUnknown, eExternalMarker, eOther and any unlisted value have no per-sample test and
            // yield null, so callers must check before invoking. Each delegate is bound to this
            // instance and reads V1 and V2 at call time, so later edits to the thresholds take
            // effect.
            switch (Type)
            {
                case EEventType.eUnknown:
                    return null;

                case EEventType.eGTRV1:
                    return new EventAtDelegate(EventAtGTRV1);

                case EEventType.eLEQV1:
                    return new EventAtDelegate(EventAtLEQV1);

                case EEventType.eGTV1_LTV2:
                    return new EventAtDelegate(EventAtGTV1_LTV2);

                case EEventType.eLTV1_GTV2:
                    return new EventAtDelegate(EventAtLTV1_GTV2);

                case EEventType.eEQV1:
                    return new EventAtDelegate(EventAtEQV1);

                case EEventType.eSineAtV1:
                    return new EventAtDelegate(EventAtSineAtV1);

                case EEventType.eSaturation:
                    return new EventAtDelegate(EventAtSaturation);

                case EEventType.ePosSlope:
                    return new EventAtDelegate(EventAtPosSlope);

                case EEventType.eNegSlope:
                    return new EventAtDelegate(EventAtNegSlope);

                case EEventType.eExternalMarker:
                    return null;

                case EEventType.eOther:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The signature shared by every EventAt test: rawData[rawDataIdx] is the sample under
        /// test, and inSampleNumber is the time stamped on the occurrence.
        /// </summary>
        public delegate EventOccurrence EventAtDelegate(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber);

        public EventOccurrence EventAtGTRV1(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Strictly greater: with V1 of 1.0, a sample of exactly 1.0 gives null.
            if (rawData[rawDataIdx] > V1)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtLEQV1(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Fires only for samples strictly below V1.
            if (rawData[rawDataIdx] < V1)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtGTV1_LTV2(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Both bounds are exclusive; if V1 is not below V2, no sample passes.
            if (rawData[rawDataIdx] > V1 && rawData[rawDataIdx] < V2)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtLTV1_GTV2(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Fires below V1 or above V2; a sample equal to either bound gives null.
            if (rawData[rawDataIdx] < V1 || rawData[rawDataIdx] > V2)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtEQV1(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Exact float equality, so a sample that differs from V1 by any amount gives null.
            if (rawData[rawDataIdx] == V1)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtPosSlope(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // With a history of 10, index 9 returns null, while index 25 compares rawData[15] with
            // rawData[25].
            if (rawDataIdx < RequiredDataHistory)
                return null;
            // The current sample must be strictly above the one RequiredDataHistory positions
            // back; equal values give null.
            if (rawData[rawDataIdx - RequiredDataHistory] < rawData[rawDataIdx])
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtNegSlope(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Same guard as EventAtPosSlope.
            if (rawDataIdx < RequiredDataHistory)
                return null;
            // The current sample must be strictly below the one ten positions back.
            if (rawData[rawDataIdx - RequiredDataHistory] > rawData[rawDataIdx])
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtSaturation(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // Uses a fixed magnitude bound of 5.0 rather than V1 or V2; samples of both 5.0 and
            // -5.0 fire.
            if (Math.Abs(rawData[rawDataIdx]) >= 5.0)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);
            else
                return null;
        }

        public EventOccurrence EventAtSineAtV1(float[] rawData, int rawDataIdx, Utilities.SampleTime inSampleNumber)
        {
            // The deepest read is rawDataIdx - 30 - 9, so the index must be at least 39; this
            // guard requires 41. At rawDataIdx 41 the loops read indices 2 through 41.
            if (rawDataIdx < RequiredDataHistory)
                return null;

            // Accumulates the squares of the ten filter outputs, one per shift.
            double ssk = 0;

            for (int shiftIdx = -9; shiftIdx <= 0; shiftIdx++) // Smears probe to include 10 MSPS window
            {
                double sk = 0;
                // Applies the kernel to the 31 samples ending at rawDataIdx + shiftIdx, newest
                // first: coefficient i multiplies the sample i positions back.
                for (int i = 0; i <= 30; i++)
                    sk += mSine60HzKernel[i] * rawData[rawDataIdx - i + shiftIdx];
                ssk += sk * sk;
            }
            // The root of the summed squares across all shifts is what the fixed threshold 0.9487
            // below is compared against.
            double s = Math.Sqrt(ssk);

            if (s > 0.9487)
                return new EventOccurrence(this, inSampleNumber, rawData[rawDataIdx]);

            return null;
        }
    }
}

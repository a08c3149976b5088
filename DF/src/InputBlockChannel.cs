using System;
using System.Drawing;

using Utilities;
using Base;

namespace DF
{
    /// <summary>
    /// Per-channel acquisition settings plus error flags that raise an event only when they
    /// actually change.
    /// </summary>
    public class InputBlockChannel : ChannelBase
    {
        bool mAllocated = false;

        protected double mRangeMin; // due to hardware limits, actual may be a bit higher on some channels
        protected double mRangeMax;
        protected double mPerChannelSampleRate;
        protected double mRequestedPerChannelSampleRate;
        /// <summary>
        /// A value of -1 asks for a count calculated to meet the buffer size.
        /// </summary>
        protected long mRequestedNumberOfSamples; // -1 = a calc'd count to meet buffer size: negative values do something else...
        string mInternalChannelIdentifier;
        bool mAcCouple = false;
        protected bool mLineNoiseReject = false;
        protected bool mMotionArtifactSupress = false;

        // Stream errors these fields describes. Set via IOBCs's "indicator" event method,
        // reset per stream at new Participant time
        bool mBaselineNoise; // can be all over the place, bouncing from on to off constanly!
        bool mMotionArtifact; // can bounce around, too!
        bool mLineError;
        bool mClippingError;

        InputSubsystemBase mOwnerSubsystem;

        public string mUnit = "Volts";
        Color mColor = Color.Blue;

        double mPerChannelBaseFrequencyDivider = 1.0;
        protected string mStartTriggerSource = "None";
        protected string mStopTriggerSource = "None"; // "None" = keep on sampling as per mRequestedNumberOfSamples... and 

        public InputBlockChannel(InputSubsystemBase inOwnerSubsystem)
        {
            mOwnerSubsystem = inOwnerSubsystem;
        }

        // - - - Properties - - - - 

        public bool Allocated
        {
            get { return mAllocated; }
            set { mAllocated = value; }
        }
        public String Unit
        {
            get
            {
                // A sensor attached to the first owner CDP supplies the unit; only without one is
                // the stored mUnit returned.
                if (OwnerCDPs != null && OwnerCDPs.Count > 0 && OwnerCDPs[0].Sensor != null)
                {
                    return OwnerCDPs[0].Sensor.Units(this);
                }
                return mUnit;
            }
            set { mUnit = value; }
        }//Unit
        public double RangeMin
        {
            get { return mRangeMin; }
            set { mRangeMin = value; }
        }
        public double RangeMax
        {
            get { return mRangeMax; }
            set { mRangeMax = value; }
        }
        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }
        public double PerChannelBaseFrequencyDivider
        {
            get { return mPerChannelBaseFrequencyDivider; }
            set { mPerChannelBaseFrequencyDivider = value; }
        }
        public double PerChannelSampleRate
        {
            get { return mPerChannelSampleRate; }
            set { mPerChannelSampleRate = value; }
        }
        public double RequestedPerChannelSampleRate
        {
            get { return mRequestedPerChannelSampleRate; }
            set { mRequestedPerChannelSampleRate = value; }
        }
        public string StartTriggerSource
        {
            get { return mStartTriggerSource; }
            set { mStartTriggerSource = value; }
        }
        public string StopTriggerSource
        {
            get { return mStopTriggerSource; }
            set { mStopTriggerSource = value; }
        }
        public long RequestedNumberOfSamples
        {
            get { return mRequestedNumberOfSamples; }
            set { mRequestedNumberOfSamples = value; }
        }
        public string InternalChannelIdentifier
        {
            get { return mInternalChannelIdentifier; }
            set { mInternalChannelIdentifier = value; }
        }


        public event EventHandler LineNoiseStateChanged;
        public event EventHandler ClippingStateChanged;
        public event EventHandler BaselineNoiseStateChanged;
        public event EventHandler MotionArtifactStateChanged;


        public virtual bool AcCouple
        {
            get
            {
                return mAcCouple;
            }
            set
            {
                mAcCouple = value;
            }
        }
        public virtual bool LineNoiseReject
        {
            get
            {
                // Global only for most things
                return mLineNoiseReject;
            }
            set
            {
                // Both branches store the value, so the controller test changes nothing here; the
                // channel arithmetic only marks the controller.
                if (((HardwareChannel - 400) % 25) == 1 || !value)
                { // this channel is my controller
                    mLineNoiseReject = value;
                }
                else
                {// this will be set by another channel during the loop, overriding me
                    mLineNoiseReject = value;
                }
            }
        }
        public virtual bool MotionArtifactSupress
        {
            get
            {
                // Global only for most things
                return mMotionArtifactSupress;
            }
            set
            {
                if (((HardwareChannel - 400) % 25) == 1 || !value)
                { // this channel is my controller
                    mMotionArtifactSupress = value;
                }
                else
                {// this will be set by another channel during the loop, overriding me
                    mMotionArtifactSupress = value;
                }
            }
        }


        // Hack for ArtifactCh, error state reflection, not channel data fields
        public bool BaselineNoise
        {
            get { return mBaselineNoise; }
            set
            {
                // The event fires only on a real change, so setting the same value again raises
                // nothing.
                if (mBaselineNoise != value)
                {
                    mBaselineNoise = value;
                    if (BaselineNoiseStateChanged != null)
                        BaselineNoiseStateChanged(this, new EventArgs());
                }
                else
                    mBaselineNoise = value;
            }
        }//BaselineNoise

        public bool MotionArtifact
        {
            get { return mMotionArtifact; }
            set
            {
                if (mMotionArtifact != value)
                {
                    mMotionArtifact = value;
                    if (MotionArtifactStateChanged != null)
                        MotionArtifactStateChanged(this, new EventArgs());
                }
                else
                    mMotionArtifact = value;
            }
        }//MotionArtifact

        public bool LineError
        {
            get { return mLineError; }
            set
            {
                if (mLineError != value)
                {
                    mLineError = value;
                    if (LineNoiseStateChanged != null)
                        LineNoiseStateChanged(this, new EventArgs());
                }
                else
                    mLineError = value;
            }
        }//LineError

        public bool ClippingError
        {
            get { return mClippingError; }
            set
            {
                if (mClippingError != value)
                {
                    mClippingError = value;
                    if (ClippingStateChanged != null)
                        ClippingStateChanged(this, new EventArgs());
                }
                else
                    mClippingError = value;
            }
        }//ClippingError

        public InputSubsystemBase OwnerSubsystem
        {
            get { return mOwnerSubsystem; }
            set { mOwnerSubsystem = value; }
        }


        /// <summary>
        /// Returns an ObjectList collection of "settable" parameters members of this class.
        /// </summary>
        /// <returns></returns>
        public override ObjectList GetParameters()
        {
            ObjectList aRetOL = base.GetParameters();
            /* Add the data fields here, strating where the base class left off! */
            aRetOL.Add(AcCouple);
            aRetOL.Add(LineNoiseReject);
            aRetOL.Add(MotionArtifactSupress);


            return aRetOL;
        }//GetParamters

        /// <summary>
        /// Set all the parameters to the saved values
        /// All objects in the incoming top object MUST be cast to exactly the type required
        /// by the receiving function. C# does not do this automatically at all!!
        /// This includes widening casts, where the object type is one level "to high"!
        /// Like SqMEGAnalog16Bit versus int32 for instancs. We pull out objects via casts
        /// then extract their value via accessor call, or C#'s implicit "unbox" operator.
        /// </summary>
        public override void SetParameters(object inTopObj)
        {
            base.SetParameters(inTopObj);
            /* Finish with Our class variable access - In Orde!*/

            ObjectList aIOL = inTopObj as ObjectList;

            // Older saves carry 11 or fewer items, and then all three flags go back to false. A
            // count of exactly 13 would throw on index 13.
            if (aIOL.Count > 11)
            {
                // An unboxing cast: the stored object must be a boxed bool, or this throws
                // InvalidCastException.
                AcCouple = (bool)aIOL[11];
                
                if (aIOL.Count > 12)
                {
                    LineNoiseReject = (bool)aIOL[12];
                    MotionArtifactSupress = (bool)aIOL[13];
                }
            }
            else
            {
                AcCouple = false;
                LineNoiseReject = false;
                MotionArtifactSupress = false;

            }
           
        }//SetParameters
    }//InputBlockChannel
}//namespace

/*
 * Holds named points that pair a sensor value with a voltage, each with a flag saying whether the
 * point has been filled in. It also defines a list of those points that can count how many are
 * filled. KnownPosition is a plain serializable record whose properties only wrap its fields.
 * KnownPositionList adds one thing to List<T>: CountPopulated.
 */
using System;
using System.Collections.Generic;

namespace DF
{
    [Serializable]
    public class KnownPosition
    {
        private string mDescription;
        private float mSensorValue;
        private float mVoltage;
        /// <summary>
        /// Set separately from the numbers, so a point can have a description and values and still
        /// count as not filled in.
        /// </summary>
        private bool mIsPopulated;

        public KnownPosition(string inDescription, float inSensorValue, float inVoltage, bool inPopulated)
        {
            Description = inDescription;
            SensorValue = inSensorValue;
            Voltage = inVoltage;
            IsPopulated = inPopulated;
        }

        public string Description
        {
            get 
            {
                return mDescription;
            }
            set
            {
                mDescription = value;
            }
        }

        public float SensorValue
        {
            get
            {
                return mSensorValue;
            }
            set
            {
                mSensorValue = value;
            }
        }

        public float Voltage
        {
            get
            {
                return mVoltage;
            }
            set
            {
                mVoltage = value;
            }
        }

        public bool IsPopulated
        {
            get
            {
                return mIsPopulated;
            }
            set
            {
                mIsPopulated = value;
            }
        }

    }


    [Serializable]
    public class KnownPositionList : List<KnownPosition>
    {
        public KnownPositionList()
            : base()
        {

        }

        /// <summary>
        /// Walks the whole list on every read, so the cost grows with Count; an empty list gives 0.
        /// Entries must be non-null, since IsPopulated is read from each one.
        /// </summary>
        public int CountPopulated
        {
            get
            {
                int oCount = 0;

                foreach ( KnownPosition pos in this )
                {
                    if ( pos.IsPopulated )
                        oCount++;
                }

                return oCount;
            }
        }
    }
}

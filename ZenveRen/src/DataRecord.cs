/*
 * Holds three-axis samples: Measurement<T> keeps an X, Y, Z triple fixed at construction,
 * MeasurementSet<T> keeps an ordered, growable list of them that can be indexed, appended to and
 * enumerated, and ImOfMeasurement pairs a Quaternion with one extra float. The data collector
 * keeps one MeasurementSet<float> per sensor, appends to it from the aux stream and reads it back
 * by index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OrientationFilter;

namespace ZenveRen
{
    public class Measurement<T>
    {
        private readonly T mX, mY, mZ;

        public T X
        {
            get { return mX; }
        }

        public T Y
        {
            get { return mY; }
        }

        public T Z
        {
            get { return mZ; }
        }

        public Measurement(T x, T y, T z)
        {
            mX = x;
            mY = y;
            mZ = z;
        }
    }

    public class MeasurementSet<T> : IEnumerable<Measurement<T>>
    {
        private readonly List<Measurement<T>> mMeasurements;

        public MeasurementSet()
        {
            mMeasurements = new List<Measurement<T>>();
        }

        public MeasurementSet(IEnumerable<Measurement<T>> measurement)
        {
            // Copies the source into a new list, so later changes to the source list do not show
            // here, though the Measurement objects themselves are shared.
            mMeasurements = new List<Measurement<T>>(measurement.ToList());
        }

        public Measurement<T> this[int i]
        {
            get { return mMeasurements[i]; }
            set { mMeasurements[i] = value; }
        }

        public void Add(Measurement<T> measurement)
        {
            mMeasurements.Add(measurement);
        }

        public Measurement<T> LastMeasurement()
        {
            // On an empty set this throws InvalidOperationException.
            return mMeasurements.Last();
        }

        public int Count()
        {
            return mMeasurements.Count;
        }

        public IEnumerator<Measurement<T>> GetEnumerator()
        {
            return mMeasurements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ImOfMeasurement
    {
        public Quaternion Quat;

        public float Reserved;

        public ImOfMeasurement(Quaternion quat, float reserved)
        {
            Quat = quat;
            Reserved = reserved;
        }
    }
}

/*
 * Averages raw accelerometer samples over the middle of a recording, dropping roughly the first
 * and last tenth, to give one x, y, z offset.
 */
using System;
using System.Linq;

namespace ZenveRen.Utilities
{
    public class CalculateAccOffsets
    {
        public static double[] Calculate(MeasurementSet<double> rawAccMeasurements)
        {
            int start = (int)(rawAccMeasurements.Count()*0.1f);
            int end = (int)(rawAccMeasurements.Count()*0.9f);
            // Takes end-start+1 items, so index end is included: with 100 samples it averages
            // indices 10 to 90, 81 items; with no samples Average throws
            // InvalidOperationException.
            double x = rawAccMeasurements.Skip(start).Take(end - start + 1).Average(s => s.X);
            double y = rawAccMeasurements.Skip(start).Take(end - start + 1).Average(s => s.Y);
            double z = rawAccMeasurements.Skip(start).Take(end - start + 1).Average(s => s.Z);
            return new[] { x, y, z };
        }

        public static float[] Calculate(MeasurementSet<float> rawAccMeasurements)
        {
            int start = (int)(rawAccMeasurements.Count() * 0.1f);
            int end = (int)(rawAccMeasurements.Count() * 0.9f);

            float tempX = 0.0f, tempY = 0.0f, tempZ = 0.0f;
            // Index end is excluded here: with 100 samples it sums indices 10 to 89, 80 items.
            // With one sample, start and end are both 0, so 0/0 gives NaN.
            for(int i = start; i < end; i++)
            {
                tempX += rawAccMeasurements[i].X;
                tempY += rawAccMeasurements[i].Y;
                tempZ += rawAccMeasurements[i].Z;
            }
            float x = tempX/(end - start);
            float y = tempY/(end - start);
            float z = tempZ/(end - start);

            return new[] { x, y, z };
        }
    }
}

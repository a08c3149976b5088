/*
 * Contract for calibration: build correction factors, then correct value triples in place.
 */
namespace OrientationFilter
{
    public interface ICalibrationRoutine
    {
        void GenerateCorrectionFactors();

        bool CalibrateVals(ref double x, ref double y, ref double z);
    }
}

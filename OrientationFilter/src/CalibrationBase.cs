/*
 * Carries only a settable Active flag; the constructor sets nothing else.
 */
namespace OrientationFilter
{
    public class CalibrationBase
    {
        public CalibrationBase()
        {

        }
        public bool Active { get; set; }
    }
}

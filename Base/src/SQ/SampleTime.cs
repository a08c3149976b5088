namespace SQUtilities
{
    /// <summary>
    /// A sample number on the acquisition time line, as the signal-quality library takes it.
    /// </summary>
    public struct SampleTime
    {
        public long mInt;

        public SampleTime(long inTime)
        {
            mInt = inTime;
        }
    }
}

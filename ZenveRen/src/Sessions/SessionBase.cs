/*
 * Common state for a calibration session: progress, pass flag, save path, indices of the sensors
 * taking part and a 16-slot measurement array, one slot per sensor the collector reads; subclasses
 * choose sensors and size their own result arrays.
 */
using System.Collections.Generic;

namespace ZenveRen.Sessions
{
    public abstract class SessionBase
    {
        public Progress SessionProgress;
        public bool Passed { get; set; }
        public string SavePath { get; set; }
        public List<int> SensorsInSessionIdx { get; protected set; }
        public MeasurementSet<float>[] MeasurementGroup { get; set; }
        public abstract void UpdateContainers(int x);
        public abstract void UpdateSessionSensors(SdkDataCollection dc);

        protected SessionBase()
        {
            SensorsInSessionIdx = new List<int>();
            MeasurementGroup = new MeasurementSet<float>[16];
        }
    }
}

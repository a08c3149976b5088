using System.Windows.Forms;

using DF;
using Base;

namespace UIHelpers
{
    /// <summary>
    /// Use ISetOptionForm to provide a standard interface for Forms that will be
    /// used to set the property page values for a type of Sensor.
    /// </summary>
    public interface ISetOptionForm
    {
        /// <summary>
        /// Show the right OptionBox corresponding to the current Sensor
        /// </summary>
        /// <param name="sensor">Sensor object</param>
        Form GetOptionBox(SensorBase sensor);
    }

    /// <summary>
    /// Lets a settings dialog receive the sensor it edits together with the shared per-sensor
    /// settings map.
    /// </summary>
    public interface ISetSensorInterface
    {
        /// <summary>
        /// The settings map is passed with the sensor so edits can be stored per sensor.
        /// </summary>
        void SetSensor(SensorBase sensor, PerSensorSettingsDictionary settingsmap);
    }
}

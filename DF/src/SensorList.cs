/*
 * A serializable list of sensors that can be searched by user-assigned name; membership is decided
 * by that name, not by object identity.
 */
using System;
using System.Collections.Generic;

namespace DF
{
    [Serializable]
    public class SensorList : List<SensorBase>
    {
        public SensorList() : base()
        {
        }

        /// <summary>
        /// Returns Null if sensor is not in the list with this name
        /// </summary>
        /// <param name="inName"></param>
        /// <returns></returns>
        public SensorBase this[string inName]
        {
            // Linear scan that returns the first sensor whose name matches by string.Equals
            // (ordinal and case-sensitive). Each sensor's UserAssignedName must be non-null for
            // the call to succeed.
            get
            {
                foreach ( SensorBase currSensor in this )
                {
                    if ( currSensor.UserAssignedName.Equals(inName) )
                        return currSensor;
                }

                return null;
            }
        }

        /// <summary>
        /// Hides List.Contains: a different instance with the same name counts as contained, and
        /// null gives false.
        /// </summary>
        public bool Contains(SensorBase inSensorIsContained)
        {
            if (inSensorIsContained == null)
                return false;

            return (this[inSensorIsContained.UserAssignedName] != null);
        }

    }

}

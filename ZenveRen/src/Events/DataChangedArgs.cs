/*
 * Event argument types that carry arrays of measurement lists, or a sensor number, to handlers of
 * the matching delegates, plus a message that says whether loading is in progress.
 */
using System;
using System.Collections.Generic;

namespace ZenveRen.Events
{
    public delegate void SendMeasurementDataEvent(object sender, SendMeasurementData e);

    public class SendMeasurementData : EventArgs
    {
        /// <summary>
        /// An array holding one list per slot; the constructor stores the array reference it is
        /// given without copying it.
        /// </summary>
        public List<Measurement<float>>[] Buffer { get; set; }


        public SendMeasurementData(List<Measurement<float>>[] buffer)
        {
            Buffer = buffer;
        }
    }

    public delegate void SendImOfMeasurementDataEvent(object sender, SendImOfMeasurementData e);

    public class SendImOfMeasurementData : EventArgs
    {
        public List<ImOfMeasurement>[] Buffer { get; set; }


        public SendImOfMeasurementData(List<ImOfMeasurement>[] buffer)
        {
            Buffer = buffer;
        }
    }

    public delegate void SendCurrentSensorEvent(object sender, SendCurrentSensor e);

    public class SendCurrentSensor : EventArgs
    {
        public int SensorNum { get; set; }

        public SendCurrentSensor(int sensorNum)
        {
            SensorNum = sensorNum;
        }
    }

    public class LoadingMessage
    {
        /// <summary>
        /// CalibrateMag sends this with true before starting data collection and with false once
        /// Start returns.
        /// </summary>
        public bool IsLoading { get; set; }
        
    }

}

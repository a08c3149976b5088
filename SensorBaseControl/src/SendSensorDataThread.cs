using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using DF.Trigno;

namespace SensorBaseControl
{
    public class SdkConfigParams
    {
        public enum Status
        {
            DISCONNECTED,
            CONNECTED,
            RUNNING
        }; 
        
        
        /// <summary>
        /// The rate is a default only and can change later.
        /// </summary>
        public float rate = 1925.9259f;  // default frequency to start with
        public bool Master;       // Identifies the master sensor when using triggers
        public bool triggerStartIn;  // True is running with an external start trigger
        public bool waitingForTrigger;  // true is waiting for a start trigger
        public bool triggerStopIn; // true is running with an external stop trigger
        public bool isLittleEndian = true;     // isLittleEndian of data returned
        public Thread sendDataThread;     // handle to the pipe-specific thread for retreiving data
        public TcpClient commClient;      // handle to the pipe server
        public Status RunStatus;
    }

    /// <summary>
    /// Channel for internal purposes of the Trigno SDK.
    /// </summary>
    public class TrignoSDKChannel
    {
        /// <summary>
        /// Constructor for the TrignoSDKChannel class.
        /// </summary>
        public TrignoSDKChannel(int SamplesPerFrame, int SDKSlot, int classicSDKSlot, bool isEMG, bool Upsampling, int sensorNumber, int channelNumber)
        {
            this.SamplesPerFrame = SamplesPerFrame;
            this.SDKSlot = SDKSlot;
            this.isEMG = isEMG;
            this.Upsampling = Upsampling;
            this.sensorNumber = sensorNumber;
            this.channelNumber = channelNumber;
            this.classicSDKSlot = classicSDKSlot;
        }

        public int SamplesPerFrame;
        public bool isEMG;
        public bool Upsampling;
        public bool isIMPort;
        public int SDKSlot; //index to access the data correctly, using the software-usable channel numbering
        public int classicSDKSlot; //index to access the data correctly, using the old Classic firmware channel numberings
        public List<float> chanData = new List<float>();

        public int sensorNumber;
        public int channelNumber;
    }


    /// <summary>
    /// Multiple sensor configurations encapsulated in SdkConfigParams type
    /// are maintained in a List. Certain operations such as deleting a
    /// sensor or modifying a sensor can cause sampling at a new rate
    /// requiring a change to the master sensor configuration. The added
    /// methods for List serve that purpose.
    /// </summary>
    public static class SdkConfigExtensions
    {
        /// <summary>
        /// Stop the sensor's data thread if it is running, remove the sensor
        /// from the list and, if it was the master, update the master status.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="item"></param>
        public static void Kill(this List<SdkConfigParams> list, SdkConfigParams item)
        {
            // Setting DISCONNECTED before Join is meant to make the data thread leave its loop; if
            // that thread never checks RunStatus, Join blocks the caller indefinitely.
            if (item.sendDataThread != null)
            {
                item.RunStatus = SdkConfigParams.Status.DISCONNECTED;
                item.sendDataThread.Join();
            }
            // The master flag is read before removal, because after removal the remaining list no
            // longer shows whether the master was lost.
            bool wasMaster = item.Master;
            list.Remove(item);
            // Only losing the master forces a reassignment; removing a slave leaves the existing
            // master in place.
            if (wasMaster)
            {
                //Renumber master/slave assignments
                UpdateMasterConfig(list);
            }
        }
        
        /// <summary>
        /// Add a sensor configuration; the first member of the list becomes the master sensor.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="item"></param>
        public static void AddConfig(this List<SdkConfigParams> list, SdkConfigParams item)
        {
            // Only an empty list promotes the new item, so a list built solely through AddConfig
            // has exactly one master, at index 0.
            if (list.Count == 0) item.Master = true;
                list.Add(item);
        }

        /// <summary>
        /// Clear the master flag of all members and make the first member of the list the master sensor.
        /// </summary>
        /// <param name="list"></param>
        public static void UpdateMasterConfig(this List<SdkConfigParams> list)
        {
            // Every flag is cleared first, so at most one master remains even if several were set
            // before; an empty list ends with no master.
            foreach (var item in list)
            {
                item.Master = false;
            }
            if (list.Count > 0) 
                list[0].Master = true;
        }
        /// <summary>
        /// Get pointer to the master sensor among list of member sensors.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static SdkConfigParams GetMasterConfig(this List<SdkConfigParams> list)
        {
            // Returns null when no member is marked master, for example on an empty list.
            return list.FirstOrDefault(config => config.Master == true);
        }

        /// <summary>
        /// Change the master sensor within a group of member sensors.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="item"></param>
        public static void SetMasterConfig(this List<SdkConfigParams> list, SdkConfigParams item)
        {
            //pause the current master sensor
            SdkConfigParams currentMasterConfig = list.GetMasterConfig();
            // A null result from GetMasterConfig is not checked here and would throw. The old
            // master is set to CONNECTED rather than DISCONNECTED, so it is paused but not
            // dropped.
            if (currentMasterConfig.sendDataThread != null)
            {
              currentMasterConfig.RunStatus = SdkConfigParams.Status.CONNECTED;
              currentMasterConfig.sendDataThread.Join();
            }
            foreach (var p in list)
            {
                // Each member is compared with Equals, which for this class is reference equality;
                // if the item is not in the list, no member ends up as master.
                p.Master = p.Equals(item); 
            }
        }
    }
}

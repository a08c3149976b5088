using System;
using System.Collections.Generic;
using System.Linq;

namespace DF.Trigno
{
    /// <summary>
    /// Per-sensor state. Raw frames queue here until they are processed, and dropped-frame counts
    /// are kept over the last queueSize updates.
    /// </summary>
    public class Sensor
    {
        public Int32 sensorID;
        public UInt16 sensorFw;
        public Byte sensorType;
        /// <summary>
        /// Incremented outside this class between updates. It is cleared by every
        /// UpdateDroppedFrames call.
        /// </summary>
        public Int32 droppedFrames;
        public int powerOnCount;
        public int powerOnTimeSeconds;
        public bool sensorTypeSet;
        public bool selfTestPassed = true;
        public float batteryVoltage = 3.3f;
        private Queue<Frame> framesRaw = new Queue<Frame>();
        public short[] offset = new short[4];
        public float[] gain = new float[4];
        public Byte digitalIO;
        public int lastFrame = -1;
        /// <summary>
        /// Running total of the counts held in dfqueue. It is never divided by queueSize, so
        /// GetDroppedFramesAvg returns a sum over the window.
        /// </summary>
        private int droppedFramesAvg;

        int queueSize;
        Queue<int> dfqueue;
        int updateIgnoreCount;


        /// <summary>
        /// Sensor custom constructor
        /// </summary>
        /// <param name="queueSize"></param>
        public Sensor(int queueSize)
        {
            //buffer sizes
            this.queueSize = queueSize;
            //loop that initializes all offsets to 0 and gains to 1
            for(int i = 0; i < 4; ++i)
            {
                gain[i] = 1;
                offset[i] = 0;
            }
            //create the queue of ints, this is used to store dropped frame info
            dfqueue = new Queue<int>(queueSize);
            // Pre-filled with zeros so each update can dequeue before enqueuing and the window
            // length stays fixed at queueSize. With queueSize 0, the first counted update throws
            // on an empty queue.
            for (int i = 0; i < queueSize; i++)
                dfqueue.Enqueue(0);
            //ignore the first dropped frame update
            ResetUpdateIgnoreCount();
        }

        /// <summary>
        /// sets the number of dropped frame updates to ignore
        /// </summary>
        public void ResetUpdateIgnoreCount()
        {
            updateIgnoreCount = 1;
        }

        /// <summary>
        /// when data arrives from the sensor at the lowest level, this is the function that should be called
        /// </summary>
        /// <param name="type"></param>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="frameNumber"></param>
        /// <param name="droppedFrame"></param>
        public void NewRawDataFrame(Byte type, Byte length, Byte[] data, UInt16 frameNumber, bool droppedFrame)
        {
            // Frame layout is [type, length, payload...], so the copy starts at offset 2. The
            // length byte is stored as given and is not checked against data.Length.
            Byte[] frameData = new Byte[data.Length + 2];

            frameData[0] = type;
            frameData[1] = length;
            Array.Copy(data, 0, frameData, 2, data.Length);

            Frame frame = new Frame(frameNumber, frameData, droppedFrame);
            framesRaw.Enqueue(frame);
        }

        /// <summary>
        /// returns the number of raw frames backlogged
        /// </summary>
        /// <returns></returns>
        public int GetRawFrameCount()
        {
            return framesRaw.Count; 
        }
        /// <summary>
        /// returns the next raw frame to be processed
        /// </summary>
        /// <returns></returns>
        public Frame GetRawFrame()
        {
            // Throws InvalidOperationException when no frame is queued. Check GetRawFrameCount
            // first.
            return framesRaw.Dequeue();
        }

        /// <summary>
        /// peeks at the first raw frame but does not remove it from the queue
        /// </summary>
        /// <returns></returns>
        public UInt16 GetRawFrameNumber()
        {
            // Also throws on an empty queue.
            return framesRaw.Peek().frameNumber;
        }

        /// <summary>
        /// clear the frame data queue
        /// </summary>
        public void FlushQueues()
        {
            // Only the raw frame queue is cleared. The dropped-frame window and ignore count stay
            // as they were.
            framesRaw.Clear();
        }

        /// <summary>
        /// when a start command has been sent keep dropped frames low by letting the
        /// dropped frame queue ignore the next backlog set of dropped frames
        /// </summary>
        public void UpdateDroppedFrames()
        {
            // The first update after a reset discards the backlog counted before it, so it never
            // enters the window total.
            if (updateIgnoreCount > 0)
            {
                updateIgnoreCount--;
                droppedFrames = 0;
                return;
            }

            //dequeue the first one and subtract it from the total.
            droppedFramesAvg -= dfqueue.Dequeue();
            //add the current dropped counter
            droppedFramesAvg += droppedFrames;
            //remember the current count so it can be subtracted later
            dfqueue.Enqueue(droppedFrames);
            //reset the counter for the next update
            droppedFrames = 0;


        }

        /// <summary>
        /// returns an average drop count
        /// </summary>
        /// <returns></returns>
        public int GetDroppedFramesAvg()
        {
            return droppedFramesAvg;
        }

        
        
    }
}

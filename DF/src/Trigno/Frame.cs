using System;

namespace DF.Trigno
{
    /// <summary>
    /// Defines a data structure that represents data returned from Trigno sensors at a point in time.  This is meant to be a small and simple 'body' structure that just holds data and some metadata about that data.  It uses a byte array as opposed to more complex structures as a bit of a balance between performance and ease of use.
    /// </summary>
    [Serializable]
    public struct Frame
    {
        /// <summary>
        /// Copies of this struct share the same rawData array.
        /// </summary>
        public ushort frameNumber;
        public byte[] rawData;
        public bool droppedFrame;

        public Frame(ushort inFrameNumber, byte[] inRawData, bool inDroppedFrame)
        {
            frameNumber = inFrameNumber;
            rawData = inRawData;
            droppedFrame = inDroppedFrame;
        }
    }
}

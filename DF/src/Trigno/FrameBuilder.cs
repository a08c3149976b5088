using System;

namespace DF.Trigno
{
    /// <summary>
    /// Collects the data packets of one sensor frame. A sensor that spans several slots sends one
    /// 64-byte packet per slot (frame counter, type, slot, then sample bytes); chunk n of the frame
    /// comes from its n-th slot. When every chunk has arrived the sample bytes are joined in chunk
    /// order behind a two-byte header (0x15, packet count), the layout the sensors' byte boundaries
    /// and WS.ParseFrame read from byte 2 on.
    /// </summary>
    public class FrameBuilder
    {
        private const int PacketHeader = 4;
        private const int PacketData = 60;

        private readonly int mPacketsPerFrame;
        private readonly int mDataSize;
        private byte[] mData;
        private bool[] mChunkSeen;
        private int mChunkCount;
        private bool mDropped;
        private ushort mFrameNumber;

        /// <summary>
        /// dataSize is the number of sample bytes each packet carries, at most the 60 after the
        /// packet header.
        /// </summary>
        public FrameBuilder(int packetsPerFrame, int dataSize)
        {
            mPacketsPerFrame = Math.Max(1, packetsPerFrame);
            mDataSize = (dataSize > 0 && dataSize <= PacketData) ? dataSize : PacketData;
            NeedsInit = true;
        }

        /// <summary>
        /// True until Init(frameNumber) starts a frame, and again once a frame has been handed out
        /// or the builder was flushed.
        /// </summary>
        public bool NeedsInit { get; private set; }

        public void Init()
        {
            NeedsInit = true;
        }

        public void Init(int frameNumber)
        {
            mFrameNumber = (ushort)frameNumber;
            mData = new byte[2 + mPacketsPerFrame * mDataSize];
            mData[0] = 0x15;
            mData[1] = (byte)mPacketsPerFrame;
            mChunkSeen = new bool[mPacketsPerFrame];
            mChunkCount = 0;
            mDropped = false;
            NeedsInit = false;
        }

        /// <summary>
        /// Adds chunk chunkNum from a packet (data starts with the packet header). A dropped packet
        /// carries no samples and marks the whole frame dropped. Returns true when this chunk
        /// completes the frame.
        /// </summary>
        public bool AddFrameData(byte[] data, int chunkNum, bool droppedFrame)
        {
            if (NeedsInit || chunkNum < 0 || chunkNum >= mPacketsPerFrame || mChunkSeen[chunkNum])
                return false;

            if (droppedFrame)
                mDropped = true;
            else
                Array.Copy(data, PacketHeader, mData, 2 + chunkNum * mDataSize, Math.Min(mDataSize, data.Length - PacketHeader));

            mChunkSeen[chunkNum] = true;
            return ++mChunkCount == mPacketsPerFrame;
        }

        public Frame GetTrignoFrame()
        {
            Frame f = new Frame(mFrameNumber, mData, mDropped);
            NeedsInit = true;
            return f;
        }
    }
}

/*
 * Describes where one channel's sample sits in a byte stream: a begin and end byte index with an
 * offset at each end, the sample size, the channel index, and native size and offset codes. Values
 * are set only in the constructor and exposed through read-only properties, so an instance does
 * not change after creation.
 */
using System;

namespace DF.Trigno
{
    [Serializable()]
    public class ByteBoundary
    {
        private int mBeginByteIndex;
        private int mBeginByteOffset;
        private int mEndByteIndex;
        private int mEndByteOffset;

        private int mChannelIndex;
        private int mSampleSize;
        private int mNativeSize;
        private int mNativeOffset;

        /// <summary>
        /// Arguments are stored as given, with no range or ordering check between begin and end.
        /// </summary>
        public ByteBoundary(int bi, int bo, int ei, int eo, int size, NativeSize ns, NativeOffset no, int ch)
        {
            mBeginByteIndex = bi;
            mBeginByteOffset = bo;
            mEndByteIndex = ei;
            mEndByteOffset = eo;
            mSampleSize = size;
            // The NativeSize and NativeOffset enum arguments are kept as their underlying int
            // values, which the properties of the same names return.
            mNativeSize = (int)ns;
            mNativeOffset = (int)no;
            mChannelIndex = ch;
        }

        // class values adds a little to the memory size,
        // but reduces a lot of error and many many 
        // function calls.
        internal int NativeSize
        {
            get { return mNativeSize; }
        }

        internal int NativeOffset
        {
            get { return mNativeOffset; }
        }

        internal int BeginIndex
        {
            get { return mBeginByteIndex; }
        }

        internal int BeginOffset
        {
            get { return mBeginByteOffset; }
        }

        internal int EndIndex
        {
            get { return mEndByteIndex; }
        }

        internal int EndOffset
        {
            get { return mEndByteOffset; }
        }

        public int SampleSize
        {
            get { return mSampleSize; }
        }

        public int ChannelIndex
        {
            get { return mChannelIndex; }
        }


    }
}

/*
 * Parses the whole stream into memory in the constructor and copies each channel's name, unit,
 * rate and samples into parallel arrays indexed by channel. Every accessor reads those arrays, and
 * the StreamReader disposes the given stream.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace RenveVo
{
    /// <summary>
    /// Reads a JSON-lite recording: one object whose "channels" array holds, per channel, its
    /// "name", "unit", "rate" (samples per second) and "data" (the samples).
    /// For example {"channels":[{"name":"EMG 1","unit":"V","rate":2000,"data":[0.1,0.2]}]}.
    /// </summary>
    public class JsonLiteReader
    {
        private string[] mNames;
        private string[] mUnits;
        private double[] mRates;
        private float[][] mData;

        public JsonLiteReader(Stream stream)
        {
            JObject root;
            using (StreamReader reader = new StreamReader(stream))
                root = JObject.Parse(reader.ReadToEnd());

            // A missing "channels" key gives null and the exception below, and a value that is not
            // an array makes the cast throw.
            JArray channels = (JArray)root["channels"];
            if (channels == null)
                throw new InvalidDataException("No channels in JSON-lite file");
            mNames = new string[channels.Count];
            mUnits = new string[channels.Count];
            mRates = new double[channels.Count];
            mData = new float[channels.Count][];
            for (int i = 0; i < channels.Count; i++)
            {
                // An unnamed channel gets a one-based default, so index 0 becomes "Ch1".
                mNames[i] = (string)channels[i]["name"] ?? "Ch" + (i + 1);
                mUnits[i] = (string)channels[i]["unit"] ?? "";
                // rate is required, and a missing value makes the cast throw.
                mRates[i] = (double)channels[i]["rate"];
                // A channel with no "data" throws here, because ToObject is called on null.
                mData[i] = channels[i]["data"].ToObject<float[]>();
            }
        }

        public int ChannelCount
        {
            get { return mNames.Length; }
        }

        public string GetChannelName(int channel)
        {
            return mNames[channel];
        }

        public string GetChannelUnit(int channel)
        {
            return mUnits[channel];
        }

        public double GetSampleRate(int channel)
        {
            return mRates[channel];
        }

        public float[][] Data
        {
            get { return mData; }
        }

        /// <summary>
        /// Samples of the longest channel.
        /// </summary>
        public int LastAvailableTime
        {
            get
            {
                // Lengths of 3 and 5 give 5, and a file with no channels gives 0.
                int max = 0;
                foreach (float[] channel in mData)
                    max = Math.Max(max, channel.Length);
                return max;
            }
        }
    }
}

/*
 * Static numeric and formatting helpers for sampled signal data: averages, RMS, peak-to-peak and
 * min/max over arrays and lists, bit access, a weighted smoothing filter, engineering-notation
 * formatting and parsing, an ensemble-averaged crosstalk measure, and a least-squares line fit
 * handed to the National Instruments analysis library. The only shared fields are the colour table
 * and the SI prefix table. Several methods build on others: AC_RMS and ZEROMEAN call AVG,
 * MeasureEnsembleAvgXtalk ends in PK_PK, and CleanData takes its weights from Coefficients. Format
 * and EngineeringParse both index the prefix table, so its order of three decades per step from
 * 10^-24 must stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using NationalInstruments.Analysis.Math;

namespace DF
{
    /// <summary>
    /// Abstract and holding only static members, so it is used through the type name and never
    /// instantiated.
    /// </summary>
    public abstract class MathUtil
    {
        /// <summary>
        /// Public, static and mutable, so a caller that replaces an entry changes it for every
        /// other reader.
        /// </summary>
        public static KnownColor[] OurColors = { 
                                                   KnownColor.Lime,
                                                   KnownColor.Coral, 
                                                   KnownColor.Cyan, 
                                                   KnownColor.Honeydew, 
                                                   KnownColor.SkyBlue,
                                                   KnownColor.MediumSpringGreen,
                                                   KnownColor.LightGoldenrodYellow,
                                                   KnownColor.CadetBlue,
                                                   KnownColor.Salmon,
                                                   KnownColor.Crimson,
                                                   KnownColor.PapayaWhip,
                                                   KnownColor.Gold,
                                                   KnownColor.MediumPurple,
                                                   KnownColor.SeaGreen,
                                                   KnownColor.Turquoise,
                                                   KnownColor.Chartreuse,
                                                   KnownColor.MediumAquamarine,
                                                   KnownColor.MediumSeaGreen,
                                                   KnownColor.LawnGreen,
                                                   KnownColor.NavajoWhite,
                                                   KnownColor.LightSkyBlue,
                                                   KnownColor.Peru,
                                                   KnownColor.RoyalBlue,
                                                   KnownColor.Violet,
                                                   KnownColor.Chocolate,
                                                   KnownColor.MediumTurquoise,
                                                   KnownColor.Wheat,
                                                   KnownColor.OrangeRed,
                                                   KnownColor.Silver,
                                                   KnownColor.PowderBlue,
                                                   KnownColor.LightSeaGreen,
                                                   KnownColor.LightYellow,
                                                   KnownColor.Magenta,
                                                   KnownColor.DarkTurquoise,
                                                   KnownColor.GreenYellow,
                                                   KnownColor.Aquamarine,
                                                   KnownColor.Aqua,
                                                   KnownColor.PaleTurquoise,
                                                   KnownColor.SandyBrown,
                                                   KnownColor.HotPink,
                                                   KnownColor.LightBlue,
                                                   KnownColor.MediumSlateBlue,
                                                   KnownColor.Goldenrod,
                                                   KnownColor.LightCyan,
                                                   KnownColor.LightPink,
                                                   KnownColor.DodgerBlue,
                                                   KnownColor.PaleVioletRed,
                                                   KnownColor.Cornsilk,
                                                   KnownColor.PaleGoldenrod,
                                                   KnownColor.Orange,
                                                   KnownColor.LightCoral,
                                                   KnownColor.DarkSalmon,
                                                   KnownColor.SpringGreen,
                                                   KnownColor.Pink,
                                                   KnownColor.Fuchsia,
                                                   KnownColor.LightSalmon,
                                                   KnownColor.MediumOrchid,
                                                   KnownColor.PeachPuff,
                                                   KnownColor.YellowGreen,
                                                   KnownColor.DeepPink,
                                                   KnownColor.Tomato,
                                                   KnownColor.LimeGreen,
                                                   KnownColor.Yellow,
                                                   KnownColor.DeepSkyBlue,
                                                   KnownColor.Orchid,
                                                   KnownColor.DarkOrange,
                                                   KnownColor.CornflowerBlue,
                                                   KnownColor.Blue,
                                                   KnownColor.Plum,
                                                   KnownColor.BurlyWood
            };

        public static int RoundI(double d)
        {
            // Math.Round defaults to rounding halves to even, so 2.5 gives 2 and 3.5 gives 4.
            return (int)Math.Round(d);
        }

        /// <summary>
        /// Expects lowLimit &lt;= hiLimit, which is not checked; with reversed limits the low test
        /// runs first and wins. Example: Clamp(5, 0, 3) fails the low test, passes the high test
        /// and returns 3.
        /// </summary>
        public static T Clamp<T>(T theValue, T lowLimit, T hiLimit) where T : IComparable<T>
        {
            if (theValue.CompareTo(lowLimit) < 0)
                return lowLimit;

            if (theValue.CompareTo(hiLimit) > 0)
                return hiLimit;

            return theValue;
        }

        public static string ArrayToString(float[] arr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (float f in arr)
            {
                // Widening to double prints the float's exact binary value, so 0.1f appears as
                // 0.1000000014... rather than 0.1.
                double d = f;
                sb.Append(d.ToString());
                sb.Append(",");
            }
            // An empty array never appends, so this returns "" before the Substring call would ask
            // for length -1.
            if (sb.Length == 0)
                return "";
            // Drops the trailing comma that the loop adds after every value. Numbers use the
            // current culture's format.
            return sb.ToString().Substring(0, sb.Length - 1);
        }

        public static string ArrayToString(double[] arr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (double d in arr)
            {
                sb.Append(d.ToString());
                sb.Append(",");
            }
            if (sb.Length == 0)
                return "";
            return sb.ToString().Substring(0, sb.Length - 1);
        }

        /// <summary>
        /// Returns true if the bit specified by position is set to 1
        /// </summary>
        /// <param name="position"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool GetBit(byte position, int input)
        {
            // The shift binds tighter than &, so this reads (input >> position) & 1. Example:
            // input 6 (binary 110), position 1 gives 3 & 1 = 1, so true. For an int, the shift
            // count is masked to its low 5 bits.
            return (input >> position & 0x01) == 1;
        }

        public static bool GetBit(byte position, UInt16 input)
        {
            // The UInt16 is promoted to int before shifting, so positions 16 to 31 always give
            // false.
            return (input >> position & 0x01) == 1;
        }

        /// <summary>
        /// Works on the caller's byte through ref. For positions 8 to 31 the mask falls outside the
        /// byte after the cast, so both setting and clearing leave the byte unchanged.
        /// </summary>
        public static void SetBit(bool flag, byte position, ref byte input)
        {
            if (flag)
            {
                input |= (byte)(1 << position);
            }
            else
            {
                input &= (byte)~(1 << position);
            }
        }

        public static double SquareWaveFreq(List<double> input, double Fs, double cutoff)
        {
            int count = 0;
            // Counts only rising crossings of half the cutoff. The comparisons are strict, so a
            // sample exactly equal to the threshold hides that crossing.
            double thresh = cutoff / 2.0;
            for (int i = 0; i < input.Count - 1; i++)
            {
                if (input[i] < thresh && input[i + 1] > thresh)
                    count++;
            }
            // Divides crossings by the record length in seconds. Example: 1000 samples at Fs 1000
            // give 1 s, and 50 rising crossings give 50 Hz. An empty list gives 0/0, which is NaN.
            return count / ((double)input.Count / Fs);
        }

        public static double AVG(double[] input)
        {
            double sum = 0;
            // Any exception inside the try is swallowed, but the division below reads input.Length
            // again outside it.
            try
            {
                if (input.Length <= 0)
                {
                    Trace.WriteLine("Called AVG with zero samples.");
                }
                foreach (double d in input)
                {
                    sum += d;
                }
            }
            catch
            {
            }
            // An empty array gets past the trace message and returns 0/0, which is NaN.
            return sum / (double)input.Length;
        }

        public static float AVG(float[] input)
        {
            // The sum builds up in float, so long arrays lose precision compared with the double
            // overload.
            float sum = 0;
            try
            {
                if (input.Length <= 0)
                {
                    Trace.WriteLine("Called AVG with zero samples.");
                }
                foreach (float f in input)
                {
                    sum += f;
                }
            }
            catch
            {
            }
            return sum / (float)input.Length;
        }

        public static double AVG(List<double> input)
        {
            if (input.Count <= 0)
                Trace.WriteLine("Called AVG with zero samples.");

            double sum = 0;
            foreach (double d in input)
            {
                sum += d;
            }
            // An empty list only traces a message and then returns NaN from 0/0.
            return sum / (double)input.Count;
        }

        public static float AVG(List<float> input)
        {
            if (input.Count <= 0)
                Trace.WriteLine("Called AVG with zero samples.");

            float sum = 0;
            foreach (float d in input)
            {
                sum += d;
            }
            return sum / (float)input.Count;
        }

        /// <summary>
        /// Square root of the mean of squares. Example: [3, 4] gives sqrt(25/2), about 3.536. An
        /// empty list gives NaN.
        /// </summary>
        public static double RMS(List<double> input)
        {
            if (input.Count <= 0)
                Trace.WriteLine("Called RMS with zero samples.");

            double sum = 0;
            foreach (double d in input)
            {
                sum += d * d;
            }
            return Math.Sqrt(sum / (double)input.Count);
        }

        /// <summary>
        /// Subtracts the mean before squaring and divides by N, not N-1, so this is the population
        /// standard deviation. Example: [1, 3] has mean 2, the squared deviations sum to 2, and
        /// sqrt(2/2) = 1.
        /// </summary>
        public static double AC_RMS(List<double> input)
        {
            if (input.Count <= 0)
                Trace.WriteLine("Called AC_RMS with zero samples.");

            double avg = AVG(input);
            double sum = 0;
            foreach (double d in input)
            {
                sum += (d - avg) * (d - avg);
            }
            return Math.Sqrt(sum / (double)input.Count);
        }

        public static double PK_PK(List<double> input)
        {
            // These seeds are overwritten by the first element. With an empty list they survive,
            // and MinValue - MaxValue overflows to negative infinity.
            double min = Double.MaxValue;
            double max = Double.MinValue;
            foreach (double d in input)
            {
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
            return max - min;
        }

        public static double PK_PK90(List<double> input)
        {
            // Sorts the caller's list in place, so its original order is lost.
            input.Sort();
            // Takes the 95th percentile index minus the 5th, spanning the middle 90% of samples.
            // Example: 100 values give input[95] - input[5]. One value gives 0, and an empty list
            // throws on the index.
            return input[(int)(input.Count * 0.95)] - input[(int)(input.Count * 0.05)];
        }

        public static double MAX(List<double> input)
        {
            // An empty list returns Double.MinValue. A NaN element makes the result NaN, because
            // Math.Max propagates it.
            double max = Double.MinValue;
            foreach (double d in input)
            {
                max = Math.Max(max, d);
            }
            return max;
        }

        public static float MAX(List<float> input)
        {
            // An empty list returns Single.MinValue.
            float max = Single.MinValue;
            foreach (float d in input)
            {
                max = Math.Max(max, d);
            }
            return max;
        }

        public static double MIN(List<double> input)
        {
            // An empty list returns Double.MaxValue.
            double min = Double.MaxValue;
            foreach (double d in input)
            {
                min = Math.Min(min, d);
            }
            return min;
        }

        public static float MIN(List<float> input)
        {
            // An empty list returns Single.MaxValue.
            float min = Single.MaxValue;
            foreach (float d in input)
            {
                min = Math.Min(min, d);
            }
            return min;
        }

        public static double[] ZEROMEAN(double[] input)
        {
            if (input.Length <= 0)
                Trace.WriteLine("Called ZEROMEAN with zero samples.");

            double avg = AVG(input);
            // Builds a new array, so the caller's input is left unchanged.
            List<double> output = new List<double>(input.Length);
            foreach (double d in input)
            {
                output.Add(d - avg);
            }
            return output.ToArray();
        }

        public static List<double> ZEROMEAN(List<double> input)
        {
            if (input.Count <= 0)
                Trace.WriteLine("Called ZEROMEAN with zero samples.");

            double avg = AVG(input);
            // Returns a new list, so the caller's input is left unchanged. An empty input gives an
            // empty list.
            List<double> output = new List<double>(input.Count);
            foreach (double d in input)
            {
                output.Add(d - avg);
            }
            return output;
        }

        public static double[] CleanData(double[] noisy, int range, double decay)
        {
            double[] clean = new double[noisy.Length];
            // The weight for offset j is decay^|j|, applied symmetrically around each sample.
            double[] coeffs = Coefficients(range, decay);
            double factor = 0;
            // The factor sums the weights over the whole window, so the weighted sum becomes a
            // weighted average. Example: range 2 and decay 0.5 give weights [1, 0.5, 0.25] and
            // factor 0.25+0.5+1+0.5+0.25 = 2.5.
            for (int i = -range; i <= range; i++)
            {
                factor += coeffs[Math.Abs(i)];
            }

            // Only indices whose full window fits inside the input are smoothed. The first and
            // last range entries stay zero until the padding below fills them.
            for(int i = range; i < clean.Length-range; i++)
            {
                double sum = 0;
                for (int j = -range; j <= range; j++)
                {
                    sum += noisy[i + j] * coeffs[Math.Abs(j)];
                }
                clean[i] = sum / factor;
            }

            // pad endpoints by extrapolating the average slope near each end
            double avgStart = 0;
            double avgEnd = 0;
            int start = range;
            int end = clean.Length - range - 1;
            for (int i = 1; i <= range; i++)
            {
                // Each term is the change over i samples divided by i, which is a per-sample slope
                // measured toward the edge. Averaging range of these gives the slope used to
                // extend the edge. The loop reads up to index 2*range, so the input needs at least
                // 3*range+1 samples for it to see only smoothed values.
                avgStart += (clean[start] - clean[start + i]) / i;
                avgEnd += (clean[end] - clean[end - i]) / i;
            }
            double slopeStart = avgStart / range;
            double slopeEnd = avgEnd / range;
            for (int i = 1; i <= range; i++)
            {
                // Extends each end in a straight line from the last smoothed sample. With range 0
                // no padding runs and the output equals the input.
                clean[start - i] = clean[start] + slopeStart * i;
                clean[end + i] = clean[end] + slopeEnd * i;
            }


            return clean;
        }

        public static double[] Coefficients(int range, double decay)
        {
            // Holds range+1 entries, one for each distance 0..range, with decay^0 = 1 at the
            // centre. Example: range 3 and decay 0.5 give [1, 0.5, 0.25, 0.125].
            double[] coeffs = new double[range+1];

            for (int i = 0; i <= range; i++)
            {
                coeffs[i] = Math.Pow(decay, i);
            }

            return coeffs;
        }

        /// <summary>
        /// Entry k stands for 10^(-24 + 3k), so index 8 is the space used for 10^0.
        /// </summary>
        static char[] prefix = new char[] { 'y', 'z', 'a', 'f', 'p', 'n', 'u', 'm', ' ', 'k', 'M', 'G', 'T', 'P', 'E', 'Z', 'Y' };

        public static string Format(double value)
        {
            // Evaluates to 24, the largest exponent that still has an entry in the prefix table.
            int readMin = -24 + (MathUtil.prefix.Length-1)*3;

            int exp;
            string retVal = "";

            if (value == 0)
            {
                retVal = "0.0";
                return retVal;
            }

            if (value < 0)
            {
                retVal = "-";
                value = -value;
            }

            // The cast truncates toward zero, so 0.05 (log10 about -1.3) gives -1 and 12345 gives
            // 4.
            exp = (int)Math.Log10(value);

            // Snaps to a multiple of 3. The non-positive branch deliberately overshoots by one
            // step, and the >= 1000 check then corrects it. Example: 5 has exp 0, which becomes
            // -3; scaling gives 5000, which is divided back to 5 with exp 0.
            if (exp > 0)
                exp = (exp / 3) * 3;
            else
                exp = ((-exp + 3) / 3) * -3;

            value *= Math.Pow(10, -exp);

            if (value >= 1000)
            {
                value /= 1000;
                exp += 3;
            }
            // Exponents outside the table fall back to e-notation, so 1e30 prints as "1 e30".
            // Example: 12345 scales to 12.345 and prints "12.345 k". Values with exponent 0 end in
            // the space prefix.
            if (exp < -24 || exp > readMin)
                retVal += String.Format("{0:#.####} e{1}", value, exp);
            else
                retVal += String.Format("{0:#.####} {1}", value, MathUtil.prefix[(exp - (-24)) / 3]);

            return retVal;
        }

        public static double EngineeringRound(double value)
        {
            int exp;
            int sign = 1;
            if (value == 0)
            {
                return value;
            }

            if (value < 0)
            {
                sign = -1;
                value = -value;
            }

            // Uses the same normalisation as Format, which leaves the value in [1, 1000) with an
            // exponent that is a multiple of 3.
            exp = (int)Math.Log10(value);

            if (exp > 0)
                exp = (exp / 3) * 3;
            else
                exp = ((-exp + 3) / 3) * -3;

            value *= Math.Pow(10, -exp);

            if (value >= 1000)
            {
                value /= 1000;
                exp += 3;
            }

            // The decimals drop as the value grows, which keeps three significant figures.
            // Example: 12345 becomes 12.345, rounds to 12.3 and returns 12300.
            if (value < 10)
                value = Math.Round(value, 2);
            else if (value < 100)
                value = Math.Round(value, 1);
            else
                value = Math.Round(value, 0);

            value *= Math.Pow(10, exp);

            return sign * value;
        }

        public static double EngineeringParse(string s)
        {
            // Expects a number, then a prefix character, then exactly one more trailing character.
            // Example: "12.3kV" parses "12.3", finds 'k' at index 9 and gives exponent 3, so it
            // returns 12300. An unknown prefix gives IndexOf -1 and exponent -27.
            double val = Double.Parse(s.Substring(0, s.Length - 2));
            int exp = -24 + 3 * Array.IndexOf(MathUtil.prefix, s[s.Length - 2]);
            return val * Math.Pow(10, exp);
        }

        public static double MeasureEnsembleAvgXtalk(int testedChannel, List<double>[] aoData, double aoSampleRate, double inducedFreq, out List<double> output)
        {
            List<double> data = aoData[testedChannel];
            // The block is two periods of the induced frequency in samples. Example: 50 Hz at
            // 10000 samples/s gives 200 per period, so 400.
            int samplesPerAvg = 2 * (int)((1 / inducedFreq) * aoSampleRate);
            double[] sums = new double[samplesPerAvg];

            // Leftover samples after the last whole block are dropped. Data shorter than one block
            // leaves averageCount at 0, so every average becomes NaN.
            int averageCount = data.Count / samplesPerAvg;
            for (int i = 0; i < averageCount * samplesPerAvg; i++)
            {
                // Folds each block onto the same bins, so signal locked to the induced frequency
                // adds up coherently while unrelated content averages toward zero.
                sums[i % samplesPerAvg] += data[i];
            }
            for (int i = 0; i < samplesPerAvg; i++)
            {
                sums[i] = sums[i] / averageCount;
            }

            output = new List<double>(sums.Length);
            foreach (double d in sums)
            {
                output.Add(d);
            }
            // Returns the peak-to-peak of the averaged two-period waveform, which is also handed
            // back through output.
            return PK_PK(output);
        }

        public static void LinearFit(List<double> x, List<double> y, out double slope, out double intercept, out double err)
        {
            // the LinearFit function needs arrays
            // that are exactly the length of the data
            Trace.Assert(x.Count == y.Count);
            double[] xArr = new double[x.Count];
            double[] yArr = new double[y.Count];
            for (int i = 0; i < x.Count; i++)
            {
                xArr[i] = x[i];
                yArr[i] = y[i];
            }
            // Least-squares fit done by the National Instruments CurveFit routine. The slope,
            // intercept and error come straight from its out parameters.
            NationalInstruments.Analysis.Math.CurveFit.LinearFit(xArr, yArr, NationalInstruments.Analysis.Math.FitMethod.LeastSquare, out slope, out intercept, out err);
        }

        public static double MINKEY(Dictionary<double,double> x)
        {
            // An empty dictionary returns Double.MaxValue.
            double min = Double.MaxValue;
            foreach (KeyValuePair<double, double> kvp in x)
            {
                min = Math.Min(min, kvp.Key);
            }
            return min;
        }

        public static double MAXKEY(Dictionary<double, double> x)
        {
            // An empty dictionary returns Double.MinValue.
            double max = Double.MinValue;
            foreach (KeyValuePair<double, double> kvp in x)
            {
                max = Math.Max(max, kvp.Key);
            }
            return max;
        }
    }
}

/*
 * Keeps a spread of magnetometer samples binned by the direction of the accelerometer vector and
 * passes them to DynamicMagCalibration for a ten-parameter fit. UpdateMagnetometerBuffer maps each
 * sample to one cell of a 12 by 24 grid using the ratios ay/ax and az/ax, and stores mx, my, mz
 * there, stamped with a running counter. At most 240 cells hold data, and once that cap is reached
 * the oldest stamp is evicted. UpdateCalibration, called separately, gathers every occupied cell
 * and runs the fit only when at least 150 are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OrientationFilter
{
    public class LiveCalibration
    {
        /// <summary>
        /// Grid size: 12 sectors for ay/ax, and 12 for az/ax, doubled to 24 by the sign of ax.
        /// </summary>
        const int MAGBUFFSIZEX = 12;
        const int MAGBUFFSIZEY = 24;
        const double SAMPLE_RATE = 148.14814814814815;

        /// <summary>
        /// Cap on occupied cells out of the grid's 288, which leaves at least 48 cells empty.
        /// </summary>
        const int MAXMEASUREMENTS = 240;
        /// <summary>
        /// Closeness threshold on the sum of the absolute differences of the three magnetometer
        /// components.
        /// </summary>
        const int MESHDELTACOUNTS = 5;
        const int MINMEASUREMENTS10CAL = 150;

        struct MagneticBuffer
        {
            public double[][] tmpBufferX;
            public double[][] tmpBufferY;
            public double[][] tmpBufferZ;
            /// <summary>
            /// -1 marks an empty cell; any other value is mLoopCounter from when the cell was last
            /// written, used to find the oldest entry.
            /// </summary>
            public int[][] idx;
            public double[] tanarray;
            /// <summary>
            /// Equals the number of cells whose idx is not -1, because each store into an empty
            /// cell either increments it or is paired with an eviction.
            /// </summary>
            public int iMagBufferCount;

        }

        public DynamicMagCalibration DynamicMagCalibration;
        MagneticBuffer thisMagBuffer;

        private int mLoopCounter;

        public int BufferSize { get { return thisMagBuffer.iMagBufferCount; } }

        public LiveCalibration()
        {
            //create buffer
            thisMagBuffer.idx = new int[MAGBUFFSIZEX][];
            thisMagBuffer.tmpBufferX = new double[MAGBUFFSIZEX][];
            thisMagBuffer.tmpBufferY = new double[MAGBUFFSIZEX][];
            thisMagBuffer.tmpBufferZ = new double[MAGBUFFSIZEX][];

            for (int ii = 0; ii < MAGBUFFSIZEX; ii++)
            {
                thisMagBuffer.idx[ii] = new int[MAGBUFFSIZEY];
                thisMagBuffer.tmpBufferX[ii] = new double[MAGBUFFSIZEY];
                thisMagBuffer.tmpBufferY[ii] = new double[MAGBUFFSIZEY];
                thisMagBuffer.tmpBufferZ[ii] = new double[MAGBUFFSIZEY];

                for (int jj = 0; jj < MAGBUFFSIZEY; jj++)
                {
                    thisMagBuffer.idx[ii][jj] = -1;
                }
            }


            thisMagBuffer.tanarray = new double[11];

            //using this function for creating this array enables us to circumvent computing trigonometric functions at
            //every loop cycle for angle deconstruction
            //numbers huge in tanarray are replacements for Inf and -Inf
            for (int ii = 0; ii < 11; ii++)
            {
                // Boundary ii is 100 times the tangent of (-75 + 15·ii) degrees, so ii = 0 gives
                // about -373, ii = 5 gives 0 and ii = 10 about 373. The eleven boundaries split
                // the range into twelve 15-degree sectors.
                thisMagBuffer.tanarray[ii] = 100f * Math.Tan(Math.PI * (-0.5f + ((ii + 1) / 12.0)));
            }

            DynamicMagCalibration = new DynamicMagCalibration();
        }

        /// <summary>
        /// This method takes in sensor readings from each sensor, and stores them in a list for calibration.
        /// 
        /// The only bits stored of the data are the magnetometer readings.
        /// </summary>
        /// <param name="aX"></param>
        /// <param name="aY"></param>
        /// <param name="aZ"></param>
        /// <param name="mX"></param>
        /// <param name="mY"></param>
        /// <param name="mZ"></param>
        /// <param name="sampleNum"></param>
        public void UpdateMagnetometerBuffer(double aX, double aY, double aZ, double mX, double mY, double mZ, int sampleNum)
        {
            
            // A sample whose six values are all zero is ignored without advancing the counter.
            if (aX == 0.0 && aY == 0.0 && aZ == 0.0 && mX == 0f && mY == 0 && mZ == 0)
                return;


            {

                int ii, jj, idx_x, idx_y, meas_over_thresh_flag;

                int mini_i, mini_j;



                idx_x = 0;
                idx_y = 0;

                mLoopCounter++;

                // Scales the fit error percentage on every accepted sample; after 100000 samples
                // the factor is about 1.455.
                DynamicMagCalibration.FitErrorPercentage *= 1.00000375;
                // The ratios are scaled by 100 to match tanarray. If aX is 0 they become ±infinity
                // or NaN: +infinity walks the index to 11, while -infinity and NaN leave it at 0.
                double v1 = (100.0f * aY / aX);
                double v2 = (100.0f * aZ / aX);

                // The index counts the boundaries at or below the ratio, from 0 to 11. For
                // example, ay/ax = 0.5 gives v1 = 50, which passes the seven boundaries up to
                // about 26.8 and stops below 57.7, so idx_x = 7.
                while (idx_x < 11 && v1 >= thisMagBuffer.tanarray[idx_x])
                    idx_x++;

                while (idx_y < 11 && v2 >= thisMagBuffer.tanarray[idx_y])
                    idx_y++;

                //Extending y anlges to the counter clockwise direction
                if (aX < 0)
                {
                    // Only idx_y is shifted, so idx_x stays within the 12 rows while idx_y spans 0
                    // to 23.
                    idx_y += MAGBUFFSIZEX;
                }

                // Four cases follow from whether the grid is at the cap and whether the chosen
                // cell is occupied. A full grid with an occupied cell just overwrites that cell.
                if (thisMagBuffer.iMagBufferCount == MAXMEASUREMENTS && thisMagBuffer.idx[idx_x][idx_y] != -1)
                {
                    //simply replace the measurements
                    thisMagBuffer.tmpBufferX[idx_x][idx_y] = mX;
                    thisMagBuffer.tmpBufferY[idx_x][idx_y] = mY;
                    thisMagBuffer.tmpBufferZ[idx_x][idx_y] = mZ;
                    thisMagBuffer.idx[idx_x][idx_y] = mLoopCounter;
                    return;
                }
                else if (thisMagBuffer.iMagBufferCount == MAXMEASUREMENTS && thisMagBuffer.idx[idx_x][idx_y] == -1)
                {
                    //store the measurements
                    thisMagBuffer.tmpBufferX[idx_x][idx_y] = mX;
                    thisMagBuffer.tmpBufferY[idx_x][idx_y] = mY;
                    thisMagBuffer.tmpBufferZ[idx_x][idx_y] = mZ;
                    thisMagBuffer.idx[idx_x][idx_y] = mLoopCounter;

                    //oust the old measurements
                    int val_tmp = mLoopCounter;
                    mini_i = 0;
                    mini_j = 0;
                    ii = 0;
                    for (; ii < MAGBUFFSIZEX; ii++)
                    {

                        jj = 0;
                        for (; jj < MAGBUFFSIZEY; jj++)
                        {
                            if (thisMagBuffer.idx[ii][jj] < val_tmp && thisMagBuffer.idx[ii][jj] != -1)
                            {
                                mini_i = ii;
                                mini_j = jj;
                                val_tmp = thisMagBuffer.idx[mini_i][mini_j];
                            }
                        }
                    }

                    thisMagBuffer.idx[mini_i][mini_j] = -1; //invalidate

                    return;
                }
                else if (thisMagBuffer.iMagBufferCount < MAXMEASUREMENTS && thisMagBuffer.idx[idx_x][idx_y] == -1)
                {

                    //simply store the measurements
                    thisMagBuffer.tmpBufferX[idx_x][idx_y] = mX;
                    thisMagBuffer.tmpBufferY[idx_x][idx_y] = mY;
                    thisMagBuffer.tmpBufferZ[idx_x][idx_y] = mZ;
                    thisMagBuffer.idx[idx_x][idx_y] = mLoopCounter;
                    thisMagBuffer.iMagBufferCount++;

                    return;
                }
                else if (thisMagBuffer.iMagBufferCount < MAXMEASUREMENTS && thisMagBuffer.idx[idx_x][idx_y] != -1)
                {


                    //check if the vector defined by mx,my,mz is sufficiently different from the one in current slot; if so, replace
                    double delta = 0;
                    // Example: a stored (100, 50, -20) and a new (102, 49, -21) differ by 2 + 1 +
                    // 1 = 4, which is under the threshold of 5, so the cell is refreshed with the
                    // new sample.
                    delta += Math.Abs(mX - thisMagBuffer.tmpBufferX[idx_x][idx_y]) + Math.Abs(mY - thisMagBuffer.tmpBufferY[idx_x][idx_y]) + Math.Abs(mZ - thisMagBuffer.tmpBufferZ[idx_x][idx_y]);
                    if (delta < MESHDELTACOUNTS)
                    {
                        thisMagBuffer.tmpBufferX[idx_x][idx_y] = mX;
                        thisMagBuffer.tmpBufferY[idx_x][idx_y] = mY;
                        thisMagBuffer.tmpBufferZ[idx_x][idx_y] = mZ;
                        thisMagBuffer.idx[idx_x][idx_y] = mLoopCounter;
                        return;
                    }

                    // The new vector is far from the one in its own cell, so the grid is scanned:
                    // the sample is dropped if any stored vector lies within the threshold, and
                    // the last empty cell seen is remembered.
                    meas_over_thresh_flag = 0;
                    mini_i = mini_j = 0;
                    ii = 0;
                    for (; meas_over_thresh_flag == 0 && ii < MAGBUFFSIZEX; ii++)
                    {
                        jj = 0;
                        for (; meas_over_thresh_flag == 0 && jj < MAGBUFFSIZEY; jj++)
                        {
                            if (thisMagBuffer.idx[ii][jj] != -1)
                            {
                                delta = 0;
                                delta += Math.Abs(mX - thisMagBuffer.tmpBufferX[ii][jj]) + Math.Abs(mY - thisMagBuffer.tmpBufferY[ii][jj]) + Math.Abs(mZ - thisMagBuffer.tmpBufferZ[ii][jj]);
                                if (delta < MESHDELTACOUNTS)
                                {

                                    meas_over_thresh_flag = 1;
                                    break;
                                }
                            }
                            else
                            {
                                mini_i = ii;
                                mini_j = jj;
                            }
                        }
                    }

                    if (meas_over_thresh_flag == 0)
                    {

                        // With no close match the scan covered the whole grid, so the sample goes
                        // into the last empty cell in row-major order, which is generally not the
                        // cell its own orientation maps to. Since the count is below the cap, such
                        // a cell exists.
                        thisMagBuffer.tmpBufferX[mini_i][mini_j] = mX;
                        thisMagBuffer.tmpBufferY[mini_i][mini_j] = mY;
                        thisMagBuffer.tmpBufferZ[mini_i][mini_j] = mZ;
                        thisMagBuffer.idx[mini_i][mini_j] = mLoopCounter;
                        thisMagBuffer.iMagBufferCount++;

                    }
                }
            }
        }

        /// <summary>
        /// This calibrates the buffer array.
        /// </summary>
        /// <param name="sensorNum"></param>
        public void  UpdateCalibration(int sensorNum)
        {
            // Below 150 stored cells, no fit is attempted.
            if (thisMagBuffer.iMagBufferCount < MINMEASUREMENTS10CAL)
                return; 

            List<double> mx = new List<double>();
            List<double> my = new List<double>();
            List<double> mz = new List<double>();

            // Collects the occupied cells in row-major order into three parallel lists of equal
            // length.
            for (int ii = 0; ii < MAGBUFFSIZEX; ii++)
            {
                for (int jj = 0; jj < MAGBUFFSIZEY; jj++)
                {
                    //add to the actual calibration buffer
                    if (thisMagBuffer.idx[ii][jj] != -1)
                    {
                        mx.Add(thisMagBuffer.tmpBufferX[ii][jj]);
                        my.Add(thisMagBuffer.tmpBufferY[ii][jj]);
                        mz.Add(thisMagBuffer.tmpBufferZ[ii][jj]);
                    }
                }
            }

            // sensorNum and the current fit error percentage are passed through unchanged.
            DynamicMagCalibration.TenParameterCalibration(sensorNum, mx, my, mz, DynamicMagCalibration.FitErrorPercentage);
        }
    }
}

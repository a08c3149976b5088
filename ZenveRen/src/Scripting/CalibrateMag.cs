/*
 * Runs a timed magnetometer collection for one sensor, fits the recorded X, Y and Z samples with
 * MagCalibration, and writes quality figures into the session's per-sensor result arrays.
 * RunCalibration blocks its calling thread: it starts collection, lets the base-class timer
 * advance session progress, polls once a second until that timer stops, then stops collection and
 * analyses the data. AnalyzeCalibrationBatch instead analyses already-collected data for every IMU
 * sensor in one pass. Both write results only when the session is a MagCalSession.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;

using ZenveRen.Sessions;
using ZenveRen.Events;

using OrientationFilter;

namespace ZenveRen.Scripting
{
    public class CalibrateMag : CalibrationTaskBase
    {
        public int SensorNumber;

        public CalibrateMag(SdkDataCollection s, SessionBase mcs) : base(s, mcs) { }

        public override void RunCalibration(int sensor)
        {
            SensorNumber = sensor;
            // Progress is reset first so that the tick handler, which stops the timer at 100,
            // counts this run from the start.
            LocalSession.SessionProgress.Reset();

            Messenger.Default.Send(new NotificationMessage("Calibrate Sensor " + (SensorNumber + 1) + " ?"));          

            Messenger.Default.Send(new LoadingMessage() { IsLoading = true });
            DataCollection.Start();
            Messenger.Default.Send(new LoadingMessage() { IsLoading = false });
            // Collection runs for half a second before the timed window begins.
            System.Threading.Thread.Sleep(500);

            StartTimer();
            // The tick handler stops the timer once progress reaches 100, which ends this wait;
            // because the loop polls once a second, up to one extra second can pass before
            // collection stops.
            while ( Timer.Enabled == true )
                System.Threading.Thread.Sleep(1000);

            DataCollection.Stop();

            List<double> X = new List<double>();
            List<double> Y = new List<double>();
            List<double> Z = new List<double>();

            foreach (Measurement<float> measurement in DataCollection.ImuMagData[sensor])
            {
                X.Add(measurement.X);
                Y.Add(measurement.Y);
                Z.Add(measurement.Z);
            }

            MagCalibration magCal = new MagCalibration(X.ToArray(), Y.ToArray(), Z.ToArray());

            MagCalSession localMagCal = LocalSession as MagCalSession;

            if (localMagCal != null)
            {
                // Result arrays are indexed by position in SensorsInSessionIdx, not by sensor
                // number; for example, if that list is [2, 5] and sensor is 5, results go to slot
                // 1.
                int sensorOfInterestIdx = localMagCal.SensorsInSessionIdx.IndexOf(sensor);

                localMagCal.FitGoodness[sensorOfInterestIdx] = magCal.GetFitGoodness();
                localMagCal.DataSpread[sensorOfInterestIdx] = magCal.GetDataSpread();
                localMagCal.SpikeCount[sensorOfInterestIdx] = magCal.SpikeDetector();
                localMagCal.OutlierDetected[sensorOfInterestIdx] = magCal.DetectOutliers();
                localMagCal.HasData[sensorOfInterestIdx] = true;
            }

        }

        public void AnalyzeCalibrationBatch()
        {
            List<double> X = new List<double>();
            List<double> Y = new List<double>();
            List<double> Z = new List<double>();

            int counter = 0;
            MagCalSession localMagCal = LocalSession as MagCalSession;

            // Only Trigno IMU sensors are analysed, and counter advances only for them, so slot k
            // holds the k-th IMU in index order; IMUs at indices 1 and 3 fill slots 0 and 1.
            for (int i = 0; i < DataCollection.ImuMagData.Length; i++)
            {
                if (DataCollection.Sensors[i] != SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                    continue;

                foreach (Measurement<float> measurement in DataCollection.ImuMagData[i])
                {
                    X.Add(measurement.X);
                    Y.Add(measurement.Y);
                    Z.Add(measurement.Z);
                }

                MagCalibration magCal = new MagCalibration(X.ToArray(), Y.ToArray(), Z.ToArray());

                if (localMagCal != null)
                {
                    localMagCal.FitGoodness[counter] = magCal.GetFitGoodness();
                    localMagCal.DataSpread[counter] = magCal.GetDataSpread();
                    localMagCal.SpikeCount[counter] = magCal.SpikeDetector();
                    localMagCal.HasData[counter] = true;
                }

                counter++;
                // The lists are cleared so that the next sensor's fit does not include this
                // sensor's samples.
                X.Clear();
                Y.Clear();
                Z.Clear();
            }

        }
    }
}

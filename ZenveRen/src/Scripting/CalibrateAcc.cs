/*
 * Runs accelerometer calibration for one sensor: it resets progress, starts streaming with a
 * loading message around the start, then blocks the calling thread, polling once a second while
 * the base class timer stays enabled, before sending RESULTS and stopping the stream.
 */
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using System.Timers;
using System.Windows;
using WPFChart;
using ZenveRen.Sessions;
using ZenveRen.Events;

namespace ZenveRen.Scripting
{
    public class CalibrateAcc : CalibrationTaskBase
    {
        public int SensorNumber;
        public CalibrateAcc(SdkDataCollection s, SessionBase mcs) : base(s, mcs) { }

        public override void RunCalibration(int sensor)
        {
            SensorNumber = sensor;
            LocalSession.SessionProgress.Reset();
            Messenger.Default.Send(new LoadingMessage { IsLoading = true });
            DataCollection.Start();
            Messenger.Default.Send(new LoadingMessage { IsLoading = false });
            Thread.Sleep(500);
            StartTimer();
            while (Timer.Enabled)
            {
                Thread.Sleep(1000);
            }
            Messenger.Default.Send(new CheckTaskFinished { TaskStatus = CheckTaskFinished.Status.RESULTS });
            DataCollection.Stop();
        }
    }
}

/*
 * Base for calibration tasks that share a data collection, a session and a timer whose ticks
 * advance the session's progress and publish it through the messenger. The timer interval is read
 * from the session progress once, at construction. Each tick stops the timer once progress reaches
 * exactly 100, and that is what ends a derived task's wait loop.
 */
using System.Timers;

using ZenveRen.Sessions;

using GalaSoft.MvvmLight.Messaging;

namespace ZenveRen.Scripting
{
    public abstract class CalibrationTaskBase 
    {
        protected readonly Timer Timer;
        protected SessionBase LocalSession;
        protected SdkDataCollection.ConnectionStatus Connection;
        protected SdkDataCollection DataCollection;



        public abstract void RunCalibration(int sensor);

        protected CalibrationTaskBase(SdkDataCollection s, SessionBase mcs)
        {
            LocalSession = mcs;
            DataCollection = s;

            Timer = new Timer();
            Timer.Elapsed += new ElapsedEventHandler(timer_tick);
            Timer.Interval = LocalSession.SessionProgress.GetInterval();
        }

        protected void StartTimer()
        {
            Timer.Start();
        }

        protected void StopTimer()
        {
            Timer.Stop();
        }

        /// <summary>
        /// Raised by the timer, not on the thread that started it; the progress object itself is
        /// sent as the message.
        /// </summary>
        private void timer_tick(object source, ElapsedEventArgs e)
        {
            LocalSession.SessionProgress.TickUp();
            Messenger.Default.Send(LocalSession.SessionProgress);

            if (LocalSession.SessionProgress.ProgMade == 100)
                Timer.Stop();
        }
    }
}

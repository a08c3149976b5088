/*
 * Starts a master connection in orientation mode: it announces the start, sends the device a fixed
 * sequence of orientation setup commands built from the given path, then starts orientation data
 * collection. Stop ends the collection.
 */
using ZenveRen.Sessions;

using GalaSoft.MvvmLight.Messaging;

namespace ZenveRen.Scripting
{
    public class StartMasterConnection
    {
        private SdkDataCollection mDataCollection;
        private SessionBase mSession;

        private string mPath;

        public StartMasterConnection(SdkDataCollection s, SessionBase mcs)
        {
            mDataCollection = s;
            mSession = mcs;
        }

        public void Start(string path)
        {
            mPath = path;

            Messenger.Default.Send(new NotificationMessage("Starting Master"));

            SetupOf();
            
            // StartOF runs only after all setup commands have been sent, so the four 200 ms pauses
            // add 800 ms before collection begins.
            mDataCollection.StartOF();
        }

        public void Stop()
        {
            mDataCollection.Stop();
        }

     

        private void SetupOf()
        {
            // The path is placed inside single quotes in the command text, and a 200 ms pause
            // follows each command before the next one is sent.
            mDataCollection.SendCommand("ORIENTATION PATH '" + mPath + "'");
            System.Threading.Thread.Sleep(200);

            mDataCollection.SendCommand("ORIENTATION DATA QUAT");
            System.Threading.Thread.Sleep(200);

            mDataCollection.SendCommand("UPSAMPLE OFF");
            System.Threading.Thread.Sleep(200);

            mDataCollection.SendCommand("ORIENTATION FILTER ON");
            System.Threading.Thread.Sleep(200);


        }
    }
}

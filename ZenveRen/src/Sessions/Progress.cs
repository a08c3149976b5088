/*
 * Tracks collection as a percentage: the constructor stores the length in seconds times 1000,
 * TickUp adds one interval, and ProgMade divides the two.
 */
using System;

namespace ZenveRen.Sessions
{
    public class Progress
    {
        double CollectionTime { get; set; }
        double CurrentTime { get; set; }
        double Interval { get; set; }
        public int ProgMade
        {
            // With 20 s and interval 1000, after 7 ticks: 7000/20000*100 = 35; at or past the end
            // it stays 100.
            get { return !((CurrentTime / CollectionTime) * 100 < 100) ? 100 : (int)((CurrentTime / CollectionTime) * 100); }    
        }
        public Progress(double collectionTime, double interval)
        {
            CollectionTime = collectionTime*1000;
            Interval = interval;
        }

        public void TickUp()
        {
            CurrentTime += Interval;
        }

        public void Reset()
        {
            CurrentTime = 0;
        }

        public double GetCollectionTime()
        {
            return CollectionTime/1000;
        }
        public double GetInterval()
        {
            return Interval;
        }
    }
}

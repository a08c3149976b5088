/*
 * Event arguments pairing a channel number with an active flag, both set by the constructor.
 */
using System;

namespace UIHelpersWpf
{
    public class ActiveConfigs: EventArgs
    {
        public int chanNum;
        public bool isActive;

        public ActiveConfigs(int chan,bool active)
        {
            chanNum = chan;
            isActive = active;
        }
    }
}

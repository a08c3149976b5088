/*
 * Holds a fixed y-axis range or an autoscale flag, which ToString reports.
 */
using System;

namespace Utilities
{
    [Serializable]
    public class YAxisSettings
    {
        public bool Autoscale = true;
        public float YMin = 0; 
        public float YMax = 100;

      public override string ToString()
      {
        if (Autoscale) return "autoscale";
        return YMin + " to " + YMax;
      }

    }
}

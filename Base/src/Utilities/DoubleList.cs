/*
 * Gives a named, serializable list type holding double values.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    [Serializable()]
    public class DoubleList : System.Collections.Generic.List<double>
    {
        public DoubleList() : base() { }
    }
}

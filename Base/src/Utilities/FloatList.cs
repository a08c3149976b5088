/*
 * Gives a named, serializable list type holding float values.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    [Serializable()]
    public class FloatList : System.Collections.Generic.List<float>
    {
        public FloatList() : base() { }

    }
}

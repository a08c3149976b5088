/*
 * Gives a named list type for System.Drawing.Color values, marked serializable.
 */
using System;
using System.Collections.Generic;
 
using System.Drawing;

namespace Utilities
{
    [Serializable()]
    public class ColorList : System.Collections.Generic.List<System.Drawing.Color>
    {
        public ColorList() : base() { }

    }
}

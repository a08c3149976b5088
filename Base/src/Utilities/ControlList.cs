/*
 * Gives a named list type for Windows Forms controls, marked serializable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Utilities
{
    [Serializable()]
    public class ControlList : System.Collections.Generic.List<Control>
    {
        public ControlList() : base() { }
    }
}

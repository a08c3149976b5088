using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Use this class to circumvent the seiralization deficiency of System.Collections.Generic.List{object} since as of .NET 2.0
    /// </summary>
    [Serializable]
    public class ObjectList : System.Collections.Generic.List<Object> { }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// The int constructor sets only the initial capacity; the new list is still empty.
    /// </summary>
    [Serializable]

    public class StringList : System.Collections.Generic.List<string>
    {
        public StringList() : base() { }

        /// <param name="inCount">The amount of space to allocate in the StringList.</param>
        public StringList(int inCount) : base(inCount) { }
    }
}

using System.Runtime.InteropServices;

namespace DF.HPFInterface
{
    /// <summary>
    /// Fixed-size record of one event definition as stored in the event definition chunk.
    /// ClassID is the definition's position in the list, which event occurrences refer to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EventDefinitionData
    {
        public int ClassID;
        public int Type;
        public int HasDuration;
        public float V1;
        public float V2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;

        public void CreateFromED(EventDefinition ed)
        {
            Type = (int)ed.Type;
            HasDuration = ed.HasDuration ? 1 : 0;
            V1 = ed.V1;
            V2 = ed.V2;
            Name = ed.Name;
            Description = ed.Description;
        }

        public EventDefinition CreateED()
        {
            return new EventDefinition((EEventType)Type, HasDuration != 0, Name, Description, V1, V2);
        }
    }
}

using System.Windows.Forms;
using Utilities;

namespace Base
{
    /// <summary>
    /// A part started by the application's sequencer. The sequencer calls each phase on every
    /// owned part before it moves on to the next phase.
    /// </summary>
    public interface IOwnedBySequencer
    {
        void InitPhase1(SequencerBase inSeq);
        void InitPhase2();
        void InitPhase3();
    }

    /// <summary>
    /// A snap-in (sensor, filter, pipeline output, test) found and described by the plug-in manager.
    /// </summary>
    public interface IEMGSnapIn
    {
        SnapInDescription Description { get; }
    }

    /// <summary>
    /// A pipeline block whose settings are kept as a serialised parameter stream and can be edited
    /// in a UI hosted by an IParameterizedBlockUIHost.
    /// </summary>
    public interface IParameterizedBlock
    {
        byte[] SerializeParameters();
        void DeserializeParameters(byte[] inFromThisStream);
        ObjectList GetParameters();
        void SetParameters(object inTopObj);
        bool ParameterStreamsEqual(byte[] inA, byte[] inB);
        void UpdateUIFromParameters();
        bool CanDisplayParameters();
        void DisplayParametersUI(IParameterizedBlockUIHost inHost);
        void DoneDisplayParameters();
        int TemplateID { get; set; }
    }

    /// <summary>
    /// Hosts the parameter UI of an IParameterizedBlock: the block puts its controls in HostPanel and
    /// calls SetDirty when the user changes a parameter.
    /// </summary>
    public interface IParameterizedBlockUIHost
    {
        Panel HostPanel { get; }
        void SetDirty();
    }
}

// Stand-in for Interop.LMDSKernelLib2 (LEADTOOLS Multimedia DirectShow kernel interop): the player
// state codes that ltmmPlay.State and the state-changed notification carry.
namespace Interop.LMDSKernelLib2
{
    public enum PlayState { paNotReady = 0, paStopped = 1, paPaused = 2, paPlaying = 3 }
}

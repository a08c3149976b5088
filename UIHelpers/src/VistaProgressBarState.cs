/*
 * Progress bar states numbered from 1; default 0 matches no member.
 */
using System.Windows.Forms;

namespace UIHelpers
{
  public enum VistaProgressBarState
  {
    Normal = 1,
    Error = 2,
    Paused = 3
  }
}

/*
 * Task dialog icon and button enumerations, plus a male anterior or posterior view choice.
 */
using System;
using System.Windows.Forms;

namespace UIHelpers
{
  public enum VistaTaskDialogIcon : uint
  {
    None = 0,
    Warning = 0xFFFF,
    Error = 0xFFFE,
    Information = 0xFFFD,
    Shield = 0xFFFC
  }

  /// <summary>
  /// Each button is one bit, so Ok | Cancel is 0x09.
  /// </summary>
  [Flags]
  public enum VistaTaskDialogCommonButtons
  {
    None = 0x00,
    Ok = 0x01,
    Yes = 0x02,
    No = 0x04,
    Cancel = 0x08,
    Retry = 0x10,
    Close = 0x20
  }

  public enum MuscleViewSelection
  {
      MaleAnterior, MalePosterior
  }
}

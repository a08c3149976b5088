/*
 * Enumerates the two kinds of checkable control: CheckBox or RadioButton.
 */
using System.Windows.Forms;

namespace UIHelpers
{
    public enum CheckableType
    {
        CheckBox, RadioButton
    }
}

using System.Windows.Forms;

namespace UIHelpers
{
    /// <summary>
    /// Chooses whether a multi-check list allows many checked items or one.
    /// </summary>
    public enum CheckableType
    {
        CheckBox, RadioButton
    }

    public delegate void ItemDetailsEventHandler(object sender, ItemDetailsEventArgs args);

    public delegate void ItemExpandedEventHandler(object sender, ItemExpandedEventArgs args);
}

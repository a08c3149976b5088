/*
 * Windows Forms control whose only customization is turning on double buffering.
 */
using System.Windows.Forms;

namespace DF
{
    public class BarGraphPanel : Control
    {
        public BarGraphPanel()
        {
            // Painting goes to an off-screen buffer first, which reduces flicker.
            DoubleBuffered = true;
        }
    }
}

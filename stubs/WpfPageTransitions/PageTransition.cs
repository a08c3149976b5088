// Compile-only stand-in for WpfPageTransitions.PageTransition: a host that shows one page at a time;
// ShowPage puts the new page in place without the library's animation.
using System.Windows.Controls;

namespace WpfPageTransitions
{
    public class PageTransition : UserControl
    {
        public void ShowPage(UserControl newPage)
        {
            Content = newPage;
        }
    }
}

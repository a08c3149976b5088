/*
 * Declares an empty internal class named Helpers with no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControls
{
    class Helpers
    { 
    }
}

/*
 * Generic tree searches that link a radio button to its enclosing expander and to the label inside
 * that expander.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFControls
{
    public static class FindMyElementHelper<T> where T : DependencyObject
    {
        public static T FindAncestor(DependencyObject dependencyObject)
        {
            var parent = LogicalTreeHelper.GetParent(dependencyObject);

            if (parent == null) return null;

            // Recurses up the logical tree until a parent of type T is found; reaching the root
            // returns null.
            T typedParent = parent as T ?? FindAncestor(parent);
            return typedParent;
        }

        

        public static T GetChildOfType(DependencyObject depObj)
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); ++i)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // Depth-first: a child's whole subtree is searched before its next sibling, and
                // the first match is returned.
                var result = child as T ?? GetChildOfType(child);
                if (result != null){
                    return result;
                }
            }

            return null;
        }
    }

}

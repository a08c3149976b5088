/*
 * Searches WPF element trees for elements of type T: upward through the logical tree for the
 * nearest ancestor, or depth-first downward through the logical or visual tree for the first
 * matching descendant. Each search returns null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace UIHelpersWpf {
    public static class FindMyElementHelper<T> where T : DependencyObject {

        public static T FindAncestor(DependencyObject dependencyObject) {
            var parent = LogicalTreeHelper.GetParent(dependencyObject);

            if( parent == null ) return null;

            var parentT = parent as T;
            return parentT ?? FindAncestor(parent);
        }

        public static T GetLChildOfType(DependencyObject depObj) {
            if( depObj == null ) return null;

            foreach( object child in LogicalTreeHelper.GetChildren(depObj) ) {
                // Matches only the exact type T, not subclasses; a child that isn't a
                // DependencyObject, such as a plain string, recurses with null and yields null.
                if( child.GetType() == typeof(T) ) {
                    return (child as T);
                } else {
                    T childOfType = GetLChildOfType(child as DependencyObject);
                    if( childOfType != null )
                        return childOfType;
                }
            }
            return null;
        }

        public static T GetChildOfType(DependencyObject depObj) {
            if( depObj == null ) return null;

            for( int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++ ) {
                var child = VisualTreeHelper.GetChild(depObj,i);

                // Here 'as T' also accepts subclasses of T.
                var result = (child as T) ?? GetChildOfType(child);
                if( result != null ) return result;
            }
            return null;
        }
    }
}

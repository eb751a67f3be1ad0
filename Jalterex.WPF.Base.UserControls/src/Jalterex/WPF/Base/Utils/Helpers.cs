using System.Windows;
using System.Windows.Media;

namespace Jalterex.WPF.Base.Utils
{
    public static class Helpers
    {
        /// <summary>
        /// The first descendant of type T in the visual tree, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, index);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

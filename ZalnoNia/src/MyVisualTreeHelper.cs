using System.Windows;
using System.Windows.Media;

namespace ZalnoNia
{
    public static class MyVisualTreeHelper
    {
        /// <summary>The nearest ancestor of the given type, or null when there is none.</summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child is Visual || child is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(child)
                : LogicalTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}

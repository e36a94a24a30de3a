using System.Windows;
using System.Windows.Media;

namespace HomeMedia_Main.wpf
{
    public static class InputElementExtensions
    {
        /// <summary>
        /// The nearest element of type T above element in the visual tree (element itself
        /// included), or null.
        /// </summary>
        public static T GetVisualParent<T>(this IInputElement element) where T : DependencyObject
        {
            var current = element as DependencyObject;
            while (current != null)
            {
                var found = current as T;
                if (found != null)
                    return found;

                current = (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}

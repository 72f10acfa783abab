using System.Windows;
using System.Windows.Media;

namespace Workstation.View.Extensions
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first element of type T below this one, breadth first, or null.
        /// </summary>
        public static T GetDescendant<T>(this DependencyObject element) where T : DependencyObject
        {
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found) return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest element of type T above this one, or null.
        /// </summary>
        public static T GetAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }
    }
}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SuperDesktop.Helpers
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T in the visual tree, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in parent.FindVisualChildren<T>())
                return child;
            return null;
        }

        /// <summary>
        /// Every descendant of type T in the visual tree, depth first; a null parent yields none.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild) yield return typedChild;

                foreach (var descendant in child.FindVisualChildren<T>())
                    yield return descendant;
            }
        }
    }
}

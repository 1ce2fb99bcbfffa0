using System.Collections.Generic;
using System.Windows;

namespace LinqToVisualTree
{
    /// <summary>
    /// Visual-tree queries over VisualTreeAdapter.
    /// </summary>
    public static class TreeExtensions
    {
        /// <summary>
        /// Depth-first, in document order: each child, then its own descendants, keeping those of
        /// type T.
        /// </summary>
        public static IEnumerable<DependencyObject> Descendants<T>(this DependencyObject item)
        {
            ILinqTree<DependencyObject> adapter = new VisualTreeAdapter(item);
            foreach (var child in adapter.Children())
            {
                if (child is T)
                    yield return child;

                foreach (var descendant in child.Descendants<T>())
                    yield return descendant;
            }
        }
    }
}

/*
 * Minimal parent and children navigation contract for tree-shaped objects.
 */
using System.Collections.Generic;
using System.Windows;

namespace LinqToVisualTree
{
    public interface ILinqTree<T>
    {
        IEnumerable<T> Children();
        T Parent { get; }
    }
}

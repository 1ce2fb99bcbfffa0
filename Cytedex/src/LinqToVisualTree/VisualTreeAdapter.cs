/*
 * Adapts a DependencyObject to ILinqTree so the visual tree can be walked as a sequence. Both
 * children and parent are read from VisualTreeHelper on demand.
 */
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace LinqToVisualTree
{
    public class VisualTreeAdapter : ILinqTree<DependencyObject>
    {
        private DependencyObject _item;

        public VisualTreeAdapter(DependencyObject item)
        {
            _item = item;
        }

        #region ILinqTree<DependencyObject> Members

        /// <summary>
        /// Runs lazily as an iterator, so the child count is read when enumeration starts rather
        /// than when this is called, and each new enumeration queries the tree again.
        /// </summary>
        public IEnumerable<DependencyObject> Children()
        {
            int count = VisualTreeHelper.GetChildrenCount(_item);
            for (int i = 0; i < count; i++)
            {
                yield return VisualTreeHelper.GetChild(_item, i);
            }
            yield break;
        }

        public DependencyObject Parent
        {
            get { return VisualTreeHelper.GetParent(_item); }
        }

        #endregion
    }
}

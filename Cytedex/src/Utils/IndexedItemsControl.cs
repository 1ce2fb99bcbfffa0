/*
 * ItemsControl that stamps each generated item container with the item's position, through an
 * attached Index property that bindings or code can read with GetIndex.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cytedex.Utils
{
    public class IndexedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty IndexProperty = DependencyProperty.RegisterAttached(
            "Index", typeof(int), typeof(IndexedItemsControl), null);

        public static int GetIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(IndexProperty);
        }

        static void SetIndex(DependencyObject obj, int value)
        {
            obj.SetValue(IndexProperty, value);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // IndexOf returns the first match, so duplicate items all get the lowest index.
            // Containers that were never prepared keep the default int value 0.
            element.SetValue(IndexProperty, Items.IndexOf(item));
        }
    }
}

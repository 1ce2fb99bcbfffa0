// Stand-in for the Windows Phone 8 SDK: System.Windows.Controls items and buttons (ItemsControl, Selector, ListBox,
// ScrollViewer, ButtonBase, Button, CheckBox, Slider). Item templates are inert: no containers are generated, the
// items are the data. Clicks are raised by the host (RaiseClick); a click's IsChecked and a new slider Value go back
// through a two-way binding.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable _itemsSource;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        /// <summary>The items added here, or those of ItemsSource once it is set.</summary>
        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>Its changes, and those of an observable collection set here, reach OnItemsChanged.</summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                var old = _itemsSource as INotifyCollectionChanged;
                if (old != null)
                    old.CollectionChanged -= ItemsSourceChanged;
                _itemsSource = value;
                var observable = value as INotifyCollectionChanged;
                if (observable != null)
                    observable.CollectionChanged += ItemsSourceChanged;
                OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void ItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is never called in this stub; the phone calls it for each item's container.
        /// </summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
        }
    }

    public sealed class ItemCollection : IEnumerable
    {
        private readonly ItemsControl _owner;
        private readonly List<object> _own = new List<object>();

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        private IList<object> Current
        {
            get { return _owner.ItemsSource == null ? _own : _owner.ItemsSource.Cast<object>().ToList(); }
        }

        public int Count { get { return Current.Count; } }
        public object this[int index] { get { return Current[index]; } }

        public int IndexOf(object item)
        {
            return Current.IndexOf(item);
        }

        public void Add(object item)
        {
            // While ItemsSource is set, an added item is kept but Count, the indexer and
            // enumeration do not show it; the phone throws InvalidOperationException instead.
            _own.Add(item);
            FrameworkElement.Adopt(_owner, item, true);
        }

        public IEnumerator GetEnumerator()
        {
            return Current.GetEnumerator();
        }
    }

    public class ListBox : Selector
    {
        /// <summary>
        /// Does nothing in this stub; the phone scrolls the list until the item is in view.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        public void ScrollToVerticalOffset(double offset)
        {
            // Any offset is stored as given, negative or too large; the phone keeps it between 0
            // and ScrollableHeight.
            VerticalOffset = offset;
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class Slider : Control
    {
        private double _value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;

        public double Value
        {
            get { return _value; }
            set
            {
                // The value is not kept between Minimum and Maximum, and no ValueChanged is
                // raised, both unlike the phone's slider.
                _value = value;
                UpdateSource("Value", value);
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        private int _selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex)
                    return;
                object old = SelectedItem;
                _selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, SelectedItem == null ? new object[0] : new[] { SelectedItem }));
            }
        }

        /// <summary>
        /// SelectedItem is read-only here; on the phone it can also be set.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null; }
        }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>For the host: a click on this button, when it is enabled.</summary>
        public virtual void RaiseClick()
        {
            if (IsEnabled)
                Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        /// <summary>For the host: a click toggles the check, then raises Click.</summary>
        public override void RaiseClick()
        {
            if (IsEnabled)
            {
                IsChecked = IsChecked != true;
                UpdateSource("IsChecked", IsChecked);
            }
            base.RaiseClick();
        }
    }
}

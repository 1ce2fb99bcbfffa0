// Stand-in for the Windows Phone 8 SDK: System.Windows.UIElement and FrameworkElement: the element tree (Parent,
// children through VisualTreeHelper), the inherited DataContext and the bindings that read it (evaluated again when it
// changes or the element gets a parent), x:Name scopes (FindName), Loaded/Unloaded when the tree is shown, and the
// input events, raised by the host through the Raise* methods. No layout or rendering.
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public void UpdateLayout()
        {
        }

        /// <summary>For the host: a tap (or double tap) on this element, bubbling up the tree until handled.</summary>
        public void RaiseTap(bool doubleTap = false)
        {
            var args = new GestureEventArgs();
            for (DependencyObject e = this; e != null && !args.Handled; e = VisualTreeHelper.GetParent(e))
            {
                var element = e as UIElement;
                if (element != null)
                    (doubleTap ? element.DoubleTap : element.Tap)?.Invoke(element, args);
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        private bool _hasDataContext;
        private Dictionary<string, object> _names;
        private List<BindingExpression> _bindings;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }
        internal bool IsLoaded { get; private set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        /// <summary>Inherited from the parent unless set here; setting it evaluates the bindings below.</summary>
        public object DataContext
        {
            get { return _hasDataContext ? _dataContext : InheritedDataContext; }
            set
            {
                _dataContext = value;
                _hasDataContext = true;
                UpdateBindings();
            }
        }

        internal object InheritedDataContext
        {
            get
            {
                var parent = Parent as FrameworkElement;
                return parent != null ? parent.ChildDataContext : null;
            }
        }

        /// <summary>The DataContext that this element's children inherit.</summary>
        internal virtual object ChildDataContext
        {
            get { return DataContext; }
        }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            Bind(new BindingExpression(this, null, dp.PropertyType, v => SetValue(dp, v), binding));
        }

        /// <summary>Keeps the binding and evaluates it; one on DataContext comes first, as the others read it.</summary>
        internal void Bind(BindingExpression binding)
        {
            if (_bindings == null)
                _bindings = new List<BindingExpression>();
            _bindings.Insert(binding.Property == "DataContext" ? 0 : _bindings.Count, binding);
            binding.Update();
        }

        /// <summary>Evaluates the bindings of this element and of the elements below it, as their DataContext may have changed.</summary>
        internal void UpdateBindings()
        {
            if (_bindings != null)
                _bindings.ForEach(b => b.Update());
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
            {
                (VisualTreeHelper.GetChild(this, i) as FrameworkElement)?.UpdateBindings();
            }
        }

        /// <summary>Writes the property's new value back through its two-way bindings.</summary>
        internal void UpdateSource(string property, object value)
        {
            if (_bindings != null)
                _bindings.FindAll(b => b.Property == property).ForEach(b => b.UpdateSource(value));
        }

        /// <summary>Looks the name up in the name scope of the XAML that created this element (or that this element is the root of).</summary>
        public object FindName(string name)
        {
            for (DependencyObject e = this; e != null; e = VisualTreeHelper.GetParent(e))
            {
                var fe = e as FrameworkElement;
                if (fe != null && fe._names != null)
                {
                    object found;
                    return fe._names.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        /// <summary>For the host: the elements named in this root's XAML, in document order.</summary>
        public IEnumerable<KeyValuePair<string, object>> NamedElements()
        {
            return (IEnumerable<KeyValuePair<string, object>>)_names ?? new KeyValuePair<string, object>[0];
        }

        internal void RegisterName(string name, object element)
        {
            if (_names == null)
                _names = new Dictionary<string, object>();
            _names[name] = element;
        }

        /// <summary>Raises Loaded (or Unloaded) on this element and then on its children when the tree is shown (or left).</summary>
        internal void SetLoaded(bool loaded)
        {
            if (IsLoaded == loaded)
                return;
            IsLoaded = loaded;
            (loaded ? Loaded : Unloaded)?.Invoke(this, new RoutedEventArgs());
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
            {
                (VisualTreeHelper.GetChild(this, i) as FrameworkElement)?.SetLoaded(loaded);
            }
        }

        /// <summary>Makes this element a child of parent (the visual tree), loading it when the parent is loaded.</summary>
        internal static void Adopt(FrameworkElement parent, object child, bool add)
        {
            var fe = child as FrameworkElement;
            if (fe == null)
                return;
            fe.Parent = add ? parent : null;
            fe.UpdateBindings();
            fe.SetLoaded(add && parent.IsLoaded);
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>Inert: its setters are not applied.</summary>
    public class Style
    {
    }

    /// <summary>Inert: its content is kept as XAML and created only by LoadContent, as the phone does when it draws an item.</summary>
    public class DataTemplate : DependencyObject
    {
        public string Xaml { get; internal set; }
        internal Func<string, object> Loader { get; set; }

        public DependencyObject LoadContent()
        {
            return (DependencyObject)Loader(Xaml);
        }
    }
}

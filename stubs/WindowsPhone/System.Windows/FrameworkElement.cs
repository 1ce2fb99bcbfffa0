// Stand-in for the Windows Phone 8 SDK: System.Windows.UIElement and FrameworkElement: the element tree (Parent,
// children through VisualTreeHelper), x:Name scopes (FindName), Loaded/Unloaded when the tree is shown, and the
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

        /// <summary>Inherited from the parent unless set here; bindings are inert.</summary>
        public object DataContext
        {
            get
            {
                if (_hasDataContext)
                    return _dataContext;
                var parent = Parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            set
            {
                _dataContext = value;
                _hasDataContext = true;
            }
        }

        internal bool HasOwnDataContext
        {
            get { return _hasDataContext; }
        }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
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

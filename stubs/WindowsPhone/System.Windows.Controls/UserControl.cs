// Stand-in for the Windows Phone 8 SDK: System.Windows.Controls base controls (Control, ContentControl,
// UserControl, Panel and its kinds, Border, TextBlock, Image). Properties are plain values; nothing is drawn. A
// ContentControl creates its ContentTemplate's content for a Content that is not an element, with that Content as its
// DataContext, as the phone's content presenter does.
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        private bool _isEnabled = true;

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // This is only the control's own flag: unlike the phone, a disabled control here does
            // not disable the controls inside it.
            set
            {
                bool old = _isEnabled;
                _isEnabled = value;
                if (old != value)
                    IsEnabledChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(null, old, value));
            }
        }
        public Brush Background { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;
        private DataTemplate _contentTemplate;
        private FrameworkElement _presented;

        public DataTemplate ContentTemplate
        {
            get { return _contentTemplate; }
            set
            {
                _contentTemplate = value;
                Adopt(this, _presented, false);
                _presented = null;
                Present();
            }
        }

        public object Content
        {
            get { return _content; }
            set
            {
                object old = _content;
                Adopt(this, old, false);
                _content = value;
                Adopt(this, value, true);
                OnContentChanged(old, value);
                Present();
            }
        }

        internal override object ChildDataContext
        {
            get { return _presented != null ? _content : DataContext; }
        }

        /// <summary>Creates the template's content once; a new Content reaches it as its DataContext.</summary>
        private void Present()
        {
            if (_presented != null)
            {
                _presented.UpdateBindings();
            }
            else if (_contentTemplate != null && _content != null && !(_content is UIElement))
            {
                _presented = (FrameworkElement)_contentTemplate.LoadContent();
                Adopt(this, _presented, true);
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set
            {
                Adopt(this, _content, false);
                _content = value;
                Adopt(this, value, true);
            }
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.Adopt(_owner, item, true);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.Adopt(_owner, this[index], false);
            base.SetItem(index, item);
            FrameworkElement.Adopt(_owner, item, true);
        }

        protected override void RemoveItem(int index)
        {
            FrameworkElement.Adopt(_owner, this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
                FrameworkElement.Adopt(_owner, item, false);
            base.ClearItems();
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);

        public Collection<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();
        public Collection<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                Adopt(this, _child, false);
                _child = value;
                Adopt(this, value, true);
            }
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }

        /// <summary>
        /// Neither event is raised in this stub, since no image is loaded; the phone raises
        /// ImageOpened or ImageFailed once the Source has loaded or failed.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;
    }
}

// Stand-in for the Windows Phone 8 SDK: System.Windows.Data. Plain bindings work: a dotted path read from Source or
// from the element's DataContext, again when that context changes or an object on the path raises PropertyChanged,
// and TwoWay written back when the host changes the target (a click, a slide). No converters, ElementName or
// RelativeSource.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
        internal object Source { get; set; }
        internal bool TwoWay { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>One binding of one element's property (Property is null for a dependency property).</summary>
    internal class BindingExpression
    {
        private static readonly object Unset = new object();
        private readonly FrameworkElement _target;
        private readonly Type _type;
        private readonly Action<object> _set;
        private readonly Binding _binding;
        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
        private object _owner;
        private PropertyInfo _last;
        private object _value = Unset;

        internal BindingExpression(FrameworkElement target, string property, Type type, Action<object> set, Binding binding)
        {
            _target = target;
            Property = property;
            _type = type;
            _set = set;
            _binding = binding;
        }

        internal string Property { get; private set; }

        /// <summary>Reads the path and sets the target when the value is not the one set last; nothing while there is no source.</summary>
        internal void Update()
        {
            _watched.ForEach(w => w.PropertyChanged -= SourceChanged);
            _watched.Clear();
            object owner = null;
            PropertyInfo last = null;
            object value = _binding.Source ?? (Property == "DataContext" ? _target.InheritedDataContext : _target.DataContext);
            foreach (string part in (_binding.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var watched = value as INotifyPropertyChanged;
                if (watched != null)
                {
                    watched.PropertyChanged += SourceChanged;
                    _watched.Add(watched);
                }
                owner = value;
                last = value == null ? null : value.GetType().GetProperty(part);
                value = last == null ? null : last.GetValue(value);
            }
            _owner = last != null ? owner : null;
            _last = last;
            if (value == null && _owner == null)
                return;
            XamlLoader.Try(() =>
            {
                object converted = XamlLoader.Convert(value, _type);
                if (Equals(_value, converted))
                    return;
                _value = converted;
                _set(converted);
            });
        }

        /// <summary>For TwoWay: a new value of the target written to the path's last property.</summary>
        internal void UpdateSource(object value)
        {
            if (!_binding.TwoWay || _owner == null || Equals(value, _value))
                return;
            _value = value;
            XamlLoader.Try(() => _last.SetValue(_owner, XamlLoader.Convert(value, _last.PropertyType)));
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }
    }
}

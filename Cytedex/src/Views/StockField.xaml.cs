/*
 * Exposes three string dependency properties, Label, Value and ValueExtra, that the field's XAML
 * can bind to. The constructor sets LayoutRoot's DataContext to the control itself, so bindings
 * inside the template resolve against these properties while the control's own DataContext is
 * still inherited from its parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cytedex.Views
{
    public partial class StockField : UserControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(StockField), null);
        /// <summary>
        /// The field names differ from the registered names: the wrappers pair ValueRightProperty
        /// with Value and ValueMidProperty with ValueExtra.
        /// </summary>
        public static readonly DependencyProperty ValueRightProperty = DependencyProperty.Register("Value", typeof(string), typeof(StockField), null);
        public static readonly DependencyProperty ValueMidProperty = DependencyProperty.Register("ValueExtra", typeof(string), typeof(StockField), null);
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        public string Value
        {
            get { return (string)GetValue(ValueRightProperty); }
            set { SetValue(ValueRightProperty, value); }
        }
        public string ValueExtra
        {
            get { return (string)GetValue(ValueMidProperty); }
            set { SetValue(ValueMidProperty, value); }
        }

        public StockField()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LinqToVisualTree;

namespace Cytedex.Views
{
    public partial class ListButtonControl : UserControl
    {
        /// <summary> 
        /// Attached property wrapper for the <see cref="datacontext_PropertyChanged"/> event.
        /// </summary>
        public static DependencyProperty ListenAttachedProperty =
            DependencyProperty.Register("DataContext", typeof(Object), typeof(ListButtonControl),
            new PropertyMetadata(OnListenAttachedPropertyChanged));

        /// <summary> 
        /// Called when the <see cref="ListenAttachedProperty"/> value changes.
        /// </summary> 
        private static void OnListenAttachedPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as ListButtonControl).datacontext_PropertyChanged(obj, e);
        }

        /// <summary> 
        /// Called when the value of the "datacontext property" changes. 
        /// </summary> 
        /// <param name="d">Control where the property change occured.</param> 
        /// <param name="e">The dependency property change</param> 
        private void datacontext_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ListButtonControl()
        {
            InitializeComponent();
            // A binding with no path binds to the DataContext itself, so
            // OnListenAttachedPropertyChanged runs whenever the DataContext changes.
            SetBinding(ListenAttachedProperty, new System.Windows.Data.Binding());  

          
        }

      
    }
}

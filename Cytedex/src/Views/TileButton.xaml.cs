/*
 * Tile control that shows a caption and a background image, both driven by dependency properties.
 * Setting Text or Image, through the instance properties or the static SetText and SetImage
 * helpers, fires a static change callback. That callback forwards to the instance handler, which
 * pushes the new value into the ButtonText and BgImage elements. On load, a tile whose DataContext
 * is the Section with Id "blog" swaps its background for a bundled icon. Any later Image change
 * overwrites that icon again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using PressEngine;

namespace Cytedex.Views
{
    public partial class TileButton : System.Windows.Controls.UserControl
    {
        public delegate void SubsectionItemSelectedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Registered static so XAML bindings and the SetText and GetText helpers share one
        /// property, and each change reaches OnTextPropertyChanged.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TileButton), new PropertyMetadata(OnTextPropertyChanged));
        public static DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(string), typeof(TileButton), new PropertyMetadata(OnImagePropertyChanged));

        public TileButton()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return GetValue(TextProperty).ToString();
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public string Image
        {
            get
            {
                return GetValue(ImageProperty).ToString();
            }
            set
            {
                SetValue(ImageProperty, value);
            }
        }

        /// <summary>
        /// Static accessors that work on any UIElement, not only a TileButton instance.
        /// </summary>
        public static void SetText(UIElement element, string value)
        {
            element.SetValue(TextProperty, value);
        }
        public static string GetText(UIElement element)
        {
            return (string)element.GetValue(TextProperty);
        }
        private static void OnTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as TileButton).OnTextPropertyChanged(e);
        }
        private void OnTextPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ButtonText.Text = (e.NewValue as string);
        }

        public static void SetImage(UIElement element, string value)
        {
            element.SetValue(ImageProperty, value);
        }
        public static string GetImage(UIElement element)
        {
            return (string)element.GetValue(ImageProperty);
        }
        private static void OnImagePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as TileButton).OnImagePropertyChanged(e);
        }
        /// <summary>
        /// The value must be an absolute URI string, because the Uri constructor rejects relative
        /// paths, so local resource paths cannot come through Image.
        /// </summary>
        private void OnImagePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            BgImage.Source = new BitmapImage(new Uri(e.NewValue as string, UriKind.Absolute));
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs at load time and replaces whatever background Image has already set with the
        /// bundled blog icon.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The type test makes this skip any DataContext that is not a Section, including null.
            if (DataContext is Section && (DataContext as Section).Id == "blog")
            {
                BgImage.Source = new BitmapImage(new Uri("/Icons/blogit.png", UriKind.RelativeOrAbsolute));
            }
        }
    }
}

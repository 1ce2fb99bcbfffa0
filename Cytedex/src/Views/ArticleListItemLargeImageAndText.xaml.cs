/*
 * A list item view that shows an article with a large image and text, and asks
 * ArticleItemFormatter for a layout change whenever its data context changes. The formatter gets
 * the control through IRequestLayoutChange, and LayoutTallImage is a public layout method that
 * raises the image to a fixed height. A failed image load swaps in the application's placeholder
 * image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Cytedex.Utils;

namespace Cytedex.Views
{
    public partial class ArticleListItemLargeImageAndText : UserControl, IRequestLayoutChange
    {
        /// <summary>
        /// A property registered under the name "DataContext" on this control, used only for its
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty ListenDataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(ArticleListItemLargeImageAndText), new PropertyMetadata(DataContextChanged));

        private const int TALL_IMAGE_HEIGHT = 324;

        public bool ShowTime
        {
            get { return Timestamp.Visibility == Visibility.Visible; }
            set { Timestamp.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public static void DataContextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ArticleItemFormatter.RequestLayoutChange(obj as IRequestLayoutChange, e.NewValue, "ArticleImage");
        }

        public ArticleListItemLargeImageAndText()
        {
            InitializeComponent();
            // A Binding with no path binds to the inherited DataContext itself, so each new data
            // context reaches DataContextChanged with the new value.
            SetBinding(ListenDataContextProperty, new Binding());
        }

        private void ImageLoadFailed(object sender, ExceptionRoutedEventArgs e) {
            this.Image.Source = Application.Current.Resources["ImagePlaceholder"] as BitmapImage;
        }

        public void LayoutTallImage()
        {
            Image.Height = TALL_IMAGE_HEIGHT;
        }

        public void LayoutDescription(Action<TextBlock, TextBlock> layoutTextBlocks)
        {
        }
    }
}

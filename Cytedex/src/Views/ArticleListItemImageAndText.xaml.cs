using Cytedex.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Cytedex.Views
{
    public partial class ArticleListItemImageAndText : UserControl, IRequestLayoutChange
    {
        // The control is a container to allow fixed size images, which are tall and tiny.
        // NOTE: 15.12.2014 A new option for laying out the image and clipping the text removed, because
        // tall images were not shown correctly (mainly image width).
        public static readonly DependencyProperty ListenDataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(ArticleListItemImageAndText),
            new PropertyMetadata(new PropertyChangedCallback(DataContextChanged)));
              
        private static void DataContextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            // Runs whenever the bound item changes, so a recycled control is laid out again for
            // the new item's ListImage.
            ArticleItemFormatter.RequestLayoutChange(obj as IRequestLayoutChange, e.NewValue, "ListImage");
        }

        // Width otherwise 200, but I want text block to span whole space to the end of the screen.
        // Text will be clipped and not wrapped... MaxHeight of the DescriptionPart textBlocl is set dynamically from C# code.
        private const int TALL_IMAGE_HEIGHT = 123;
        private const int TALL_TOP_MAXHEIGHT = 121;
        /// <summary>
        /// The image height plus 20.
        /// </summary>
        private const int TALL_TOPROW_HEIGHT = TALL_IMAGE_HEIGHT + 20;

        public ArticleListItemImageAndText()
        {
            InitializeComponent();
            // An empty Binding ties this property to the inherited DataContext, so
            // DataContextChanged fires every time the item changes.
            SetBinding(ListenDataContextProperty, new Binding());
        }

        private void ImageLoadFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // On failure the shared placeholder replaces the image; a missing resource leaves
            // Source null.
            Image.Source = Application.Current.Resources["ImagePlaceholder"] as BitmapImage;
        }

        // Show tall image. 126 x 90 px image expanded 200px
        public void LayoutTallImage() {
            // Only the image height changes here; row and text height are left as laid out.
            this.Image.Height = TALL_IMAGE_HEIGHT;
        }

        // Called by formatter.
        public void LayoutDescription(Action<TextBlock, TextBlock> layoutTextBlocks) {
        }
    }
}

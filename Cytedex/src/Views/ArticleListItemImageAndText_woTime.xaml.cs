using Cytedex.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Cytedex.Views
{
    public partial class ArticleListItemImageAndText_woTime : UserControl, IRequestLayoutChange
    {
        // The control is a container to allow fixed size images, which are tall and tiny.
        // It's used in Home view when article is on top of the list and shows image and and starting text.
        // NOTE: 15.12.2014 A new option for laying out the image and clipping the text removed, ditto with above.

        public static readonly DependencyProperty ListenDataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(ArticleListItemImageAndText_woTime),
            new PropertyMetadata(new PropertyChangedCallback(DataContextChanged)));
        
        private static void DataContextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ArticleItemFormatter.RequestLayoutChange(obj as IRequestLayoutChange, e.NewValue, "ListImage");
        }

        // Width otherwise 200, but I want text block to span whole space to the end of the screen.
        // Text will be clipped and not wrapped... MaxHeight of the DescriptionPart textBlocl is set dynamically from C# code.
        private const int TALL_IMAGE_HEIGHT = 123;
        private const int TALL_TOP_MAXHEIGHT = 151;

        public ArticleListItemImageAndText_woTime()
        {
            InitializeComponent();
            // Binds to the inherited DataContext, so each new item triggers DataContextChanged and
            // the layout request.
            SetBinding(ListenDataContextProperty, new Binding());
        }

        private void ImageLoadFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Image.Source = Application.Current.Resources["ImagePlaceholder"] as BitmapImage;
        }

        // Show tall image. 126 x 90 px image expanded 200px
        public void LayoutTallImage() {
            // The top row and the first description block share the same limit of 151, so the
            // first text part ends at the same height for every tall item.
            this.Image.Height = TALL_IMAGE_HEIGHT;
            // Force even text end level.
            this.TopRowDefinition.Height = new GridLength(TALL_TOP_MAXHEIGHT);
            this.DescriptionPart1.MaxHeight = TALL_TOP_MAXHEIGHT;
        }

        // Called by formatter.
        public void LayoutDescription(Action<TextBlock, TextBlock> layoutTextBlocks) {
            // Passes both description blocks to the formatter, which decides how the text is
            // divided between them.
            layoutTextBlocks(this.DescriptionPart1, this.DescriptionPart2);
        }
    }
}

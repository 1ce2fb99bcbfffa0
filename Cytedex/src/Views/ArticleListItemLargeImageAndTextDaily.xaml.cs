/*
 * An article list item with a large image that falls back to the application's "ImagePlaceholder"
 * resource when its image fails to load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Cytedex.Views
{
    public partial class ArticleListItemLargeImageAndTextDaily : UserControl
    {
        public ArticleListItemLargeImageAndTextDaily()
        {
            InitializeComponent();
        }

        private void ImageLoadFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Image.Source = Application.Current.Resources["ImagePlaceholder"] as BitmapImage;
        }
    }
}

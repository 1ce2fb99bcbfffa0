/*
 * Title-only article list item; ShowTime shows the timestamp on true and collapses it on false, so
 * a hidden time takes no layout space.
 */
using System.Windows.Controls;

namespace Cytedex.Views
{
    public partial class ArticleListItemTitleOnly : UserControl
    {
        public bool ShowTime
        {
            get { return Timestamp.Visibility == System.Windows.Visibility.Visible; }
            set { Timestamp.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        public ArticleListItemTitleOnly()
        {
            InitializeComponent();
        }

    }
}

/*
 * Flash variant of the title-only article list item; ShowTime reports and sets the timestamp's
 * visibility, collapsing it rather than hiding it when false.
 */
using System.Windows.Controls;

namespace Cytedex.Views
{
    public partial class ArticleListItemTitleOnlyFlash : UserControl
    {
        public bool ShowTime
        {
            get { return Timestamp.Visibility == System.Windows.Visibility.Visible; }
            set { Timestamp.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        public ArticleListItemTitleOnlyFlash()
        {
            InitializeComponent();
        }

    }
}

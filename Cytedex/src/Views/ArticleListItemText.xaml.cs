/*
 * A text list item whose ShowTime property reflects and sets the Timestamp element's visibility:
 * true shows it, false collapses it, and reading it reports whether it is currently Visible.
 */
using System.Windows.Controls;
using Cytedex.Utils;
using PressEngine;
using System.Windows;

namespace Cytedex.Views
{
    public partial class ArticleListItemText : UserControl
    {
        public bool ShowTime
        {
            get { return Timestamp.Visibility == Visibility.Visible; }
            set { 
                if (value == true)
                    Timestamp.Visibility = Visibility.Visible;
                 else
                    Timestamp.Visibility = Visibility.Collapsed;
            }
        }

        public ArticleListItemText()
        {
            InitializeComponent();           
        }        
    }
}

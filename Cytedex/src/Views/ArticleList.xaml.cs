/*
 * A list control that turns taps on its item selectors into two events. An article that is not
 * flash raises ItemTapped with its Id in ArticleListItemTappedEventArgs, and a list-button item
 * raises ListButtonTapped with the original gesture args. As each item view loads, the list's
 * ShowTime flag is copied into it. The constructor sets ShowTime to true and both other flags to
 * false.
 */
using Cytedex.Utils;
using Cytedex.ViewModels;
using Microsoft.Phone.Controls;
using PressEngine;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cytedex.Views
{
    public partial class ArticleList : UserControl
    {       
        public delegate void ItemTappedEventHandler(object sender, EventArgs e);
        public event ItemTappedEventHandler ItemTapped;

        public delegate void ListButtonTappedEventHandler(object sender, EventArgs e);
        public event ListButtonTappedEventHandler ListButtonTapped;

        public bool ShowTime { get; set; }
        public bool ShowTitleOnly { get; set; }
        public bool ShowLargeItem { get; set; }
        
        public class ArticleListItemTappedEventArgs : EventArgs
        {
            public string SelectedId { get; set; }
        }
             
        public ArticleList()
        {
            InitializeComponent();

            ShowTime = true;
            ShowTitleOnly = false;
            ShowLargeItem = false;                     
        }

        private void ArticleListItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                // The sender must be an ItemTemplateSelector whose DataContext is a VisualItem.
                // Any failure is swallowed by the catch and the tap is ignored.
                ItemTemplateSelector template = (ItemTemplateSelector)sender;
                VisualItem item = (VisualItem)template.DataContext;

                // it's an article
                if (item.Article != null && !item.Article.Flash)
                {
                    var args = new ArticleListItemTappedEventArgs();
                    args.SelectedId = item.Article.Id;

                    // The handler's EventArgs type hides SelectedId, so subscribers must cast back
                    // to ArticleListItemTappedEventArgs.
                    ItemTapped(this, args);
                }
                else if (item.ListButton != null)
                {
                    ListButtonTapped(this, e);
                }
             
            }
            catch (Exception)
            {
            }   
        }
       
        private void ArticleListItemText_Loaded(object sender, RoutedEventArgs e)
        {
            var articleItem = sender as ArticleListItemText;

            if (articleItem != null)
            {
                // ShowTime is copied only when the item loads, so changing the list's ShowTime
                // later does not update items already loaded.
                articleItem.ShowTime = this.ShowTime;
            }
        }

        private void ArticleListItemTitleOnly_Loaded(object sender, RoutedEventArgs e)
        {
            var articleItem = sender as ArticleListItemTitleOnly;

            if (articleItem != null)
            {
                // The same one-time copy as for text items, applied to title-only items.
                articleItem.ShowTime = this.ShowTime;
            }
        }

        private void ArticleListItemTitleOnlyFlash_Loaded(object sender, RoutedEventArgs e)
        {
            var articleItem = sender as ArticleListItemTitleOnlyFlash;

            if (articleItem != null)
            {
                // The same one-time copy, applied to flash title-only items.
                articleItem.ShowTime = this.ShowTime;
            }
        }

        private void ArticleListItemLargeImageAndText_Loaded(object sender, RoutedEventArgs e)
        {
            var articleItem = sender as ArticleListItemLargeImageAndText;

            if (articleItem != null)
            {
                // The same one-time copy, applied to large image items.
                articleItem.ShowTime = this.ShowTime;
            }
        }        
    }
}

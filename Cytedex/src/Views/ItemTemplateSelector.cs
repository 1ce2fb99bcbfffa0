using PressEngine;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cytedex.Views
{
    /// <summary>
    /// A ContentControl that picks one of its assigned DataTemplates each time its content changes
    /// to a VisualItem. An article first checks the title-only flag, then whether it has a list
    /// image, then whether it leads ItemList for the large layout; otherwise it gets an
    /// image-and-text template. Items that are not articles are matched as Ad, NewsBox or
    /// ListButton, and anything else gets ImageAndTextTemplate. ShowTime switches between the timed
    /// templates and the Daily or _woTime variants.
    /// </summary>
    public class ItemTemplateSelector : ContentControl
    {
        public DataTemplate LargeImageAndTextTemplate { get; set; }
        public DataTemplate LargeImageAndTextDailyTemplate { get; set; }
        public DataTemplate ImageAndTextTemplate_woTime { get; set; }
        public DataTemplate ImageAndTextTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate TextTitleOnlyTemplate { get; set; }  
        public DataTemplate TextTitleOnlyFlashTemplate { get; set; } 
        public DataTemplate AdTemplate { get; set; }
        public DataTemplate NewsBoxTemplate { get; set; }
        public DataTemplate ListButtonTemplate { get; set; }
        public static DependencyProperty ShowTimeProperty =
            DependencyProperty.Register("ShowTime", typeof(bool), typeof(ItemTemplateSelector), new PropertyMetadata(false));
        /// <summary>
        /// The default is true, so the title-only layouts are used unless this is set to false.
        /// </summary>
        public static DependencyProperty ShowTitleOnlyProperty =
            DependencyProperty.Register("ShowTitleOnly", typeof(bool), typeof(ItemTemplateSelector), new PropertyMetadata(true));
        public static DependencyProperty ShowLargeItemProperty =
            DependencyProperty.Register("ShowLargeItem", typeof(bool), typeof(ItemTemplateSelector), new PropertyMetadata(false));
        /// <summary>
        /// A reference-type default in metadata is one instance shared by every selector that never
        /// sets ItemList.
        /// </summary>
        public static DependencyProperty ItemListProperty = 
            DependencyProperty.Register("ItemList", typeof(PressEngine.CustomObservableCollection<VisualItem>), typeof(ItemTemplateSelector), new PropertyMetadata(new PressEngine.CustomObservableCollection<VisualItem>()));
               
        public bool ShowTime 
        { 
            get { return (bool) GetValue(ShowTimeProperty); }
            set { SetValue(ShowTimeProperty, value); } 
        }

        public bool ShowTitleOnly
        {
            get { return (bool) GetValue(ShowTitleOnlyProperty); }
            set { SetValue(ShowTitleOnlyProperty, value); }
        }

        public bool ShowLargeItem
        {
            get { return (bool)GetValue(ShowLargeItemProperty); }
            set { SetValue(ShowLargeItemProperty, value); }
        }

        public CustomObservableCollection<VisualItem> ItemList 
        { 
            get { return (CustomObservableCollection<VisualItem>) GetValue(ItemListProperty); } 
            set { SetValue(ItemListProperty, value); } 
        }        

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // The flags and ItemList are read only here, so changing them later does not reselect
            // the template until the content changes again.
            ContentTemplate = SelectTemplate(newContent, this);
        } 

        private DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var visualItem = item as VisualItem;
            // The content must be a VisualItem; anything else gives null here.
            var article = visualItem.Article;

            if (article != null)
            {
                // Title-only takes priority for every article, and flash articles get their own
                // variant.
                if (ShowTitleOnly)
                {
                    return (article.Flash) ? this.TextTitleOnlyFlashTemplate : this.TextTitleOnlyTemplate;                    
                }
                else if (String.IsNullOrEmpty(article.ListImage.Url))
                {
                    return this.TextTemplate;
                }
                else if(ShowLargeItem)
                {
                    // The large layout goes to the first item, or to the second when the first is
                    // an ad. Example: with [Ad, A, B], A at index 1 is large and B at index 2 is
                    // not; with [A, B], only A is large.
                    int index = ItemList.IndexOf(visualItem);

                    if (index == 0)
                        return (ShowTime) ? this.LargeImageAndTextTemplate : this.LargeImageAndTextDailyTemplate;
                    else
                    {
                        VisualItem firstItem = ItemList[0];

                        if (firstItem.Ad != null && index == 1)
                            return (ShowTime) ? this.LargeImageAndTextTemplate : this.LargeImageAndTextDailyTemplate;
                    }
                }

                // Non-leading items, or any item when ShowLargeItem is false, get image and text;
                // with ShowTime false the _woTime template is used.
                return (ShowTime) ? this.ImageAndTextTemplate : this.ImageAndTextTemplate_woTime;
            }

            // Checked in order Ad, NewsBox, ListButton, and the first non-null one wins.
            if (visualItem.Ad != null)
                return this.AdTemplate;
            if (visualItem.NewsBox != null)
                return this.NewsBoxTemplate;
            if (visualItem.ListButton != null)
                return this.ListButtonTemplate;

            // The fallback for a VisualItem with no article, ad, news box or list button.
            return this.ImageAndTextTemplate;
        }
    }
}

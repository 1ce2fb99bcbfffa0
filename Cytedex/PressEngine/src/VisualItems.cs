using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace PressEngine
{
    /// <summary>
    /// An ObservableCollection that can take many items in one change: AddRange raises a single Add
    /// with all of them, even when there are none, so a watcher learns that a load gave nothing.
    /// </summary>
    public class CustomObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            var added = new List<T>(items);
            int start = Count;
            foreach (T item in added)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, start));
        }

        public void Replace(IEnumerable<T> items)
        {
            Clear();
            AddRange(items);
        }
    }

    /// <summary>
    /// One row of an article list: exactly one of the four members is set.
    /// </summary>
    public class VisualItem
    {
        public Article Article { get; set; }
        public AdItem Ad { get; set; }
        public NewsBox NewsBox { get; set; }
        /// <summary>
        /// The text of the button at the bottom of the list.
        /// </summary>
        public string ListButton { get; set; }
    }

    /// <summary>
    /// A web page shown as a box inside an article list.
    /// </summary>
    public class NewsBox
    {
        public string Source { get; set; }
    }

    /// <summary>
    /// The rows a list shows for a section: its first MaxArticleItems articles, the feed's news
    /// boxes and ads at their positions, and the list button last. Rebuilt whenever the section's
    /// articles change.
    /// </summary>
    public class VisualItemContainer
    {
        private int _maxArticleItems;
        private string _listButtonText;
        private bool _displayed = true;

        public Section Section { get; private set; }
        public CustomObservableCollection<VisualItem> Items { get; private set; }

        public VisualItemContainer(Section section, int maxArticleItems = int.MaxValue)
        {
            Section = section;
            Items = new CustomObservableCollection<VisualItem>();
            _maxArticleItems = maxArticleItems;
            section.Articles.CollectionChanged += (s, e) => Rebuild();
            Rebuild();
        }

        public int MaxArticleItems
        {
            get { return _maxArticleItems; }
            set
            {
                _maxArticleItems = value;
                Rebuild();
            }
        }

        /// <summary>
        /// The id of the last article shown, after which the next page is asked for; null while
        /// nothing is shown.
        /// </summary>
        public string LastArticleId
        {
            get
            {
                VisualItem last = Items.LastOrDefault(i => i.Article != null);
                return last == null ? null : last.Article.Id;
            }
        }

        public void ListButtonToBottom(string text)
        {
            _listButtonText = text;
            Rebuild();
        }

        /// <summary>
        /// A container that is not on display drops its rows and builds them again when shown.
        /// </summary>
        public void SelectedForDisplay(bool selected)
        {
            _displayed = selected;
            Rebuild();
        }

        public VisualItem MapToVisualItem(Article article)
        {
            return article == null ? null : Items.FirstOrDefault(i => i.Article != null && i.Article.Id == article.Id);
        }

        private void Rebuild()
        {
            var items = new List<VisualItem>();
            if (_displayed)
            {
                items.AddRange(Section.Articles.Take(_maxArticleItems).Select(a => new VisualItem { Article = a }));
                foreach (FeedExtra extra in Section.Extras.OrderBy(x => x.Position))
                {
                    if (extra.Position <= items.Count)
                    {
                        items.Insert(extra.Position, extra.AdZone != null
                            ? new VisualItem { Ad = new AdItem(extra.AdZone) }
                            : new VisualItem { NewsBox = new NewsBox { Source = extra.NewsBox } });
                    }
                }
                if (_listButtonText != null && Section.Articles.Count > 0)
                {
                    items.Add(new VisualItem { ListButton = _listButtonText });
                }
            }
            Items.Replace(items);
        }
    }
}

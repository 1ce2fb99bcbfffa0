/*
 * Shows a finance summary built from a FinanceData value: a grid of square tiles for the main
 * items and another for foreign indices, a chart image, three striped lists for gainers, losers
 * and most active, and up to three ad slots. Assigning FinanceData hooks CollectionChanged on its
 * five collections and rebuilds every section. After that, each collection change rebuilds only
 * its own section. The contents panel and the empty text are switched from the collection counts
 * and from the loading overlay flag set through HandleOverlayVisible. Square tiles can be routed
 * to click handlers registered by item id; otherwise they open the stock page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Microsoft.Phone.Controls;
using PressEngine;

namespace Cytedex.Views
{
    public partial class FinanceList : UserControl
    {
        /// <summary>
        /// Changes go through OnFinanceDataPropertyChanged, so setting this property, from code or
        /// a binding, is what moves the collection subscriptions from the old data to the new data.
        /// </summary>
        public static readonly DependencyProperty FinanceDataProperty = DependencyProperty.Register(
          "FinanceData",
          typeof(FinanceData),
          typeof(FinanceList),
          new PropertyMetadata(OnFinanceDataPropertyChanged)
        );

        /// <summary>
        /// Set only by HandleOverlayVisible; while it is true, the empty text stays hidden even
        /// when there is no data.
        /// </summary>
        private bool _loadingOverlayVisible;
        /// <summary>
        /// Keyed by FinanceItem.Id. It is read when square tiles are created, to decide whether
        /// they are enabled, and again on each tap.
        /// </summary>
        private Dictionary<string, FinanceListClickHandler> _externalClickHandlers = new Dictionary<string, FinanceListClickHandler>();

        public FinanceList()
        {
            InitializeComponent();
            // The ad slots are filled once here, before the view is loaded; later refreshes come
            // from the AdsChanged subscription.
            setupAdContent();
            // The ads follow the ad model only while this view is shown (see FinanceList_Loaded),
            // so the model does not keep a discarded view alive.
            Unloaded += (s, e) => App.PressEngine.GetAdModel().AdsChanged -= setupAdContent;
        }

        /// <summary>
        /// Maps ad zones 0, 1 and 2 to ad1, ad2 and ad3. A slot gets a new AdItem and reloads its
        /// HTML only when it has no AdItem yet or its zone id differs, so a repeated AdsChanged
        /// with the same zones leaves the slots untouched. A zone key missing from the dictionary
        /// leaves that slot as it was.
        /// </summary>
        private void setupAdContent()
        {
            var newZones = App.PressEngine.GetAdModel().GetAdDictionary(AdModel.Target.Finance);
            if(newZones.ContainsKey(0))
            {
                var oldItem = ad1.DataContext as AdItem;
                if(oldItem == null || !oldItem.ZoneId.Equals(newZones[0]))
                {
                    ad1.DataContext = new AdItem(newZones[0]);
                    ad1.UpdateHtml();
                }
            }
            if(newZones.ContainsKey(1))
            {
                var oldItem = ad2.DataContext as AdItem;
                if(oldItem == null || !oldItem.ZoneId.Equals(newZones[1]))
                {
                    ad2.DataContext = new AdItem(newZones[1]);
                    ad2.UpdateHtml();
                }
            }
            if(newZones.ContainsKey(2))
            {
                var oldItem = ad3.DataContext as AdItem;
                if(oldItem == null || !oldItem.ZoneId.Equals(newZones[2]))
                {
                    ad3.DataContext = new AdItem(newZones[2]);
                    ad3.UpdateHtml();
                }
            }
        }

        /// <summary>
        /// All five collections report to the same CollectionChanged handler, which tells them
        /// apart by reference. Null data, as when the property is cleared, hooks nothing.
        /// </summary>
        private void setupNotifyHandlers(FinanceData financeData)
        {
            if (financeData == null) return;
            financeData.FinanceItems.CollectionChanged += CollectionChanged;
            financeData.Gainers.CollectionChanged += CollectionChanged;
            financeData.Losers.CollectionChanged += CollectionChanged;
            financeData.MostActive.CollectionChanged += CollectionChanged;
            financeData.ForeignIndices.CollectionChanged += CollectionChanged;
        }

        /// <summary>
        /// Must mirror setupNotifyHandlers exactly, or collections from data no longer shown would
        /// keep rebuilding this view.
        /// </summary>
        private void cleanupNotifyHandlers(FinanceData financeData)
        {
            if (financeData == null) return;
            financeData.FinanceItems.CollectionChanged -= CollectionChanged;
            financeData.Gainers.CollectionChanged -= CollectionChanged;
            financeData.Losers.CollectionChanged -= CollectionChanged;
            financeData.MostActive.CollectionChanged -= CollectionChanged;
            financeData.ForeignIndices.CollectionChanged -= CollectionChanged;
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as FinanceData.FinanceCollection;
            // Changes from any other sender type, or changes arriving while FinanceData is null,
            // are ignored.
            if (FinanceData == null || collection == null) return;
            recreateCollectionView(collection);
            updateTextVisibility();
        }

        /// <summary>
        /// Compares by reference against the current FinanceData, so a collection from earlier data
        /// matches no branch and nothing is rebuilt. The main items also drive the chart image, so
        /// the image is refreshed with them.
        /// </summary>
        private void recreateCollectionView(FinanceData.FinanceCollection collection)
        {
            if (collection == FinanceData.FinanceItems)
            {
                setGrid();
                setPicture();
            }
            else if (collection == FinanceData.Gainers) setRisers();
            else if (collection == FinanceData.Losers) setLosers();
            else if (collection == FinanceData.MostActive) setMostActive();
            else if (collection == FinanceData.ForeignIndices) setForeignIndicesGrid();
        }

        /// <summary>
        /// Resubscribes each time the view is loaded, paired with the removal in the Unloaded
        /// handler. It also refreshes the ads in case they changed while the view was away.
        /// </summary>
        private void FinanceList_Loaded(object sender, RoutedEventArgs e)
        {
            App.PressEngine.GetAdModel().AdsChanged += setupAdContent;
            setupAdContent();
        }

        public FinanceData FinanceData
        {
            get { return (FinanceData) GetValue(FinanceDataProperty); }
            set { SetValue(FinanceDataProperty, value); }
        }

        /// <summary>
        /// Old handlers are removed before new ones are added, and the whole view is then rebuilt,
        /// so after a swap no section still shows the previous data.
        /// </summary>
        private static void OnFinanceDataPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var financeList = ((FinanceList) d);
            var oldData = e.OldValue as FinanceData;
            var newData = e.NewValue as FinanceData;
            financeList.cleanupNotifyHandlers(oldData);
            financeList.setupNotifyHandlers(newData);
            financeList.resetValues();
        }

        /// <summary>
        /// True when there is no data or all five collections are empty; a single item in any
        /// collection makes it false.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return FinanceData == null ||
                    (FinanceData.FinanceItems.Count == 0 &&
                    FinanceData.Gainers.Count == 0 &&
                    FinanceData.Losers.Count == 0 &&
                    FinanceData.MostActive.Count == 0 &&
                    FinanceData.ForeignIndices.Count == 0);
            }
        }

        /// <summary>
        /// Stricter than !IsEmpty: every one of the five collections needs at least one item. With
        /// gainers loaded but losers still empty, for example, both IsEmpty and IsFullyLoaded are
        /// false.
        /// </summary>
        public bool IsFullyLoaded
        {
            get
            {
                return FinanceData != null &&
                    (FinanceData.FinanceItems.Count > 0 &&
                    FinanceData.Gainers.Count > 0 &&
                    FinanceData.Losers.Count > 0 &&
                    FinanceData.MostActive.Count > 0 &&
                    FinanceData.ForeignIndices.Count > 0);
            }
        }

        /// <summary>
        /// With null data, the sections keep whatever they last showed and only the visibility is
        /// updated; IsEmpty then hides the contents.
        /// </summary>
        private void resetValues()
        {
            if (FinanceData != null)
            {
                setGrid();
                setPicture();
                setRisers();
                setLosers();
                setMostActive();
                setForeignIndicesGrid();
            }
            updateTextVisibility();
        }

        private void updateTextVisibility()
        {
            var isEmpty = IsEmpty;
            contents.Visibility = isEmpty ? Visibility.Collapsed : Visibility.Visible;
            // Example: with no data and the overlay showing, both the contents and the empty text
            // are hidden, leaving only the overlay.
            emptyTextBlock.Visibility = isEmpty && !_loadingOverlayVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void setGrid()
        {
            var items = FinanceData.FinanceItems;
            fillGrid(FinanceGrid, items);
            // The last-updated label gets the collection itself as its DataContext, so its binding
            // reads from the FinanceCollection.
            financeGridLastUpdated.DataContext = items;
        }

        private void setForeignIndicesGrid()
        {
            var items = FinanceData.ForeignIndices;
            fillGrid(FinanceForeignGrid, items);
            foreignIndicesLastUpdated.DataContext = items;
        }

        /// <summary>
        /// Lays out tiles two per row on even grid indices, stepping rows and columns by 2. Three
        /// items land at (row 0, col 0), (0, 2) and (2, 0): after the second item the column
        /// becomes 4, which is over 2, so the row advances by 2 and the column resets to 0.
        /// </summary>
        private void fillGrid(Grid grid, FinanceData.FinanceCollection items)
        {
            var rowNumber = 0;
            var columnNumber = 0;

            // Only FinanceSquareItem children are removed, so any other children declared in the
            // grid stay. ToList copies them first because the loop removes from the collection it
            // reads.
            grid.Children
                .OfType<FinanceSquareItem>().ToList()
                .ForEach(item => grid.Children.Remove(item));


            foreach (FinanceItem item in items)
            {
                var squareItem = createSquareItem(rowNumber, columnNumber, item);
                grid.Children.Add(squareItem);
                columnNumber += 2;
                if (columnNumber > 2)
                {
                    rowNumber += 2;
                    columnNumber = 0;
                }

            }
        }

        private void setPicture()
        {
            // An empty URL leaves the previous chart image in place rather than clearing it.
            if (FinanceData.imageUrl != "")
            {
                FinanceChartImage.Source = new BitmapImage(new Uri(FinanceData.imageUrl));
            }
        }

        private void setRisers()
        {
            addItemsToPanel(FinanceGainersPanel, FinanceData.Gainers);
            gainersLastUpdated.DataContext = FinanceData.Gainers;
        }

        private void setLosers()
        {
            addItemsToPanel(FinanceLosersPanel, FinanceData.Losers);
            losersLastUpdated.DataContext = FinanceData.Losers;
        }

        private void setMostActive()
        {
            addItemsToPanel(FinanceMostActivePanel, FinanceData.MostActive);
            mostActiveLastUpdated.DataContext = FinanceData.MostActive;
        }

        /// <summary>
        /// Clears and refills the panel. Every second row (index 1, 3, and so on) gets the
        /// backgroundColorRgb resource as its background, which gives striped rows; the others keep
        /// the default.
        /// </summary>
        private void addItemsToPanel(StackPanel panel, ObservableCollection<FinanceItem> items)
        {
            panel.Children.Clear();
            var toggle = false;
            foreach (FinanceItem item in items)
            {
                var wideItem = createWideItem(item);
                if (toggle)
                {
                    wideItem.WrapperButton.Background = new SolidColorBrush((Color)Application.Current.Resources["backgroundColorRgb"]);
                }
                toggle = !toggle;
                panel.Children.Add(wideItem);

            }
        }

        /// <summary>
        /// A tile is enabled, and gets a tap handler, only if at creation an external handler is
        /// registered for its Id or it has a StockId. Registering a handler later does not enable
        /// tiles already built; they change only on the next grid rebuild.
        /// </summary>
        private FinanceSquareItem createSquareItem(int rowNumber, int columnNumber, FinanceItem item)
        {
            var squareItem = createSquareItem(rowNumber, columnNumber, item.Title, item.MainValue, item.Subtitle, item.Time);
            
            squareItem.IsEnabled = _externalClickHandlers.ContainsKey(item.Id) || !string.IsNullOrEmpty(item.StockId);
            if (squareItem.IsEnabled)
            {
                squareItem.Tap += (s, e) => handleSquareItemTap(item);
            }            
            return squareItem;
        }

        /// <summary>
        /// An external handler takes priority over navigation and receives both Id and StockId. The
        /// handler is looked up at tap time, so if it was unregistered after the tile was built,
        /// the tap falls back to the stock page.
        /// </summary>
        private void handleSquareItemTap(FinanceItem item)
        {
            if (_externalClickHandlers.ContainsKey(item.Id))
            {
                _externalClickHandlers[item.Id].Invoke(item.Id, item.StockId);
            }
            else
            {
                openStockPage(item.StockId);
            }
        }

        private FinanceWideItem createWideItem(FinanceItem item)
        {
            var wideItem = createWideItem(item.Title, item.MainValue, item.CurrentValue, item.Subtitle, item.Time);          
            // Wide rows pass item.Id to the stock page, while square tiles pass item.StockId.
            wideItem.Tap += (s, e) => openStockPage(item.Id);
            return wideItem;
        }

        /// <summary>
        /// The id is appended to the StockPage query string exactly as given.
        /// </summary>
        private void openStockPage(string id)
        {
            ((PhoneApplicationFrame)Application.Current.RootVisual).Navigate(new Uri("/Views/StockPage.xaml?id=" + id, UriKind.Relative));
        }

        /// <summary>
        /// Places the tile in the grid through the attached Row and Column properties. The tile
        /// starts disabled, as FinanceSquareItem sets it, until its caller sets IsEnabled.
        /// </summary>
        private FinanceSquareItem createSquareItem(int rowNumber, int columnNumber, string title = "", string mainvalue = "", string subtitle = "", string time = "")
        {
            var item = new FinanceSquareItem()
            {
                Title = title,
                MainValue = mainvalue,
                MainValueSubtitle = subtitle,
                Time = time,
                Margin = new Thickness(0, 0, 0, 0)
            };

            item.SetValue(Grid.RowProperty, rowNumber);
            item.SetValue(Grid.ColumnProperty, columnNumber);

            return item;
        }

        /// <summary>
        /// Rows are fixed at a height of 80. The MainValueSubtitle setter adds its own unit suffix
        /// to the subtitle.
        /// </summary>
        private FinanceWideItem createWideItem(string title, string mainValue = "", string currentValue = "", string subtitle = "", string time = "") {
            return new FinanceWideItem
            {
                Title = title,
                MainValue = mainValue,
                MainValueSubtitle = subtitle,
                CurrentValue = currentValue,
                Time = time,
                Height = 80,
                Margin = new Thickness(0, 0, 0, 0)
            };
        }

        /// <summary>
        /// Called from outside the view to say whether a loading overlay covers it.
        /// </summary>
        internal void HandleOverlayVisible(bool visible) {
            _loadingOverlayVisible = visible;
            updateTextVisibility();
        }

        /// <summary>
        /// The first handler registered for an id wins; later registrations for the same id are
        /// ignored until that id is unregistered.
        /// </summary>
        public void RegisterExternalClickHandler(string itemId, FinanceListClickHandler handler) {
            if (!_externalClickHandlers.ContainsKey(itemId)) {
                _externalClickHandlers.Add(itemId, handler);
            }
        }

        public void UnregisterExternalClickHandler(string itemId) {
            // Removing an id that was never registered does nothing.
            _externalClickHandlers.Remove(itemId);
        }
    }
}

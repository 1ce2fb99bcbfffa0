using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;

namespace PressEngine
{
    public class FinanceItem
    {
        public string Id { get; set; }
        /// <summary>
        /// The stock page's id for this item; null when the item has no stock page.
        /// </summary>
        public string StockId { get; set; }
        public string Title { get; set; }
        public string MainValue { get; set; }
        public string CurrentValue { get; set; }
        public string Subtitle { get; set; }
        public string Time { get; set; }
    }

    /// <summary>
    /// The market page's data, one collection per finance feed; imageUrl is the index chart of
    /// the "finance" feed.
    /// </summary>
    public class FinanceData
    {
        public class FinanceCollection : CustomObservableCollection<FinanceItem>
        {
        }

        public FinanceCollection FinanceItems { get; private set; }
        public FinanceCollection Gainers { get; private set; }
        public FinanceCollection Losers { get; private set; }
        public FinanceCollection MostActive { get; private set; }
        public FinanceCollection ForeignIndices { get; private set; }
        public string imageUrl { get; private set; }

        public FinanceData()
        {
            FinanceItems = new FinanceCollection();
            Gainers = new FinanceCollection();
            Losers = new FinanceCollection();
            MostActive = new FinanceCollection();
            ForeignIndices = new FinanceCollection();
            imageUrl = "";
        }

        internal void Apply(string feedId, FinanceFeed feed)
        {
            switch (feedId)
            {
                case "finance":
                    // Set first, because a change of FinanceItems redraws the chart too.
                    imageUrl = feed.ImageUrl ?? "";
                    FinanceItems.Replace(feed.Items);
                    break;
                case "gainers":
                    Gainers.Replace(feed.Items);
                    break;
                case "losers":
                    Losers.Replace(feed.Items);
                    break;
                case "popular":
                    MostActive.Replace(feed.Items);
                    break;
                case "foreignindices":
                    ForeignIndices.Replace(feed.Items);
                    break;
            }
        }
    }

    internal class FinanceFeed
    {
        public string ImageUrl { get; set; }
        public List<FinanceItem> Items { get; set; }
    }

    /// <summary>
    /// The stock list tabs: the OMX Helsinki list and the session's own list. A load replaces a
    /// list and raises PropertyChanged with its name.
    /// </summary>
    public class StockListData : INotifyPropertyChanged
    {
        public class StockListItem
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        public class StockList : ObservableCollection<StockListItem>
        {
            public string Name { get; set; }

            public StockList(string name, IEnumerable<StockListItem> items) : base(items)
            {
                Name = name;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public StockList OMXHelsinki { get; private set; }
        public StockList OwnList { get; private set; }

        public StockListData()
        {
            OMXHelsinki = new StockList("OMX Helsinki", new StockListItem[0]);
            OwnList = new StockList("Oma lista", new StockListItem[0]);
        }

        internal void Apply(string feedId, StockListFeed feed)
        {
            string property = feedId == "ownlist" ? "OwnList" : "OMXHelsinki";
            if (property == "OwnList")
            {
                OwnList = new StockList(feed.Name ?? OwnList.Name, feed.Items);
            }
            else
            {
                OMXHelsinki = new StockList(feed.Name ?? OMXHelsinki.Name, feed.Items);
            }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    internal class StockListFeed
    {
        public string Name { get; set; }
        public List<StockListData.StockListItem> Items { get; set; }
    }

    /// <summary>
    /// One stock as the stock page shows it.
    /// </summary>
    public class Stock
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ChangePercentage { get; set; }
        public string TurnoverUnits { get; set; }
        public string TurnoverMillions { get; set; }
        public string GraphUrl { get; set; }
        [JsonProperty]
        internal int RealTimeLevels { get; set; }

        /// <summary>
        /// Fetches the stock and calls back on the UI thread with it, or with null when it could
        /// not be had. The session's real-time level follows the answer.
        /// </summary>
        public static void Fetch(string id, Action<Stock> callback)
        {
            EngineHttp.GetJson<Stock>("stock?id=" + Uri.EscapeDataString(id)).ContinueWith(t =>
            {
                Stock stock = null;
                if (!t.IsFaulted && !t.Result.HasError)
                {
                    stock = t.Result.GetObject();
                    SessionManager.Instance.RealTimeStockLevels = stock.RealTimeLevels;
                }
                EngineHttp.OnUiThread(() => callback(stock));
            });
        }
    }
}

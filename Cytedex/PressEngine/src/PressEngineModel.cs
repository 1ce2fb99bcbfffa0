/*
 * Runs a single queue of feed loads, guarded by one lock, against the backend. Each queued Feed
 * carries delegates to fetch its answer, apply it to the model and rebuild it from cached bytes.
 * Advance takes the head of the queue only when no fetch is in flight, and Complete handles the
 * answer on the UI thread: it applies it, caches it, records the error and any retry, raises
 * events and calls Advance again. Sections are kept by id and filled as their feeds complete. Push
 * notifications whose article is not yet held wait until their section's feed completes, and
 * opened paper ids are kept in the application settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using SydeVex.Networking;

namespace PressEngine
{
    /// <summary>
    /// The app's engine. Feeds load one at a time from a single queue; the first LoadFeed also
    /// queues every feed the main page shows, and PrioritizeLoadQueue moves the feed on screen to
    /// the front. Answers are applied and all events are raised on the UI thread.
    /// </summary>
    public class PressEngineModel
    {
        private const string MainFeedId = "paauutiset";
        private const string LatestFeedId = "uusimmat";
        private const string PaperFeedId = "paivanlehti";
        private const string FrontImageFeedId = "paivanlehti_etusivukuva";
        private const string CacheDirectory = "PressEngine";
        private const string PapersKey = "PressEngine.Papers";
        private const int LatestMainPageCount = 10;
        private const int LatestPageCount = 10;
        /// <summary>
        /// The error of a load that got no answer, or an answer that could not be read.
        /// </summary>
        private const int NoAnswer = -1;
        /// <summary>
        /// An answer with this status clears the queue and raises UpdateRequiredEvent instead of
        /// the loading error.
        /// </summary>
        private const int UpgradeRequiredStatus = 426;
        /// <summary>
        /// This status is not shown as a loading error; FeedLoadCompletedEvent still carries it,
        /// with the answer's page in ErrorData.
        /// </summary>
        private const int PaymentRequiredStatus = 402;

        /// <summary>
        /// "finance" is both a group name and one of its own feeds, so Expand("finance") gives all
        /// five ids, "finance" among them.
        /// </summary>
        private static readonly string[] FinanceFeedIds = { "finance", "gainers", "losers", "popular", "foreignindices" };
        private static readonly string[] StockListFeedIds = { "stocklist", "ownlist" };
        /// <summary>
        /// Through Expand these eight names become thirteen feeds, all queued unforced, so a feed
        /// the first caller asked for is not queued twice.
        /// </summary>
        private static readonly string[] StartupFeedIds = { MainFeedId, "sections", "ads", LatestFeedId, "finance", "stocklist", FrontImageFeedId, "luetuimmat" };

        /// <summary>
        /// Guards _queue, _loaded, _failed, _current and _started; _wasLoading and _errorShown are
        /// only touched from the UI thread.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<Feed> _queue = new List<Feed>();
        private readonly HashSet<string> _loaded = new HashSet<string>();
        private readonly List<Feed> _failed = new List<Feed>();
        /// <summary>
        /// The feed whose fetch is in flight, or null; set in Advance and cleared in Complete, so
        /// at most one fetch runs at a time.
        /// </summary>
        private Feed _current;
        private bool _started;
        private bool _wasLoading;
        /// <summary>
        /// Set when the loading error has been raised, and cleared when loading stops.
        /// </summary>
        private bool _errorShown;

        private readonly Dictionary<string, Section> _sections = new Dictionary<string, Section>();
        private readonly ObservableCollection<Section> _categories = new ObservableCollection<Section>();
        private readonly ObservableCollection<VisualItemContainer> _categoryVisuals = new ObservableCollection<VisualItemContainer>();
        private readonly Section _tagSection = new Section("");
        private readonly List<Section> _paperSections = new List<Section>();
        private readonly List<PendingNotification> _pendingNotifications = new List<PendingNotification>();
        private readonly VisualItemContainer _mainVisual;
        private readonly VisualItemContainer _latestMainPageVisual;
        private readonly VisualItemContainer _latestAllVisual;
        private readonly VisualItemContainer _tagVisual;
        private readonly Settings _settings = new Settings();
        private readonly AdModel _adModel = new AdModel();
        /// <summary>
        /// Null until setCurrentPaper runs; CreateFeed then falls back to today's paper.
        /// </summary>
        private string _currentPaperId;

        public event Action IsLoadingChanged;
        public event FeedLoadCompleted FeedLoadCompletedEvent;
        public event ShowFeedLoadingError ShowFeedLoadingErrorEvent;
        public event UpdateRequired UpdateRequiredEvent;
        public event PushNotificationArticleFound pushNotificationArticleFoundEvent;

        public FinanceData FinanceData { get; private set; }
        public StockListData StockListData { get; private set; }
        public ObservableCollection<VisualItemContainer> CurrentPaperSectionsVisual { get; private set; }
        public string DailyPaperFrontImage { get; private set; }

        public PressEngineModel()
        {
            FinanceData = new FinanceData();
            StockListData = new StockListData();
            CurrentPaperSectionsVisual = new ObservableCollection<VisualItemContainer>();
            // GetOrCreateSection registers these sections in _sections, so GetSection and
            // notificationReceived find them.
            _mainVisual = new VisualItemContainer(GetOrCreateSection(MainFeedId));
            _latestMainPageVisual = new VisualItemContainer(GetOrCreateSection(LatestFeedId), LatestMainPageCount);
            // LatestSection reads _latestMainPageVisual, so this line has to follow the one above.
            _latestAllVisual = new VisualItemContainer(LatestSection(), LatestPageCount);
            _tagVisual = new VisualItemContainer(_tagSection);
            // The own list is the session's, so it follows a login or logout.
            SessionManager.Instance.PropertyChanged += (s, e) =>
            {
                // Before the first LoadFeed nothing is loaded for a login, since the startup feeds
                // include "ownlist" anyway.
                if (e.PropertyName == "LoggedIn" && _started)
                {
                    // Forced, so a login during an ownlist fetch queues another load for the new
                    // session.
                    LoadFeed("ownlist", true);
                }
            };
        }

        #region Loading

        /// <summary>
        /// Queues the feed ("finance" and "stocklist" stand for all their feeds), a loaded one
        /// too; one that is waiting or loading already is queued again only when forced.
        /// </summary>
        public void LoadFeed(string id, bool force)
        {
            lock (_lock)
            {
                foreach (string feedId in Expand(id))
                {
                    Enqueue(feedId, force);
                }
                // The asked-for feeds are queued before the startup feeds, so they load first
                // unless they were already waiting.
                if (!_started)
                {
                    _started = true;
                    foreach (string feedId in StartupFeedIds.SelectMany(Expand))
                    {
                        Enqueue(feedId, false);
                    }
                }
            }
            // Called after the lock is released; it starts a fetch only when none is in flight.
            Advance();
        }

        public void PrioritizeLoadQueue(string id)
        {
            lock (_lock)
            {
                string[] ids = Expand(id);
                // Keeps the feeds' queue order: with [a, finance, b, gainers] and id "finance" the
                // queue becomes [finance, gainers, a, b]. A feed in flight or not queued is not
                // touched.
                List<Feed> moved = _queue.Where(f => ids.Contains(f.Id)).ToList();
                _queue.RemoveAll(moved.Contains);
                _queue.InsertRange(0, moved);
            }
        }

        /// <summary>
        /// True once an answer to the feed's latest load has arrived, whether or not it was good.
        /// </summary>
        public bool IsFeedLoaded(string id)
        {
            lock (_lock)
            {
                return _loaded.Contains(id);
            }
        }

        public bool IsLoading()
        {
            lock (_lock)
            {
                return _current != null || _queue.Count > 0;
            }
        }

        /// <summary>
        /// Fills the feeds from the copies kept when they last loaded, as after the app was
        /// tombstoned, and then goes on loading.
        /// </summary>
        public void LoadOfflineData()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.DirectoryExists(CacheDirectory))
            {
                // Only feeds created with Cached set are written; the file names are escaped ids,
                // hence the unescape below.
                foreach (string file in store.GetFileNames(CacheDirectory + "/*.json"))
                {
                    string id = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file));
                    Feed feed = CreateFeed(id);
                    try
                    {
                        using (Stream stream = store.OpenFile(CacheDirectory + "/" + file, FileMode.Open))
                        using (var data = new MemoryStream())
                        {
                            stream.CopyTo(data);
                            // Wrap rebuilds the same response type Fetch gives, so Apply's cast
                            // holds; the apply runs on the caller's thread.
                            feed.Apply(feed.Wrap(data.ToArray()));
                        }
                        lock (_lock)
                        {
                            // Unreadable or unappliable copies go to the catch below and leave the
                            // feed unmarked.
                            _loaded.Add(id);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            Advance();
        }

        /// <summary>
        /// Queues again the feeds whose load got no answer.
        /// </summary>
        public void ResumeDownloads()
        {
            lock (_lock)
            {
                // Feeds already waiting are skipped so none is queued twice; the same Feed objects
                // are reused, with the paths they were made with.
                foreach (Feed feed in _failed.Where(f => !_queue.Any(q => q.Id == f.Id)))
                {
                    _loaded.Remove(feed.Id);
                    _queue.Add(feed);
                }
                // Cleared in full, skipped feeds included; Complete adds a feed again if its retry
                // also gets no answer.
                _failed.Clear();
            }
            Advance();
        }

        private static string[] Expand(string id)
        {
            // "finance" gives FinanceFeedIds, "stocklist" gives StockListFeedIds, and "sports"
            // gives just { "sports" }.
            return id == "finance" ? FinanceFeedIds : id == "stocklist" ? StockListFeedIds : new[] { id };
        }

        private void Enqueue(string id, bool force)
        {
            bool queued = _queue.Any(f => f.Id == id);
            // Unforced, a waiting or in-flight feed is left as it is; a loaded one that is neither
            // is queued again.
            if (!force && (queued || (_current != null && _current.Id == id)))
            {
                return;
            }
            _loaded.Remove(id);
            // Forced and already waiting, the feed keeps its place and is only unmarked; forced
            // and in flight, a second Feed goes to the back.
            if (!queued)
            {
                _queue.Add(CreateFeed(id));
            }
        }

        private void EnqueueFirst(Feed feed)
        {
            lock (_lock)
            {
                // Waiting copies of the id are dropped so it loads once, from the front; a fetch
                // of it already in flight is not stopped.
                _queue.RemoveAll(f => f.Id == feed.Id);
                _loaded.Remove(feed.Id);
                _queue.Insert(0, feed);
            }
            Advance();
        }

        private Feed CreateFeed(string id)
        {
            switch (id)
            {
                case "sections":
                    // Not forced and not cached: a repeat of a load already waiting is ignored by
                    // Enqueue, and its answer only names sections and queues category feeds.
                    return NewFeed<List<SectionInfo>>(id, "sections", ApplySections, true);
                case "ads":
                    return NewFeed<Dictionary<string, Dictionary<int, string>>>(id, "ads", _adModel.SetZones, true);
                case "finance":
                case "gainers":
                case "losers":
                case "popular":
                case "foreignindices":
                    return NewFeed<FinanceFeed>(id, "finance/" + id, f => FinanceData.Apply(id, f), true);
                case "stocklist":
                case "ownlist":
                    return NewFeed<StockListFeed>(id, "stocks/" + id, f => StockListData.Apply(id, f), true);
                case FrontImageFeedId:
                    // Today's id is fixed when the Feed is made, and the answer is not cached.
                    return NewFeed<FrontImageFeed>(id, "paper/frontimage?id=" + DailyPaper.Today().Id, f => DailyPaperFrontImage = f.Image, false);
                case PaperFeedId:
                    // The paper id is captured here, so ApplyPaper can drop an answer for a paper
                    // that is no longer current.
                    string paperId = _currentPaperId ?? DailyPaper.Today().Id;
                    return NewFeed<PaperFeed>(id, "paper?id=" + paperId, f => ApplyPaper(paperId, f), false);
                default:
                    // Any other id is a section feed; its Section is found or made only when the
                    // answer is applied.
                    return NewFeed<SectionFeed>(id, "feed?id=" + Uri.EscapeDataString(id), f => ApplySection(GetOrCreateSection(id), f), true);
            }
        }

        /// <summary>
        /// Fetch's typed answer travels as a NetworkResponse; Apply casts it back to
        /// JsonResponse&lt;T&gt;, and Wrap builds one from cached bytes.
        /// </summary>
        private static Feed NewFeed<T>(string id, string path, Action<T> apply, bool cached) where T : new()
        {
            return new Feed
            {
                Id = id,
                Cached = cached,
                Fetch = async () => await EngineHttp.GetJson<T>(path),
                Apply = response => apply(((JsonResponse<T>)response).GetObject()),
                Wrap = data => new JsonResponse<T> { Data = data }
            };
        }

        /// <summary>
        /// Starts the next feed when none is loading, and tells whether loading has changed.
        /// </summary>
        private void Advance()
        {
            Feed next = null;
            lock (_lock)
            {
                if (_current == null && _queue.Count > 0)
                {
                    next = _current = _queue[0];
                    _queue.RemoveAt(0);
                }
            }
            if (next != null)
            {
                // The continuation runs off the UI thread, so Complete is always queued to the
                // dispatcher; a faulted fetch arrives as a null response.
                next.Fetch().ContinueWith(t => Deployment.Current.Dispatcher.BeginInvoke(() => Complete(next, t.IsFaulted ? null : t.Result)));
            }
            // UpdateIsLoading raises IsLoadingChanged only when loading turns on or off, not on
            // every step.
            EngineHttp.OnUiThread(UpdateIsLoading);
        }

        private void Complete(Feed feed, NetworkResponse response)
        {
            int error = FeedLoadError.NoError;
            string errorData = null;
            if (response == null || response.HasError)
            {
                // No response or status 0 gives NoAnswer (-1); otherwise the status, so a 404
                // answer gives 404 and an unpaid paper 402.
                error = response == null || response.StatusCode == 0 ? NoAnswer : (int)response.StatusCode;
                errorData = response == null ? null : response.DataString;
            }
            else
            {
                try
                {
                    // An answer that cannot be read or applied becomes NoAnswer, but is not queued
                    // for ResumeDownloads since it did arrive.
                    feed.Apply(response);
                    if (feed.Cached)
                    {
                        // Written only after Apply succeeded, so a bad answer never replaces the
                        // kept copy.
                        WriteCache(feed.Id, response.Data);
                    }
                }
                catch (Exception)
                {
                    error = NoAnswer;
                }
            }
            lock (_lock)
            {
                _current = null;
                // Marked loaded whether or not the answer was good, as IsFeedLoaded tells.
                _loaded.Add(feed.Id);
                // _failed holds only the latest outcome: only a load with no answer is kept for
                // ResumeDownloads, and HTTP errors are not.
                _failed.RemoveAll(f => f.Id == feed.Id);
                if (response == null || (response.HasError && response.StatusCode == 0))
                {
                    _failed.Add(feed);
                }
                if (error == UpgradeRequiredStatus)
                {
                    // Every feed would be refused alike, so the rest are not asked for.
                    _queue.Clear();
                }
            }
            if (error == UpgradeRequiredStatus)
            {
                RaiseUpdateRequired(errorData);
            }
            else if (error != FeedLoadError.NoError && error != PaymentRequiredStatus && !_errorShown)
            {
                // Shown once until the queue has run empty, not for every feed that fails.
                _errorShown = true;
                if (ShowFeedLoadingErrorEvent != null)
                {
                    ShowFeedLoadingErrorEvent();
                }
            }
            // Called before the handlers run, so the next feed has already started when
            // FeedLoadCompletedEvent is raised.
            Advance();
            if (FeedLoadCompletedEvent != null)
            {
                FeedLoadCompletedEvent(new FeedLoadResult { SectionId = feed.Id, Error = error, ErrorData = errorData });
            }
            // Raised last, after the feed's data is applied, so the article can be looked for in
            // the section.
            RaisePendingNotifications(feed.Id);
        }

        private void RaiseUpdateRequired(string body)
        {
            UpdateNotice notice = null;
            try
            {
                // A body that is not readable JSON leaves notice null, and the event then gets
                // empty title and message.
                notice = JsonConvert.DeserializeObject<UpdateNotice>(body);
            }
            catch (Exception)
            {
            }
            if (UpdateRequiredEvent != null)
            {
                UpdateRequiredEvent(notice == null ? "" : notice.Title, notice == null ? "" : notice.Message);
            }
        }

        private void UpdateIsLoading()
        {
            bool loading = IsLoading();
            if (loading != _wasLoading)
            {
                _wasLoading = loading;
                if (!loading)
                {
                    // Cleared when the queue runs empty, so the next round of loads may show the
                    // error once again.
                    _errorShown = false;
                }
                if (IsLoadingChanged != null)
                {
                    IsLoadingChanged();
                }
            }
        }

        private static void WriteCache(string id, byte[] data)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.DirectoryExists(CacheDirectory))
            {
                store.CreateDirectory(CacheDirectory);
            }
            // The id is escaped for the file name and unescaped by LoadOfflineData;
            // FileMode.Create overwrites an earlier copy.
            using (Stream stream = store.OpenFile(CacheDirectory + "/" + Uri.EscapeDataString(id) + ".json", FileMode.Create))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        #endregion

        #region Sections

        public Settings GetSettings()
        {
            return _settings;
        }

        public AdModel GetAdModel()
        {
            return _adModel;
        }

        /// <summary>
        /// Any section the engine holds: feeds, the tag word section and the current paper's
        /// sections; null for an unknown id.
        /// </summary>
        public Section GetSection(string id)
        {
            Section section;
            // A null id is checked first since Dictionary throws on a null key; _sections is
            // searched before the tag and paper sections.
            if (id != null && _sections.TryGetValue(id, out section))
            {
                return section;
            }
            if (_tagSection.Id == id)
            {
                return _tagSection;
            }
            return _paperSections.FirstOrDefault(s => s.Id == id);
        }

        public Section MainSection()
        {
            return _mainVisual.Section;
        }

        public VisualItemContainer MainSectionVisual()
        {
            return _mainVisual;
        }

        public Section LatestSection()
        {
            return _latestMainPageVisual.Section;
        }

        public VisualItemContainer LatestSectionMainPageVisual()
        {
            return _latestMainPageVisual;
        }

        public VisualItemContainer LatestSectionAllVisual()
        {
            return _latestAllVisual;
        }

        /// <summary>
        /// Loads up to count latest articles that come after lastId and adds those not held yet.
        /// </summary>
        public void LoadMoreArticlesToLatestSectionAfterId(int count, string lastId)
        {
            // lastId must not be null, as Uri.EscapeDataString throws on null.
            string path = "feed?id=" + LatestFeedId + "&after=" + Uri.EscapeDataString(lastId) + "&count=" + count;
            // Uses LatestFeedId as its Id, so completion is reported for the latest feed; not
            // cached, so this page does not replace the kept first page.
            Feed feed = NewFeed<SectionFeed>(LatestFeedId, path, f =>
            {
                // Articles already held are skipped by id; a null article list throws and Complete
                // reports NoAnswer.
                List<Article> added = f.Articles.Where(a => LatestSection().GetArticle(a.Id) == null).ToList();
                if (added.Count > 0)
                {
                    LatestSection().Articles.AddRange(added);
                }
            }, false);
            lock (_lock)
            {
                // Put at the front directly, past Enqueue, so a queued full load of the latest
                // feed stays where it is.
                _queue.Insert(0, feed);
            }
            Advance();
        }

        public Section TagWordSection()
        {
            return _tagSection;
        }

        public VisualItemContainer TagWordSectionVisual()
        {
            return _tagVisual;
        }

        /// <summary>
        /// Makes the tag word section that of the tag id (its slug) and loads its articles first.
        /// </summary>
        public void LoadTagWordArticlesBySectionId(string id, string name)
        {
            // Cleared before the load so the old tag's articles are not shown under the new name.
            _tagSection.Id = id;
            _tagSection.Name = name;
            _tagSection.Articles.Clear();
            EnqueueFirst(NewFeed<SectionFeed>(id, "tag?slug=" + Uri.EscapeDataString(id), f =>
            {
                // An answer for an earlier tag that comes after a newer tag was chosen is dropped.
                if (_tagSection.Id == id)
                {
                    ApplySection(_tagSection, f);
                }
            }, false));
        }

        public ObservableCollection<Section> SectionsForCategoriesPage()
        {
            return _categories;
        }

        /// <summary>
        /// One container per category section, in the same order as SectionsForCategoriesPage.
        /// </summary>
        public ObservableCollection<VisualItemContainer> SectionsForCategoriesPageVisual()
        {
            return _categoryVisuals;
        }

        private Section GetOrCreateSection(string id)
        {
            Section section;
            if (!_sections.TryGetValue(id, out section))
            {
                section = new Section(id);
                _sections[id] = section;
            }
            return section;
        }

        private static void ApplySection(Section section, SectionFeed feed)
        {
            section.Name = feed.Name ?? section.Name;
            section.Extras = feed.Extras ?? new List<FeedExtra>();
            section.Articles.Replace(feed.Articles ?? new List<Article>());
        }

        /// <summary>
        /// Names the sections; each category section joins the categories and its feed is queued.
        /// </summary>
        private void ApplySections(List<SectionInfo> sections)
        {
            foreach (SectionInfo info in sections)
            {
                Section section = GetOrCreateSection(info.Id);
                section.Name = info.Name;
                // The Contains check keeps a repeated sections load from adding a category twice.
                if (info.Category && !_categories.Contains(section))
                {
                    _categories.Add(section);
                    _categoryVisuals.Add(new VisualItemContainer(section));
                    // Runs during Complete or LoadOfflineData, which hold no lock here; each new
                    // category feed goes to the back, unforced.
                    lock (_lock)
                    {
                        Enqueue(info.Id, false);
                    }
                }
            }
        }

        #endregion

        #region Push notifications

        /// <summary>
        /// Finds the section holding the article, asking the backend and loading that section
        /// when no loaded one has it, and then raises pushNotificationArticleFoundEvent.
        /// </summary>
        public void notificationReceived(string uuid, string articleId, string title, bool isInterruptive)
        {
            var pending = new PendingNotification { Uuid = uuid, ArticleId = articleId, Message = title ?? "", IsInterruptive = isInterruptive };
            // Only _sections is searched, not the tag or paper sections; a hit is raised without
            // any load.
            Section section = _sections.Values.FirstOrDefault(s => s.GetArticle(articleId) != null);
            if (section != null)
            {
                RaiseArticleFound(pending, section.Id);
                return;
            }
            // A lookup that fails raises nothing for this notification.
            EngineHttp.GetJson<ArticleLookup>("article?id=" + Uri.EscapeDataString(articleId)).ContinueWith(t =>
            {
                if (!t.IsFaulted && !t.Result.HasError)
                {
                    string sectionId = t.Result.GetObject().SectionId;
                    EngineHttp.OnUiThread(() =>
                    {
                        pending.SectionId = sectionId;
                        // Added before LoadFeed so that Complete for that section finds it;
                        // forcing and then prioritizing puts a fresh load of the section at the
                        // front.
                        _pendingNotifications.Add(pending);
                        LoadFeed(sectionId, true);
                        PrioritizeLoadQueue(sectionId);
                    });
                }
            });
        }

        private void RaisePendingNotifications(string feedId)
        {
            // A copy is looped over because matches are removed inside the loop; each match is
            // dropped even when the article is still missing.
            foreach (PendingNotification pending in _pendingNotifications.Where(p => p.SectionId == feedId).ToList())
            {
                _pendingNotifications.Remove(pending);
                Section section = GetSection(feedId);
                if (section != null && section.GetArticle(pending.ArticleId) != null)
                {
                    RaiseArticleFound(pending, feedId);
                }
            }
        }

        /// <summary>
        /// Always raised later on the UI thread, as after a lookup, so that a navigation the
        /// caller starts first (the app's launch) comes before the article page.
        /// </summary>
        private void RaiseArticleFound(PendingNotification pending, string sectionId)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (pushNotificationArticleFoundEvent != null)
                {
                    pushNotificationArticleFoundEvent(pending.Uuid, sectionId, pending.ArticleId, pending.Message, pending.IsInterruptive);
                }
            });
        }

        #endregion

        #region Daily paper

        /// <summary>
        /// Makes the paper of the id ("" for today's) current and loads it first; a paper the
        /// session may not read ends with error 402.
        /// </summary>
        public void setCurrentPaper(string id)
        {
            // Both null and "" mean today's paper.
            _currentPaperId = string.IsNullOrEmpty(id) ? DailyPaper.Today().Id : id;
            _paperSections.Clear();
            CurrentPaperSectionsVisual.Clear();
            // CreateFeed reads the new _currentPaperId, and EnqueueFirst makes this paper the next
            // load.
            EnqueueFirst(CreateFeed(PaperFeedId));
        }

        /// <summary>
        /// The paper's date as "dd.MM.yyyy"; today's for "".
        /// </summary>
        public string DailyPaperDate(string id)
        {
            // FromId gives null for an id that is not a date, and that yields "".
            DailyPaper paper = string.IsNullOrEmpty(id) ? DailyPaper.Today() : DailyPaper.FromId(id);
            return paper == null ? "" : paper.Date;
        }

        public void LoadTodaysPaperFrontImage()
        {
            LoadFeed(FrontImageFeedId, false);
            // An unforced LoadFeed may leave a waiting copy in place, so it is moved to the front
            // here; a fetch in flight is not affected.
            PrioritizeLoadQueue(FrontImageFeedId);
        }

        /// <summary>
        /// The earlier papers that have been opened on this device.
        /// </summary>
        public List<DailyPaper> OldDailyPapers()
        {
            string today = DailyPaper.Today().Id;
            // Today's paper is left out, and stored ids that are not dates are dropped.
            return ReadPaperIds().Where(id => id != today).Select(DailyPaper.FromId).Where(p => p != null).ToList();
        }

        private void ApplyPaper(string paperId, PaperFeed feed)
        {
            // An answer for a paper that is no longer current changes nothing.
            if (paperId != _currentPaperId)
            {
                return;
            }
            // A null Sections list throws here, and Complete then reports NoAnswer.
            foreach (SectionFeed sectionFeed in feed.Sections)
            {
                var section = new Section(sectionFeed.Id);
                ApplySection(section, sectionFeed);
                _paperSections.Add(section);
                CurrentPaperSectionsVisual.Add(new VisualItemContainer(section));
            }
            // The paper is recorded as opened only after its sections were applied; Distinct keeps
            // each id once.
            IsolatedStorageSettings.ApplicationSettings[PapersKey] = ReadPaperIds().Concat(new[] { paperId }).Distinct().ToArray();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private static string[] ReadPaperIds()
        {
            object ids;
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue(PapersKey, out ids) && ids is string[] ? (string[])ids : new string[0];
        }

        #endregion

        private sealed class Feed
        {
            public string Id;
            /// <summary>
            /// Whether a good answer is kept for LoadOfflineData.
            /// </summary>
            public bool Cached;
            /// <summary>
            /// Gives the answer as a NetworkResponse; Advance awaits it and passes it to Complete.
            /// </summary>
            public Func<Task<NetworkResponse>> Fetch;
            /// <summary>
            /// Casts the response to the JsonResponse type that NewFeed made, so a response of
            /// another type throws.
            /// </summary>
            public Action<NetworkResponse> Apply;
            /// <summary>
            /// Used by LoadOfflineData to turn cached bytes back into a response Apply accepts.
            /// </summary>
            public Func<byte[], NetworkResponse> Wrap;
        }

        private sealed class PendingNotification
        {
            public string Uuid;
            /// <summary>
            /// Null until the article lookup names the section; RaisePendingNotifications matches
            /// it against completed feed ids.
            /// </summary>
            public string SectionId;
            public string ArticleId;
            public string Message;
            public bool IsInterruptive;
        }
    }

    /// <summary>
    /// The JSON of a section feed; ApplySection takes a null Name, Extras or Articles.
    /// </summary>
    internal class SectionFeed
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<Article> Articles { get; set; }
        public List<FeedExtra> Extras { get; set; }
    }

    internal class SectionInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When true, ApplySections puts the section on the categories page and queues its feed.
        /// </summary>
        public bool Category { get; set; }
    }

    internal class ArticleLookup
    {
        /// <summary>
        /// The section named by the article lookup, which notificationReceived then loads.
        /// </summary>
        public string SectionId { get; set; }
    }

    /// <summary>
    /// The body of an upgrade-required answer, read by RaiseUpdateRequired.
    /// </summary>
    internal class UpdateNotice
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}

/*
 * Shows one article of a section in a browser control, with slide animations, flick and app-bar
 * moves between neighbouring articles, sharing and a paywall rights check. Each display runs as a
 * chain: showSelectedArticle starts a slide-out, fadeOutComplete writes the generated HTML to
 * storage and navigates the browser to Article.html, and the browser's Navigated event runs
 * pageLoaded to slide the content back in. The transitionOn flag spans this chain, and while it is
 * set next, previous and share do nothing. Section and article are looked up again from
 * App.PressEngine by the stored section id on many steps.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PressEngine;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Text;
using Cytedex.ViewModels;
using Cytedex.Utils;

namespace Cytedex.Views {
    public partial class ArticlePage : PhoneApplicationPage {
        /// <summary>
        /// Minimum horizontal flick speed for a flick to change article; slower horizontal flicks
        /// are swallowed without effect.
        /// </summary>
        private const int MIN_HORIZONTAL_FLICK_VELOCITY = 350;

        /// <summary>
        /// Set when showSelectedArticle starts and cleared by pageLoaded or by a failure in
        /// fadeOutComplete; blocks next, previous and share during a transition.
        /// </summary>
        private bool transitionOn;
        private string _sectionId;
        /// <summary>
        /// Read from the query string and passed to ArticleHtml.GenerateHtml.
        /// </summary>
        private bool _disableTagWordClick;

        /// <summary>
        /// Replaced on each next or previous move so the slide direction matches the move; the pair
        /// made in the constructor uses the default mode.
        /// </summary>
        private SlideTransition _slideInTransition;
        private SlideTransition _slideOutTransition;
        /// <summary>
        /// Daily paper articles skip the rights check, get a section-coloured separator and an
        /// extra id in the generated HTML.
        /// </summary>
        private bool _isDailyPaperArticle;

        /// <summary>
        /// Holds the article that was shown when the page was last left; being static, it outlives
        /// the page instance.
        /// </summary>
        public static Article LastViewedArticle { get; set; }
        private WebBrowserHelper _browserHelper;
        private ArticleViewModel _viewModel;
        private ArticleJSControl _articleScript;

        public ArticlePage() {
            InitializeComponent();

            _slideInTransition = new SlideTransition();
            _slideOutTransition = new SlideTransition();

            _browserHelper = new WebBrowserHelper(this.ArticleContentBrowser);
            _browserHelper.ZoomDisabled = true;
            _articleScript = new ArticleJSControl(ArticleContentBrowser, "Article.html");
            // The script control raises onTagWordClicked, which opens the tag's category as an
            // extra section page by its slug and name.
            _articleScript.onTagWordClicked += this._articleScript_onTagWordClicked;
        }

        void _articleScript_onTagWordClicked(ArticleCategory category)
        {
            NavigationService.NavigateToExtraSectionPage(category.Slug, category.Name);
        }

        /// <summary>
        /// Unhooks pageLoaded and blanks the browser before leaving; any error, including a null
        /// view model, is ignored.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            try {
                ArticleContentBrowser.Navigated -= pageLoaded;
                ArticleContentBrowser.NavigateToString("");
                LastViewedArticle = _viewModel.Article;
            } catch (Exception ) { }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e) {
            if (_slideInTransition == null)
                _slideInTransition = new SlideTransition();
            if (_slideOutTransition == null)
                _slideOutTransition = new SlideTransition();

            // Attached on each arrival and removed in OnNavigatedFrom, so pageLoaded reacts to
            // browser loads only while the page is shown.
            ArticleContentBrowser.Navigated += pageLoaded;

            // An existing view model means this page instance has already shown an article, so it
            // is shown again without reading the query string.
            if (_viewModel != null) {
                showSelectedArticle();
                return;
            }

            string articleId = string.Empty;

            try {
                if (NavigationContext.QueryString.ContainsKey("sectionId"))
                    _sectionId = NavigationContext.QueryString["sectionId"];

                if (NavigationContext.QueryString.ContainsKey("articleId"))
                    articleId = NavigationContext.QueryString["articleId"];

                bool isDailyPaper = false;
                // A missing or unparsable value leaves the flag unchanged; for example "True"
                // parses, "yes" does not.
                if (NavigationContext.QueryString.ContainsKey("isDailyPaper") && bool.TryParse(NavigationContext.QueryString["isDailyPaper"], out isDailyPaper))
                    _isDailyPaperArticle = isDailyPaper;

                bool disabletagwordclick = false;
                if (NavigationContext.QueryString.ContainsKey("disableTagWordClick") && bool.TryParse(NavigationContext.QueryString["disableTagWordClick"], out disabletagwordclick))
                    _disableTagWordClick = disabletagwordclick;

                {
                    Section section = App.PressEngine.GetSection(_sectionId);
                    if (section != null)
                        _viewModel = new ArticleViewModel(section.GetArticle(articleId));
                }

                if (_isDailyPaperArticle) {
                    setSeparatorColor();
                }

                showSelectedArticle();
            } catch (Exception ) { }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Colours the separator line by section name, starting from the default section colour;
        /// names not listed keep that default.
        /// </summary>
        private void setSeparatorColor() {
            Section section = App.PressEngine.GetSection(_sectionId);
            if (section != null) {
                Color sectionColor = (Color)Application.Current.Resources["defaultSectionColorRgb"];
                if (section.Name == "Pääkirjoitus" || section.Name == "Kolmossivu" || section.Name == "Analyysi") {
                    sectionColor = (Color)Application.Current.Resources["defaultSectionColorRgb"];
                } else if (section.Name == "Teemat") {
                    sectionColor = (Color)Application.Current.Resources["themesSectionColorRgb"];
                } else if (section.Name == "Uutiset") {
                    sectionColor = (Color)Application.Current.Resources["newsSectionColorRgb"];
                } else if (section.Name == "Pörssi") {
                    sectionColor = (Color)Application.Current.Resources["stockMarketSectionColorRgb"];
                }

                separatorLine.Stroke = new SolidColorBrush(sectionColor);
            }

        }

        /// <summary>
        /// Marks a transition in progress and begins the slide-out, whose completion continues in
        /// fadeOutComplete; meanwhile the rights check and analytics run for the new article.
        /// </summary>
        private void showSelectedArticle() {
            try {
                transitionOn = true;
                ITransition transition = _slideOutTransition.GetTransition(this.ArticleContentBrowser);
                transition.Completed += fadeOutComplete;
                transition.Begin();

                if (!_isDailyPaperArticle)
                    CheckArticleRights(_viewModel.Article.Id);
                TrackerWrapper.ShowArticleEvent(_viewModel.Article.Id, _viewModel.Article.Title, App.PressEngine.GetSection(_sectionId).Name, _viewModel.Article.StoryLink);
            } catch (Exception ) { }
        }
        /// <summary>
        /// Runs after the slide-out, so the content changes while hidden: binds the new view model,
        /// refreshes the arrow buttons and loads the regenerated page. A failure clears
        /// transitionOn so navigation is not left blocked.
        /// </summary>
        private void fadeOutComplete(object sender, EventArgs e) {
            try {
                _articleScript.SetViewModel(_viewModel);
                this.DataContext = _viewModel;
                updateArrowButtons();
                GenerateArticleToStorage();
                ArticleContentBrowser.NavigateToString(""); // reset before navigating because otherwise scroll location may stay
                // Base names the isolated-storage folder against which the relative Article.html
                // is resolved.
                ArticleContentBrowser.Base = "ArticleContent";
                ArticleContentBrowser.Navigate(new Uri("Article.html", UriKind.Relative));
            } catch (Exception ) { transitionOn = false; }
        }

        /// <summary>
        /// Ends the chain once the browser has loaded: slides the content in, shows the section
        /// name in upper case and clears transitionOn.
        /// </summary>
        private void pageLoaded(object sender, EventArgs e) {
            try {
                ITransition transition = _slideInTransition.GetTransition(this.ArticleContentBrowser);
                transition.Begin();
                ArticleIndicator.Text = App.PressEngine.GetSection(_sectionId).Name.ToUpper();
                transitionOn = false;
            } catch (Exception ) { }
        }

        public string getCurrentArticleId() {
            return _viewModel.Article.Id;
        }

        /// <summary>
        /// Linear search of the section's articles by id; returns -1 when the article is not in the
        /// section or the lookup throws.
        /// </summary>
        private int GetCurrentArticleIndex() {
            try {
                Section section = App.PressEngine.GetSection(_sectionId);

                for (int i = 0; i < section.Articles.Count; ++i)
                    if (section.Articles[i].Id == _viewModel.Article.Id)
                        return i;
            } catch (Exception ) { }

            return -1;
        }

        private void GestureListener_Flick(object sender, FlickGestureEventArgs e) {
            if (e.Direction == System.Windows.Controls.Orientation.Horizontal) {
                // A negative velocity is a leftward flick and goes to the next article, a positive
                // one to the previous; e.g. -500 goes next, while 200 does nothing but is still
                // marked handled.
                if (e.HorizontalVelocity < -MIN_HORIZONTAL_FLICK_VELOCITY)
                    showNextArticle();
                else if (e.HorizontalVelocity > MIN_HORIZONTAL_FLICK_VELOCITY)
                    showPreviousArticle();

                e.Handled = true;
            } else
                e.Handled = false;
        }

        private void updateArrowButtons() {
            try {
                int currentIndex = GetCurrentArticleIndex();
                // Relies on the application bar order: button 0 is previous and button 2 is next.
                ApplicationBarIconButton nextButton = this.ApplicationBar.Buttons[2] as ApplicationBarIconButton;
                ApplicationBarIconButton previousButton = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                Section section = App.PressEngine.GetSection(_sectionId);
                int articleCount = section.Articles.Count;
                bool nextEnabled = false;
                bool prevEnabled = false;

                if (section != null) {
                    // E.g. with 5 articles and current index 4, next is disabled (5 < 5 fails) and
                    // previous is enabled.
                    nextEnabled = currentIndex + 1 < articleCount;
                    prevEnabled = currentIndex > 0;
                }

                nextButton.IsEnabled = nextEnabled;
                previousButton.IsEnabled = prevEnabled;
            } catch (Exception ) { }
        }

        private void showNextArticle() {
            try {
                if (transitionOn)
                    return;

                int currentIndex = GetCurrentArticleIndex();

                // Moves only when a later article exists; the incremented index selects it, e.g.
                // index 2 of 5 shows index 3.
                if (currentIndex < App.PressEngine.GetSection(_sectionId).Articles.Count - 1) {
                    _viewModel = new ArticleViewModel(App.PressEngine.GetSection(_sectionId).Articles.ElementAt(++currentIndex));

                    _slideInTransition = null;
                    _slideOutTransition = null;
                    // Fresh left-slide transitions, so the outgoing article leaves and the new one
                    // enters in the direction of a forward move.
                    _slideInTransition = new SlideTransition() { Mode = SlideTransitionMode.SlideLeftFadeIn };
                    _slideOutTransition = new SlideTransition() { Mode = SlideTransitionMode.SlideLeftFadeOut };

                    showSelectedArticle();
                }
            } catch (Exception ) { }
        }

        private void showPreviousArticle() {
            try {
                if (transitionOn)
                    return;

                int currentIndex = GetCurrentArticleIndex();

                // Mirrors showNextArticle: index 0 has no predecessor, and right-slide transitions
                // are used.
                if (currentIndex > 0) {
                    _viewModel = new ArticleViewModel(App.PressEngine.GetSection(_sectionId).Articles.ElementAt(--currentIndex));

                    _slideInTransition = null;
                    _slideOutTransition = null;
                    _slideInTransition = new SlideTransition() { Mode = SlideTransitionMode.SlideRightFadeIn };
                    _slideOutTransition = new SlideTransition() { Mode = SlideTransitionMode.SlideRightFadeOut };

                    showSelectedArticle();
                }
            } catch (Exception ) { }
        }

        private void ArticleContentBrowser_Navigating(object sender, NavigatingEventArgs e) {
            try {
                // If the url is an absolute url which points outside
                // the browser view, open it in WebBrowserTask
                if (e.Uri.IsAbsoluteUri) {
                    // Every absolute link is reported to TrackerWrapper.ShowAdEvent and cancelled
                    // here; relative navigations such as Article.html continue in the browser.
                    TrackerWrapper.ShowAdEvent((e.Uri).ToString());
                    e.Cancel = true;

                    WebBrowserTask task = new WebBrowserTask();
                    task.Uri = e.Uri;
                    task.Show();
                }
            } catch (Exception ) { }
        }

        private void Next_Click(object sender, EventArgs e) {
            showNextArticle();
        }

        private void Prev_Click(object sender, EventArgs e) {
            showPreviousArticle();
        }

        private void Share_Click(object sender, EventArgs e) {
            try {
                if (transitionOn)
                    return;

                Article article = _viewModel.Article;

                var title = article.Title;
                var storyLink = article.StoryLink;

                // The Uri constructor throws when the story link is not absolute; the catch then
                // means no share sheet appears.
                ShareLinkTask shareLinkTask = new ShareLinkTask() {
                    Title = title,
                    LinkUri = new Uri(storyLink, UriKind.Absolute)
                };
                shareLinkTask.Show();
            } catch (Exception ) { }
        }
        private void GenerateArticleToStorage() {
            ArticleHtml.GenerateArticleToStorage(GenerateHtml());
        }

        private string GenerateHtml() {
            string doubleAdCode;
            // TryGetValue leaves doubleAdCode null when the article ad target has no
            // double-article zone.
            App.PressEngine.GetAdModel().GetAdDictionary(AdModel.Target.SECTION_ARTICLE).TryGetValue((int)SpecialAdZones.DOUBLE_ARTICLE, out doubleAdCode);

            string[] springIds;
            // Daily paper articles get the fixed id "Päivän lehti" ahead of the section name;
            // others get only the section name.
            if (_isDailyPaperArticle)
                springIds = new string[] { "Päivän lehti", App.PressEngine.GetSection(_sectionId).Name };
            else
                springIds = new string[] { App.PressEngine.GetSection(_sectionId).Name };

            return ArticleHtml.GenerateHtml(_viewModel.Article, doubleAdCode, springIds, _isDailyPaperArticle, _disableTagWordClick);
        }
        
        /// <summary>
        /// Marks double taps handled so they are not routed on from the browser.
        /// </summary>
        private void ArticleContentBrowser_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Asks the paywall service about the article; only an error response carrying a redirect
        /// leads anywhere, in CheckArticleRightsCompleted.
        /// </summary>
        private void CheckArticleRights(string articleId) {
            SessionManager.Instance.DebugPrintCookies("Check article rights");

            WebClientSession client = new WebClientSession();
            client.Encoding = Encoding.GetEncoding("UTF-8");
            client.Headers[HttpRequestHeader.UserAgent] = "Cytedex Mobile Client";
            client.DownloadStringCompleted += CheckArticleRightsCompleted;

            string uri = string.Format("http://app.cytedex.example/pressengine/v2.0/paywall/checkarticlerights/{0}?device=wp8&compressedcookies=true", articleId);
            TimeSpan span = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0);
            // Milliseconds since 1970 computed from local time, giving each request a distinct
            // URL.
            uri += "&timestamp=" + span.TotalMilliseconds;

            client.DownloadStringAsync(new Uri(uri));
        }

        /// <summary>
        /// A successful download is ignored; on failure the HTTP error body is read as XML and, if
        /// it names a redirect, LoginPage opens with that URL and this page's source address.
        /// </summary>
        private void CheckArticleRightsCompleted(object sender, DownloadStringCompletedEventArgs e) {
            if (e.Error != null) {
                string redirectUrl = null;

                try {
                    // A non-WebException or a missing response throws here and is swallowed,
                    // leaving redirectUrl null.
                    Stream response = (e.Error as WebException).Response.GetResponseStream();
                    if (response != null) {
                        using (var sr = new StreamReader(response)) {
                            redirectUrl = ParseRedirectUrlFromXml(sr.ReadToEnd());
                        }
                    }
                } catch (Exception ) { }

                if (redirectUrl != null) {
                    NavigationService.Navigate(LoginPage.NavigationUri(redirectUrl, NavigationService.Source.ToString()));
                }
            }
        }

        private string ParseRedirectUrlFromXml(string contents) {
            XDocument xdoc;
            // DTD processing is prohibited, so a document with a DTD throws, and the caller's
            // catch drops it.
            using (XmlReader reader = XmlReader.Create(new StringReader(contents), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit })) {
                xdoc = XDocument.Load(reader, LoadOptions.None);
            }

            if (xdoc != null) {
                // Expects a root named values with a redirectTo child, e.g.
                // <values><redirectTo>X</redirectTo></values> yields "X"; any other shape yields
                // null.
                var values = xdoc.Element("values");
                if (values != null) {
                    var redirectTo = values.Element("redirectTo");
                    if (redirectTo != null) {
                        return redirectTo.Value;
                    }
                }
            }

            return null;
        }             
    }
}

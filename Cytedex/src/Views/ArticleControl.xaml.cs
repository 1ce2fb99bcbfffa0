/*
 * Shows one article, or every article of a section, as HTML in an embedded browser, and turns
 * sideways flicks into FlickEvent. On load the DataContext decides the content: a
 * VisualItemContainer whose section has more than one article shows them all, and a one-article
 * section or a bare Article shows one. Each render hands view models to the ArticleJSControl,
 * builds HTML through ArticleHtml, passes it to storage and navigates the browser to
 * "Article.html" under the "ArticleContent" base. The browser stays collapsed until LoadCompleted.
 * Handlers on its innermost Border swallow pinch and double tap, and absolute links open in the
 * phone's browser.
 */
using Cytedex.Utils;
using Cytedex.ViewModels;
using LinqToVisualTree;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PressEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Cytedex.Views
{
    public class FlickEventArgs
    {
        public enum FlickDirection
        {
            LEFT,
            RIGHT
        }

        public FlickDirection Direction { get; set; }
    }

    public partial class ArticleControl : UserControl
    {
        /// <summary>
        /// Compared with the flick's HorizontalVelocity in both directions, so a flick must be
        /// faster than 350 either way to switch articles.
        /// </summary>
        private const int MIN_HORIZONTAL_FLICK_VELOCITY = 350;
        public delegate void FlickEventHandler(object sender, FlickEventArgs e);
        public event FlickEventHandler FlickEvent;
        /// <summary>
        /// Built in the constructor around Browser and "Article.html"; showArticle and
        /// showArticlesFromSection give it view models before each navigation.
        /// </summary>
        private ArticleJSControl _articleScript;

        public ArticleControl()
        {
            InitializeComponent();
            this.Loaded += ArticleControl_Loaded;
            Browser.Loaded += browser_Loaded;
            this._articleScript = new ArticleJSControl(this.Browser, "Article.html");
        }

        void browser_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hooks the last Border among the browser's visual descendants. If there is none,
                // or the lookup fails, the exception is swallowed and no gesture handlers are
                // attached.
                var border = Browser.Descendants<Border>().Last() as Border;
                border.ManipulationDelta += Border_ManipulationDelta;
                border.ManipulationCompleted += Border_ManipulationCompleted;
                border.DoubleTap += border_DoubleTap;
            }
            catch (Exception)
            {
            }
        }

        private void Border_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // Only pinch completions (nonzero expansion velocity) are marked handled; other
            // manipulations stay unhandled.
            if (e.FinalVelocities.ExpansionVelocity.X != 0 || e.FinalVelocities.ExpansionVelocity.Y != 0)
                e.Handled = true;
        }

        private void Border_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // Only deltas with a nonzero scale component are marked handled, so zoom steps are
            // swallowed while other deltas pass on.
            if (e.DeltaManipulation.Scale.X != 0 || e.DeltaManipulation.Scale.Y != 0)
                e.Handled = true;            
        }

        private void border_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }

        private void ArticleControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Browser.Visibility = Visibility.Collapsed; // no point in showing the screen before article is loaded

                Article article = null;

                var visualItemContainer = this.DataContext as VisualItemContainer;

                if (visualItemContainer != null && visualItemContainer.Section != null)
                {
                    // Two or more articles go through the section path, which renders them all and
                    // returns before the single-article code.
                    if (visualItemContainer.Section.Articles.Count > 1)
                    {
                        showArticlesFromSection(visualItemContainer.Section);
                        return;
                    }

                    // only one article in a 'section'
                    article = visualItemContainer.Section.Articles.First();
                }
                else
                {
                    // Any other DataContext gives null here, so nothing is shown and the browser
                    // stays collapsed.
                    article = this.DataContext as Article; // single article
                }

                if (article != null)
                    showArticle(article);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A sideways flick moves between articles, its horizontal velocity deciding the direction.
        /// Speeds from -350 to 350 raise no event but are still marked handled.
        /// </summary>
        void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            // Vertical flicks are marked unhandled so other listeners can use them. Example:
            // HorizontalVelocity -500 raises LEFT, 400 raises RIGHT, and 200 raises nothing.
            if (e.Direction == Orientation.Horizontal)
            {
                if (e.HorizontalVelocity < -MIN_HORIZONTAL_FLICK_VELOCITY) 
                {
                    var args = new FlickEventArgs { Direction = FlickEventArgs.FlickDirection.LEFT };
                    FlickEvent(this, args);
                } else if (e.HorizontalVelocity > MIN_HORIZONTAL_FLICK_VELOCITY)
                {
                    var args = new FlickEventArgs { Direction = FlickEventArgs.FlickDirection.RIGHT };
                    FlickEvent(this, args);
                }

                e.Handled = true;                
            }
            else
            {
                e.Handled = false;
            }
        }

        private void Browser_Navigating(object sender, NavigatingEventArgs e)
        {
            try
            {
                // Kill the navigation event and show the link using WebBrowserTask. The webbrowser is not neccesary used since
                // we cannot control what is loaded into it.
                if (e.Uri.IsAbsoluteUri)
                {
                    // Only absolute URIs are cancelled; relative navigations such as the local
                    // "Article.html" go ahead.
                    e.Cancel = true;
                    var task = new WebBrowserTask { Uri = e.Uri };        
                    task.Show();
                }

            }
            catch (Exception)
            {
            }
        }

        public void showArticle(Article article)
        {
            // The view model must be in place before the HTML is written and the browser
            // navigates.
            var viewModel = new ArticleViewModel(article);
            this._articleScript.SetViewModel(viewModel);
            showArticle(ArticleHtml.GenerateHtml(article, null, null, false, false));
        }

        public void showArticlesFromSection(Section section)
        {
            // Select is deferred, so the view models are only created when SetViewModels
            // enumerates the sequence.
            IEnumerable<ArticleViewModel> viewModelList = section.Articles.Select((item) => {
                return new ArticleViewModel(item);
            });
            this._articleScript.SetViewModels(viewModelList);

            showArticle(ArticleHtml.GenerateHtmlFromArticles(section.Articles));
        }

        private void showArticle(string articleText)
        {
            // The order matters: the HTML is stored first, then the browser is cleared, then Base
            // is set so the relative "Article.html" resolves under "ArticleContent".
            ArticleHtml.GenerateArticleToStorage(articleText);

            //clear previous article content
            Browser.NavigateToString("");
            Browser.Base = "ArticleContent";
            Browser.Navigate(new Uri("Article.html", UriKind.Relative));
        }

        private void Browser_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // hide double tap top div for browser
            e.Handled = true;
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Reveals the browser that ArticleControl_Loaded collapsed; this runs after every
            // completed navigation, including the empty-string clear.
            Browser.Visibility = Visibility.Visible;
        }
    }
}

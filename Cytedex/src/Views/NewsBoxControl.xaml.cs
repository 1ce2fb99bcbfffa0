/*
 * Displays a NewsBox's Source page in an embedded WebBrowser and sizes itself from height messages
 * sent by that page's script. A dependency property bound to DataContext reloads the page when the
 * data changes, but only while the control is loaded. The browser's own Loaded handler also loads
 * the page once its inner Border is found. Absolute links leading away from the news page are
 * cancelled and opened in the system browser, and touch handlers on the Border mark pan, zoom and
 * double-tap gestures as handled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using PressEngine;
using LinqToVisualTree;
using Microsoft.Phone.Tasks;

namespace Cytedex.Views
{
    public partial class NewsBoxControl : UserControl
    {
        /// <summary>
        /// Address last navigated to; NewsNavigating lets navigations to exactly this address
        /// through.
        /// </summary>
        Uri _newsUri;

        /// <summary>
        /// True between Loaded and Unloaded; it gates the reloads triggered by DataContext changes.
        /// </summary>
        bool _loaded;

        /// <summary> 
        /// Attached property wrapper for the <see cref="datacontext_PropertyChanged"/> event.
        /// </summary>
        public static DependencyProperty ListenAttachedProperty =
            DependencyProperty.Register("DataContext", typeof(Object), typeof(NewsBoxControl),
            new PropertyMetadata(OnListenAttachedPropertyChanged));

        /// <summary> 
        /// Called when the <see cref="ListenAttachedProperty"/> value changes.
        /// </summary> 
        private static void OnListenAttachedPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as NewsBoxControl).datacontext_PropertyChanged(obj, e);
        }

        /// <summary> 
        /// Called when the value of the "datacontext property" changes. 
        /// </summary> 
        /// <param name="d">Control where the property change occured.</param> 
        /// <param name="e">The dependency property change</param> 
        private void datacontext_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (_loaded)
            {
                UpdateHtml();
            }
        }

        public NewsBoxControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(NewsBoxControl_Loaded);
            Unloaded += new RoutedEventHandler(NewsBoxControl_Unloaded);
            WebBrowser.ScriptNotify += new EventHandler<NotifyEventArgs>(ScriptNotifyHandler);
            WebBrowser.Loaded += new RoutedEventHandler(WebBrowser_Loaded);
            
            // An empty Binding binds the registered property to the DataContext itself, so each
            // DataContext change reaches OnListenAttachedPropertyChanged.
            SetBinding(ListenAttachedProperty, new System.Windows.Data.Binding());
        }

        
        private void NewsBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            _loaded = true;
        }


        private void NewsBoxControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _loaded = false;

        }

        void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the last Border found among the browser's descendants. If there is none,
                // Last throws and the catch swallows it, so neither the handlers nor the first
                // page load happen.
                var border = WebBrowser.Descendants<Border>().Last() as Border;

                border.ManipulationDelta += Border_ManipulationDelta;
                border.ManipulationStarted += border_ManipulationStarted;
                border.ManipulationCompleted += Border_ManipulationCompleted;
                border.DoubleTap += border_DoubleTap;

                UpdateHtml();
            }
            catch (Exception)
            {
            	
            }
            
        }

        public void UpdateHtml()
        {
            NewsBox item = DataContext as NewsBox;

            if (item != null)
            {
                // Navigates to item.Source, which must parse as an absolute URI or the Uri
                // constructor throws. A DataContext that isn't a NewsBox leaves the browser as it
                // is.
                _newsUri = new Uri(item.Source);

                if (_newsUri != null)
                {
                    WebBrowser.Navigate(_newsUri);
                }
                else
                {
                    WebBrowser.NavigateToString("");
                }
            }
        }

        public void ScriptNotifyHandler(object sender, NotifyEventArgs args)
        {
            try
            {
                string[] separatingStrings = { "||" };
                // Expects messages like height||500. Empty parts are dropped, so height|| yields
                // one part and is ignored.
                string[] words = args.Value.Split(separatingStrings, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2)
                {
                    string eventName = words[0];
                    string eventValue = words[1];
                    if (eventName == "height")
                    {
                        int height = Int32.Parse(eventValue);

                        // Scales by 1.44: for example, height||500 gives 720, so the layout root
                        // and browser both become 720 high with a bottom margin of 40. Height 0
                        // collapses the root to 1 with no margin and the browser to 0. Values that
                        // don't parse throw into the catch and change nothing.
                        double scaledHeight = height * 1.44;

                        if (height == 0)
                        {
                            LayoutRoot.Height = 1;
                            LayoutRoot.Margin = new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            LayoutRoot.Height = scaledHeight;
                            LayoutRoot.Margin = new Thickness(0, 0, 0, 40);
                        }

                        WebBrowser.Height = scaledHeight;
                    }
                }
            }
            catch (Exception)
            {
            	
            }
            
        }

        private void NewsNavigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {
            try
            {
                // Relative URIs and the news address itself load in place. Any other absolute URI
                // is cancelled and handed to the system browser.
                if (!e.Uri.Equals(_newsUri) && e.Uri.IsAbsoluteUri)
                {
                    e.Cancel = true;
                    OpenLinkToExternalBrowser(e.Uri);
                }
            }
            catch (Exception)
            {
            	
            }
        }

        private void OpenLinkToExternalBrowser(Uri uri)
        {
            // Each external link is reported to TrackerWrapper as an ad event before the browser
            // task opens.
            TrackerWrapper.ShowAdEvent(uri.ToString());
            WebBrowserTask webBrowser = new WebBrowserTask();
            webBrowser.Uri = uri;
            webBrowser.Show();
        }

        #region ZOOMING_BULLSHIT

        private void border_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
        }

        void Border_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A non-inertial end with zero expansion velocity is left unhandled. Every other
            // completion is marked handled.
            if (e.IsInertial == false && e.FinalVelocities != null)
            {
                if (e.FinalVelocities.ExpansionVelocity.X == 0 && e.FinalVelocities.ExpansionVelocity.Y == 0)
                {
                    return;
                }
            }
            e.Handled = true;

        }

        private void Border_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Any nonzero scale or translation delta marks the event handled.
            if (e.DeltaManipulation.Scale.X != 0 || e.DeltaManipulation.Scale.Y != 0)
            {
                e.Handled = true;
            }
            if (e.DeltaManipulation.Translation.X != 0 || e.DeltaManipulation.Translation.Y != 0)
            {
                e.Handled = true;
            }

        }

        void border_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }



        #endregion
    }
}

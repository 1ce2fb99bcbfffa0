/*
 * Shows an ad inside a list as a web page hosted in a WebBrowser, sized and made tappable by
 * messages the page sends back. A binding on the inherited DataContext triggers UpdateHtml when
 * the item changes, but only once the control is loaded; before that, the browser's Loaded handler
 * does the first load. The page reports "prop||val" strings through ScriptNotify: "URL" stores the
 * link and enables the tap-catching canvas, and "height" resizes the row. A tap then opens the
 * stored link in the external browser. Handlers on the browser's innermost Border swallow pinch,
 * drag and double-tap gestures.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LinqToVisualTree;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using System.Windows.Data;
using PressEngine;

namespace Cytedex.Views
{
    public partial class ListAdControl : UserControl
    {
        /// <summary>
        /// Registered with an empty Binding in the constructor, so its value follows this control's
        /// own DataContext and the change callback fires whenever the bound item is replaced.
        /// </summary>
        public static DependencyProperty ListenAttachedProperty = DependencyProperty.Register(
            "DataContext",
            typeof(object),
            typeof(ListAdControl),
            new PropertyMetadata(OnListenAttachedPropertyChanged)
        );

        /// <summary>
        /// The static callback forwards to the instance handler; the cast relies on the property
        /// being set only on ListAdControl instances.
        /// </summary>
        private static void OnListenAttachedPropertyChanged(DependencyObject obj,
          DependencyPropertyChangedEventArgs e)
        {
            (obj as ListAdControl).datacontext_PropertyChanged(obj, e);
        }

        /// <summary>
        /// Zone of the ad currently loaded; UpdateHtml compares against it so a new DataContext
        /// with the same zone does not reload the page.
        /// </summary>
        private string _adZoneId;
        private Uri _adUri;
        /// <summary>
        /// Null until the page sends a "URL" message and reset on every zone change, so taps before
        /// that do nothing.
        /// </summary>
        private string _adLinkUrl;
        /// <summary>
        /// Set on Loaded and cleared on Unloaded; it stops DataContext changes from driving the
        /// browser while the control is off the visual tree.
        /// </summary>
        private bool _loaded;

        public ListAdControl()
        {
            InitializeComponent();

            Loaded += ListAdControl_Loaded;
            Unloaded += ListAdControl_Unloaded;

            WebBrowser.ScriptNotify += ScriptNotifyHandler;
            WebBrowser.Loaded += WebBrowser_Loaded;
            BlockingCanvas.Tap += TapHandler;

            // A Binding with no path binds to the DataContext itself.
            SetBinding(ListenAttachedProperty, new Binding());
        }


        private void datacontext_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before the first Loaded, the data context is picked up by WebBrowser_Loaded instead.
            if (_loaded)
                UpdateHtml();
        }

        private void ListAdControl_Loaded(object sender, RoutedEventArgs e)
        {
            _loaded = true;
        }

        private void ListAdControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _loaded = false;
        }

        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the last Border in the browser's visual tree; if there is none, Last
                // throws, the catch swallows it, and neither the gesture handlers nor the first
                // UpdateHtml run.
                var b = WebBrowser.Descendants<Border>().Last() as Border;
                b.ManipulationDelta += Border_ManipulationDelta;
                b.ManipulationStarted += border_ManipulationStarted;
                b.ManipulationCompleted += Border_ManipulationCompleted;
                b.DoubleTap += border_DoubleTap;
                // Covers a DataContext that was set before the browser was loaded.
                UpdateHtml();
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Reloads only when the DataContext is an AdItem whose zone differs from the one shown;
        /// null or other types leave the ad as it is. The row is first collapsed to 1 px, with
        /// browser and canvas at 0 and taps disabled, until the new page reports its height and
        /// link. A null page URI navigates to an empty string so the old ad no longer shows.
        /// </summary>
        public void UpdateHtml()
        {
            AdItem d = DataContext as AdItem;
            if (d != null && _adZoneId != d.ZoneId )
            {
                _adZoneId = d.ZoneId;
                _adLinkUrl = null;
                LayoutRoot.Height = 1;
                WebBrowser.Height = 0;
                BlockingCanvas.Height = 0;
                LayoutRoot.Margin = new Thickness(0, 0, 0, 0);
                BlockingCanvas.IsHitTestVisible = false;
                _adUri = AdModel.GetTemporaryAdPageUri(d.ZoneId);
                if (_adUri != null)
                {
                    WebBrowser.Navigate(_adUri);
                }
                else
                {
                    WebBrowser.NavigateToString("");
                }
            }
        }

        #region Events

        /// <summary>
        /// Expects "prop||val". Because empty entries are removed, "URL||" gives one part and is
        /// ignored, as is any message with more than one separator. For "height", "100" gives 144
        /// for the row, browser and canvas, with a 40 bottom margin. "0" gives a 1 px row with no
        /// margin and a 0 browser. A non-numeric height makes int.Parse throw, and the catch leaves
        /// the sizes unchanged.
        /// </summary>
        public void ScriptNotifyHandler(object sender, NotifyEventArgs args)
        {
            try
            {
                string[] separator = new string[] { "||" };
                string[] parts = args.Value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    string prop = parts[0];
                    string val = parts[1];
                    if (prop == "URL")
                    {
                        _adLinkUrl = val;
                        // From here on, taps land on the canvas and go to TapHandler rather than
                        // to the page.
                        BlockingCanvas.IsHitTestVisible = true;
                    }
                    else if (prop == "height")
                    {
                        var adHeight = int.Parse(val);
                        var height = adHeight * 1.44;
                        if (adHeight == 0)
                        {
                            LayoutRoot.Height = 1;
                            LayoutRoot.Margin = new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            LayoutRoot.Height = height;
                            LayoutRoot.Margin = new Thickness(0, 0, 0, 40);
                        }
                        WebBrowser.Height = height;
                        BlockingCanvas.Height = height;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Absolute URIs are cancelled in the embedded browser and opened externally instead;
        /// relative ones load in place.
        /// </summary>
        private void AdNavigating(object sender, NavigatingEventArgs e)
        {
            try
            {
                if (e.Uri.IsAbsoluteUri)
                {
                    e.Cancel = true;
                    OpenLinkToExternalBrowser(e.Uri);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs only after the page has reported a link; a malformed link makes the Uri constructor
        /// throw, which is swallowed.
        /// </summary>
        private void TapHandler(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_adLinkUrl))
                {
                    OpenLinkToExternalBrowser(new Uri(_adLinkUrl));
                }
            }
            catch (Exception)
            {
            }
        }

        // Creates a WebBrowserTask that's configured to open a URL.
        void OpenLinkToExternalBrowser(Uri uri)
        {
            // The link is reported to the tracker before the browser task is launched.
            TrackerWrapper.ShowAdEvent(uri + "");
            WebBrowserTask webBrowserTask = new WebBrowserTask { Uri = uri };
            webBrowserTask.Show();
        }

        #endregion Events.

        #region ManipulationEvents

        void border_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {

        }

        // Event handler for the ManipulationCompleted event.
        void Border_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Only a non-inertial completion without expansion is let through.
            if (e.IsInertial ||
                e.FinalVelocities == null ||
                e.FinalVelocities.ExpansionVelocity.X != 0 ||
                e.FinalVelocities.ExpansionVelocity.Y != 0)
            {
            // Marking the event handled stops it from being routed further.
            e.Handled = true;
            }
        }

        // Event handler for the ManipulationDelta event.
        // Disable scaling and dragging.
        void Border_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Any scaling is blocked.
            if (e.DeltaManipulation.Scale.X != 0 ||
                e.DeltaManipulation.Scale.Y != 0)
            {
                e.Handled = true;
            }

            // Any translation is blocked.
            if (e.DeltaManipulation.Translation.X != 0 ||
                e.DeltaManipulation.Translation.Y != 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Double taps on the border are marked handled and go no further.
        /// </summary>
        void border_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }        

        #endregion ManipulationEvents.


    }
}

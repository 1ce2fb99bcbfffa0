using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using LinqToVisualTree;

namespace Cytedex.Utils
{
    /// <summary>
    /// Keeps a WebBrowser from zooming or scrolling, as the flags say: once the browser is loaded,
    /// the last Border inside it (the surface that receives touch) has its gestures consumed.
    /// </summary>
    public class WebBrowserHelper
    {
        private WebBrowser _browser;

        public bool ZoomDisabled { get; set; }
        public bool ScrollDisabled { get; set; }

        public WebBrowserHelper(WebBrowser browser)
        {
            _browser = browser;
            _browser.Loaded += Browser_Loaded;
        }

        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var border = _browser.Descendants<Border>().Last() as Border;
                border.ManipulationDelta += Border_ManipulationDelta;
                border.DoubleTap += Border_DoubleTap;
            }
            catch (Exception)
            {
            }
        }

        private void Border_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (ZoomDisabled && (e.DeltaManipulation.Scale.X != 0 || e.DeltaManipulation.Scale.Y != 0))
                e.Handled = true;
            if (ScrollDisabled && (e.DeltaManipulation.Translation.X != 0 || e.DeltaManipulation.Translation.Y != 0))
                e.Handled = true;
        }

        private void Border_DoubleTap(object sender, GestureEventArgs e)
        {
            // Double tap zooms the page, so it is swallowed while zoom is disabled.
            if (ZoomDisabled)
                e.Handled = true;
        }
    }
}

/*
 * Shows the details of the one stock whose id is in the page query string. OnNavigatedTo reads the
 * id and calls fetch, or goes back when no id is present, and the refresh button calls fetch
 * again. fetch hides the contents and sets IsFetching, which disables refresh and shows the
 * overlay, then asks Stock.Fetch for data. The callback fills the fields, colors the change
 * percentage, starts the chart image and clears IsFetching. A null stock shows the failure message
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using PressEngine;
using PressEngine.ExtensionMethods;

namespace Cytedex.Views
{
    public partial class StockPage : PhoneApplicationPage
    {
        /// <summary>
        /// This pattern is compared with the change percentage after its first character is
        /// removed, so a signed zero such as "-0.00%" or "+0.00%" counts as no change.
        /// </summary>
        private const string ZERO_PERCENTAGE_PATTERN = "0.00%";

        private string _stockId;
        private bool _isFetching;
        /// <summary>
        /// The setter acts only on a real change, toggling the third application bar button (picked
        /// by index) and the loading overlay together, so both follow the fetch state.
        /// </summary>
        private bool IsFetching
        {
            get
            {
                return _isFetching;
            }
            set
            {
                if (_isFetching != value)
                {
                    _isFetching = value;
                    var refreshButton = base.ApplicationBar.Buttons[2] as Microsoft.Phone.Shell.ApplicationBarIconButton;
                    if (refreshButton != null) refreshButton.IsEnabled = !value;
                    if (value)
                        loadingOverlay.ShowOverlay(false);
                    else
                        loadingOverlay.HideOverlay();
                }
            }
        }

        public StockPage()
        {
            InitializeComponent();
            // The arrow stays hidden until the first successful fetch picks its image.
            arrow.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Gets stock data.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // On success the id is kept in _stockId so later refreshes can reuse it.
            if (NavigationContext.QueryString.TryGetValue("id", out _stockId))
            {
                fetch();
            }
            else
            {
                // Without an id there is nothing to show, so the page goes back when it can;
                // otherwise it stays empty.
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
        }

        private void fetch()
        {
            // Rejects an empty id and any second fetch while one is running, such as a refresh tap
            // during loading.
            if (string.IsNullOrEmpty(_stockId) || IsFetching) return;

            contents.Visibility = Visibility.Collapsed;

            IsFetching = true;
            Stock.Fetch(_stockId, stock =>
            {
                // Set before the null check, so a failed fetch also drops the bindings to the
                // previous stock.
                LayoutRoot.DataContext = stock;
                if (stock != null)
                {
                    turnoverField.Label = AppResources.FinanceTurnover;
                    // The turnover field is filled in code through StockField's properties, with
                    // the units and euro texts appended from AppResources.
                    turnoverField.ValueExtra = string.Format("{0} {1}", stock.TurnoverUnits, AppResources.Units.ToLower());
                    turnoverField.Value = string.Format("{0} {1}", stock.TurnoverMillions, AppResources.MillionEuros);

                    // Trace: "-1.25%" is negative and "1.25%" is not the zero pattern, so it is
                    // shown red with "1.25%". "-0.00%" fails both sign branches and falls to the
                    // neutral branch, which strips the '-' and shows "0.00%".
                    if (stock.ChangePercentage != null && stock.ChangePercentage.ValidateSignedNumber() == PressEngine.ExtensionMethods.NumberSign.Negative && stock.ChangePercentage.Remove(0, 1) != ZERO_PERCENTAGE_PATTERN)
                    {
                        arrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons/icon-market-down.png", UriKind.Relative));
                        changePercentageValue.Foreground = Application.Current.Resources["financeRedColor"] as System.Windows.Media.Brush;
                        changePercentageValue.Text = stock.ChangePercentage.Remove(0, 1);
                    }
                    else if (stock.ChangePercentage != null && stock.ChangePercentage.ValidateSignedNumber() == PressEngine.ExtensionMethods.NumberSign.Positive && stock.ChangePercentage.Remove(0, 1) != ZERO_PERCENTAGE_PATTERN)
                    {
                        arrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons/icon-market-up.png", UriKind.Relative));
                        changePercentageValue.Foreground = Application.Current.Resources["financeGreenColor"] as System.Windows.Media.Brush;
                        changePercentageValue.Text = stock.ChangePercentage.Remove(0, 1);
                    }
                    else
                    {
                        arrow.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons/icon-market-still.png", UriKind.Relative));
                        changePercentageValue.Foreground = Application.Current.Resources["financePurpleColor"] as System.Windows.Media.Brush;
                        // Also reached when ChangePercentage is null or empty, which is shown as it
                        // is. A leading '0' means there is no sign to strip, so "0.00%" stays as it
                        // is, while "+0.00%" becomes "0.00%".
                        char c = string.IsNullOrEmpty(stock.ChangePercentage) ? '0' : stock.ChangePercentage[0];
                        if (!c.Equals('0'))
                        {
                            changePercentageValue.Text = stock.ChangePercentage.Remove(0, 1);
                        }
                        else
                        {
                            changePercentageValue.Text = stock.ChangePercentage;
                        }
                    }
                    arrow.Visibility = Visibility.Visible;

                    // new Uri(string) takes GraphUrl as an absolute URI and throws otherwise.
                    // chartImage gets the bitmap only in ImageOpened, so the chart is not replaced
                    // until the new image has opened.
                    var img = new System.Windows.Media.Imaging.BitmapImage(new Uri(stock.GraphUrl));
                    img.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.BackgroundCreation;
                    img.ImageOpened += (s, e) => chartImage.Source = s as System.Windows.Media.Imaging.BitmapImage;

                    updateFailedMsg.Visibility = Visibility.Collapsed;
                    contents.Visibility = Visibility.Visible;

                    // A positive RealTimeStockLevels selects the real-time order book title; zero
                    // or less selects the delayed one.
                    if (SessionManager.Instance.RealTimeStockLevels > 0)
                        orderBookTitle.Text = AppResources.FinanceOrderBook.ToUpper();
                    else
                        orderBookTitle.Text = AppResources.FinanceOrderBookDelayed.ToUpper();

                    TrackerWrapper.ShowStockEvent(stock.Id, stock.Name);
                    analyticsJSControl.SendSpringEvent(new string[] { "osake", stock.Id });
                }
                else
                {
                    updateFailedMsg.Visibility = Visibility.Visible;
                    contents.Visibility = Visibility.Collapsed;
                }

                // Cleared for both outcomes, which re-enables refresh and hides the overlay.
                IsFetching = false;
            });
        }

        private void Info_Click(object sender, EventArgs e)
        {
            (App.Current as App).NavigateToInfo();
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            (App.Current as App).NavigateToSettings();
        }
        
        /// <summary>
        /// Goes through the same guards as any fetch, so it is ignored while a fetch is in
        /// progress.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            fetch();
        }
    }
}

/*
 * Builds the daily paper pivot view. When its load handler runs, it shows the current paper's
 * front image and date, then fills a stack panel with one DailyPaperListItem per older paper from
 * App.PressEngine, newest first. Taps on the current paper or on any list item all go to
 * DailyPaperTap. That handler raises DailyPaperSelected with the chosen paper's id for subscribers
 * to act on.
 */
using Cytedex.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PressEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Browser;

namespace Cytedex.Views
{
    public partial class DailyPaperMainPivotItem : UserControl
    {


        public DailyPaperMainPivotItem()
        {
            InitializeComponent();
        }

        void DailyPaperMainPivotItem_Loaded(object sender, RoutedEventArgs e)
        {
            setFrontPageImage();
            CurrentDailyPaperDate.Text = App.PressEngine.DailyPaperDate("");
            setupPaperList();
        }

        /// <summary>
        /// If the engine has no front image URL yet, this asks it to load one and leaves the image
        /// unset. The image appears only on a later call, once the URL is filled.
        /// </summary>
        public void setFrontPageImage() {
            //Load DailyPaper's front image
            if (!String.IsNullOrEmpty(App.PressEngine.DailyPaperFrontImage))
            {
                FrontPageImage.Source = new BitmapImage(new Uri(App.PressEngine.DailyPaperFrontImage, UriKind.Absolute));
            }
            else{
                App.PressEngine.LoadTodaysPaperFrontImage();
            }
        }
        
        public delegate void DailyPaperSelectionEventHandler(object sender, DailyPaperSelectionArgs e);
        public event DailyPaperSelectionEventHandler DailyPaperSelected;

        private void DailyPaperTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            DailyPaperSelectionArgs selectedPaper = new DailyPaperSelectionArgs();

            // Defaults to the id built from the current paper's date, so taps from any sender
            // other than a list item select today's paper.
            selectedPaper.SelectedDay = DailyPaper.createId(App.PressEngine.DailyPaperDate(""));
            if (sender.GetType() == typeof(DailyPaperListItem))
            {
                selectedPaper.SelectedDay = (sender as DailyPaperListItem).Id;
            }

            DailyPaperSelected(this, selectedPaper);
        }

        private void setupPaperList()
        {
            List<DailyPaper> papersList = App.PressEngine.OldDailyPapers();

            if (papersList.Count == 0)
            {
                NoSavedPapersText.Visibility = Visibility.Visible;
                return;
            }
            else { NoSavedPapersText.Visibility = Visibility.Collapsed; }

            // Sorts by the date parsed as dd.MM.yyyy. Dates that fail to parse sort as DateTime(0)
            // and so end up last: for example, 05.03.2013 comes before 28.02.2013, which comes
            // before a malformed date.
            papersList = papersList.OrderByDescending(o => { DateTime date; bool success = DateTime.TryParseExact(o.Date, "dd.MM.yyyy",System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out date); return success ? date : new DateTime(0); }).ToList();

            // Clears earlier items first so that repeated loads don't duplicate the list.
            OldPapersStackPanel.Children.Clear();
            foreach (DailyPaper paper in papersList) {
                DailyPaperListItem item = new DailyPaperListItem();
                item.Date = paper.Date;
                item.DayOfWeek = paper.Weekday;
                item.Id = paper.Id;
                item.Margin = new Thickness(0,10,10,0);

                item.Tap += DailyPaperTap;

                OldPapersStackPanel.Children.Add(item);
            }
        }

    }

    public class DailyPaperSelectionArgs : EventArgs
    {
        public string SelectedDay { get; set; }
    }
}

/*
 * A user control showing one saved daily paper in a list. The Date and DayOfWeek setters copy
 * their value straight into the matching text elements, while Id is only stored for the tap
 * handler that reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Security.Cryptography;


namespace Cytedex.Views
{
    public partial class DailyPaperListItem : UserControl
    {
        string date;
        public string Date
        {
            get { return date; }
            set {
                date = value;
                DateText.Text = date;
            }
        }

        string dayOfWeek;
        public string DayOfWeek
        {
            get { return dayOfWeek; }
            set
            {
                dayOfWeek = value;
                DayOfWeekText.Text = dayOfWeek;
            }
        }

        public string Id { get; set; }

        public DailyPaperListItem()
        {
            InitializeComponent();
            
        }

       
        
    }
}

/*
 * A square tile showing a title, a value, a subtitle and a time, with each setter writing straight
 * into its text block. The tile starts disabled and moves between the enabled and disabled visual
 * states when IsEnabled changes. A percentage value picks a Negative, Positive or Still state and
 * has its sign removed from the shown text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Cytedex.Views
{
    public partial class FinanceSquareItem : UserControl
    {
        /// <summary>
        /// These defaults are not copied into the text blocks; the XAML text stays until a setter
        /// runs.
        /// </summary>
        private string title = "DEFAULT";
        private string mainValueString = "Default";
        private string time = "00:00";
        private string mainValueSubtitle;

        public FinanceSquareItem()
        {
            InitializeComponent();
            // IsEnabled is set before the handler is attached, so no visual state change runs
            // here; the handler reacts only to later changes.
            this.IsEnabled = false;
            this.IsEnabledChanged += FinanceSquareItem_IsEnabledChanged;
        }

        private void FinanceSquareItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var newState = (bool)e.NewValue;
            VisualStateManager.GoToState(this, newState ? "enabled" : "disabled", false);
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                TitleText.Text = title;
            }
        }

        /// <summary>
        /// Only values containing % change the state, and a minus is checked before a plus. For
        /// example, "-1.25%" goes Negative and shows "1.25%", "+0.40%" goes Positive and shows
        /// "0.40%", and "0.00%" goes Still. A "-" or a value without % is shown unchanged and keeps
        /// the previous state.
        /// </summary>
        public string MainValue
        {
            get { return mainValueString; }
            set
            {
                mainValueString = value;
                if (this.mainValueString == "-")
                {
                    MainValueText.Text = this.mainValueString;
                    return;
                }
                else
                {
                    if (mainValueString.Contains("%") && mainValueString.Contains("-"))
                    {
                        
                        VisualStateManager.GoToState(this, "Negative", false);
                        // Replace removes every minus in the string, not only the leading one.
                        MainValueText.Text = this.mainValueString.Replace("-","");
                    }

                    else if (mainValueString.Contains("%") && mainValueString.Contains("+"))
                    {
                        VisualStateManager.GoToState(this, "Positive", false);
                        MainValueText.Text = mainValueString.Replace("+", "");
                    }


                    else if (mainValueString.Contains("%"))
                    {
                        VisualStateManager.GoToState(this, "Still", false);
                        MainValueText.Text = mainValueString;
                    }
                    else
                    {
                        MainValueText.Text = mainValueString;
                    }
                }
                
            }
        }

        public string Time
        {
            get { return time; }
            set {
                time = value;
                TimeText.Text = time;
            }
        }

        public string MainValueSubtitle
        {
            get { return mainValueSubtitle; }
            set
            {
                mainValueSubtitle = value;
                MainValueSubtitleText.Text = mainValueSubtitle;
            }
        }
    }
}

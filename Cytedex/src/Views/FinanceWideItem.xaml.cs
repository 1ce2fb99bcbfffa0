/*
 * A wide row showing a title, a signed value, a current value, a subtitle and a time. Each setter
 * writes into its text block. MainValue also selects the Still, Negative or Positive visual state
 * and strips signs from the shown value, and MainValueSubtitle adds a unit suffix.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Cytedex.Views
{
    public partial class FinanceWideItem : UserControl
    {
        /// <summary>
        /// Defaults are not pushed into the text blocks; the XAML text shows until a setter runs.
        /// </summary>
        private string title = "DEFAULT";
        private string mainValue = "Default";
        private string time = "00:00";
        private string mainValueSubtitle = "Default";
        private string currentValue = "Default";

        public FinanceWideItem()
        {
            InitializeComponent();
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

        public string MainValue
        {
            get { return mainValue; }
            set
            {
                mainValue = value;
                // If no branch matches, the text falls back to "-": a value with no sign and not
                // "0.00%" shows as "-".
                var val = "-";

                // "-" means no data: it is shown as it is, with the still state.
                if (mainValue == "-")
                {
                     VisualStateManager.GoToState(this, "Still", false);
                }
                else
                {
                    // TrimStart removes any run of leading signs, so "+0.00%" and "-0.00%" both
                    // count as zero and show "0.00%" in the Still state. The comparison is exact,
                    // so "0.0%" does not match here.
                    if (mainValue.TrimStart('-', '+') == "0.00%")
                    {
                        val = mainValue.Replace("-", "");
                        val = val.Replace("+", "");
                        VisualStateManager.GoToState(this, "Still", false);
                    }
                    else if (mainValue.Contains("-"))
                    {
                        // Contains looks anywhere in the string, and the minus is tested before
                        // the plus. For example, "-2.10%" shows "2.10%" in the Negative state.
                        val = mainValue.Replace("-", "");
                        VisualStateManager.GoToState(this, "Negative", false);

                    }

                    else if (mainValue.Contains("+"))
                    {
                        // For example, "+1.50%" shows "1.50%" in the Positive state.
                        val = mainValue.Replace("+", "");
                        VisualStateManager.GoToState(this, "Positive", false);
                    }

                    
                }
                ValueText.Text = val;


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
                // The suffix is stored with the value, so after setting "12.3" the getter returns
                // "12.3 M€".
                mainValueSubtitle = value + " M€";
                MainValueSubtitleText.Text = mainValueSubtitle;
            }
        }

        public string CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                CurrentValueText.Text = currentValue;
            }
        }
    }
}

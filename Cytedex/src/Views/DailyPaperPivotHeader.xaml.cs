/*
 * A pivot header whose underline colour depends on the Section in its DataContext. On load it
 * starts from the default section colour resource and switches to the themes, news or stock market
 * colour for three specific section names. Underline exposes the underline's visibility directly.
 */
using PressEngine;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Cytedex.Views
{
    public partial class DailyPaperPivotHeader : UserControl
    {
        public Visibility Underline
        {
            set { underLine.Visibility = value; }
            get { return underLine.Visibility; }
        }
        
        public DailyPaperPivotHeader()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(DailyPaperPivotHeader_Loaded);
        }

        void DailyPaperPivotHeader_Loaded(object sender, RoutedEventArgs e)
        {
            Section section = base.DataContext as Section;
            if (section != null)
            {
                // Each resource is unboxed as Color, so every key used here must hold a Color
                // value.
                Color color = (Color)Application.Current.Resources["defaultSectionColorRgb"];

                // These three names, and any name not matched below, keep the default colour. With
                // no Section in DataContext, the stroke is left as it was.
                if (section.Name == "Pääkirjoitus" || section.Name == "Kolmossivu" || section.Name == "Analyysi")
                {
                    color = (Color)Application.Current.Resources["defaultSectionColorRgb"];
                }
                else if (section.Name == "Teemat")
                {
                    color = (Color)Application.Current.Resources["themesSectionColorRgb"];
                }
                else if (section.Name == "Uutiset")
                {
                    color = (Color)Application.Current.Resources["newsSectionColorRgb"];
                }
                else if (section.Name == "Pörssi")
                {
                    color = (Color)Application.Current.Resources["stockMarketSectionColorRgb"];
                }

                underLine.Stroke = new SolidColorBrush(color);
            }
        }


    }
}

/*
 * Chooses this control's ContentTemplate whenever its content changes. ArticleTemplate is used
 * when the content is a VisualItemContainer whose section name equals one fixed string;
 * ListTemplate covers every other case, including null content or a container without a section.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cytedex.Views
{
    public class DailyTemplateSelector : ContentControl
    {
        public DataTemplate ListTemplate { get; set; }
        public DataTemplate ArticleTemplate { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Runs after the base call so the template follows each new content.
            base.ContentTemplate = SelectDailyTemplate(newContent, this);
        }

        private DataTemplate SelectDailyTemplate(object item,
            DependencyObject container)
        {
            PressEngine.VisualItemContainer svi = item as PressEngine.VisualItemContainer;
            if (svi != null)
            {
                PressEngine.Section s = svi.Section;
                if (s != null && s.Name == "Pääkirjoitus")
                {
                    return this.ArticleTemplate;
                }
            }
            return this.ListTemplate;
        }
    }
}

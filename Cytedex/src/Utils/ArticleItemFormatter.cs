/*
 * Lays out an article list item through its IRequestLayoutChange view. Tall images get the tall
 * layout. The description is split across two TextBlocks, so the top block fills up to its
 * MaxHeight and the remaining words flow into the bottom block.
 */
using System;
using System.Windows.Controls;
using PressEngine;
using System.Windows.Markup;

namespace Cytedex.Utils
{
    public class ArticleItemFormatter
    {
        public static void RequestLayoutChange(IRequestLayoutChange obj, object context, string desiredImageProperty)
        {
            var article = (Article)context;
            // desiredImageProperty must name a public Article property that holds an ArticleImage;
            // otherwise the lookup returns null, the cast fails, or image.IsTall throws.
            var image = (ArticleImage)typeof(Article).GetProperty(desiredImageProperty).GetValue(article);
            if (image.IsTall)
            {
                obj.LayoutTallImage();
            }
            obj.LayoutDescription((TextBlock top, TextBlock bottom) =>
            {
                SplitDescription(article.Description, top, bottom);
            });
        }

        /// <summary>
        /// Words are added one at a time, and top.ActualHeight is checked after each word to find
        /// the first word that overflows.
        /// </summary>
        static void SplitDescription(string text, TextBlock top, TextBlock bottom)
        {
            var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var prev = string.Empty;
            top.Text = string.Empty;
            bottom.Text = string.Empty;
            top.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            for (int i = 0; i < words.Length; i++)
            {
                top.Text += words[i];
                // If MaxHeight is left at its default of infinity, this never triggers, and all
                // words stay in top with a trailing space.
                if (top.ActualHeight > top.MaxHeight)
                {
                    // Example: for words "A B C", where adding C overflows, top reverts to "A B"
                    // and bottom receives "C" plus any later words. The top block is then
                    // bottom-aligned.
                    top.Text = prev;
                    bottom.Text = words[i];
                    i++;
                    for (; i < words.Length; i++ )
                    {
                        bottom.Text += ' ' + words[i];
                    }
                    top.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    break;
                }
                prev = top.Text;
                top.Text += ' ';
            }
        }
    }
}

/*
 * Builds complete HTML pages for articles to be shown in a browser control. GenerateHtml wraps one
 * article, and GenerateHtmlFromArticles joins several with separators; both use HtmlHeader for CSS
 * built from the app settings and theme brushes, plus the ArticleScript resource. HtmlBody emits
 * the article markup, HTML-encoding text fields and escaping tag values for JavaScript literals.
 * GenerateArticleToStorage writes the page to ArticleContent/Article.html in isolated storage and
 * copies both embedded fonts beside it, because the stylesheet loads them by relative file name.
 * The header needs Application.Current resources, including the "settings" entry and the named
 * color brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using PressEngine;
using System.IO.IsolatedStorage;
using System.IO;
using System.Net;
using System.Windows.Resources;

namespace Cytedex.Utils
{
    public class ArticleHtml
    {
        /// <summary>
        /// A null article gives an empty string, not an empty page. The two flags are inverted for
        /// HtmlBody: isDailyPaper true hides the timestamp and picks the daily-paper caption
        /// colors, and disableTagWordClick true drops the onClick handlers on category tags.
        /// </summary>
        public static string GenerateHtml(Article article, string adZoneId, string[] springIds, bool isDailyPaper = false, bool disableTagWordClick = false)
        {
            if (article == null)
            {
                return "";
            }

            string articleHtml = "<!DOCTYPE html>";
            articleHtml += "<html>" + HtmlHeader(isDailyPaper) + "<body>";
            articleHtml += HtmlBody(article, adZoneId, springIds, !isDailyPaper, !disableTagWordClick);
            articleHtml += "</body></html>";

            return articleHtml;
        }

        // Special case for daily paper page. Produce a view of the given articles.
        public static string GenerateHtmlFromArticles(IEnumerable<Article> articles)
        {
            if (articles == null)
            {
                return "";
            }

            string articleHtml = "<!DOCTYPE html>";
            articleHtml += "<html>" + HtmlHeader(true) + "<body>";

            // Last enumerates the sequence once before the loop and throws
            // InvalidOperationException on an empty sequence. Each article is rendered with no ad,
            // no tracking ids, no timestamp and no clickable tags.
            Article lastArticle = articles.Last();

            foreach (Article article in articles)
            {
                articleHtml += HtmlBody(article, null, null, false, false);

                if (!String.IsNullOrEmpty(article.Author))
                {
                    articleHtml += "<br/>";
                }

                // Puts a separator between articles but not after the final one. The test uses
                // Article.Equals, so any article that compares equal to the last one also gets no
                // separator.
                if (!article.Equals(lastArticle))
                {
                    articleHtml += "<br/><hr><br/>";
                }
            }

            articleHtml += "</body></html>";

            return articleHtml;
        }

        /// <summary>
        /// Returns a fragment without html or body tags, in this order: preline, title, info block
        /// (timestamp and categories), video or image, story, author, ad block and tracking
        /// scripts. Categories, VideoContent and ArticleImage are dereferenced without null checks,
        /// so they must be set.
        /// </summary>
        private static string HtmlBody(Article article, string adZoneId, string[] springIds, bool showTimestamp = true, bool allowTagWordClick = true)
        {
            string articleHtml = "";

            // Article title
            if (!string.IsNullOrEmpty(article.Preline))
            {
                articleHtml += "<span class=\"preline\">" + HttpUtility.HtmlEncode(article.Preline) + "</span>";
            }
            articleHtml += "<h2>" + HttpUtility.HtmlEncode(article.Title) + "</h2>";

            // Start article info section (i.e., timestamp and categories)
            articleHtml += "<div class=\"articleinfo\">";

            // Timestamp for single articles
            if (showTimestamp)
            {
                articleHtml += "<span class=\"timestamp articleinfo\">" + article.displayTimestamp() + "</span>";
            }

            // Categories
            if (article.Categories.Count > 0)
            {
                foreach (ArticleCategory category in article.Categories)
                {
                    string word_click = "";
                    if (allowTagWordClick)
                    {
                        word_click = " onClick=\"tagWordClicked('" + JsStringEncode(category.Slug) + "', '" + JsStringEncode(category.Name) + "');\"";
                    }
                    articleHtml += "<span class=\"category articleinfo\"" + word_click + ">" + HttpUtility.HtmlEncode(category.Tag) + "</span> ";
                }
            }

            // End info section
            articleHtml += "</div>";

            // Image or video
            if (article.VideoContent.Count > 0)
            {
                foreach (ArticleVideo video in article.VideoContent)
                {
                    articleHtml += VideoEmbed(video.Id, video.Type);
                }
            }
            else if (!String.IsNullOrEmpty(article.ArticleImage.Url))
            {
                // The credit line goes above the image with a "KUVA:" prefix. Without a credit, a
                // single break keeps the same spacing before the image.
                if (!String.IsNullOrEmpty(article.ImageAuthor))
                {
                    articleHtml += "<br/><span class=\"imageauthor\">KUVA: " + HttpUtility.HtmlEncode(article.ImageAuthor) + "</span><br/>";
                }
                else
                {
                    articleHtml += "<br/>";
                }

                articleHtml += "<div class=\"imageContainer\">";
                articleHtml += "<img src=\"" + HttpUtility.HtmlEncode(article.ArticleImage.Url) + "\">";
                articleHtml += "</div>";

                if (!String.IsNullOrEmpty(article.ImageCaption))
                {
                    articleHtml += "<span class=\"caption\">" + HttpUtility.HtmlEncode(article.ImageCaption) + "</span>";
                }
            }

            // Story 
            articleHtml += article.Story;

            // Author 
            if (!String.IsNullOrEmpty(article.Author))
            {
                articleHtml += "<span class=\"author\">" + HttpUtility.HtmlEncode(article.Author) + "</span>";
            }

            // Ad container
            if (!String.IsNullOrEmpty(adZoneId))
            {
                // The ad block is emitted only for a non-empty zone id; the daily-paper view
                // passes null. The id is placed into a single-quoted JavaScript literal as given.
                articleHtml += "<div id=\"ad_container\" style=\"margin-top: 20px; margin-bottom: 5px;\">";
                articleHtml += "<script src=\"http://eu2.madsone.com/js/tags.js\"></script>";
                articleHtml += "<script>MADSAdrequest.adrequest({"
                            + "pid: '" + adZoneId + "', "
                            + "adspace_width_max: 300, adspace_height_max: 300"
                            + "});</script>";
                articleHtml += "</div>";
            }

            // Spring script code
            if (springIds != null)
            {
                // Each non-empty id is lowercased, spaces become underscores, and ä, ö and å are
                // folded before URI escaping. For example {"Talous Uutiset", null} gives
                // "/talous_uutiset".
                string springMetaIds = String.Empty;
                foreach (string springId in springIds)
                {
                    if (!String.IsNullOrEmpty(springId))
                    {
                        springMetaIds += "/" + Uri.EscapeDataString(springId.ToLower().Replace(" ", "_").Replace("ä", "a").Replace("ö", "o").Replace("å", "a"));
                    }
                }

                if (!String.IsNullOrEmpty(springMetaIds))
                {
                    // The page id is the base path, then the joined ids, then "/" and the article
                    // id, for example ".../wp_app/talous_uutiset/" followed by the Id. When every
                    // id is null or empty, no tracking script is added.
                    var springPageId = "http://app.publisher.example/wp_app" + springMetaIds + "/" + article.Id;
                    articleHtml += "<script type=\"text/javascript\" src=\"http://app.publisher.example/assets/spring.js\"></script>";
                    articleHtml += "<script type=\"text/javascript\">";
                    articleHtml += "var sp_e0 = { \"s\" : \"SPRING_SITE_ID\", \"cp\" : \"mobiili/wp\", \"url\" : \"" + springPageId + "\"};";
                    articleHtml += "spring.c(sp_e0);";
                    articleHtml += "</script>";
                }
            }

            return articleHtml;
        }

        private static string HtmlHeader(bool isDailyPaper)
        {
            // Define some "constants".
            var settings = Application.Current.Resources["settings"] as Settings;
            // Math.Round on a double rounds halves to even, so a setting of 16.5 gives "16px" for
            // content and "18px" for the author, while 16.6 gives "17px" and "19px".
            var contentFontSize = Math.Round(settings.ArticleContentFontSize) + "px";
            var contentFontSizeAuthor = (Math.Round(settings.ArticleContentFontSize) + 2) + "px";
            var contentFontSizeTimestamp = "13px";
            var sectionHeadingFontSize = (Math.Round(settings.ArticleSectionHeadingFontSize)) + "px";
            var mainHeadingFontSize = (Math.Round(settings.ArticleHeadingFontSize)) + "px";
            var captionFontSize = (13) + "px";
            var categoryFontSize = (11) + "px";

            // Colors.
            var contentFontColor = convertResourceColorToString("primaryTextColor");
            var captionFontColor = convertResourceColorToString("secondaryTextColor");
            var captionBackgroundColor = convertResourceColorToString("imageCaptionDailyPaperBackgroundColor");
            var infoFontColor = convertResourceColorToString("articleTimestampFontTextColor");
            var sectionFontColor = convertResourceColorToString("articleSectionFontColor");

            var categoryBackgroundColor = convertResourceColorToString("articleCategoryBackgroundColor");
            var categoryFontColor = convertResourceColorToString("articleCategoryForegroundColor");

            // Non-daily pages swap the caption text and background to the resources for the dark
            // caption style. The daily paper keeps the secondary text color on its own caption
            // background.
            if (!isDailyPaper)
            {
                captionFontColor = convertResourceColorToString("captionTextOnBlackBackgroundColor");
                captionBackgroundColor = convertResourceColorToString("imageCaptionBackgroundColor");
            }

            StringBuilder html = new StringBuilder();

            html.Append("<head>");
            html.Append("<meta name=\"viewport\" content=\"width=device-width,initial-scale=1.0, user-scalable=no, minimum-scale=1.0, maximum-scale=1.0\"/>");
            html.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            html.Append("<style>");
            html.Append("@font-face { font-family: 'Guardian Egypt';src: url('guardianegypt.ttf') format('truetype');} ");
            html.Append("@font-face { font-family: 'Guardian Sans';src: url('guardiansans.ttf') format('truetype');} ");
            // Braces are doubled so String.Format emits literal CSS braces. The transparent body
            // lets the host control's background show through.
            html.Append(String.Format("body {{background:{0};color:{1};font-family:'Guardian Sans',arial,serif;margin:0;margin-bottom:60px;padding:0;font-size:{2};line-height:127%}}",
                        "transparent", contentFontColor, contentFontSize));
            html.Append(String.Format("a {{color:{0}; text-decoration:none;}}", "red"));
            html.Append("img {margin:0px; padding:0px; border:0px}");
            html.Append(String.Format("h1 {{font-size:{0}; font-weight: normal; font-family:'Guardian Sans', Calibri, arial, sans-serif;margin:0;margin-bottom:10px;margin-top:-10px;padding:0;color:{1}}}",
                sectionHeadingFontSize, sectionFontColor));
            html.Append(String.Format("h2 {{font-size:{0}; font-weight: normal; font-family:'Guardian Sans', Calibri, arial, sans-serif;margin:0;margin-bottom:0px;margin-top:2px;padding:0;line-height:107%}}",
                mainHeadingFontSize));
            html.Append(String.Format("hl2 {{font-size:{0}; font-weight: bold; }}", contentFontSizeAuthor));
            html.Append(String.Format(".preline {{font-family:'Guardian Sans', Calibri, arial, sans-serif;magin:0;margin-bottom:2px;padding:0;}}"));
            html.Append(String.Format(".articleinfo {{vertical-align:middle;-ms-user-select: none;}}"));
            html.Append(String.Format(".timestamp {{color:{0};font-size:{1};margin-top:0px;font-family:'Guardian Sans', Calibri, arial, sans-serif;}}", infoFontColor, contentFontSizeTimestamp));
            html.Append(String.Format(".category {{color:{0};background-color:{1};font-size:{2};font-weight:bold;font-family:'Guardian Sans', Calibri, arial, sans-serif;margin:0px 0px 0px 8px;padding:3px 6px 1px 6px;}}", categoryFontColor, categoryBackgroundColor, categoryFontSize));
            // Ingress still hard-coded in css
            html.Append(String.Format(".ingress {{font-weight: bold; font-family:'Guardian Egypt', Times New Roman, arial, sans-serif;}}"));
            html.Append(String.Format(".author {{font-size:{0};line-height:100%;font-weight: bold; font-family:'Guardian Sans', Calibri, 'Courier New', arial, sans-serif;}}", contentFontSizeAuthor));
            html.Append(String.Format(".imageauthor {{color:{0};font-size:{1};line-height:100%;text-transform:uppercase; font-family:'Guardian Sans', Calibri, arial, sans-serif;}}", infoFontColor, contentFontSizeTimestamp));
            html.Append(String.Format(".caption {{color:{0};font-size:{1};line-height:120%;background-color:{2}; padding: 15px 10px 10px 10px; width: 94%; display: block; margin-top: -8px; font-family:'Guardian Sans', Calibri, arial, sans-serif;}}", captionFontColor, captionFontSize, captionBackgroundColor));

            // Video styles
            html.Append(".video-container { position: relative; padding: 0px; border: 0px; margin-top: 5px; margin-bottom: 5px; }");
            html.Append(".video-content { display: block; width: 100%; height: 186px }");
            html.Append(".video-play-button { width: 100%; height: 186px; top: 0px; position: absolute; opacity: 0.5; z-index: 2; ");
            html.Append("background: url('http://professional.player.qbrick.com/Html5/Web/images/video_play_button.png') no-repeat scroll center center transparent }");

            html.Append(".imageContainer { width: 100%; min-height: 186px; margin-top: 0px; margin-bottom: 0px; }");
            html.Append(".imageContainer img { width: 100% }");
            html.Append("</style>");
            html.Append("<script type=\"text/javascript\">");
            // ArticleScript is the only script the header adds. Handlers that the body emits, such
            // as tagWordClicked, must be defined either here or in the body's own scripts.
            html.Append(AppResources.ArticleScript);
            html.Append("</script>");
            html.Append("</head>");

            return html.ToString();
        }

        /// <summary>
        /// Emits placeholders only: the enum member name becomes a CSS class next to video-content,
        /// and the element id is "video" plus the encoded id, so id "123" gives "video123".
        /// </summary>
        private static string VideoEmbed(string videoId, ArticleVideo.VideoType videoType)
        {
            string embedCode = "";
            embedCode += "<div class=\"video-container\">";
            embedCode += "<div class=\"" + videoType.ToString() + " video-content\" id=\"video" + HttpUtility.HtmlEncode(videoId) + "\"></div>";
            embedCode += "<div class=\"video-play-button\"></div>";
            embedCode += "</div>";
            return embedCode;
        }


        private static string JsStringEncode(string value)
        {
            if (value == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// For example, a Color string "#FF1A2B3C" becomes "#1A2B3C".
        /// </summary>
        private static string convertResourceColorToString(string resourceName)
        {
            var brush = Application.Current.Resources[resourceName] as SolidColorBrush;
            // ToString wrongly includes the alpha channel, we just cut the first two nibbles (1 byte)
            // of the result, because we wish to ignore it and add a "#" at the beginning, to get correct color
            return "#" + brush.Color.ToString().Substring(3);
        }

        /// <summary>
        /// Writes into ArticleContent, which must already exist. GenerateArticleToStorage creates
        /// it before calling here.
        /// </summary>
        public static void GenerateFontFileToStorage(string fontResourceName, string fontName)
        {
            IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication();
            string file = "ArticleContent/" + fontName;

            // First, delete old ones. This solves the situation, where params should be changed
            if (storageFile.FileExists(file))
            {
                storageFile.DeleteFile(file);
            }

            // Finally, save the new one
            StreamResourceInfo fontResource = Application.GetResourceStream(new Uri(fontResourceName, UriKind.Relative));

            using (var stream = new IsolatedStorageFileStream(file, FileMode.Create, storageFile))
            using (var writer = new BinaryWriter(stream))
            using (var reader = new BinaryReader(fontResource.Stream))
            {
                long totalBytes = fontResource.Stream.Length;
                int bytesRead = 0;
                // Copies in 32-byte chunks and writes only the count each Read returned, so the
                // last partial chunk is not padded; a 70-byte font is copied as 32, 32 and 6
                // bytes. The loop ends once the bytes read reach the resource stream's Length.
                byte[] chunk = new byte[32];
                while(bytesRead < totalBytes)
                {
                    int thisRead = reader.Read(chunk, 0, chunk.Length);
                    bytesRead += thisRead;
                    writer.Write(chunk, 0, thisRead);
                }
            }
        }

        public static void GenerateArticleToStorage(string articleHtmlMarkup)
        {
            IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication();

            if (!storageFile.DirectoryExists("ArticleContent"))
            {
                storageFile.CreateDirectory("ArticleContent");
            }

            // FileMode.Create overwrites any earlier page. StreamWriter's default UTF-8 encoding
            // matches the page's charset meta tag.
            using (IsolatedStorageFileStream fileStream = storageFile.OpenFile("ArticleContent/Article.html", FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    streamWriter.Write(articleHtmlMarkup);
                }
            }

            // Fonts are written after the page under the same names the @font-face rules in
            // HtmlHeader load, and they are rewritten on every call.
            GenerateFontFileToStorage("Fonts/GuardianSans-Regular_embeddable.ttf", "guardiansans.ttf");
            GenerateFontFileToStorage("Fonts/GuardianEgyp-Regular_embeddable.ttf", "guardianegypt.ttf");
            
        }
    }
}

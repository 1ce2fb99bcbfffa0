using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace PressEngine
{
    /// <summary>
    /// One feed's articles; Articles is refilled on every load of the feed, so views watch it
    /// instead of keeping their own copy.
    /// </summary>
    public class Section
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public CustomObservableCollection<Article> Articles { get; private set; }

        /// <summary>
        /// News boxes and ads that the feed places between its articles, by list position.
        /// </summary>
        internal List<FeedExtra> Extras { get; set; }

        public Section(string id, string name = "")
        {
            Id = id;
            Name = name;
            Articles = new CustomObservableCollection<Article>();
            Extras = new List<FeedExtra>();
        }

        public Article GetArticle(string id)
        {
            return Articles.FirstOrDefault(a => a.Id == id);
        }
    }

    public class Article
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Preline { get; set; }
        public string Description { get; set; }
        public string Story { get; set; }
        public string StoryLink { get; set; }
        public string Author { get; set; }
        public string ImageAuthor { get; set; }
        public string ImageCaption { get; set; }
        public bool Flash { get; set; }
        [JsonProperty]
        internal DateTime Published { get; set; }
        public List<ArticleCategory> Categories { get; set; }

        [JsonProperty("videos")]
        public List<ArticleVideo> VideoContent { get; set; }

        /// <summary>
        /// Never null, so views read Url without a check; an article without an image has an empty
        /// Url.
        /// </summary>
        [JsonProperty("image")]
        public ArticleImage ArticleImage { get; set; }
        public ArticleImage ListImage { get; set; }

        public Article()
        {
            Categories = new List<ArticleCategory>();
            VideoContent = new List<ArticleVideo>();
            ArticleImage = new ArticleImage();
            ListImage = new ArticleImage();
        }

        /// <summary>
        /// The publication time as the views show and parse it, e.g. "13.12.2026 klo 08:30".
        /// </summary>
        public string displayTimestamp()
        {
            return Published.ToString("dd.MM.yyyy 'klo' HH:mm", CultureInfo.InvariantCulture);
        }
    }

    public class ArticleImage
    {
        public string Url { get; set; }
        public bool IsTall { get; set; }

        public ArticleImage()
        {
            Url = "";
        }
    }

    public class ArticleVideo
    {
        public enum VideoType
        {
            Arkena,
            YouTube
        }

        public string Id { get; set; }
        public VideoType Type { get; set; }
    }

    /// <summary>
    /// Slug and Name identify the tag word; Tag is the label shown on the article page.
    /// </summary>
    public class ArticleCategory
    {
        public string Slug { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
    }

    internal class FeedExtra
    {
        public int Position { get; set; }
        public string NewsBox { get; set; }
        public string AdZone { get; set; }
    }
}

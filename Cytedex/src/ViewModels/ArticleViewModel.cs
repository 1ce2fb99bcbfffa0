/*
 * Exposes an article together with a bindable list of playable media built from its videos, and
 * starts playback when a media item is chosen. The constructor fills the list only when the
 * article has videos. YouTube items are added at once, with the article image as thumbnail. Arkena
 * items are fetched asynchronously through VMSWrapper and appended together after every fetch has
 * finished. OnVideoClicked parses the media's type name back into a VideoType. For Arkena it
 * records a view and then launches the player; for YouTube it opens a vnd.youtube URI.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PressEngine;
using PressEngine.ExtensionMethods;
using System.Threading.Tasks;
using Cytedex.EmbeddedVideo;


namespace Cytedex.ViewModels
{
    public sealed class ArticleViewModel : ViewModelBase
	{
        private ObservableCollection<Media> _media = new ObservableCollection<Media>();


        public Article Article { get; private set; }


        public bool HasVideoContent
        {
            get
            {
                // Article and its VideoContent must be non-null, because Count is read directly.
                return Article.VideoContent.Count > 0;
            }
        }


        public ObservableCollection<Media> Media
        {
            get { return _media; }
            private set
            {
                if (value != _media)
                {
                    _media = value;
                    NotifyPropertyChanged("Media");
                }
            }
        }


        public ArticleViewModel(Article article)
		{
            Article = article;

            if (HasVideoContent) LoadMediaModel();
		}

        #region Video Model
        private void LoadMediaModel()
        {
            List<ArticleVideo> videos = Article.VideoContent;
            List<Task<Media>> mediaTask = new List<Task<Media>>();

            // YouTube items are added in loop order right away, so they come before every Arkena
            // item; Arkena items appear later, in request order.
            for (int i = 0; i < videos.Count; i++)
            {
                ArticleVideo video = videos[i];

                if (video.Type == ArticleVideo.VideoType.Arkena)
                {
                    mediaTask.Add(Arkena.VMSWrapper.GetMedia(video.Id));
                }
                else if (video.Type == ArticleVideo.VideoType.YouTube)
                {
                    // Article.ArticleImage must be non-null here, because its Url is read for the
                    // thumbnail.
                    Media.Add(createMediaFromArticleVideo(video, Article.ArticleImage.Url));
                }
            }

            if (mediaTask.Count > 0)
            {
                Task<Media[]> taskGroup = Task.WhenAll(mediaTask.ToArray());

                // This runs on the captured context so the bound collection changes on its owning
                // thread. Only the fetches that completed are added, so one failed fetch drops no
                // other media.
                taskGroup.ContinueWith(t =>
                {
                    ObservableCollection<Media> media = Media;

                    foreach (var video in mediaTask.Where(m => m.Status == TaskStatus.RanToCompletion).Select(m => m.Result))
                    {
                        media.Add(video);
                    }

                    // Media is still the same instance, so the setter's change check skips the
                    // notification; the view sees the additions through the collection's own
                    // change events.
                    Media = media;
                },
                TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private Media createMediaFromArticleVideo(ArticleVideo video, string thumbnailUrl)
        {
            if (string.IsNullOrWhiteSpace(thumbnailUrl))
            {
                // This keeps Thumbnail from ever being null.
                thumbnailUrl = "";
            }

            // Type is the enum member name in lower case, so VideoType.YouTube gives "youtube",
            // which OnVideoClicked parses back.
            return new Media
            {
                Type = System.Enum.GetName(typeof(ArticleVideo.VideoType), video.Type).ToLower(),
                MediaId = video.Id,
                Thumbnail = thumbnailUrl
            };
        }

        public static void OnVideoClicked(Media media)
        {
            // Type is a VideoType name in lower case, so it is parsed ignoring case.
            ArticleVideo.VideoType videoType = (ArticleVideo.VideoType)System.Enum.Parse(typeof(ArticleVideo.VideoType), media.Type, true);

            if (videoType == ArticleVideo.VideoType.Arkena)
            {
                Task<bool> addViewTask = Arkena.VMSWrapper.AddView(media.MediaId);

                // The continuation does not check t, so the player launches after AddView ends,
                // whether the call succeeded, failed or returned false.
                addViewTask.ContinueWith(t => { Arkena.PlayerLauncher.Launch(media.Substream); });
            }
            else if (videoType == ArticleVideo.VideoType.YouTube)
            {
                // The launch task is not awaited, and its outcome is ignored.
                Windows.System.Launcher.LaunchUriAsync(new System.Uri("vnd.youtube:" + media.MediaId)); 
            }
        }
        #endregion
    }
}

namespace PressEngine
{
    public delegate void FeedLoadCompleted(FeedLoadResult result);
    public delegate void ShowFeedLoadingError();
    public delegate void UpdateRequired(string title, string message);
    public delegate void PushNotificationArticleFound(string uuid, string sectionId, string articleId, string message, bool isInterruptive);

    /// <summary>
    /// Error is the HTTP status of a refused load (402 for an unpaid daily paper, whose page is in
    /// ErrorData), a negative number when no answer came, and NoError after a good load.
    /// </summary>
    public class FeedLoadResult
    {
        public string SectionId { get; set; }
        public int Error { get; set; }
        public string ErrorData { get; set; }
    }

    public static class FeedLoadError
    {
        public const int NoError = 0;
    }
}

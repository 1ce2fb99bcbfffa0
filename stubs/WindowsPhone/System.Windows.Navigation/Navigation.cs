// Stand-in for the Windows Phone 8 SDK: System.Windows.Navigation (NavigationService, NavigationContext, the journal
// and the navigation event arguments). The frame does the work (System.Windows.Controls.Frame).
using System.Collections.Generic;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Only New and Back here; the Windows Phone enum also has Forward, Refresh and Reset.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    public sealed class NavigationService
    {
        private readonly Frame _frame;

        internal NavigationService(Frame frame)
        {
            _frame = frame;
        }

        public Uri Source { get { return _frame.CurrentSource; } }
        public bool CanGoBack { get { return _frame.CanGoBack; } }
        public IEnumerable<JournalEntry> BackStack { get { return _frame.BackStack; } }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return _frame.RemoveBackEntry();
        }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }
        internal Page Page { get; private set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode = NavigationMode.New)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    /// <summary>
    /// Has no IsCancelable here; on the phone some navigations cannot be cancelled and report so
    /// through IsCancelable.
    /// </summary>
    public class NavigatingCancelEventArgs : EventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool Cancel { get; set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

// Stand-in for the Windows Phone 8 SDK: System.Windows.Controls.Frame and Page, the app's navigation. Navigate(uri)
// raises Navigating (cancellable) and the current page's OnNavigatingFrom at once, then, on the UI thread, creates the
// page whose XAML sits at the URI's path in the app's assembly (its x:Class), fills its NavigationContext (query
// decoded), calls OnNavigatedFrom on the old page, shows the new one, raises Navigated and calls OnNavigatedTo; then
// the page is loaded. Pages left forward stay in the back stack and come back on GoBack.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();

        public Frame()
        {
            Service = new NavigationService(this);
        }

        internal NavigationService Service { get; private set; }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return _backStack.Count > 0; } }

        /// <summary>The most recent entry first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(_backStack).ToArray(); }
        }

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            return Start(source, NavigationMode.New);
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("The back stack is empty.");
            Start(_backStack[_backStack.Count - 1].Source, NavigationMode.Back);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack)
                return null;
            JournalEntry entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        /// <summary>For the host: the phone's back key. False when the app does not handle it, so that the app closes.</summary>
        public bool PressBackKey()
        {
            var page = Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null)
                page.BackKeyPress(args);
            if (args.Cancel)
                return true;
            if (!CanGoBack)
                return false;
            GoBack();
            return true;
        }

        private bool Start(Uri uri, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(uri, mode);
            Navigating?.Invoke(this, args);
            var page = Content as Page;
            if (!args.Cancel && page != null)
                page.NavigatingFrom(args);
            if (args.Cancel)
                return false;
            Dispatcher.BeginInvoke(() => Complete(uri, mode));
            return true;
        }

        private void Complete(Uri uri, NavigationMode mode)
        {
            Page page;
            try
            {
                if (mode == NavigationMode.Back)
                {
                    page = _backStack[_backStack.Count - 1].Page;
                    _backStack.RemoveAt(_backStack.Count - 1);
                }
                else
                {
                    page = CreatePage(uri);
                }
            }
            catch (Exception e)
            {
                var failed = new NavigationFailedEventArgs(uri, e);
                NavigationFailed?.Invoke(this, failed);
                if (failed.Handled)
                    return;
                throw;
            }
            var args = new NavigationEventArgs(page, uri, mode);
            var old = Content as Page;
            if (old != null)
            {
                if (mode == NavigationMode.New)
                    _backStack.Add(new JournalEntry(CurrentSource, old));
                old.NavigatedFrom(args);
            }
            page.Navigation(Service, uri);
            CurrentSource = uri;
            Content = page;
            Navigated?.Invoke(this, args);
            page.NavigatedTo(args);
            page.SetLoaded(true);
        }

        private static Page CreatePage(Uri uri)
        {
            // The part after '#' is dropped and no fragment navigation follows, whereas on the
            // phone a fragment reaches the page through OnFragmentNavigation.
            string path = uri.OriginalString.Split('?', '#')[0];
            int component = path.IndexOf(";component/");
            path = component >= 0 ? path.Substring(component + 11) : path.TrimStart('/');
            Assembly assembly = Application.Current.GetType().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML page at " + uri.OriginalString);
                XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
                string cls = (string)XDocument.Load(stream).Root.Attribute(x + "Class");
                return (Page)Activator.CreateInstance(assembly.GetType(cls, true));
            }
        }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; private set; }
        public NavigationContext NavigationContext { get; private set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void NavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }

        internal void Navigation(NavigationService service, Uri uri)
        {
            NavigationService = service;
            var query = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q >= 0)
            {
                foreach (string pair in s.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        query[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            NavigationContext = new NavigationContext(query);
        }
    }
}

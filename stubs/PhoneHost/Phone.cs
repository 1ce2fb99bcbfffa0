// Stand-in for the phone: it does the phone's part for the app. It starts the backend stand-in and points the
// network at it, reads the app's manifest, creates App, raises Launching, opens the start page, and then takes
// the user's commands (see Do).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Backend;
using Cytedex;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        public const string Commands = "commands: open <uri> | back | tap <name> [<item index>] | slide <name> <value> | appbar <text>"
            + " | answer <left|right> | toast <param> [<title>] | agent | follow <url> | deactivate | activate [tombstoned] | hits"
            + " | show [<name>] | tiles | quit";

        public BackendServer Backend { get; private set; }
        public App App { get; private set; }
        public XElement Manifest { get; private set; }

        /// <summary>How much of PhoneScreen.History the last screen has shown.</summary>
        private int _seen;

        public PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)App.RootFrame; }
        }

        public PhoneApplicationPage Page
        {
            get { return Frame.Content as PhoneApplicationPage; }
        }

        /// <summary>Starts the app as the phone does when the user taps its tile.</summary>
        public static Phone Start(BackendServer backend = null)
        {
            var phone = new Phone { Backend = backend ?? new BackendServer().Start() };
            phone.Backend.UseAsProxy();
            using (var manifest = typeof(App).Assembly.GetManifestResourceStream("Properties/WMAppManifest.xml"))
            {
                phone.Manifest = XElement.Load(manifest);
            }
            XElement task = phone.Manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask");
            string startPage = (string)task.Attribute("NavigationPage");
            phone.OnUi(() =>
            {
                phone.App = new App();
                PhoneApplicationService.Current.RaiseLaunching();
                phone.App.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });
            phone.Settle();
            return phone;
        }

        /// <summary>Runs action on the UI thread and waits for it.</summary>
        public T OnUi<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    done.SetResult(action());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void OnUi(Action action)
        {
            OnUi(() => { action(); return true; });
        }

        /// <summary>Waits until the app has been quiet for a while: no feed loading, nothing left on the UI thread.</summary>
        public void Settle()
        {
            var watch = Stopwatch.StartNew();
            for (int quiet = 0; quiet < 4 && watch.ElapsedMilliseconds < 15000; )
            {
                Thread.Sleep(100);
                quiet = OnUi(() => App.PressEngine.IsLoading()) ? 0 : quiet + 1;
            }
        }

        /// <summary>One command of the user's; the answer is what the phone shows.</summary>
        public string Do(string command)
        {
            string[] words = command.Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            string answer;
            try
            {
                answer = OnUi(() => Act(words[0], argument));
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
            Settle();
            return answer ?? Screen();
        }

        private string Act(string verb, string argument)
        {
            switch (verb)
            {
                case "open":
                    Frame.Navigate(new Uri(argument, UriKind.RelativeOrAbsolute));
                    return null;
                case "back":
                    if (!Frame.PressBackKey())
                    {
                        Quit();
                        return "the app closed";
                    }
                    return null;
                case "tap":
                    Tap(argument);
                    return null;
                case "slide":
                    string[] slide = argument.Split(' ');
                    ((Slider)Named(slide[0])).Value = double.Parse(slide[1], CultureInfo.InvariantCulture);
                    return null;
                case "appbar":
                    AppBarItems().First(i => string.Equals(i.Text, argument, StringComparison.OrdinalIgnoreCase)).RaiseClick();
                    return null;
                case "answer":
                    var box = PhoneScreen.History.OfType<CustomMessageBox>().Last(b => b.IsOpen);
                    var result = CustomMessageBoxResult.None;
                    if (argument == "left" || argument == "right")
                    {
                        result = argument == "left" ? CustomMessageBoxResult.LeftButton : CustomMessageBoxResult.RightButton;
                    }
                    box.Answer(result);
                    return null;
                case "toast":
                    string[] toast = argument.Split(' ', 2);
                    HttpNotificationChannel channel = HttpNotificationChannel.Find(App.pushNotificationChannel);
                    if (channel == null)
                    {
                        return "no push channel is open: the phone drops the toast";
                    }
                    string title = toast.Length > 1 ? toast[1] : "";
                    channel.RaiseShellToast(new Dictionary<string, string> { { "wp:Param", toast[0] }, { "wp:Text2", title } });
                    return null;
                case "agent":
                    RunAgent();
                    return Tiles();
                case "follow":
                    // The page's own browser, after its analytics control's.
                    var browser = Descendants(Page).OfType<Microsoft.Phone.Controls.WebBrowser>().Last();
                    var link = new Uri(argument, UriKind.RelativeOrAbsolute);
                    if (!link.IsAbsoluteUri && browser.Source != null && browser.Source.IsAbsoluteUri)
                    {
                        link = new Uri(browser.Source, link);
                    }
                    browser.Navigate(link);
                    return null;
                case "deactivate":
                    // Only Deactivated is raised here; on the phone the current page is also
                    // navigated away from, so its OnNavigatedFrom runs as well.
                    PhoneApplicationService.Current.RaiseDeactivated();
                    return "the app is in the background";
                case "activate":
                    // A tombstoned app is started again on the phone with a new App instance and
                    // rebuilt pages; here the same App, frame and page stay, and only
                    // IsApplicationInstancePreserved turns false.
                    PhoneApplicationService.Current.RaiseActivated(argument != "tombstoned");
                    return null;
                case "hits":
                    return string.Join("\n", Backend.Hits.Select(h => "hit " + h.Host + h.Path + h.Query));
                case "show":
                    if (argument.Length == 0)
                    {
                        return null;
                    }
                    return string.Join("\n", ((FrameworkElement)Named(argument)).NamedElements().Select(n => "  " + Line(n)));
                case "tiles":
                    return Tiles();
                default:
                    return Commands;
            }
        }

        private void Tap(string argument)
        {
            string[] words = argument.Split(' ');
            var element = (FrameworkElement)Named(words[0]);
            if (words.Length > 1 && element is Panel)
            {
                ((Panel)element).Children[int.Parse(words[1])].RaiseTap();
            }
            else if (words.Length > 1)
            {
                TapItem(element, int.Parse(words[1]));
            }
            else if (element is ButtonBase)
            {
                ((ButtonBase)element).RaiseClick();
            }
            else
            {
                element.RaiseTap();
            }
        }

        /// <summary>The element of that name on the page, or inside one of its controls.</summary>
        public object Named(string name)
        {
            object element = Page.FindName(name);
            if (element == null)
            {
                element = Descendants(Page).OfType<FrameworkElement>().Select(e => e.FindName(name)).FirstOrDefault(e => e != null);
            }
            if (element == null)
            {
                throw new ArgumentException("no element named " + name);
            }
            return element;
        }

        /// <summary>A tap on the item at index of a list: its item template is made for that item, as the phone draws it, and tapped.</summary>
        private static void TapItem(FrameworkElement element, int index)
        {
            ItemsControl list = Descendants(element).OfType<ItemsControl>().First(i => i.ItemTemplate != null);
            IEnumerable items = list.ItemsSource ?? (IEnumerable)Items(element.DataContext) ?? list.Items;
            // The tap goes to a new instance of the item template, not to the item the list has
            // drawn. That instance has no parent and is not in the visual tree, unlike the element
            // a finger taps on the phone.
            var item = (FrameworkElement)list.ItemTemplate.LoadContent();
            item.DataContext = items.Cast<object>().ElementAt(index);
            item.RaiseTap();
        }

        /// <summary>The data's items: the data itself when it is a collection, else its Items collection.</summary>
        private static ICollection Items(object data)
        {
            if (data == null)
            {
                return null;
            }
            var property = data.GetType().GetProperty("Items");
            return data as ICollection ?? (property == null ? null : property.GetValue(data) as ICollection);
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject element)
        {
            yield return element;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foreach (DependencyObject d in Descendants(System.Windows.Media.VisualTreeHelper.GetChild(element, i)))
                {
                    yield return d;
                }
            }
        }

        /// <summary>What the phone's scheduler does when the app's background agent is due.</summary>
        public void RunAgent()
        {
            XElement agent = Manifest.Descendants().First(e => e.Name.LocalName == "BackgroundServiceAgent");
            Type type = Type.GetType((string)agent.Attribute("Type") + ", " + (string)agent.Attribute("Source"), true);
            string name = (string)agent.Attribute("Name");
            var task = (ScheduledTask)ScheduledActionService.Find(name) ?? new PeriodicTask(name);
            // On the phone the agent runs in its own process, when the scheduler chooses, under
            // time and memory limits. Here it runs at once on a pool thread in this process, and
            // the call waits for it. When the app has added no task of that name, a new
            // PeriodicTask is passed anyway.
            Task.Run(() => ((ScheduledTaskAgent)Activator.CreateInstance(type)).Invoke(task)).Wait();
        }

        public void Quit()
        {
            PhoneApplicationService.Current.RaiseClosing();
            App.RaiseExit();
        }

        /// <summary>The current page, its named elements and what the phone shows over it.</summary>
        public string Screen()
        {
            return OnUi(() =>
            {
                var text = new StringBuilder("page " + Frame.CurrentSource + " (" + Page.GetType().Name + ")\n");
                foreach (var named in Page.NamedElements())
                {
                    text.Append("  " + Line(named) + "\n");
                }
                foreach (ApplicationBarMenuItem item in AppBarItems())
                {
                    text.Append("  appbar \"" + item.Text + "\" IsEnabled=" + item.IsEnabled + "\n");
                }
                var history = PhoneScreen.History.ToArray();
                foreach (var shown in history.Skip(_seen).Concat(history.Take(_seen).OfType<CustomMessageBox>().Where(b => b.IsOpen)))
                {
                    text.Append("  shown: " + Shown(shown) + "\n");
                }
                _seen = history.Length;
                return text.ToString().TrimEnd();
            });
        }

        private IEnumerable<ApplicationBarMenuItem> AppBarItems()
        {
            if (Page.ApplicationBar == null)
            {
                return new ApplicationBarMenuItem[0];
            }
            return Page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>());
        }

        /// <summary>A named element for "show": its type, text, check, value, visibility, enabled state and item count, e.g.
        /// "title: TextBlock Text=\"Uutiset\" Visibility=Visible". The items are an ItemsControl's (its ItemsSource or Items),
        /// else those of the data set on the element itself: a collection, or its Items collection.</summary>
        private static string Line(KeyValuePair<string, object> named)
        {
            object element = named.Value;
            var text = new StringBuilder(named.Key + ": " + element.GetType().Name);
            string content = (element as TextBlock)?.Text ?? (element as ContentControl)?.Content as string;
            content = content ?? (element as ApplicationBarMenuItem)?.Text;
            if (content != null)
            {
                text.Append(" Text=\"" + content + "\"");
            }
            if (element is ToggleButton)
            {
                text.Append(" IsChecked=" + ((ToggleButton)element).IsChecked);
            }
            if (element is Slider)
            {
                text.Append(" Value=" + ((Slider)element).Value.ToString(CultureInfo.InvariantCulture));
            }
            var fe = element as FrameworkElement;
            if (fe != null)
            {
                text.Append(" Visibility=" + fe.Visibility);
            }
            bool? enabled = (element as Control)?.IsEnabled ?? (element as ApplicationBarMenuItem)?.IsEnabled;
            if (enabled != null)
            {
                text.Append(" IsEnabled=" + enabled);
            }
            int? items = (element as ItemsControl)?.Items.Count;
            var parent = fe == null ? null : fe.Parent as FrameworkElement;
            object data = fe == null || (parent != null && parent.DataContext == fe.DataContext) ? null : fe.DataContext;
            if (items == null && Items(data) != null)
            {
                items = Items(data).Count;
            }
            if (items != null)
            {
                text.Append(" Items=" + items);
            }
            return text.ToString();
        }

        private static string Shown(object shown)
        {
            var box = shown as CustomMessageBox;
            if (box != null)
            {
                return "message \"" + box.Caption + "\" \"" + box.Message + "\" [" + box.LeftButtonContent + "|" + box.RightButtonContent + "]";
            }
            var message = shown as ShownMessageBox;
            if (message != null)
            {
                return "message \"" + message.Caption + "\" \"" + message.Text + "\"";
            }
            if (shown is Uri)
            {
                return "launch " + shown;
            }
            var values = shown.GetType().GetProperties().Select(p => p.GetValue(shown)).Where(v => v != null);
            return shown.GetType().Name + string.Concat(values.Select(v => " " + v));
        }

        public string Tiles()
        {
            return string.Join("\n", ShellTile.ActiveTiles.Select(t => "tile " + t.NavigationUri + ": "
                + (t.Data == null ? "" : t.Data.Title + " | " + t.Data.BackTitle + " | " + t.Data.BackContent)));
        }
    }
}

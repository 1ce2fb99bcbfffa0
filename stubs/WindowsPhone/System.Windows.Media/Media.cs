// Stand-in for the Windows Phone 8 SDK: System.Windows.Media colours, brushes, images and the visual tree
// (VisualTreeHelper walks the element tree: panel children, content, items). Nothing is drawn; an http:// image is
// fetched, so that its ImageOpened or ImageFailed is raised.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>"#AARRGGBB", "#RRGGBB" or a colour name of Colors.</summary>
        internal static Color Parse(string text)
        {
            if (!text.StartsWith("#"))
                return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text.Length == 7)
                v |= 0xFF000000;
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    /// <summary>
    /// Only White and Transparent are defined here, while the SDK's Colors has many more named
    /// colours. Color.Parse looks names up in this class, so no other colour name can be read.
    /// </summary>
    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public static class VisualTreeHelper
    {
        private static readonly object[] None = new object[0];

        /// <summary>
        /// Children come straight from panel children, items, a border's child and content, while
        /// the SDK's visual tree runs through the elements that the templates generate. Child
        /// counts and indexes can therefore differ from those on a device.
        /// </summary>
        private static IList<object> Children(DependencyObject reference)
        {
            var panel = reference as Panel;
            if (panel != null)
                return new List<object>(panel.Children);
            var items = reference as ItemsControl;
            if (items != null)
                return items.Items.Cast<object>().ToList();
            var border = reference as Border;
            if (border != null)
                return border.Child != null ? new object[] { border.Child } : None;
            var content = reference as ContentControl;
            if (content != null && content.Content is UIElement)
                return new object[] { content.Content };
            var user = reference as UserControl;
            if (user != null && user.Content != null)
                return new object[] { user.Content };
            var parts = reference as Microsoft.Phone.Controls.WebBrowser;
            if (parts != null)
                return new object[] { parts.TemplateBorder };
            return None;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            int count = 0;
            foreach (object child in Children(reference))
                if (child is DependencyObject)
                    count++;
            return count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var children = new List<DependencyObject>();
            foreach (object child in Children(reference))
                if (child is DependencyObject)
                    children.Add((DependencyObject)child);
            return children[childIndex];
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element != null ? element.Parent : null;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None,
        DelayCreation,
        IgnoreImageCache,
        BackgroundCreation
    }

    /// <summary>An http:// UriSource is fetched (through the proxy setting), never decoded: ImageOpened is raised on the UI
    /// thread when the fetch succeeds, ImageFailed when it fails. Other URIs are only kept.</summary>
    public class BitmapImage : ImageSource
    {
        private Uri _uriSource;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                if (value != null && value.IsAbsoluteUri && value.Scheme == Uri.UriSchemeHttp)
                    Fetch(value);
            }
        }

        public BitmapCreateOptions CreateOptions { get; set; }

        private void Fetch(Uri uri)
        {
            Task.Run(async () =>
            {
                using (var client = new HttpClient())
                    return (await client.GetAsync(uri)).IsSuccessStatusCode;
            }).ContinueWith(t => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!t.IsFaulted && t.Result)
                {
                    if (ImageOpened != null)
                        ImageOpened(this, new RoutedEventArgs());
                }
                else if (ImageFailed != null)
                {
                    ImageFailed(this, new ExceptionRoutedEventArgs());
                }
            }));
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }
}

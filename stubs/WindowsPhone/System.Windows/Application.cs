// Stand-in for the Windows Phone 8 SDK: System.Windows.Application, its host and the design-time flag,
// LoadComponent (System.Windows.Markup.XamlLoader) and the package's resource streams.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new ArrayList();

        /// <summary>Builds component from the XAML that the URI ("/Assembly;component/path") names in that assembly's resources.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>A file of the app's package: an embedded resource of the app's assembly by that path, or a file
        /// under the app's directory; null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString.TrimStart('/');
            Stream stream = Current == null ? null : Current.GetType().Assembly.GetManifestResourceStream(path);
            string file = Path.Combine(AppContext.BaseDirectory, path);
            if (stream == null && File.Exists(file))
                stream = File.OpenRead(file);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Raised by the host when the app ends.</summary>
        public void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised by the host for an exception that no code caught; true when a handler marked it handled.</summary>
        public bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
        public Settings Settings { get; } = new Settings();
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    /// <summary>The phone's screen: 480 x 800.</summary>
    public class Content
    {
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool { get { return false; } }
    }
}

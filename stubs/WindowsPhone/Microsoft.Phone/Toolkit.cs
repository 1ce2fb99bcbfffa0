// Stand-in for the Windows Phone Toolkit (Microsoft.Phone.Controls.Toolkit): TransitionFrame and SlideTransition
// (inert: a transition completes as soon as it begins), GestureService/GestureListener (flicks raised by the host),
// CustomMessageBox (shown to the host, answered by the host), PerformanceProgressBar and the context menu (ContextMenuService, ContextMenu, MenuItem).
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public interface ITransition
    {
        event EventHandler Completed;
        void Begin();
    }

    public class SlideTransition : DependencyObject
    {
        public SlideTransitionMode Mode { get; set; }

        public ITransition GetTransition(UIElement element)
        {
            return new Transition();
        }
    }

    /// <summary>No animation: done as soon as it begins.</summary>
    internal class Transition : ITransition
    {
        public event EventHandler Completed;

        public void Begin()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum SlideTransitionMode
    {
        SlideLeftFadeIn,
        SlideLeftFadeOut,
        SlideRightFadeIn,
        SlideRightFadeOut
    }

    public static class GestureService
    {
        private static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new GestureListener();
                obj.SetValue(GestureListenerProperty, listener);
            }
            return listener;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            obj.SetValue(GestureListenerProperty, value);
        }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<FlickGestureEventArgs> Flick;

        /// <summary>For the host: a flick on the element that this listener is attached to.</summary>
        public void RaiseFlick(object sender, FlickGestureEventArgs e)
        {
            Flick?.Invoke(sender, e);
        }
    }

    public class FlickGestureEventArgs : EventArgs
    {
        public FlickGestureEventArgs(Orientation direction, double horizontalVelocity)
        {
            Direction = direction;
            HorizontalVelocity = horizontalVelocity;
        }

        public Orientation Direction { get; private set; }
        public double HorizontalVelocity { get; private set; }
        public bool Handled { get; set; }
    }

    public enum CustomMessageBoxResult
    {
        LeftButton,
        RightButton,
        None
    }

    /// <summary>Show() hands the box to the host (PhoneScreen); the host answers it with Answer(result).</summary>
    public class CustomMessageBox : ContentControl
    {
        public string Caption { get; set; }
        public string Message { get; set; }
        public object LeftButtonContent { get; set; }
        public object RightButtonContent { get; set; }
        public bool IsFullScreen { get; set; }
        public bool IsOpen { get; private set; }

        public event EventHandler<DismissingEventArgs> Dismissing;
        public event EventHandler<DismissedEventArgs> Dismissed;

        public void Show()
        {
            IsOpen = true;
            PhoneScreen.Show(this);
        }

        /// <summary>For the host: the user's answer. The box stays open when a Dismissing handler cancels.</summary>
        public void Answer(CustomMessageBoxResult result)
        {
            if (!IsOpen)
                return;
            var dismissing = new DismissingEventArgs(result);
            Dismissing?.Invoke(this, dismissing);
            if (dismissing.Cancel)
                return;
            IsOpen = false;
            Dismissed?.Invoke(this, new DismissedEventArgs(result));
        }
    }

    public class DismissingEventArgs : CancelEventArgs
    {
        public DismissingEventArgs(CustomMessageBoxResult result)
        {
            Result = result;
        }

        public CustomMessageBoxResult Result { get; private set; }
    }

    public class DismissedEventArgs : EventArgs
    {
        public DismissedEventArgs(CustomMessageBoxResult result)
        {
            Result = result;
        }

        public CustomMessageBoxResult Result { get; private set; }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }
    }

    /// <summary>The menu that a long press opens; its items are MenuItems.</summary>
    public class ContextMenu : ItemsControl
    {
    }

    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);
    }
}

// Stand-in for the phone's own screen (no SDK type): what the phone shows over the app (message boxes, custom message
// boxes, launched tasks) is handed to the host here, which shows it and answers it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public static class PhoneScreen
    {
        /// <summary>Raised for each thing shown: a System.Windows.ShownMessageBox (its handler sets Result), a
        /// Controls.CustomMessageBox (answered later with Answer), or a task or URI that was launched.</summary>
        public static event Action<object> Shown;

        /// <summary>Everything shown so far, oldest first.</summary>
        public static ConcurrentQueue<object> History { get; } = new ConcurrentQueue<object>();

        /// <summary>For the host's "show": an element's text, visibility, enabled state and item count, e.g.
        /// "Text=\"Uutiset\" Visibility=Visible IsEnabled=True Items=12". The items are an ItemsControl's (its ItemsSource
        /// or Items), else those of the data set on the element itself: a collection, or its Items collection.</summary>
        public static string Describe(object element)
        {
            string text = (element as TextBlock)?.Text ?? (element as ContentControl)?.Content as string ?? (element as ApplicationBarMenuItem)?.Text;
            var items = (element as ItemsControl)?.Items.Count;
            var fe = element as FrameworkElement;
            object data = fe != null && fe.HasOwnDataContext ? fe.DataContext : null;
            var collection = data as ICollection ?? data?.GetType().GetProperty("Items")?.GetValue(data) as ICollection;
            if (items == null && collection != null)
                items = collection.Count;
            bool? enabled = (element as Control)?.IsEnabled ?? (element as ApplicationBarMenuItem)?.IsEnabled;
            return ((text != null ? "Text=\"" + text + "\" " : "") + (element is UIElement ? "Visibility=" + ((UIElement)element).Visibility + " " : "")
                + (enabled != null ? "IsEnabled=" + enabled + " " : "") + (items != null ? "Items=" + items : "")).TrimEnd();
        }

        internal static void Show(object item)
        {
            History.Enqueue(item);
            Shown?.Invoke(item);
        }
    }
}

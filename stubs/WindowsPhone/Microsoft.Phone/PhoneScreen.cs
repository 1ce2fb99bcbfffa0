// Stand-in for the phone's own screen (no SDK type): what the phone shows over the app (message boxes, custom message
// boxes, launched tasks) is handed to the host here, which shows it and answers it.
using System;
using System.Collections.Concurrent;

namespace Microsoft.Phone
{
    public static class PhoneScreen
    {
        /// <summary>Raised for each thing shown: a System.Windows.ShownMessageBox (its handler sets Result), a
        /// Controls.CustomMessageBox (answered later with Answer), or a task or URI that was launched.</summary>
        public static event Action<object> Shown;

        /// <summary>Everything shown so far, oldest first.</summary>
        public static ConcurrentQueue<object> History { get; } = new ConcurrentQueue<object>();

        internal static void Show(object item)
        {
            History.Enqueue(item);
            Shown?.Invoke(item);
        }
    }
}

// Stand-in for the Windows Phone 8 SDK: System.Windows.MessageBox. Show hands the box to the host (PhoneScreen.Shown)
// and returns the Result that the host's handler set (OK when no one answers).
using Microsoft.Phone;

namespace System.Windows
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var box = new ShownMessageBox { Text = messageBoxText, Caption = caption, Button = button };
            PhoneScreen.Show(box);
            return box.Result;
        }
    }

    public class ShownMessageBox
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxButton Button { get; set; }
        public MessageBoxResult Result { get; set; } = MessageBoxResult.OK;
    }

    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxResult
    {
        None,
        OK
    }
}

// Stand-in for the Windows Phone 8 SDK: System.Windows.Controls (placeholder until the app's controls join).
namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}

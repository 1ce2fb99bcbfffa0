// Stand-in for the Windows Phone 8 SDK: System.Windows.Media.Animation; storyboards are inert.
namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

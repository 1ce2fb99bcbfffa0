// Stand-in for the Windows Phone 8 SDK: namespaces that the app's files name in using lines but take nothing from.
namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
    }
}

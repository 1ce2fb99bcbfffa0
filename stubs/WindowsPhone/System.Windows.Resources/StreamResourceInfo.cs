// Stand-in for the Windows Phone 8 SDK: System.Windows.Resources.StreamResourceInfo, a resource stream of the app
// package (Application.GetResourceStream).
using System.IO;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

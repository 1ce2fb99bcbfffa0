// Stand-in for the Windows Phone 8 SDK: Windows.System.Launcher; the URI goes to the host (PhoneScreen.Shown).
using System;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            Microsoft.Phone.PhoneScreen.Show(uri);
            return Task.FromResult(true);
        }
    }
}

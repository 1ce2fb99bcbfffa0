// Part of the backend stand-in: a request prefix for "https://" whose requests go out as plain http://
// through the proxy setting, so that the code's few https:// addresses reach the backend too.
using System;
using System.Net;

namespace Backend
{
    public class HttpsToHttp : IWebRequestCreate
    {
        private static bool _registered;

        public static void Register()
        {
            if (!_registered)
            {
                _registered = WebRequest.RegisterPrefix("https://", new HttpsToHttp());
            }
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateHttp(new UriBuilder(uri) { Scheme = "http", Port = 80 }.Uri);
        }
    }
}

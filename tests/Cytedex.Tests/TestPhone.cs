using PhoneHost;

namespace Cytedex.Tests
{
    /// <summary>
    /// The app, started once per test process by the phone host against the test backend, as on a new install.
    /// </summary>
    public static class TestPhone
    {
        private static readonly object _lock = new object();
        private static Phone _phone;

        /// <summary>What the phone showed right after the first launch.</summary>
        public static string LaunchScreen { get; private set; }

        public static Phone Phone
        {
            get
            {
                lock (_lock)
                {
                    if (_phone == null)
                    {
                        _phone = Phone.Start(TestBackend.Server);
                        LaunchScreen = _phone.Screen();
                    }
                    return _phone;
                }
            }
        }
    }
}

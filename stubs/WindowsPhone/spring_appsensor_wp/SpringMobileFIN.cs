// Stand-in for the Spring app sensor SDK for Windows Phone (spring_appsensor_wp): records each commit in Commits.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace spring_appsensor_wp
{
    public class SpringMobileFIN
    {
        public const string APP_STARTED = "App.Started";
        public const string APP_FOREGROUND = "App.Foreground";
        public const string APP_BACKGROUND = "App.Background";
        public const string APP_CLOSED = "App.Closed";
        public const string VAR_ACTION = "ns_ap_ev";

        /// <summary>Each commit's site, application and variables.</summary>
        public static ConcurrentQueue<KeyValuePair<string, Dictionary<string, string>>> Commits { get; } = new ConcurrentQueue<KeyValuePair<string, Dictionary<string, string>>>();

        private readonly string _name;

        public SpringMobileFIN(string site, string application)
        {
            _name = site + "/" + application;
        }

        public void commit(Dictionary<string, string> variables)
        {
            Commits.Enqueue(new KeyValuePair<string, Dictionary<string, string>>(_name, new Dictionary<string, string>(variables)));
        }
    }
}

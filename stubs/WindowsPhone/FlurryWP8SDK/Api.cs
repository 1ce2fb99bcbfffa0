// Stand-in for the Flurry analytics SDK for Windows Phone 8 (FlurryWP8SDK): records the calls in Api.Calls.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using FlurryWP8SDK.Models;

namespace FlurryWP8SDK
{
    public static class Api
    {
        /// <summary>Each call as its method name and arguments, e.g. "LogEvent Settings key=value".</summary>
        public static ConcurrentQueue<string> Calls { get; } = new ConcurrentQueue<string>();

        public static void StartSession(string apiKey)
        {
            Calls.Enqueue("StartSession " + apiKey);
        }

        public static void LogEvent(string eventName)
        {
            Calls.Enqueue("LogEvent " + eventName);
        }

        public static void LogEvent(string eventName, List<Parameter> parameters)
        {
            Calls.Enqueue("LogEvent " + eventName + string.Concat(parameters.Select(p => " " + p.Name + "=" + p.Value)));
        }
    }
}

namespace FlurryWP8SDK.Models
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}

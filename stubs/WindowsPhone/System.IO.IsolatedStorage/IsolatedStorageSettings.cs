// Stand-in for the Windows Phone 8 SDK: IsolatedStorageSettings.ApplicationSettings, a dictionary kept in
// the file "__ApplicationSettings" of the app's isolated storage and written on Save().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (FileName)
                {
                    return _applicationSettings ?? (_applicationSettings = Load());
                }
            }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = base.TryGetValue(key, out stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName))
            {
                return settings;
            }
            using (var stream = store.OpenFile(FileName, FileMode.Open))
            {
                foreach (var entry in JsonNode.Parse(stream).AsObject())
                {
                    Type type = Type.GetType((string)entry.Value["type"]);
                    if (type != null)
                    {
                        settings[entry.Key] = entry.Value["value"].Deserialize(type);
                    }
                }
            }
            return settings;
        }

        public void Save()
        {
            var json = new JsonObject();
            foreach (var pair in this)
            {
                // Keys whose value is null are left out of the file, so they are gone after a
                // reload; the phone's settings keep them with a null value.
                if (pair.Value != null)
                {
                    json[pair.Key] = new JsonObject
                    {
                        ["type"] = pair.Value.GetType().AssemblyQualifiedName,
                        ["value"] = JsonSerializer.SerializeToNode(pair.Value, pair.Value.GetType())
                    };
                }
            }
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (var stream = store.OpenFile(FileName, FileMode.Create))
            using (var writer = new Utf8JsonWriter(stream))
            {
                json.WriteTo(writer);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows;
namespace jalvoLio.Utils
{
    /// <summary>
    /// Wrapper over application settings that prefixes every key with BaseName and swallows storage
    /// errors.
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// The base name of the namespace e.h jalvoLio
        /// </summary>
        public static readonly string NameSpace = "jalvoLio";
        /// <summary>
        /// Holds the base name for any keys
        /// </summary>
        private static string baseName = Storage.NameSpace+ ".";
        /// <summary>
        /// Whther the storage is enabled or not
        /// </summary>
        public static bool Enabled = true;
        /// <summary>
        /// Holds the basename of the application
        /// </summary>
        public static string BaseName
        {
            get
            {
                return baseName;
            }
            set
            {
                // Values of length zero or one are ignored and keep the previous prefix; a null
                // value throws.
                if (value.Length > 1)
                {
                    // Ensures the prefix ends with a dot, so "app" and "app." give the same keys.
                    baseName = !value.EndsWith(".") ? value + "." : value;
                }
            }
        }
        /// <summary>
        /// Checks the storage for a given key
        /// </summary>
        /// <param name="key">The key to check  for</param>
        /// <returns>True if the key exists, false otherwise</returns>
        public static bool has(string key)
        {
            try
            {
                if (Enabled)
                {
                    // Keys already carrying the prefix are used unchanged, so callers may pass
                    // either form without doubling it.
                    return IsolatedStorageSettings.ApplicationSettings.Contains(key.StartsWith(BaseName) ? key : BaseName + key);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any storage failure is reported as an absent key.
                return false;
            }
        }
        /// <summary>
        /// Gets a given key from the Isolatedstorage (accessible by the application)
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>The value stored in the storage</returns>
        public static object get(string key)
        {
            try
            {
                // Checking has first avoids a KeyNotFoundException on missing keys.
                if (Enabled && has(key))
                {
                    return IsolatedStorageSettings.ApplicationSettings[key.StartsWith(baseName) ? key : baseName + key];
                }
                else
                {
                    // A missing key yields an empty string rather than null, so callers can call
                    // ToString without a null check.
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }

        }
        /// <summary>
        /// Sets a new value for the given key
        /// </summary>
        /// <param name="value">The new value for the key </param>
        /// <param name="key">The key</param>
        public static void set(string key, Object value)
        {
            try
            {
                if (Enabled)
                {
                    // Only updates the in-memory settings; nothing is persisted until save runs.
                    IsolatedStorageSettings.ApplicationSettings[key.StartsWith(baseName) ? key : baseName + key] = value;
                }
            }
            catch (Exception)
            {
                // Not able to store value
                DAx.Anonymous = true;
            }
        }
        /// <summary>
        /// Persists all pending settings; a failure switches the meter to anonymous mode as set
        /// does.
        /// </summary>
        public static void save()
        {
            try
            {
                if (Enabled)
                {
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
            }
            catch (Exception)
            {
                // Not able to get the Settings
                DAx.Anonymous = true;
            }
        }
        /// <summary>
        /// Stores the given dictionary into the different buckets
        /// </summary>
        /// <param name="data">The data</param>
        public static void store(Dictionary<string, Object> data)
        {
            if (Enabled)
            {
                foreach (var b in data)
                {
                    set(b.Key, b.Value);
                }
                // Saves once after all keys are set, rather than once per key.
                save();
            }
        }
        /// <summary>
        /// Stores a value permanently
        /// </summary>
        /// <param name="key">The key under which to store the value</param>
        /// <param name="value">The value to store</param>
        public static void store(string key, Object value)
        {
            if (Enabled)
            {
                var arr = new Dictionary<string,Object>();
                arr.Add(key, value);
                store(arr);
            }
        }
        public static IStorage ExternalStorage = null;
    }
}

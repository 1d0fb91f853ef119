// Stand-in for the phone SDK's IsolatedStorageSettings: the application's settings, kept in a
// dictionary for the life of the process.
using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public object this[string key]
        {
            get { lock (_values) return _values[key]; }
            set { lock (_values) _values[key] = value; }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            lock (_values) _values.Add(key, value);
        }

        public bool Remove(string key)
        {
            lock (_values) return _values.Remove(key);
        }

        /// <summary>The values already live in the process's dictionary; nothing outlives it.</summary>
        public void Save()
        {
        }
    }
}

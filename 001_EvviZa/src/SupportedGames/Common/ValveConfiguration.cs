/*
 * Holds a parsed Valve config's root key and its settings in file order, with the settings stored
 * in a list of key/value pairs rather than a hash table. Writing an existing key keeps its
 * position, and a new key is added at the end. Lookups scan the list one entry at a time.
 */
using System.Collections;

namespace EvviZa.SupportedGames.Common
{
    // Represents the parsed ValveOptimized config file content
    public class ValveConfiguration
    {
        // Ordered dictionary to preserve original config order
        public OrderedSettingsDictionary Settings { get; set; }
        
        // Root key name (e.g., "video.cfg", "video.txt", "maxwell.cfg", or "VideoConfig")
        public string RootKey { get; set; } = "video.cfg";
        
        /// <summary>
        /// This list is the only storage, and Settings wraps this same instance, so changes made
        /// through Settings land here.
        /// </summary>
        private List<KeyValuePair<string, string>> _orderedSettings = new List<KeyValuePair<string, string>>();
        
        public ValveConfiguration()
        {
            Settings = new OrderedSettingsDictionary(_orderedSettings);
        }
        
        public class OrderedSettingsDictionary
        {
            private List<KeyValuePair<string, string>> _list;
            public OrderedSettingsDictionary(List<KeyValuePair<string, string>> list)
            {
                _list = list;
            }
            
            public string this[string key]
            {
                get
                {
                    var kvp = _list.FirstOrDefault(kvp => kvp.Key == key);
                    // When nothing matches, FirstOrDefault returns a default pair whose Key is
                    // null, and that is how a missing key is detected.
                    if (kvp.Key == null)
                        throw new KeyNotFoundException($"Key '{key}' not found");
                    return kvp.Value;
                }
                set
                {
                    // Replacing in place keeps the original order: setting the second key again
                    // leaves it second, while an unseen key goes last.
                    int index = _list.FindIndex(kvp => kvp.Key == key);
                    if (index >= 0)
                    {
                        _list[index] = new KeyValuePair<string, string>(key, value);
                    }
                    else
                    {
                        _list.Add(new KeyValuePair<string, string>(key, value));
                    }
                }
            }
            
            public bool ContainsKey(string key) => _list.Any(kvp => kvp.Key == key);
            public int Count => _list.Count;
            public IEnumerable<string> Keys => _list.Select(kvp => kvp.Key);
            public IEnumerable<string> Values => _list.Select(kvp => kvp.Value);
            public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _list.GetEnumerator();
            public void Clear() => _list.Clear();
        }
    }
}

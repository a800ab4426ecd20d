// Stand-in for the maker's localization library: each key's text comes from the key=text lines of
// Assets/Resources/Localization/Strings.txt; a key that the table lacks comes back as the key.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenmetor.Localization
{
    public static class Strings
    {
        static Dictionary<string, string> _table;

        public static string GetString(string key)
        {
            if (_table == null)
            {
                _table = new Dictionary<string, string>();
                string file = Path.Combine(Application.dataPath, "Resources", "Localization", "Strings.txt");
                foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                {
                    if (line.Contains('='))
                        _table[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
            return _table.TryGetValue(key, out string text) ? text : key;
        }
    }
}

// Stands in for Android's SharedPreferences: small key/value files in the phone's data folder (settings, permissions, secure storage).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Stubs
{
    public static class Prefs
    {
        static readonly object Gate = new object();

        public static string Get(string file, string key)
        {
            lock (Gate)
                return Read(file).TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>A null value removes the key.</summary>
        public static void Set(string file, string key, string value)
        {
            lock (Gate)
            {
                var values = Read(file);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                // Written as indented JSON holding string values only, where Android's
                // SharedPreferences keeps an XML file.
                File.WriteAllText(PathOf(file), JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, string> Read(string file)
        {
            var path = PathOf(file);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        static string PathOf(string file)
        {
            return Path.Combine(Phone.Dir("shared_prefs"), file);
        }
    }
}

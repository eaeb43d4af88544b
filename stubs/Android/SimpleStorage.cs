// Stand-in for PerpetualEngine.SimpleStorage (Android flavour): named groups of string key/values,
// kept as one file per group under the app's data folder (TURBOVUI_HOME, default ~/.turbovui), so
// they outlive the process as the real one's shared preferences do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace PerpetualEngine.Storage
{
    public class SimpleStorage
    {
        private static Context context;
        private static readonly object sync = new object();
        private readonly string path;

        private SimpleStorage(string path)
        {
            this.path = path;
        }

        public static void SetContext(Context ctx)
        {
            context = ctx;
        }

        /// <summary>
        /// Like the real one, it needs the context first (for its shared preferences).
        /// </summary>
        public static SimpleStorage EditGroup(string groupName)
        {
            if (context == null) throw new InvalidOperationException("SimpleStorage.SetContext must be called first");
            string folder = Path.Combine(AndroidHost.DataFolder, "shared_prefs");
            Directory.CreateDirectory(folder);
            return new SimpleStorage(Path.Combine(folder, Uri.EscapeDataString(groupName) + ".json"));
        }

        public bool HasKey(string key)
        {
            return Load().ContainsKey(key);
        }

        public string Get(string key)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : null;
        }

        public void Put(string key, string value)
        {
            lock (sync)
            {
                Dictionary<string, string> values = Load();
                values[key] = value;
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        private Dictionary<string, string> Load()
        {
            lock (sync)
                return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }
    }
}

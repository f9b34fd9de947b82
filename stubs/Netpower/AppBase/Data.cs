// Stands in for the maker's local data store (Netpower.AppBase.Data): key/value pairs kept in a
// JSON file in the app's data folder; it returns what was set.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Netpower.AppBase.Data
{
    public class DataManager
    {
        public LocalStore LocalStore { get; } = new LocalStore();
    }

    public class LocalStore
    {
        private readonly object sync = new object();
        private Dictionary<string, JToken> values = new Dictionary<string, JToken>();
        private string file;

        /// <summary>Reads the store file; later changes are written to it. Values set before keep theirs.</summary>
        public void Load(string path)
        {
            lock (sync)
            {
                file = path;
                try
                {
                    if (File.Exists(path))
                        foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path)) ?? new())
                            values.TryAdd(pair.Key, pair.Value);
                }
                catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException) { }
            }
        }

        public bool TryGet<T>(string key, out T value)
        {
            lock (sync)
            {
                value = default;
                if (key == null || !values.TryGetValue(key, out var token)) return false;
                try { value = token.ToObject<T>(); return true; }
                catch (Exception e) when (e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException) { return false; }
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (sync)
            {
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                if (file == null) return;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(values));
            }
        }

        public bool TrySet<T>(string key, T value)
        {
            try { Set(key, value); return true; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException) { return false; }
        }
    }
}

namespace Netpower.AppBase
{
    using Netpower.AppBase.Data;

    public static class StoreEx
    {
        public static bool TryGet<T>(LocalStore store, string key, out T value) => store.TryGet(key, out value);
        public static bool TrySet<T>(LocalStore store, string key, T value) => store.TrySet(key, value);
    }
}

// Stand-in for UnityEngine.PlayerPrefs: values kept in PlayerPrefs.json in the persistent folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        /// <summary>
        /// Any thread may read or write the values here under this lock, unlike Unity, which allows
        /// PlayerPrefs calls only from the main thread.
        /// </summary>
        static void Set(string key, object value)
        {
            lock (typeof(PlayerPrefs)) Values[key] = JsonSerializer.SerializeToElement(value);
        }

        static bool TryGet(string key, JsonValueKind kind, out JsonElement value)
        {
            lock (typeof(PlayerPrefs))
                return Values.TryGetValue(key, out value) && value.ValueKind == kind;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement v;
            int result;
            return TryGet(key, JsonValueKind.Number, out v) && v.TryGetInt32(out result) ? result : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement v;
            return TryGet(key, JsonValueKind.String, out v) ? v.GetString() : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (typeof(PlayerPrefs)) return Values.ContainsKey(key);
        }

        public static void Save()
        {
            lock (typeof(PlayerPrefs))
                if (values != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}

// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in a JSON file so a second start sees the first one's data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        // Under the user's data folder, made if it is not there yet (Unity's data path always exists).
        private static string _filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PouSmash", "playerprefs.json");
        private static Store _store;

        // Engine hook: where the prefs live (tests point it at a temporary file); read again after a change.
        public static string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                _store = null;
            }
        }

        private static Store Data
        {
            get
            {
                if (_store == null)
                    _store = File.Exists(_filePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_filePath)) : new Store();
                return _store;
            }
        }

        private static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_store));
        }

        // A key holds one value of one type, as in Unity.
        private static bool Remove(string key) => Data.Ints.Remove(key) | Data.Floats.Remove(key) | Data.Strings.Remove(key);

        private static void Set<T>(Dictionary<string, T> table, string key, T value)
        {
            Remove(key);
            table[key] = value;
            Write();
        }

        public static void SetInt(string key, int value) => Set(Data.Ints, key, value);
        public static void SetFloat(string key, float value) => Set(Data.Floats, key, value);
        public static void SetString(string key, string value) => Set(Data.Strings, key, value);

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Remove(key))
                Write();
        }

        public static void DeleteAll()
        {
            _store = new Store();
            Write();
        }
    }
}

// Stand-in for Unity's engine (UnityEngine): AssetBundle (prefabs registered by the start program, blank placeholders otherwise), Caching and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        private readonly string[] _assetNames;
        private readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

        internal AssetBundle(string name, string[] assetNames)
        {
            this.name = name;
            _assetNames = assetNames;
        }

        // Engine hook: the prefab a bundle gives for an asset of this name.
        public static void RegisterPrefab(string name, GameObject prefab) => Prefabs[name] = prefab;

        internal static void ClearPrefabs() => Prefabs.Clear();

        // A listed name gives its registered prefab (to GameObject loads only); other assets are blank objects of the asked type, made once.
        private Object Load(string assetName, Type type)
        {
            if (Array.IndexOf(_assetNames, assetName) < 0)
                return null;
            if (Prefabs.TryGetValue(assetName, out GameObject prefab))
                return type.IsAssignableFrom(typeof(GameObject)) ? prefab : null;
            if (type == typeof(GameObject) || type.IsAbstract || typeof(Component).IsAssignableFrom(type))
                return null;
            if (!_loaded.TryGetValue((assetName, type), out Object asset))
            {
                asset = (Object)Activator.CreateInstance(type);
                asset.name = assetName;
                _loaded[(assetName, type)] = asset;
            }
            return asset;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)Load(name, typeof(T));

        public T[] LoadAllAssets<T>() where T : Object => _assetNames.Select(n => Load(n, typeof(T))).OfType<T>().ToArray();

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object =>
            new AssetBundleRequest(new[] { Load(name, typeof(T)) }.Where(a => a != null).ToArray());

        public AssetBundleRequest LoadAllAssetsAsync() => LoadAllAssetsAsync<Object>();

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object => new AssetBundleRequest(LoadAllAssets<T>());

        // Placeholders are forgotten; registered prefabs belong to the start program and stay.
        public void Unload(bool unloadAllLoadedObjects) => _loaded.Clear();
    }

    // Loaded at once.
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
            Finish();
        }

        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
        public Object[] allAssets { get; }
    }

    public struct Hash128
    {
        private readonly uint _u0, _u1, _u2, _u3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            _u0 = u32_0;
            _u1 = u32_1;
            _u2 = u32_2;
            _u3 = u32_3;
        }
    }

    // Downloaded bundles (name from the URL's last segment + version, with their asset names), kept in a file
    // beside the PlayerPrefs file (playerprefs.assetbundles.json) so a second start finds them cached.
    public static class Caching
    {
        private class Entry
        {
            public string Name { get; set; }
            public uint Version { get; set; }
            public string[] Assets { get; set; }
        }

        private static List<Entry> _entries;
        private static string _loadedFrom;

        private static string FilePath => Path.ChangeExtension(Path.GetFullPath(PlayerPrefs.FilePath), ".assetbundles.json");

        private static List<Entry> Entries
        {
            get
            {
                if (_entries == null || _loadedFrom != FilePath)
                {
                    _loadedFrom = FilePath;
                    _entries = File.Exists(_loadedFrom) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(_loadedFrom)) : new List<Entry>();
                }
                return _entries;
            }
        }

        internal static string NameOf(string url) => new Uri(url).Segments.Last().Trim('/');

        internal static string[] Cached(string url, uint version) =>
            Entries.FirstOrDefault(e => e.Name == NameOf(url) && e.Version == version)?.Assets;

        internal static void Add(string url, uint version, string[] assets)
        {
            Entries.RemoveAll(e => e.Name == NameOf(url) && e.Version == version);
            Entries.Add(new Entry { Name = NameOf(url), Version = version, Assets = assets });
            Directory.CreateDirectory(Path.GetDirectoryName(_loadedFrom));
            File.WriteAllText(_loadedFrom, JsonSerializer.Serialize(_entries));
        }

        public static bool IsVersionCached(string url, int version) => Cached(url, (uint)version) != null;

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            foreach (Entry e in Entries.Where(e => e.Name == assetBundleName))
                outCachedVersions.Add(new Hash128(0, 0, 0, e.Version));
        }
    }

    public static class Resources
    {
        // The game ships no Resources folder here: its one call (an offline config) finds nothing.
        public static Object Load(string path) => null;

        public static AsyncOperation UnloadUnusedAssets()
        {
            var done = new AsyncOperation();
            done.Finish();
            return done;
        }
    }
}

// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes registered by name and built in code, loaded by the player loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal const int PrefabHandle = -2;
        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly Dictionary<string, Action> _builds = new Dictionary<string, Action>();
        internal static readonly List<Scene> Loaded = new List<Scene>();
        private static readonly List<(string name, bool load, LoadSceneMode mode, AsyncOperation op)> _pending = new List<(string, bool, LoadSceneMode, AsyncOperation)>();
        private static int _lastHandle;
        private static int _active;
        private static int? _building;

        static SceneManager() => Reset();

        // The scene new root objects go into: the one being built, else the active one.
        internal static int CreationHandle => _building ?? _active;

        // While a scene is built its scripts wait, as a scene's objects are filled in before any Awake.
        internal static bool Building => _building != null;

        public static int sceneCount => Loaded.Count;

        // Engine hook: the start program registers each scene by name with the code that builds it.
        public static void RegisterScene(string name, Action build)
        {
            _builds[name] = build;
        }

        internal static Scene ByHandle(int handle)
        {
            if (handle == DontDestroyOnLoadHandle)
                return new Scene { handle = handle, name = "DontDestroyOnLoad" };
            if (handle == PrefabHandle)
                return new Scene { handle = handle, name = null };
            return Loaded.FirstOrDefault(s => s.handle == handle);
        }

        public static Scene GetActiveScene() => ByHandle(_active);

        // Loads at the start of the next frame, as Unity does.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            _pending.Add((sceneName, true, mode, null));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            _pending.Add((sceneName, true, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            _pending.Add((sceneName, false, LoadSceneMode.Additive, op));
            return op;
        }

        // Runs the queued loads and unloads; an async load waits, at 90%, until allowSceneActivation is true.
        internal static void ProcessPending()
        {
            foreach (var p in _pending.ToArray())
            {
                if (p.op != null && p.load && !p.op.allowSceneActivation)
                {
                    p.op.SetProgress(0.9f);
                    continue;
                }
                _pending.Remove(p);
                if (p.load)
                    Load(p.name, p.mode);
                else
                    Unload(p.name);
                p.op?.Finish();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (!_builds.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (Scene s in Loaded.ToArray())
                    Unload(s);
            var scene = new Scene { handle = ++_lastHandle, name = name };
            Loaded.Add(scene);
            if (mode == LoadSceneMode.Single || Loaded.Count == 1)
                _active = scene.handle;
            int? outer = _building;
            _building = scene.handle;
            try
            {
                build();
            }
            finally
            {
                _building = outer;
            }
            foreach (GameObject go in Engine.Objects.ToArray())
                if (go.transform.parent == null && go.sceneHandle == scene.handle)
                    Engine.Sync(go);
        }

        private static void Unload(string name)
        {
            Scene s = Loaded.FirstOrDefault(l => l.name == name);
            if (s.name != null)
                Unload(s);
        }

        private static void Unload(Scene scene)
        {
            foreach (GameObject go in Engine.Objects.ToArray())
                if (go.transform.parent == null && go.sceneHandle == scene.handle)
                    Engine.DestroyNow(go);
            Loaded.RemoveAll(l => l.handle == scene.handle);
            if (_active == scene.handle && Loaded.Count > 0)
                _active = Loaded[0].handle;
        }

        internal static void Reset()
        {
            _builds.Clear();
            _pending.Clear();
            Loaded.Clear();
            // Objects made before any scene is loaded live in an unnamed scene, as in an empty player.
            Loaded.Add(new Scene { handle = ++_lastHandle, name = "" });
            _active = _lastHandle;
            _building = null;
        }
    }
}

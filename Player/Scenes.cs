// PouSmash's start: plays the Unity player's part (the two scenes, "Loading" and "Game", built from the game's components)
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using static PouSmashPlayer.Inspector;

namespace PouSmashPlayer
{
    public static class Scenes
    {
        public const string ClientVersion = "1.0";
        public const int Episodes = 3;

        // The roots of the loaded scenes: where a script's reference to the one object of a class is found.
        private static readonly List<GameObject> Roots = new List<GameObject>();

        // Screens known under another name than their class's.
        private static readonly Dictionary<string, ContentType> ScreenNames = new Dictionary<string, ContentType>
        {
            ["AuraUpgradePopupView"] = ContentType.BaseUpgrade,
            ["CharactersInfoPopupView"] = ContentType.EnemiesInfo,
            ["ShieldScreenPopupView"] = ContentType.Shield,
            ["SkillScreenView"] = ContentType.SkillUpgrade
        };

        public static void Register()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterScene("Loading", BuildLoading);
            UnityEngine.SceneManagement.SceneManager.RegisterScene("Game", BuildGame);
        }

        // The loading screen's object: LoadingController with the popup canvas and every popup, which it carries
        // into the Game scene once that has loaded (LoadingController.OnSceneLoadCompleted).
        private static void BuildLoading()
        {
            GameObject popups = Root("LoadingController", typeof(Canvas), typeof(Assets.Scripts.Navigation.PopupManager), T("LoadingController"));
            AddViews(popups, typeof(PopupView));
            Load(popups);
        }

        private static void BuildGame()
        {
            GameObject pouSmash = Root("PouSmash", T("PouSmash"));
            GameObject environment = Root("ClientEnvironmentController", T("ClientEnvironmentController"));
            GameObject versioning = Root("AssetBundleVersioning", T("AssetBundleVersioning"));
            GameObject analytics = Root("Analytics", Concrete(T("AbstractAnalytics") ?? typeof(void)).ToArray());
            GameObject internet = Root("InternetCheckController", typeof(Canvas), T("InternetCheckController"));
            GameObject pool = Root("ObjectPoolManager", typeof(ObjectPoolManager));
            GameObject camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            GameObject canvas = Root("Canvas", typeof(Canvas), T("PanelManager"), T("NoticeManager"));
            AddViews(canvas, T("PanelView"));
            AddViews(canvas, T("NoticeView"));

            Set(Script(environment, "ClientEnvironmentController"), "ClientEnvironment", "Local");
            Set(Script(environment, "ClientEnvironmentController"), "ClientVersion", ClientVersion);
            Set(Script(versioning, "AssetBundleVersioning"), "EpisodeAssetBundles", BundleVersions(T("AssetBundleVersioning")));
            pool.GetComponent<ObjectPoolManager>().PoolList = Prefabs.PoolList();
            Load(pouSmash, environment, versioning, analytics, internet, pool, camera, canvas);

            // The asset manager (made for AssetBundleController.AssetManager) lists what the bundles and the game give.
            Component assetManager = Roots.Where(r => r != null).SelectMany(Hierarchy).Select(go => Script(go, "AssetManager")).FirstOrDefault(c => c != null);
            if (assetManager != null)
                Prefabs.FillAssetManager(assetManager);
        }

        private static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type c in components.Where(c => c != null))
                Add(go, c);
            return go;
        }

        // Fills the new scene's references, then wakes it, as a loaded scene does (Awake, OnEnable; Start next frame).
        private static void Load(params GameObject[] roots)
        {
            Roots.RemoveAll(r => r == null);
            Roots.AddRange(roots);
            Fill(roots, Roots);
            foreach (GameObject root in roots)
                root.SetActive(true);
        }

        // One inactive object per screen class, in its manager's Definitions under the screen's ContentType.
        private static void AddViews(GameObject canvas, Type viewBase)
        {
            if (viewBase == null)
                return;
            var manager = Components(canvas).OfType<ContentManagerBase>().First(m => Manager(m.GetType()) == viewBase.Name);
            foreach (Type view in Concrete(viewBase))
            {
                ContentType? type = ScreenType(view);
                if (type == null || manager.Definitions.ContainsKey(type.Value))
                {
                    Debug.LogWarning($"Player: no screen of {view.Name} ({type})");
                    continue;
                }
                GameObject go = Child(canvas.transform, view.Name, typeof(RectTransform));
                go.SetActive(false);
                var content = (ContentBase)Add(go, view);
                content.ContentType = type.Value;
                manager.Definitions.Add(type.Value, content);
            }
        }

        private static string Manager(Type managerType) => managerType.Name.Replace("Manager", "View");

        private static ContentType? ScreenType(Type view)
        {
            if (ScreenNames.TryGetValue(view.Name, out ContentType known))
                return known;
            string n = view.Name;
            foreach (string name in new[] { n, Cut(n, "View"), Cut(n, "PopupView"), Cut(n, "PanelView"), Cut(n, "NoticeView") })
                if (Enum.TryParse(name, true, out ContentType type))
                    return type;
            return null;
        }

        private static string Cut(string name, string suffix) => name.EndsWith(suffix) ? name.Substring(0, name.Length - suffix.Length) : name;

        // Version 1 of every bundle the game asks for (AssetBundleController.DownloadEpisodeAssetsAllAtOnce).
        private static Array BundleVersions(Type versioning)
        {
            Type episodeInfo = versioning.GetNestedType("EpisodeAssetBundlesInformation");
            Type bundleInfo = versioning.GetNestedType("CreaAssetBundleEditorInformation");
            Array episodes = Array.CreateInstance(episodeInfo, Episodes);
            for (int e = 1; e <= Episodes; e++)
            {
                var names = new List<string> { "levelbackgroundtextures", "bonuslevelbackgroundtextures", "videos", "audio" };
                names.AddRange(new[] { "enemytextures", "bosstextures" }.SelectMany(n => new[] { n, n + "_short" }));
                List<string> bundles = names.Select(n => "episode" + e + n).ToList();
                if (e == 1)
                    bundles.Add("essentials");
                Array infos = Array.CreateInstance(bundleInfo, bundles.Count);
                for (int i = 0; i < bundles.Count; i++)
                    infos.SetValue(Activator.CreateInstance(bundleInfo, bundles[i], 1, true), i);
                object episode = Activator.CreateInstance(episodeInfo);
                Set(episode, "EpisodeType", e);
                Set(episode, "AssetBundles", infos);
                episodes.SetValue(episode, e - 1);
            }
            return episodes;
        }
    }
}

// PouSmash's start: plays the Unity player's part (the two scenes, "Loading" and "Game", built from the game's components)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        // What the Game scene lays out beyond plain references: the playfield (spawn points at the top, the base, its
        // borders and the missiles' targets at the bottom; enemies walk about one unit a second) and the map's level pins.
        public static readonly Dictionary<string, Func<Component, object>> Layout = new Dictionary<string, Func<Component, object>>
        {
            ["GamePanelView.LeftBorder"] = o => Border(o, "LeftBorder", BorderTypes.Left, new Vector3(-4, 1), new Vector2(1, 20)),
            ["GamePanelView.RightBorder"] = o => Border(o, "RightBorder", BorderTypes.Right, new Vector3(4, 1), new Vector2(1, 20)),
            ["GamePanelView.BottomBorder"] = o => Border(o, "BottomBorder", BorderTypes.Bottom, new Vector3(0, -5), new Vector2(10, 1)),
            ["GamePanelView.TopBorder"] = o => Border(o, "TopBorder", BorderTypes.Top, new Vector3(0, 10), new Vector2(10, 1)),
            // The shield's own border just above the base, there while a shield is up (ShieldView.InitShield shows it).
            ["GamePanelView.ShieldView"] = o => Add(Hidden(Border(o, "ShieldView", BorderTypes.Shield, new Vector3(0, -4), new Vector2(10, 1)).gameObject), T("ShieldView")),
            // The base's attack border, which a Stone Boss's fists hit.
            ["GamePanelView.AttackBorderCollider"] = o => Border(o, "AttackBorderCollider", BorderTypes.Hero, new Vector3(0, -6), new Vector2(10, 1)).GetComponent<BoxCollider2D>(),
            ["GamePanelView.BaseTransform"] = o => Row(o.transform, "BaseTransform", -6, 1)[0],
            ["GamePanelView.EnemyPositionDetector"] = o => Row(o.transform, "EnemyPositionDetector", -4.5f, 1)[0],
            ["GamePanelView.BottomRandomSpawnSlider"] = o => SpawnSlider(o.transform),
            // The multi-kill banners, hidden until SmashController shows one.
            ["GamePanelView.DoubleKillText"] = o => Banner(o, "DoubleKillText", "DOUBLE KILL"),
            ["GamePanelView.TripleKill"] = o => Banner(o, "TripleKill", "TRIPLE KILL"),
            ["GamePanelView.ArrowTargets"] = o => Row(o.transform, "ArrowTarget", -5.5f, ListSize),
            ["WaveManager.SpawnPoses"] = o => Row((Transform)Get(o, "SpawnPosesObject") ?? o.transform, "SpawnPos", 7, ListSize),
            ["WaveManager.BossLevelCreatureSpawnLocations"] = o => Row(o.transform, "BossLevelCreatureSpawnLocation", 0, Episodes + 1, 0),
            ["WaveManager.BossSpawnLocations"] = o => Row(o.transform, "BossSpawnLocation", 5, Episodes, 0),
            ["WaveManager.BossSpawnLocationsForOrdinaryLevels"] = o => Row(o.transform, "BossSpawnLocationForOrdinaryLevels", 5, Episodes, 0),
            // Six backgrounds on screen (the sixth the top one) and one more scrolling in.
            ["LevelBgManager.LevelBackgroundRawImages"] = o => Enumerable.Range(0, 7)
                .Select(i => (UnityEngine.UI.Image)Add(Child(o.transform, "LevelBackgroundRawImage" + i), typeof(UnityEngine.UI.Image))).ToArray(),
            ["LevelBgManager.LevelBackgroundTextures"] = o => Blanks("Background", Episodes * 8),
            ["LevelBgManager.BonusLevelBackgroundTextures"] = o => Blanks("BonusBackground", 6),
            // The episode map (EpisodeController and its level pins, and the bonus level's pin) is shown by MapPanelView.ShowEpisodeMap.
            ["MapPanelView.EpisodeMap"] = o =>
            {
                GameObject map = Hidden(Child(o.transform, "EpisodeMap", typeof(RectTransform), T("EpisodeController")));
                Child(map.transform, "LevelItem_Bonus", typeof(RectTransform), T("BonusLevelItemView"));
                return map.transform;
            },
            ["EpisodeController.LevelPins"] = o => Enumerable.Range(1, 40).Select(i => Child(o.transform, "LevelItem_" + i, T(i == 40 ? "BossLevelItemView" : "LevelItemView") ?? typeof(Transform))).ToArray(),
            ["EpisodeController.MapPinImagesDictionary"] = o => Sprites(o, "MapPinImagesDictionary", "BossActivePin", "BossDisabledPin",
                "BossIndicatorActive", "BossIndicatorDisabled", "BossIndicatorSuccess", "BossSuccessPin"),
            // The skill screen's upgrade buttons, one per level above the first (TempConstants.MAX_SKILL_LEVEL).
            ["SkillScreenView.SkillUpgradeItems"] = o => Levels(o, "SkillUpgradeItem", "SkillLevel", 2, TempConstants.MAX_SKILL_LEVEL),
            // The three shields of an episode (types 1-3), on the shield screen and the pre-level shield popup.
            ["ShieldScreenPopupView.ShieldItemsList"] = o => Levels(o, "ShieldItemView", "ShieldType", 1, 3),
            ["ShieldPopupView.ShiledItemsList"] = o => Levels(o, "ShieldItemView", "ShieldType", 1, 3),
            // The pre-level spell popup: a slot (with its button) for each of the seven spells a user holds.
            ["SpellSelectionPopupView.SpellSlotItemList"] = o => WithButtons(Levels(o, "SpellSlotItem", "SpellType", 1, 7)),
            // The 3-2-1 before play goes on (after a pause or a paid continue) counts while shown.
            ["GameOverPopupView.CountDownUI"] = CountDown,
            ["PausePopupView.CountDownUI"] = CountDown,
            // The two in-game spell slots are the HUD's SpellSlot1 and SpellSlot2, named as the tutorial finds them.
            ["CommonUIController.SpellSlots"] = o => SpellSlots(Get(o, "InGameUiObjects") as Component),
            // Every cinematic starts after the cloud transition (none waits for a phone call or message to be answered).
            ["CinematicPopupView.CinematicInteractions"] = o =>
            {
                var interactions = ((Assets.Scripts.Views.Popups.CinematicPopupView)o).CinematicInteractions;
                foreach (CinematicType type in Enum.GetValues(typeof(CinematicType)))
                    interactions[type] = CinematicInteractionType.CloudTransition;
                return interactions;
            },
            // The skip button is on the button panel, shown once the video has played far enough (or was watched before).
            ["CinematicPopupView.ButtonPanel"] = o =>
            {
                var panel = (RectTransform)Child(o.transform, "ButtonPanel", typeof(RectTransform)).transform;
                ((Assets.Scripts.Views.Popups.CinematicPopupView)o).SkipButton.transform.SetParent(panel, false);
                return panel;
            },
            // The tutorial girl's arrow spots, one per side she may stand at (TutorialGirlDirections 1..9).
            ["View_Tutorial_Instructions.ArrowTransforms"] = o => Enum.GetNames(typeof(Assets.Scripts.Tutorial.Instructions.View_Tutorial_Instructions.TutorialGirlDirections))
                .Select(side => Child(o.transform, "Arrow" + side).transform).ToArray(),
            // The HUD's skill slot carries its script (TutorialManager finds it by name and GetComponent<SkillSlot>s it),
            // ticked to cool down after each use.
            ["InGameUiObejcts.SkillSlot"] = o => Ticked(Child(o.transform, "SkillSlot", typeof(RectTransform), T("SkillSlot")), "SkillSlot", "IsCoolDownActive"),
            // The spells the slots cast: one script of each (PlayerSpellTypes 1..7).
            ["GamePanelView.SpellItemList"] = o => Spells(o, "HealPlayer", "Bomb", "WhirlWind", "IceFreeze", "BouncingDeath", "SlowTime", "Fireball")
        };

        // The buttons the tutorial finds by name to point at (TutorialManager), on the screens that show them; the main
        // menu's are on the island map, with its MainMenuStoreButton (the bottom buttons hide for good on a chakra's map).
        private static readonly (string Owner, string Name)[] TutorialTargets =
        {
            ("IslandMapController", "MainMenuSmashButton"),
            ("IslandMapController", "MainMenuUpgradeButton"),
            ("GameTypeSelectionPopupView", "CampaignButton"),
            ("UpgradePopupView", "SpellsButton"),
            ("SpellSelectionPopupView", "PlayButton")
        };

        private static Array Levels(Component owner, string script, string field, int from, int to)
        {
            Array items = Array.CreateInstance(T(script), to - from + 1);
            for (int level = from; level <= to; level++)
            {
                Component item = Script(Child(owner.transform, script + level, T(script)), script);
                Set(item, field, level);
                items.SetValue(item, level - from);
            }
            return items;
        }

        private static RectTransform Banner(Component owner, string name, string text)
        {
            GameObject banner = Hidden(Child(owner.transform, name, typeof(RectTransform)));
            ((UnityEngine.UI.Text)Add(Child(banner.transform, name + "Label"), typeof(UnityEngine.UI.Text))).text = text;
            return (RectTransform)banner.transform;
        }

        private static object CountDown(Component owner)
        {
            GameObject countDown = Hidden(Child(owner.transform, "CountDownUI"));
            Add(countDown, typeof(Chronos.Timeline));
            Add(countDown, T("CountDownController"));
            return countDown;
        }

        private static Array WithButtons(Array items)
        {
            foreach (Component item in items)
                Add(item.gameObject, typeof(UnityEngine.UI.Button));
            return items;
        }

        // The spells' spawn line across the bottom of the playfield: the handle moves along it with the value. A fireball
        // (radius 0.5) spawned at either end stays clear of the side borders, whose inner edges are at x = -3.5 and 3.5.
        private static UnityEngine.UI.Slider SpawnSlider(Transform parent)
        {
            GameObject go = Child(parent, "BottomRandomSpawnSlider", typeof(RectTransform), typeof(UnityEngine.UI.Slider));
            go.transform.localPosition = new Vector3(0, -4);
            ((RectTransform)go.transform).sizeDelta = new Vector2(5, 1);
            var slider = go.GetComponent<UnityEngine.UI.Slider>();
            slider.handleRect = (RectTransform)Child(go.transform, "Handle", typeof(RectTransform)).transform;
            slider.value = 0.5f;
            return slider;
        }

        private static GameObject Ticked(GameObject go, string script, string field)
        {
            Set(Script(go, script), field, true);
            return go;
        }

        private static Array SpellSlots(Component hud)
        {
            Array slots = Array.CreateInstance(T("SpellBaseSlot"), 2);
            for (int i = 1; i <= 2; i++)
            {
                GameObject slot = Get(hud, "SpellSlot" + i) as GameObject ?? Child(hud.transform, "");
                slot.name = i == 1 ? "SpellContainer_Left" : "SpellContainer_Right";
                Set(hud, "SpellSlot" + i, slot);
                slots.SetValue(Add(slot, T("SpellBaseSlot")), i - 1);
            }
            return slots;
        }

        private static Array Spells(Component owner, params string[] scripts)
        {
            Array spells = Array.CreateInstance(T("SpellItem"), scripts.Length);
            for (int i = 0; i < scripts.Length; i++)
            {
                Component spell = Script(Child(owner.transform, scripts[i], T(scripts[i])), scripts[i]);
                Set(spell, "SpellType", i + 1);
                spells.SetValue(spell, i);
            }
            return spells;
        }

        // Slots for the backgrounds the bundles give (8 per episode, 6 bonus ones).
        private static Sprite[] Blanks(string name, int count) =>
            Enumerable.Range(1, count).Select(i => new Sprite { name = name + i }).ToArray();

        private static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        private static Component Single(string className) =>
            Roots.Where(r => r != null).SelectMany(Hierarchy).Select(go => Script(go, className)).FirstOrDefault(c => c != null);

        // A name-keyed sprite map with the names the scripts read.
        private static object Sprites(Component owner, string field, params string[] names)
        {
            object map = Get(owner, field) ?? Activator.CreateInstance(owner.GetType().GetField(field).FieldType);
            foreach (string name in names)
                map.GetType().GetMethod("Add").Invoke(map, new object[] { name, new Sprite { name = name } });
            return map;
        }

        // Points in a row across the playfield at height y (or all at x = 0 when spacing is 0).
        private static Transform[] Row(Transform parent, string name, float y, int count, float spacing = 1f) =>
            Enumerable.Range(0, count).Select(i =>
            {
                Transform t = Child(parent, count == 1 ? name : name + i).transform;
                t.localPosition = new Vector3((i - (count - 1) / 2f) * spacing, y);
                return t;
            }).ToArray();

        private static Transform Border(Component owner, string name, BorderTypes type, Vector3 position, Vector2 size)
        {
            GameObject go = Child(owner.transform, name, typeof(RectTransform), typeof(BoxCollider2D), T("CollidableBorder"));
            go.transform.localPosition = position;
            ((RectTransform)go.transform).sizeDelta = size;
            go.GetComponent<BoxCollider2D>().size = size;
            Set(Script(go, "CollidableBorder"), "BorderTypes", type);
            return go.transform;
        }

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
            // The pause menu's volume sliders call its setters when moved.
            var pause = (Assets.Scripts.Views.Popups.PausePopupView)Single("PausePopupView");
            pause.MusicVolumeSlider.onValueChanged.AddListener(v => pause.SetMusicVolume());
            pause.EffectsVolumeSlider.onValueChanged.AddListener(v => pause.SetEffectsVolume());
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
            // The screens first: what they hold (the maps, the playfield's managers) is made within them.
            Load(canvas, pouSmash, environment, versioning, analytics, internet, pool, camera);
            // The map's chakra selected until one is pressed (the skill screen opens at it).
            Set(Single("MapPanelView"), "SelectedEpisodeType", EpisodeTypes.FirstChakra);
            foreach ((string owner, string name) in TutorialTargets)
                if (Single(owner) is Component c)
                    Child(Get(c, "BottomButtons") as Transform ?? c.transform, name, typeof(RectTransform), typeof(UnityEngine.UI.Button));
            // The island's chakra buttons (the tutorial finds the first by name; the enum's names have aliases), each with its lock.
            if (Single("ChakraButtonsController") is Component chakras)
                foreach (EpisodeTypes episode in new[] { EpisodeTypes.FirstChakra, EpisodeTypes.SecondChakra, EpisodeTypes.ThirdChakra })
                {
                    GameObject button = Child(chakras.transform, new[] { "", "First", "Second", "Third" }[(int)episode] + "ChakraButton",
                        typeof(RectTransform), typeof(UnityEngine.UI.Button), T("EpisodeItemView"));
                    Set(Script(button, "EpisodeItemView"), "EpisodeType", episode);
                    Set(Script(button, "EpisodeItemView"), "LockBehaviour", Add(Child(button.transform, "LockBehaviour"), T("LockBehaviour")));
                    button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(((Assets.Scripts.Game.Views.EpisodeItemView)Script(button, "EpisodeItemView")).EpisodeButtonClick);
                }

            // The asset manager (made for AssetBundleController.AssetManager) lists what the bundles and the game give.
            Component assetManager = Single("AssetManager");
            if (assetManager != null)
                Prefabs.FillAssetManager(assetManager);
        }

        private static GameObject Root(string name, params Type[] components) => Child(null, name, components);

        // Fills the new scene's references; the engine wakes the scene once it is built (Awake, OnEnable; Start next frame).
        private static void Load(params GameObject[] roots)
        {
            Roots.RemoveAll(r => r == null);
            Roots.AddRange(roots);
            Fill(roots, Roots);
        }

        // One object per screen class (hidden until opened, see ListensOnWake), in its manager's Definitions under its ContentType.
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
                if (!ListensOnWake(view))
                    go.SetActive(false);
                var content = (ContentBase)Add(go, view);
                content.ContentType = type.Value;
                // The level-start offer fills its spells in before it shows (their texts are looked up among the shown
                // objects), so in the scene it opens at once, not scaled in.
                if (view.Name == "SinglePurchasePopupView")
                    Set(content, "AnimationType", "None");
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

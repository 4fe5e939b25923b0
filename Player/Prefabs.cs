// PouSmash's start: plays the Unity player's part (the prefabs: characters per EnemyType for the asset bundles, missiles, drops, skill and spell effects, list items)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using static PouSmashPlayer.Inspector;

namespace PouSmashPlayer
{
    public static class Prefabs
    {
        public const int EnemyLayer = 11;
        public const int BossLayer = 12;

        private static readonly Dictionary<string, GameObject> ByField = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, GameObject> Missiles = new Dictionary<string, GameObject>();

        // Prefab fields that don't say Prefab in their name (the objects the scripts Instantiate or Spawn).
        private static readonly Regex PrefabField = new Regex("Prefab|^(Explosion|AuraDamageEffect|BossPin|BonusRewardIndicatorObject|SkillItemGameObject)$");

        // The script on a list item or effect whose field name doesn't give it.
        private static readonly Dictionary<string, string> ItemScripts = new Dictionary<string, string>
        {
            ["EnemiesInfoItemPrefab"] = "CharacterInfoItemView",
            ["RemoveAdsItemPrefab"] = "PurchaseItem",
            ["ChiPackageItemPrefab"] = "PurchaseItem",
            ["StarterPackItemPrefab"] = "PurchaseItem",
            ["SpecialOfferItemPrefab"] = "PurchaseItem",
            ["SkillItemGameObject"] = "SkillItemView",
            ["SpellBasePrefab"] = "Text", // a store pack's spell: its icon and amount
            ["Explosion"] = "SpellEffectBehaviour",
            ["FireballPrefab"] = "BaseThrowableBehaviour CollidablePlayerWeapon CircleCollider2D",
            ["WindPrefab"] = "Animator"
        };

        // The character script each EnemyType's prefab carries, where the type's name doesn't give it.
        private static readonly Dictionary<string, string> Characters = new Dictionary<string, string>
        {
            ["StoneThrowerObsadex"] = "ThrowerStoneObsadexEnemyBehaviour",
            ["ArrowThrowerObsadex"] = "ThrowerArrowObsadexEnemyBehaviour",
            ["WendigoRunner"] = "WendigoEnemyBehaviour",
            ["WendigoShooter"] = "WendigoThrowerEnemyBehaviour",
            ["BaykokRunner"] = "BaykokEnemyBehaviour",
            ["Ani"] = "AniBossBehaviour",
            ["Jackuu"] = "SansheeBossBehaviour",
            ["Sanshee"] = "SansheeBossBehaviour",
            ["StoneBoss"] = "StoneBossBossBehaviour"
        };

        public static bool IsPrefabField(string name) => PrefabField.IsMatch(name);

        // A list item or effect: its script (from the field's name), an Image, and its own references filled.
        public static GameObject ForField(string field, IEnumerable<Type> needs)
        {
            if (ByField.TryGetValue(field, out GameObject prefab))
                return prefab;
            string stem = Regex.Replace(field, "(Prefab|GameObject|Object)$", "");
            string scripts = ItemScripts.TryGetValue(field, out string s) ? s
                : new[] { stem + "View", stem, stem + "Behaviour" }.FirstOrDefault(n => T(n) != null && typeof(Component).IsAssignableFrom(T(n)));
            // A player's weapon (the fireball) hits by trigger, as the skills' effects do.
            return ByField[field] = Make(stem, $"RectTransform Image {scripts} {string.Join(" ", needs.Select(n => n.Name))}", 0,
                p => { if (p.GetComponent(T("CollidablePlayerWeapon")) != null) Trigger(p); });
        }

        // A prefab of the named components (names the game doesn't have are left out), its references filled within it.
        public static GameObject Make(string name, string components, int layer = 0, Action<GameObject> before = null)
        {
            GameObject prefab = Engine.Prefab(new GameObject(name));
            prefab.layer = layer;
            foreach (string c in components.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                if (T(c) is Type type && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                    Add(prefab, type);
            before?.Invoke(prefab);
            Fill(new[] { prefab }, new[] { prefab });
            if (prefab.GetComponent<EnemyAnimations>() is EnemyAnimations animations)
                animations.AnimationData = Clips.Select(c => new EnemyAnimations.AnimationDataType
                {
                    AnimationName = c.name,
                    AnimationClip = AnimatorClips.animationClips.First(a => a.name == c.name),
                    AnimationSpeedMultiplier = 1f
                }).ToList();
            return prefab;
        }

        // The skills' and spells' effects at the indexes the game reads (Stampede 9, TerraStrike 12, GreenDeath 13, IceFreeze 15).
        public static List<ObjectPoolManager.PoolItem> PoolList()
        {
            var pool = Enumerable.Range(0, 16).Select(_ => new ObjectPoolManager.PoolItem()).ToList();
            // The stampede is a herd across the playfield running up it from the base.
            pool[9].ItemPrefab = Make("Stampede", "StampedeBehaviour StampedeWeapon BoxCollider2D Animator SpriteRenderer", 0, p =>
            {
                Trigger(p);
                p.GetComponent<BoxCollider2D>().size = new Vector2(10, 2);
                p.GetComponent<StampedeBehaviour>().DirectionType = DirectionTypes.Up;
            });
            // Terra Strike strikes the playfield around the middle of the screen.
            pool[12].ItemPrefab = Make("TerraStrike", "SkillEffectBehaviour TerraStrikeWeapon BoxCollider2D Animator", 0, p =>
            {
                Trigger(p);
                p.GetComponent<BoxCollider2D>().size = new Vector2(8, 12);
            });
            // Green Death flies from enemy to enemy until none is left (GreenDeathWeapon counts no bounces then).
            pool[13].ItemPrefab = Make("GreenDeath", "BoomerangBehaviour GreenDeathWeapon CircleCollider2D Animator SpriteRenderer", 0, p =>
            {
                Trigger(p);
                p.GetComponent<BoomerangBehaviour>().IsClearingAllTheEnemiesOnScreen = true;
            });
            // The ice wave is a band across the playfield (IceFreezeWeapon sweeps its collider's offset up the screen).
            pool[15].ItemPrefab = Make("IceFreeze", "IceFreezeBehaviour BoxCollider2D IceFreezeWeapon Animator", 0, p =>
            {
                Trigger(p);
                p.GetComponent<BoxCollider2D>().size = new Vector2(10, 4);
            });
            return pool;
        }

        private static void Trigger(GameObject prefab)
        {
            foreach (Collider2D collider in prefab.GetComponentsInChildren<Collider2D>(true))
                collider.isTrigger = true;
        }

        // Episode of an EnemyType: 1-19 and 1xx the first, 20-29 and 2xx the second...
        private static int EpisodeOf(EnemyType type)
        {
            int v = (int)type;
            return v < 100 ? Math.Max(1, v / 10) : v / 100;
        }

        // Every character under its EnemyType name (and the boss prefab's name), for the asset bundles to give,
        // with the script its type calls for; throwers get their "<EnemyType>_Missile".
        public static void RegisterCharacters()
        {
            ByField.Clear(); // an engine reset destroyed the prefabs made before
            IEnumerable<(string, EnemyType)> characters = Enum.GetValues(typeof(EnemyType)).Cast<EnemyType>().Distinct()
                .Select(t => (t.ToString(), t)).Append(("Sanshee", EnemyType.Jackuu));
            foreach ((string name, EnemyType type) in characters)
            {
                string stem = name.Replace("MiniBoss", "");
                string script = Characters.TryGetValue(stem, out string known) ? known
                    : new[] { stem + "EnemyBehaviour", stem + "Behaviour", Regex.Replace(stem, "[0-9]+$", "1") + "Behaviour" }
                        .FirstOrDefault(n => T(n) != null && Is(T(n), "BaseEnemyBehaviour")) ?? "StandardEnemyBehaviour";
                bool boss = T(script) != null && Is(T(script), "StandardBossBehaviour");
                // A thrower's prefab holds its missile (the game also finds it by name, "<EnemyType>_Missile"), on the
                // enemies' layer, where the Bomb looks for enemies and missiles.
                GameObject missile = T(script) != null && Is(T(script), "StandardThrowerBehaviour")
                    ? Missiles[name + "_Missile"] = Make(name + "_Missile", "BaseThrowableBehaviour CollidableEnemyWeapon BoxCollider2D Animator SpriteRenderer", EnemyLayer, Trigger)
                    : null;
                GameObject prefab = Make(name, $"{script} EnemyAnimations Animator SpriteRenderer CircleCollider2D Rigidbody2D " +
                    (boss ? "CollidableBoss" : "CollidableEnemy"), boss ? BossLayer : EnemyLayer, p =>
                    {
                        // Scripts read their character's data at Awake, before the wave says which it is.
                        Set(Script(p, script), "EnemyType", type);
                        if (name.StartsWith("Civilian")) // the civilians' prefabs are ticked as friends
                            Set(Script(p, script), "IsActuallyFriend", true);
                        else if (!boss) // one smashed enemy in ten leaves loot
                            Set(Script(p, script), "DropChance", 10f);
                        if (missile != null) // a thrower stops at range to throw; its missile does the server's throwablePower
                        {
                            Set(Script(p, script), "EnemyWeaponPrefab", missile);
                            Set(Script(p, script), "StopWhenShooting", true);
                            Set(Script(p, script), "MissilePower", 20f);
                        }
                        if (boss) // a boss's attack: damage per anger level (attack types 1..3)
                        {
                            Set(Script(p, script), "DamageToPlayer", 50f);
                            Set(Script(p, script), "MaxAngerLevel", 3);
                            Set(Script(p, script), "AngerLevelDamages", new[] { 50f, 75f, 100f });
                        }
                        if (T(script)?.Name == "StoneBossBossBehaviour") // its fists, hidden until an attack sends them
                            foreach ((string fist, float x) in new[] { ("SingleFist", 0f), ("LeftFist", -0.5f), ("RightFist", 0.5f) })
                                Set(Script(p, script), fist, Fist(p, fist, x));
                        if (name.EndsWith("MiniBoss") && T("MiniBossBar") != null)
                        {
                            Child(p.transform, "MiniBossBar", T("MiniBossBar"));
                            Set(Script(p, script), "IsMiniBoss", true);
                        }
                        // The special enemies' own settings: Whintosser sprints near the base, Cadejo may leave smoke.
                        if (T(script)?.Name == "WhintosserEnemyBehaviour")
                            Set(Script(p, script), "SprintingDistance", 5f);
                        if (T(script)?.Name == "CadejoEnemyBehaviour")
                        {
                            Set(Script(p, script), "SpawnSmoke", true);
                            Set(Script(p, script), "SmokeChance", 50);
                        }
                    });
                AssetBundle.RegisterPrefab(name, prefab);
                AssetBundle.RegisterPrefab(name + "_ShortAnim", prefab);
            }
        }

        // A Stone Boss's fist, in the boss but a body of its own: it flies down at the base's attack border (or the shield)
        // and back up into the boss.
        private static GameObject Fist(GameObject boss, string name, float x)
        {
            GameObject fist = Child(boss.transform, name, typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Animator), typeof(StoneBossFist));
            fist.transform.localPosition = new Vector3(x, 0);
            fist.GetComponent<StoneBossFist>().Fist = Enum.Parse<StoneBossFist.FistType>(name);
            Trigger(fist);
            fist.SetActive(false);
            return fist;
        }

        // AssetManager's lists: the characters of each episode by name (the bundles fill in the prefabs), and the
        // objects the game spawns by name: ice block, smoke and drops; missiles and the boomerang.
        public static void FillAssetManager(Component assetManager)
        {
            Type resource = assetManager.GetType().GetNestedType("EnemyResource");
            IList Resources(IEnumerable<(string name, GameObject prefab)> items)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(resource));
                foreach ((string name, GameObject prefab) in items)
                {
                    object r = Activator.CreateInstance(resource, new object[] { prefab });
                    Set(r, "Name", name);
                    list.Add(r);
                }
                return list;
            }
            for (int e = 1; e <= 7; e++)
            {
                int episode = e;
                IEnumerable<string> names = Enum.GetValues(typeof(EnemyType)).Cast<EnemyType>().Distinct()
                    .Where(t => EpisodeOf(t) == episode).Select(t => t.ToString());
                if (e == 2)
                    names = names.Append("Sanshee");
                Set(assetManager, $"Episode{e}EnemyPrefabs", Resources(names.Select(n => (n, (GameObject)null))));
            }
            var misc = new List<(string, GameObject)>
            {
                ("IceBlock", Make("IceBlock", "SpriteRenderer Animator")),
                ("CadejoSmoke", Make("CadejoSmoke", "CadejoSmoke CollidableEnemyWeapon CircleCollider2D Animator", 0, Trigger))
            };
            foreach (DroppableTypes drop in Enum.GetValues(typeof(DroppableTypes)).Cast<DroppableTypes>().Where(d => d != DroppableTypes.None))
                misc.Add((drop + "Drop", Make(drop + "Drop", "CircleCollider2D BaseDroppableBehaviour SpriteRenderer Animator", 0,
                    p => Set(Script(p, "BaseDroppableBehaviour"), "DroppableType", drop))));
            Set(assetManager, "MiscGameObjects", Resources(misc));
            Set(assetManager, "Throwables", Resources(Missiles.Select(m => (m.Key, m.Value))
                .Append(("Boomerang", Make("Boomerang", "BoomerangBehaviour BoomerangWeapon CircleCollider2D Animator SpriteRenderer", 0, Trigger)))));
        }
    }
}

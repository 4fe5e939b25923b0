// PouSmash's start: plays the Unity player's part (the inspector: every script's references filled by reflection, as a scene or prefab file would)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Navigation.Models;
using UnityEngine;

namespace PouSmashPlayer
{
    public static class Inspector
    {
        // Lists and arrays of scene elements get this many (five spawn points, arrow targets, spell slots...).
        public const int ListSize = 5;

        private static readonly Assembly Game = typeof(ContentBase).Assembly;
        private static readonly Assembly Engine = typeof(GameObject).Assembly;
        private static Dictionary<string, Type> _types;
        private static RuntimeAnimatorController _clips;

        // The clips every animator of a built object reports (the waits of the scripts read their lengths).
        public static readonly (string name, float length)[] Clips =
        {
            ("Walk", 1f), ("Die", 0.5f), ("SkillDie", 0.5f), ("Shoot", 0.5f), ("Attack", 0.5f), ("Attack2Receive", 0.5f),
            ("Attack3", 0.5f), ("TeleportOut", 0.5f), ("TeleportIn", 0.5f), ("PrepareToCharge", 0.5f), ("Interrupt", 0.5f),
            ("ShortInterrupt", 0.3f), ("ShortDefeated", 1f), ("Defeated", 1f), ("Close", 0.3f), ("Play", 0.5f)
        };

        // A game or engine class by its name (game classes first); null if there is none (yet).
        public static Type T(string name)
        {
            if (_types == null)
            {
                _types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (Type t in Game.GetTypes().Concat(Engine.GetTypes()).Concat(typeof(Chronos.Timekeeper).Assembly.GetTypes()))
                    if (!_types.ContainsKey(t.Name) || (!typeof(Component).IsAssignableFrom(_types[t.Name]) && typeof(Component).IsAssignableFrom(t)))
                        _types[t.Name] = t;
            }
            return _types.TryGetValue(name, out Type type) ? type : null;
        }

        public static IEnumerable<Type> Concrete(Type baseType) =>
            Game.GetTypes().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract && t != baseType).OrderBy(t => t.Name);

        public static bool Is(Type t, string baseName) => T(baseName) is Type b && b.IsAssignableFrom(t);

        public static bool IsNull(object value) => value == null || (value is UnityEngine.Object o && o == null);

        public static RuntimeAnimatorController AnimatorClips => _clips ??= new RuntimeAnimatorController
        {
            name = "Clips",
            animationClips = Clips.Select(c => new AnimationClip { name = c.name, length = c.length }).ToArray()
        };

        // A field by name on the object or its bases (public or private), set with enums given by name or number.
        public static void Set(object target, string field, object value)
        {
            if (target == null)
                return;
            FieldInfo f = Field(target.GetType(), field);
            if (f == null)
            {
                Debug.LogWarning($"Player: {target.GetType().Name} has no field {field}");
                return;
            }
            if (f.FieldType.IsEnum && !(value?.GetType().IsEnum ?? true))
                value = value is string s ? Enum.Parse(f.FieldType, s, true) : Enum.ToObject(f.FieldType, value);
            f.SetValue(target, value);
        }

        public static Component Script(GameObject go, string className) =>
            T(className) is Type t && go != null ? go.GetComponent(t) : null;

        public static object Get(object target, string member)
        {
            if (target == null)
                return null;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                if (t.GetField(member, all) is FieldInfo f)
                    return f.GetValue(target);
                if (t.GetProperty(member, all) is PropertyInfo p)
                    return p.GetValue(target);
            }
            return null;
        }

        private static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                    return f;
            return null;
        }

        // A new object under the parent, named after the field it fills.
        public static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (Type c in components)
                Add(go, c);
            return go;
        }

        public static Component Add(GameObject go, Type type)
        {
            Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
            if (c is Animator animator && animator.runtimeAnimatorController == null)
                animator.runtimeAnimatorController = AnimatorClips;
            return c;
        }

        // Fills every script of these objects and of the objects added for them. 'Scope' is where a reference to
        // one object of a class is looked for: the loaded scenes for a scene, the prefab itself for a prefab.
        public static void Fill(IEnumerable<GameObject> roots, IList<GameObject> scope)
        {
            var queue = new Queue<Component>(roots.SelectMany(Hierarchy).SelectMany(Components));
            while (queue.Count > 0)
            {
                Component owner = queue.Dequeue();
                foreach (FieldInfo f in InspectorFields(owner.GetType()))
                {
                    if (IsNull(f.GetValue(owner)))
                        FillEmpty(owner, f, scope, queue);
                    else if (f.GetValue(owner) is IEnumerable dictionary && IsDictionary(f.FieldType))
                        FillDictionary(owner, f, dictionary, scope, queue);
                }
            }
        }

        public static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform)
                foreach (GameObject go in Hierarchy(child.gameObject))
                    yield return go;
        }

        public static IEnumerable<Component> Components(GameObject go) =>
            go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go && !(c is Transform));

        // What Unity serializes and shows: public or [SerializeField] instance fields, not [HideInInspector]/[NonSerialized].
        private static IEnumerable<FieldInfo> InspectorFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized &&
                        !f.IsDefined(typeof(HideInInspector)))
                        yield return f;
        }

        private static void FillEmpty(Component owner, FieldInfo f, IList<GameObject> scope, Queue<Component> queue)
        {
            Type t = f.FieldType;
            Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            object value = null;
            if (t == typeof(GameObject))
                value = Prefabs.IsPrefabField(f.Name) ? Prefabs.ForField(f.Name) : Child(owner.transform, f.Name);
            else if (typeof(Component).IsAssignableFrom(t))
                value = Reference(owner, t, f.Name, scope, queue);
            else if (element != null && Fillable(element))
            {
                IList items = t.IsArray ? Array.CreateInstance(element, ListSize) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < ListSize; i++)
                {
                    object item = element == typeof(GameObject) ? Child(owner.transform, f.Name + i)
                        : typeof(Component).IsAssignableFrom(element) ? New(owner, element, f.Name + i, queue) : Asset(element, f.Name + i);
                    if (t.IsArray)
                        items[i] = item;
                    else
                        items.Add(item);
                }
                value = items;
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(t))
                value = Asset(t, f.Name);
            else if (IsDictionary(t))
            {
                value = Activator.CreateInstance(t);
                FillDictionary(owner, f, (IEnumerable)value, scope, queue);
            }
            if (!IsNull(value))
                f.SetValue(owner, value);
        }

        // A script's reference to one of the game's objects is the one such object in scope; if there is none, the
        // object (or widget, which always is its own) is made under the owner. Screens and characters are never made so.
        private static Component Reference(Component owner, Type t, string name, IList<GameObject> scope, Queue<Component> queue)
        {
            if (t.Assembly != Engine)
            {
                Component[] found = scope.Where(r => r != null).SelectMany(Hierarchy).Select(go => go.GetComponent(t)).Where(c => c != null).ToArray();
                if (found.Length == 1)
                    return found[0];
                if (typeof(ContentBase).IsAssignableFrom(t) || Is(t, "BaseEnemyBehaviour") || Is(t, "BaseThrowableBehaviour") || Is(t, "BaseDroppableBehaviour"))
                    return null;
            }
            return Fillable(t) ? New(owner, t, name, queue) : null;
        }

        private static bool Fillable(Type t) =>
            t == typeof(GameObject) || (typeof(UnityEngine.Object).IsAssignableFrom(t) && !t.IsAbstract && (typeof(Component).IsAssignableFrom(t)
                ? !typeof(ContentBase).IsAssignableFrom(t) && !Is(t, "BaseEnemyBehaviour") && !Is(t, "BaseThrowableBehaviour") && !Is(t, "BaseDroppableBehaviour")
                : t.GetConstructor(Type.EmptyTypes) != null));

        private static Component New(Component owner, Type t, string name, Queue<Component> queue)
        {
            GameObject go = Child(owner.transform, name);
            if (t == typeof(RectTransform))
                go.AddComponent<RectTransform>();
            Component c = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : Add(go, t);
            // Overlays that show themselves (NoInternetPopupView...) start hidden.
            if (t.Name.EndsWith("PopupView"))
                go.SetActive(false);
            foreach (Component added in Components(go))
                queue.Enqueue(added);
            return c;
        }

        // Sprites, clips and textures are blank placeholders named after the field; an animator's controller gives the clips.
        private static object Asset(Type t, string name)
        {
            var asset = (UnityEngine.Object)Activator.CreateInstance(t);
            asset.name = name;
            if (asset is RuntimeAnimatorController controller)
                controller.animationClips = AnimatorClips.animationClips;
            return asset;
        }

        private static bool IsDictionary(Type t)
        {
            for (Type b = t; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(SerializableDictionary<,>))
                    return true;
            return false;
        }

        // An enum-keyed map of clips, sprites or objects gets one entry per key, as the inspector lists them.
        private static void FillDictionary(Component owner, FieldInfo f, IEnumerable dictionary, IList<GameObject> scope, Queue<Component> queue)
        {
            Type b = dictionary.GetType();
            while (!b.IsGenericType || b.GetGenericTypeDefinition() != typeof(SerializableDictionary<,>))
                b = b.BaseType;
            Type key = b.GetGenericArguments()[0], value = b.GetGenericArguments()[1];
            if (!key.IsEnum || !Fillable(value) || dictionary.GetEnumerator().MoveNext())
                return;
            MethodInfo add = b.GetMethod("Add");
            foreach (object k in Enum.GetValues(key).Cast<object>().Distinct())
            {
                string name = Enum.GetName(key, k);
                object item = value == typeof(GameObject) ? Child(owner.transform, name)
                    : typeof(Component).IsAssignableFrom(value) ? New(owner, value, name, queue) : Asset(value, name);
                add.Invoke(dictionary, new[] { k, item });
            }
        }
    }
}

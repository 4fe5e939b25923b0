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
        private static Dictionary<(Type, string), HashSet<Type>> _needs;
        private static readonly HashSet<((Type, string), Type)> Switched = new HashSet<((Type, string), Type)>();

        // The clips every animator of a built object reports (the waits of the scripts read their lengths).
        public static readonly (string name, float length)[] Clips =
        {
            ("Walk", 1f), ("Die", 0.5f), ("SkillDie", 0.5f), ("Shoot", 0.5f), ("Attack", 0.5f), ("Attack2Receive", 0.5f),
            ("Attack1", 0.5f), ("Attack2", 0.5f), ("Attack3", 0.5f),
            ("Attack1Launch", 0.3f), ("Attack2Launch", 0.3f), ("TeleportOut", 0.5f), ("TeleportIn", 0.5f), ("PrepareToCharge", 0.5f), ("Interrupt", 0.5f),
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
            foreach (Type c in components.Where(c => c != null))
                Add(go, c);
            return go;
        }

        public static Component Add(GameObject go, Type type)
        {
            Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type);
            if (c != null)
                return c;
            if (type.Namespace == "UnityEngine.UI")
                go.AddComponent<RectTransform>();
            c = go.AddComponent(type);
            // A UI button comes with the Image that is its target graphic.
            if (c is UnityEngine.UI.Button)
                Add(go, typeof(UnityEngine.UI.Image));
            if (c is Animator animator && animator.runtimeAnimatorController == null)
                animator.runtimeAnimatorController = AnimatorClips;
            for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
                foreach (Type needed in Needs(t, "").Where(n => typeof(Component).IsAssignableFrom(n) && Fillable(n)).ToArray())
                    Add(go, needed);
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
                    object value = f.GetValue(owner);
                    if (Scenes.Layout.TryGetValue(owner.GetType().Name + "." + f.Name, out Func<Component, object> layout) &&
                        (IsNull(value) || IsDictionary(f.FieldType)))
                        Place(owner, f, layout(owner), queue);
                    else if (f.IsDefined(typeof(HideInInspector)))
                    {
                        // Unity serializes hidden fields too: a list or serializable class is there, empty.
                        if (value == null && Collection(f.FieldType) is Type element)
                            f.SetValue(owner, f.FieldType.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(f.FieldType));
                    }
                    else if (IsNull(value))
                        FillEmpty(owner, f, scope, queue);
                    else if (value is IEnumerable dictionary && IsDictionary(f.FieldType))
                        FillDictionary(owner, f, dictionary, queue);
                }
            }
        }

        private static Type Collection(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // A laid-out value (Scenes.Layout): its new objects' scripts are filled in turn.
        private static void Place(Component owner, FieldInfo f, object value, Queue<Component> queue)
        {
            if (value is Array array && !f.FieldType.IsArray)
                value = Activator.CreateInstance(f.FieldType, new object[] { array });
            if (!IsDictionary(f.FieldType))
                foreach (object o in value as IList ?? new[] { value })
                    if ((o as GameObject ?? (o as Component)?.gameObject) is GameObject go)
                        foreach (Component added in Hierarchy(go).SelectMany(Components))
                            queue.Enqueue(added);
            f.SetValue(owner, value);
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

        // What Unity serializes: public or [SerializeField] instance fields, not [NonSerialized].
        private static IEnumerable<FieldInfo> InspectorFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized)
                        yield return f;
        }

        private static void FillEmpty(Component owner, FieldInfo f, IList<GameObject> scope, Queue<Component> queue)
        {
            Type t = f.FieldType;
            Type element = Collection(t);
            object value = null;
            if (t == typeof(GameObject))
                value = Prefabs.IsPrefabField(f.Name) ? Prefabs.ForField(f.Name, Needs(f)) : New(owner, f, t, f.Name, queue).gameObject;
            else if (typeof(Component).IsAssignableFrom(t))
                value = Reference(owner, f, scope, queue);
            else if (element != null && Fillable(element))
            {
                IList items = t.IsArray ? Array.CreateInstance(element, ListSize) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < ListSize; i++)
                {
                    object item = element == typeof(GameObject) ? New(owner, f, element, f.Name + i, queue).gameObject
                        : typeof(Component).IsAssignableFrom(element) ? New(owner, f, element, f.Name + i, queue) : Asset(element, f.Name + i);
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
                FillDictionary(owner, f, (IEnumerable)value, queue);
            }
            else if (element != null)
                value = t.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(t);
            else if (t.IsClass && t.IsSerializable && t.Assembly == Game && t.GetConstructor(Type.EmptyTypes) != null)
                value = Activator.CreateInstance(t);
            if (!IsNull(value))
                f.SetValue(owner, value);
        }

        // A script's reference to one of the game's objects is the one such object in scope; if there is none, the
        // object (or widget, which always is its own) is made under the owner. Screens and characters are never made so.
        private static Component Reference(Component owner, FieldInfo f, IList<GameObject> scope, Queue<Component> queue)
        {
            Type t = f.FieldType;
            if (t.Assembly != Engine)
            {
                Component[] found = scope.Where(r => r != null).SelectMany(Hierarchy).Select(go => go.GetComponent(t)).Where(c => c != null).ToArray();
                if (found.Length == 1)
                    return found[0];
                if (typeof(ContentBase).IsAssignableFrom(t) || Is(t, "BaseEnemyBehaviour") || Is(t, "BaseThrowableBehaviour") || Is(t, "BaseDroppableBehaviour"))
                    return null;
            }
            return Fillable(t) ? New(owner, f, t, f.Name, queue) : null;
        }

        private static bool Fillable(Type t) =>
            t == typeof(GameObject) || (typeof(UnityEngine.Object).IsAssignableFrom(t) && !t.IsAbstract && (typeof(Component).IsAssignableFrom(t)
                ? !typeof(ContentBase).IsAssignableFrom(t) && !Is(t, "BaseEnemyBehaviour") && !Is(t, "BaseThrowableBehaviour") && !Is(t, "BaseDroppableBehaviour")
                : t.GetConstructor(Type.EmptyTypes) != null));

        // A new object under the owner for its field: of the field's class, with what the scripts GetComponent on it.
        private static Component New(Component owner, FieldInfo f, Type t, string name, Queue<Component> queue)
        {
            GameObject go = Child(owner.transform, name);
            if (t == typeof(RectTransform))
                go.AddComponent<RectTransform>();
            Component c = t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : Add(go, t);
            foreach (Type needed in Needs(f).Where(n => typeof(Component).IsAssignableFrom(n) && Fillable(n)))
                if (Add(go, needed) is MonoBehaviour script && script.GetType().Assembly == Game && Switched.Contains(((f.DeclaringType, f.Name), needed)))
                    script.enabled = false;
            if (Components(go).Any(script => ShowsItself(script.GetType())))
                go.SetActive(false);
            foreach (Component added in Components(go))
                queue.Enqueue(added);
            return c;
        }

        // What the scripts GetComponent<T>() on the object a field holds (on it, its gameObject or transform, or a clone of
        // of it); with no field, what a script GetComponent<T>()s on its own object.
        public static IEnumerable<Type> Needs(FieldInfo f) => Needs(f.DeclaringType, f.Name);

        private static IEnumerable<Type> Needs(Type owner, string field)
        {
            if (_needs == null)
            {
                _needs = new Dictionary<(Type, string), HashSet<Type>>();
                foreach (Type t in Game.GetTypes())
                    foreach (MethodBase m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        ScanGetComponents(m);
            }
            return _needs.TryGetValue((owner, field), out HashSet<Type> needs) ? needs : Enumerable.Empty<Type>();
        }

        // IL: ldfld F; [call Instantiate | get_gameObject | get_transform]; call(virt) GetComponent<T>, or ldarg.0 (this); call(virt) GetComponent<T>
        private static void ScanGetComponents(MethodBase m)
        {
            byte[] il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            for (int i = 0; i + 6 <= il.Length; i++)
            {
                (Type, string) key;
                int at = i + 5;
                if (il[i] == 0x02 && !m.IsStatic)
                    (key, at) = ((m.DeclaringType, ""), i + 1);
                else if (il[i] == 0x7B && Resolve(m, il, i + 1, (module, token) => module.ResolveField(token)) is FieldInfo field)
                    key = (field.DeclaringType, field.Name);
                else
                    continue;
                MethodBase call = Call(m, il, at);
                if (call != null && key.Item2 != "" && (call.Name == "Instantiate" || call.Name == "get_gameObject" || call.Name == "get_transform"))
                    call = Call(m, il, at += 5);
                if (call is MethodInfo get && get.Name == "GetComponent" && get.IsGenericMethod)
                {
                    if (!_needs.ContainsKey(key))
                        _needs[key] = new HashSet<Type>();
                    _needs[key].Add(get.GetGenericArguments()[0]);
                    // GetComponent<T>().enabled = x (x a one-byte load): the script switches it on when wanted.
                    if (at + 11 <= il.Length && il[at + 5] >= 0x02 && il[at + 5] <= 0x17 && Call(m, il, at + 6)?.Name == "set_enabled")
                        Switched.Add((key, get.GetGenericArguments()[0]));
                }
            }
        }

        private static MethodBase Call(MethodBase m, byte[] il, int at) =>
            at + 5 <= il.Length && (il[at] == 0x28 || il[at] == 0x6F) ? Resolve(m, il, at + 1, (module, token) => module.ResolveMethod(token)) : null;

        private static T Resolve<T>(MethodBase m, byte[] il, int at, Func<Module, int, T> resolve) where T : class
        {
            try
            {
                return resolve(m.Module, BitConverter.ToInt32(il, at));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        // A screen whose Awake subscribes to an event listens from the scene's start, so it is in the scene shown
        // (MapPanelView waits for the user's data); the others are hidden until opened.
        public static bool ListensOnWake(Type view)
        {
            MethodBase awake = view.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            byte[] il = awake?.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            return Enumerable.Range(0, il.Length).Any(i => (il[i] == 0x28 || il[i] == 0x6F) && Call(awake, il, i)?.Name.StartsWith("add_") == true);
        }

        // A script that shows its own object (gameObject.SetActive(true): overlays, the in-game HUD, the health bar) is
        // hidden in the scene until it does.
        private static bool ShowsItself(Type type)
        {
            MethodInfo getGameObject = typeof(Component).GetProperty("gameObject").GetMethod;
            MethodInfo setActive = typeof(GameObject).GetMethod("SetActive");
            for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    byte[] il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                    // ldarg.0; call(virt) get_gameObject; ldc.i4.1; call(virt) SetActive
                    for (int i = 0; i + 12 <= il.Length; i++)
                        if (il[i] == 0x02 && (il[i + 1] == 0x28 || il[i + 1] == 0x6F) && il[i + 6] == 0x17 && (il[i + 7] == 0x28 || il[i + 7] == 0x6F) &&
                            Call(m, il, i + 1) == getGameObject && Call(m, il, i + 7) == setActive)
                            return true;
                }
            return false;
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
        private static void FillDictionary(Component owner, FieldInfo f, IEnumerable dictionary, Queue<Component> queue)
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
                object item = value == typeof(GameObject) ? New(owner, f, value, name, queue).gameObject
                    : typeof(Component).IsAssignableFrom(value) ? New(owner, f, value, name, queue) : Asset(value, name);
                // An item's own field of the key's type holds its key (an EpisodeItemView's EpisodeType).
                foreach (FieldInfo own in item is Component ? InspectorFields(value).Where(x => x.FieldType == key) : Enumerable.Empty<FieldInfo>())
                    own.SetValue(item, k);
                add.Invoke(dictionary, new[] { k, item });
            }
        }
    }
}

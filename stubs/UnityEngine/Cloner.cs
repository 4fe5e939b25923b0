// Stand-in for Unity's engine (UnityEngine): Instantiate's deep copy of a GameObject hierarchy with its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        // Engine bookkeeping lives in these types' own fields and is not copied.
        private static readonly HashSet<Type> _engineTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform)
        };

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // An original that is neither a GameObject nor a Component comes back itself, not
            // copied, unlike Unity, which also clones other objects such as a ScriptableObject or
            // a material.
            if (source == null)
                return original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CreateTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component from)
                    CopyFields(from, pair.Value, from.GetType(), map);
            Transform t = copy.transform;
            t._parent = parent;
            parent?.children.Add(t);
            if (parent == null)
                t.localPosition = source.transform.position;
            if (position.HasValue)
                t.position = position.Value;
            if (rotation.HasValue)
                t.rotation = rotation.Value;
            Engine.Sync(copy);
            return (Object)map[original];
        }

        // The clone's objects and components, inactive until the fields are copied; map holds original -> clone.
        private static GameObject CreateTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType())
            {
                layer = source.layer,
                tag = source.tag
            };
            go.isPrefab = true;
            map[source] = go;
            Transform from = source.transform, to = go.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b)
                    ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (Transform child in from.children)
            {
                GameObject cc = CreateTree(child.gameObject, map);
                cc.transform._parent = to;
                to.children.Add(cc.transform);
            }
            if (!source.activeSelf)
                go.SetActive(false);
            go.isPrefab = false;
            return go;
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] found))
                return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !_engineTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.Add(f);
            return _fields[type] = list.ToArray();
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            // Every instance field below the engine types is copied, private ones without
            // SerializeField included, as are dictionaries and delegates, whereas Unity's
            // Instantiate carries over only the fields its serializer keeps.
            foreach (FieldInfo f in Fields(type))
            {
                object value = f.GetValue(from), copy = CopyValue(value, map);
                // A shared plain object (HashSet, Queue...) gives way to one the clone made itself.
                if (ReferenceEquals(copy, value) && value != null && !(value is Object) && !(value is string)
                    && !value.GetType().IsValueType && f.GetValue(to) != null)
                    continue;
                f.SetValue(to, copy);
            }
        }

        // Engine objects inside the copied hierarchy become their clones, outside ones are shared;
        // arrays, lists, dictionaries, [Serializable] and engine classes (UnityEvent...) are copied; delegates aimed inside are re-aimed.
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Delegate d:
                    return CopyDelegate(d, map);
            }
            Type type = value.GetType();
            if (type.IsValueType)
                return value;
            if (map.TryGetValue(value, out object done))
                return done;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in dict)
                    copy[e.Key] = CopyValue(e.Value, map);
                return copy;
            }
            string ns = type.Namespace ?? "";
            if ((type.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System")) || ns.StartsWith("UnityEngine"))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }

        private static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate copy = part.Target != null && map.TryGetValue(part.Target, out object target)
                    ? Delegate.CreateDelegate(part.GetType(), target, part.Method)
                    : part;
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }
}

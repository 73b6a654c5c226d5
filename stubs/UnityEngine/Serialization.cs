// Stand-in for the Unity engine's serializer as far as scripts see it: serialized fields are never
// null, and Instantiate copies serialized fields, remapping references inside the copy. Written for
// this project from its callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedData
    {
        /// <summary>
        /// Nested serializable classes are followed only to depth 7 here; Unity's own serializer
        /// goes to a depth of 10.
        /// </summary>
        private const int MaxDepth = 7;

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject)) yield break;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
            }
        }

        private static bool IsSerializableClass(Type t)
            => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsAbstract && t.IsSerializable
               && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>));

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Fills null serialized fields (strings, arrays, lists, events, serializable classes).</summary>
        internal static void FillNulls(object target, int depth = 0)
        {
            if (target == null || depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t) || typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) value = Activator.CreateInstance(t);
                    else if (IsSerializableClass(t) && t.GetConstructor(Type.EmptyTypes) != null) value = Activator.CreateInstance(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsSerializableClass(t)) FillNulls(value, depth + 1);
            }
        }

        /// <summary>Copies the serialized fields of one object onto another of the same type.</summary>
        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
        }

        internal static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case UnityEventBase e:
                    return e.CloneWith(map);
                case Array array:
                {
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    return copy;
                }
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (IsList(t))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (depth > MaxDepth) return value;
            if (t.IsValueType || IsSerializableClass(t))
            {
                object copy = t.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            // A value of a type Unity doesn't serialize, such as a dictionary in a public field,
            // is returned as is, so the copy shares that object; Unity would leave the copy's
            // field with the value its constructor gave.
            return value;
        }
    }

    /// <summary>Instantiate: deep copy of a GameObject hierarchy or of an asset.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null) return original.CloneAsset();

            var map = new Dictionary<object, object>();
            var pairs = new List<(GameObject from, GameObject to)>();
            GameObject root = CloneTree(sourceRoot, map, pairs);
            root.name = sourceRoot.name + "(Clone)";
            foreach (var (from, to) in pairs)
                for (int i = 1; i < from.components.Count; i++)
                {
                    Component c = from.components[i];
                    if (c.destroyed) continue;
                    SerializedData.CopyFields(c, map[c], map);
                    if (c is Behaviour b) ((Behaviour)map[c]).enabledRaw = b.enabled;
                    if (c is IClonedComponent cloned) cloned.CopyStateTo((Component)map[c], map);
                }

            Transform rootTransform = root.transform;
            rootTransform.CopyLocal(sourceRoot.transform);
            if (position.HasValue)
            {
                rootTransform.SetParentRaw(parent);
                rootTransform.position = position.Value;
                rootTransform.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    rootTransform.SetParentRaw(null);
                    rootTransform.localPosition = sourceRoot.transform.position;
                    rootTransform.localRotation = sourceRoot.transform.rotation;
                    rootTransform.SetParent(parent, true);
                }
                else rootTransform.SetParentRaw(parent);
            }
            parent?.NotifyChildrenChanged();

            // Awake and OnEnable for everything active in the copy, as Unity sends them at once.
            foreach (var (_, to) in pairs)
            {
                if (!to.activeInHierarchy) continue;
                foreach (Component c in to.components.ToList()) c.ActiveChanged(true);
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            Transform transform = source.transform is RectTransform ? new RectTransform() : new Transform();
            var copy = new GameObject(source.name, transform, source.activeSelf) { tag = source.tag, layer = source.layer };
            map[source] = copy;
            map[source.transform] = transform;
            pairs.Add((source, copy));
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = source.components[i];
                if (c.destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AddClonedComponent(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map, pairs);
                childCopy.transform.CopyLocal(child);
                childCopy.transform.SetParentRaw(transform);
            }
            return copy;
        }
    }

    /// <summary>A component whose state lives outside serialized fields copies it here on Instantiate.</summary>
    internal interface IClonedComponent
    {
        void CopyStateTo(Component clone, Dictionary<object, object> map);
    }
}

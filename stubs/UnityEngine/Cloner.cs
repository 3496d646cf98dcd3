// Stand-in for the Unity engine: Instantiate's copy of an object, its hierarchy and field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is Component comp)
            {
                CloneGameObject(comp.gameObject, parent, position, rotation, out var map);
                return (Object)map[comp];
            }
            if (original is GameObject go)
                return CloneGameObject(go, parent, position, rotation, out _);
            var copy = original.Copy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = Structure(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            if (parent != null)
            {
                Engine.RemoveRoot(root);
                root.m_Transform.m_Parent = parent;
                parent.m_Children.Add(root.m_Transform);
            }
            if (position.HasValue) root.m_Transform.position = position.Value;
            if (rotation.HasValue) root.m_Transform.rotation = rotation.Value;
            foreach (var p in pairs) Engine.ComponentAdded(p.Value, false);
            if (!Engine.Building && root.activeInHierarchy) Engine.Activate(root);
            return root;
        }

        static GameObject Structure(GameObject original, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var t = (Transform)Activator.CreateInstance(original.m_Transform.GetType());
            var go = new GameObject(original.name, t);
            go.tag = original.tag;
            go.layer = original.layer;
            go.m_ActiveSelf = original.m_ActiveSelf;
            map[original] = go;
            map[original.m_Transform] = t;
            t.m_LocalPosition = original.m_Transform.m_LocalPosition;
            t.m_LocalRotation = original.m_Transform.m_LocalRotation;
            t.m_LocalScale = original.m_Transform.m_LocalScale;
            if (t is RectTransform rt)
            {
                var ort = (RectTransform)original.m_Transform;
                rt.m_SizeDelta = ort.m_SizeDelta;
                rt.m_Pivot = ort.m_Pivot;
            }
            foreach (var c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (var child in original.m_Transform.m_Children)
            {
                var childClone = Structure(child.gameObject, map, pairs);
                Engine.RemoveRoot(childClone);
                childClone.m_Transform.m_Parent = t;
                t.m_Children.Add(childClone.m_Transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engineType && !IsSerialized(f)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map, 0));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // An array of arrays, or a List of Lists, counts as serialized here and is copied.
            // Unity does not serialize such nested collections, so in its copy they keep the
            // values they get at construction.
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
                && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>));
        }

        static object Remap(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object || value is Delegate || depth > 8) return value;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Remap(item, map, depth + 1));
                return list;
            }
            if (value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy[Remap(e.Key, map, depth + 1)] = Remap(e.Value, map, depth + 1);
                return copy;
            }
            // Struct values are returned unchanged, so an Object reference inside a serialized
            // struct still points into the original hierarchy. Unity remaps such references to
            // their copies.
            if (type.IsValueType || !type.IsSerializable) return value;
            var obj = RuntimeHelpers.GetUninitializedObject(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.IsNotSerialized) f.SetValue(obj, Remap(f.GetValue(value), map, depth + 1));
            return obj;
        }
    }
}

// Part of the engine stand-in: Instantiate's copy of an object, a GameObject tree with its components and serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            Component component = original as Component;
            GameObject go = component != null ? component.gameObject : original as GameObject;
            if (go == null) return original.CloneObject();
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(go, map);
            clone.name = go.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map);
            EngineHost.AddToScene(clone);
            return component != null ? map[component] : clone;
        }

        // Builds the copy outside the scene, so that no message runs before every field is set.
        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name, false);
            copy.layer = original.layer;
            copy.hideFlags = original.hideFlags;
            if (!original.activeSelf) copy.SetActive(false);
            Transform from = original.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[original] = copy;
            map[from] = to;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                Component cc = copy.AddComponent(c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)cc).enabled = b.enabled;
                map[c] = cc;
            }
            foreach (Transform child in from.children)
                ((GameObject)CloneTree(child.gameObject, map)).transform.SetParent(to, false);
            return copy;
        }

        // Copies the fields Unity serializes (public, or [SerializeField], neither static nor
        // [NonSerialized]) from one object to another; engine types copy all their own fields.
        // References to objects of the copied tree point at their copies.
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                    if (IsSerialized(f))
                        f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (f.DeclaringType.Assembly == engine) return !typeof(Delegate).IsAssignableFrom(f.FieldType);
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as int[][] or List<List<int>> pass this check here, though
            // Unity does not serialize them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.Assembly == engine && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null array, List or [Serializable] class field stays null in the copy, while
            // Unity's serializer keeps no null for these and gives the clone an empty or newly
            // built value.
            if (value == null) return null;
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            // Past ten nested levels the same object is handed back, so original and clone share
            // it, whereas Unity stops serializing at its depth limit of 10 and copies nothing
            // deeper.
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 10) return value;
            if (t.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(Copy(source.GetValue(i), map, depth + 1), i);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Copy(item, map, depth + 1));
                return list;
            }
            if (t.Assembly == engine && t.IsValueType || !t.IsDefined(typeof(SerializableAttribute), false) || t.IsGenericType || t.Assembly == typeof(object).Assembly) return value;
            object copy = t.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(t);
            if (!t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null) copy = Activator.CreateInstance(t);
            for (Type level = t; level != null && level != typeof(object) && level != typeof(ValueType); level = level.BaseType)
                foreach (FieldInfo f in level.GetFields(InstanceFields))
                    if (IsSerialized(f)) f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
            return copy;
        }
    }
}

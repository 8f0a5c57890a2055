// Part of the engine stand-in: finds and calls a MonoBehaviour's messages (Awake, Update, ...) by name, private or public.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        // The most derived instance method of that name taking no argument or one argument.
        static MethodInfo Find(Type type, string name, bool withArgument)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + withArgument;
            MethodInfo found;
            lock (cache)
                if (cache.TryGetValue(key, out found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == (withArgument ? 1 : 0)) { found = m; break; }
            lock (cache)
                cache[key] = found;
            return found;
        }

        static object Invoke(MonoBehaviour target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Calls a message without argument; returns what it returned (an IEnumerator for coroutine messages).
        public static object Call(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, false);
            return m == null ? null : Invoke(target, m, null);
        }

        // Calls a message with one argument (or with none when the method takes none), as SendMessage does.
        public static bool Send(MonoBehaviour target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, true);
            object result;
            if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                result = Invoke(target, m, new object[] { value });
            else if ((m = Find(target.GetType(), name, false)) != null)
                result = Invoke(target, m, null);
            else
                return false;
            System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
            if (routine != null) target.StartCoroutine(routine);
            return true;
        }
    }
}

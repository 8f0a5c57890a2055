// Stand-in for Unity's Java bridge: finds the C# stand-in of a Java class and calls it by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Marks a C# stand-in of a Java class; a name without a package answers for that class in any package.
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public readonly string Name;

        public JavaClassAttribute(string name)
        {
            Name = name;
        }
    }

    internal static class AndroidBridge
    {
        private static Dictionary<string, Type> classes;
        private static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<object, IntPtr> permanentHandles = new Dictionary<object, IntPtr>();
        private static long lastHandle;

        internal static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        internal static Type FindClass(string name)
        {
            lock (handles)
            {
                if (classes == null)
                {
                    classes = new Dictionary<string, Type>();
                    classes["java.lang.String"] = typeof(string);
                    foreach (Type type in typeof(AndroidBridge).Assembly.GetTypes())
                    {
                        JavaClassAttribute attribute = type.GetCustomAttribute<JavaClassAttribute>();
                        if (attribute != null)
                        {
                            classes[attribute.Name] = type;
                        }
                    }
                }
            }
            name = name.Replace('/', '.');
            Type found;
            if (classes.TryGetValue(name, out found) || classes.TryGetValue(name.Substring(name.LastIndexOf('.') + 1), out found))
            {
                return found;
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + name);
        }

        internal static object Construct(Type type, object[] args)
        {
            // new String(String) copies the text; a .NET string stands for java.lang.String.
            if (type == typeof(string) && args.Length == 1 && args[0] is string)
            {
                return args[0];
            }
            foreach (ConstructorInfo constructor in type.GetConstructors())
            {
                object[] converted = ConvertArgs(constructor.GetParameters(), args);
                if (converted != null)
                {
                    return Run(() => constructor.Invoke(converted));
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + type.Name + " with " + args.Length + " arguments");
        }

        internal static object Invoke(Type type, object target, string name, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            // The first public method found with that name whose parameters take the arguments as
            // they are gets called, with no regard to the return type asked for, while Unity picks
            // the method by a JNI signature built from the argument types and that return type.
            foreach (MethodInfo method in type.GetMethods(flags))
            {
                if (method.Name != name)
                {
                    continue;
                }
                object[] converted = ConvertArgs(method.GetParameters(), args);
                if (converted != null)
                {
                    return Run(() => method.Invoke(target, converted));
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (target == null ? "static " : "") + "method " + name + " of " + type.Name + " with " + args.Length + " arguments");
        }

        internal static FieldInfo FindField(Type type, string name, bool isStatic)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance));
            if (field == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name + " in " + type.Name);
            }
            return field;
        }

        // Java's answer as the caller asks for it: a stand-in object comes wrapped when AndroidJavaObject is asked for.
        internal static T Answer<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(value.GetType(), value);
            }
            if (value is T)
            {
                return (T)value;
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }

        // Java arguments for the parameters, or null when they don't fit (as JNI finds no method of that signature).
        private static object[] ConvertArgs(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return null;
            }
            object[] converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                object arg = args[i];
                AndroidJavaObject wrapped = arg as AndroidJavaObject;
                AndroidJavaObject[] wrappedArray = arg as AndroidJavaObject[];
                if (wrapped != null)
                {
                    arg = wrapped.javaObject;
                }
                else if (wrappedArray != null && type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), wrappedArray.Length);
                    for (int k = 0; k < wrappedArray.Length; k++)
                    {
                        if (wrappedArray[k] != null && !type.GetElementType().IsInstanceOfType(wrappedArray[k].javaObject))
                        {
                            return null;
                        }
                        array.SetValue(wrappedArray[k] == null ? null : wrappedArray[k].javaObject, k);
                    }
                    arg = array;
                }
                if (arg == null ? type.IsValueType : !type.IsInstanceOfType(arg))
                {
                    return null;
                }
                converted[i] = arg;
            }
            return converted;
        }

        private static object Run(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                // The message begins with the .NET exception's short type name, while Unity's
                // comes from the Java exception's toString, which begins with the full class name.
                throw new AndroidJavaException(e.InnerException.GetType().Name + ": " + e.InnerException.Message, e.InnerException);
            }
        }

        internal static IntPtr NewHandle(object value)
        {
            lock (handles)
            {
                IntPtr handle = new IntPtr(++lastHandle);
                handles[handle] = value;
                return handle;
            }
        }

        // One handle for the life of the run, for classes and method ids.
        internal static IntPtr PermanentHandle(object value)
        {
            lock (handles)
            {
                IntPtr handle;
                if (!permanentHandles.TryGetValue(value, out handle))
                {
                    handle = NewHandle(value);
                    permanentHandles[value] = handle;
                }
                return handle;
            }
        }

        internal static object FromHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (handles)
            {
                object value;
                if (!handles.TryGetValue(handle, out value))
                {
                    throw new AndroidJavaException("JNI ERROR: invalid reference " + handle);
                }
                return value;
            }
        }

        internal static void DeleteHandle(IntPtr handle)
        {
            lock (handles)
            {
                handles.Remove(handle);
            }
        }
    }
}

// Stand-in for Unity's raw JNI calls: handles stand for the Java objects, classes and method ids of the bridge.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
#pragma warning disable CS8981 // JNI's own name
    [StructLayout(LayoutKind.Explicit)]
    public struct jvalue
    {
        [FieldOffset(0)] public bool z;
        [FieldOffset(0)] public sbyte b;
        [FieldOffset(0)] public char c;
        [FieldOffset(0)] public short s;
        [FieldOffset(0)] public int i;
        [FieldOffset(0)] public long j;
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public double d;
        [FieldOffset(0)] public IntPtr l;
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// Always 0 with nothing attached, where Unity's call attaches the thread to the Java VM
        /// and gives 0 only on success.
        /// </summary>
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static int DetachCurrentThread()
        {
            return 0;
        }

        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            object target = AndroidBridge.FromHandle(obj);
            JavaMethodId method = (JavaMethodId)AndroidBridge.FromHandle(methodID);
            object[] values = new object[method.ParameterKinds.Count];
            for (int n = 0; n < values.Length; n++)
            {
                jvalue arg = args[n];
                switch (method.ParameterKinds[n])
                {
                    case 'Z': values[n] = arg.z; break;
                    case 'B': values[n] = arg.b; break;
                    case 'C': values[n] = arg.c; break;
                    case 'S': values[n] = arg.s; break;
                    case 'I': values[n] = arg.i; break;
                    case 'J': values[n] = arg.j; break;
                    case 'F': values[n] = arg.f; break;
                    case 'D': values[n] = arg.d; break;
                    default: values[n] = AndroidBridge.FromHandle(arg.l); break;
                }
            }
            // The method is looked up again by name on the object's own type, so the id's
            // signature does not choose it, while JNI calls exactly the method the id names.
            object result = AndroidBridge.Invoke(target.GetType(), target, method.Name, values);
            return result == null ? IntPtr.Zero : AndroidBridge.NewHandle(result);
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            Type type = (Type)AndroidBridge.FromHandle(javaClass);
            List<char> kinds = new List<char>();
            for (int n = 1; signature[n] != ')'; n++)
            {
                char kind = signature[n];
                while (signature[n] == '[')
                {
                    n++;
                }
                if (signature[n] == 'L')
                {
                    n = signature.IndexOf(';', n);
                }
                kinds.Add(kind == '[' ? 'L' : kind);
            }
            foreach (System.Reflection.MethodInfo method in type.GetMethods())
            {
                // Only the name, instance kind and parameter count are checked here, while JNI
                // matches the whole signature, return type included.
                if (method.Name == methodName && !method.IsStatic && method.GetParameters().Length == kinds.Count)
                {
                    return AndroidBridge.PermanentHandle(new JavaMethodId(type, methodName, signature, kinds));
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName + signature);
        }

        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            jvalue[] values = new jvalue[args.Length];
            for (int n = 0; n < args.Length; n++)
            {
                object arg = args[n];
                // A char, short or sbyte gets an object handle here, while Unity's helper fills
                // the matching primitive slot of the jvalue.
                if (arg is bool) values[n].z = (bool)arg;
                else if (arg is int) values[n].i = (int)arg;
                else if (arg is long) values[n].j = (long)arg;
                else if (arg is float) values[n].f = (float)arg;
                else if (arg is double) values[n].d = (double)arg;
                else if (arg is AndroidJavaObject) values[n].l = ((AndroidJavaObject)arg).GetRawObject();
                else if (arg != null) values[n].l = AndroidBridge.NewHandle(arg);
            }
            return values;
        }
    }

    // A JNI method id: equal ids for the same class, name and signature.
    internal sealed class JavaMethodId
    {
        public readonly Type Type;
        public readonly string Name;
        public readonly string Signature;
        public readonly List<char> ParameterKinds;

        public JavaMethodId(Type type, string name, string signature, List<char> parameterKinds)
        {
            Type = type;
            Name = name;
            Signature = signature;
            ParameterKinds = parameterKinds;
        }

        public override bool Equals(object other)
        {
            JavaMethodId id = other as JavaMethodId;
            return id != null && id.Type == Type && id.Name == Name && id.Signature == Signature;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() ^ Name.GetHashCode() ^ Signature.GetHashCode();
        }
    }
}

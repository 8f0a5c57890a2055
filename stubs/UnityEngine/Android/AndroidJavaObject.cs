// Stand-in for Unity's AndroidJavaObject, AndroidJavaClass and AndroidJavaException over the C# stand-ins of Java classes.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type javaClass;
        internal readonly object javaObject;
        private IntPtr rawObject;

        public AndroidJavaObject(string className, params object[] args)
        {
            javaClass = AndroidBridge.FindClass(className);
            javaObject = AndroidBridge.Construct(javaClass, args ?? new object[] { null });
        }

        internal AndroidJavaObject(Type javaClass, object javaObject)
        {
            this.javaClass = javaClass;
            this.javaObject = javaObject;
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidBridge.Invoke(javaClass, javaObject, methodName, args ?? new object[] { null });
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return AndroidBridge.Answer<T>(AndroidBridge.Invoke(javaClass, javaObject, methodName, args ?? new object[] { null }));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            AndroidBridge.Invoke(javaClass, null, methodName, args ?? new object[] { null });
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return AndroidBridge.Answer<T>(AndroidBridge.Invoke(javaClass, null, methodName, args ?? new object[] { null }));
        }

        public T Get<T>(string fieldName)
        {
            return AndroidBridge.Answer<T>(AndroidBridge.FindField(javaClass, fieldName, false).GetValue(javaObject));
        }

        public T GetStatic<T>(string fieldName)
        {
            return AndroidBridge.Answer<T>(AndroidBridge.FindField(javaClass, fieldName, true).GetValue(null));
        }

        public IntPtr GetRawObject()
        {
            if (javaObject == null)
            {
                return GetRawClass();
            }
            if (rawObject == IntPtr.Zero)
            {
                rawObject = AndroidBridge.NewHandle(javaObject);
            }
            return rawObject;
        }

        public IntPtr GetRawClass()
        {
            return AndroidBridge.PermanentHandle(javaClass);
        }

        /// <summary>
        /// Frees only the handle that GetRawObject made and leaves the object callable, whereas
        /// Unity's Dispose releases its references to the Java object and its class.
        /// </summary>
        public void Dispose()
        {
            if (rawObject != IntPtr.Zero)
            {
                AndroidBridge.DeleteHandle(rawObject);
                rawObject = IntPtr.Zero;
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(AndroidBridge.FindClass(className), null)
        {
        }
    }

    public class AndroidJavaException : Exception
    {
        internal AndroidJavaException(string message) : base(message)
        {
        }

        internal AndroidJavaException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

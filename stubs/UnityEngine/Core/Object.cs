// Stand-in for UnityEngine.Object: name, instance id, destruction and the null test that is true once destroyed.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;

        int instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
        string objectName = string.Empty;
        internal bool destroyed;
        internal bool destroying;

        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }

        public string name
        {
            // Reading or setting the name of a destroyed object still works in this stub, while
            // Unity throws a MissingReferenceException.
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a), aliveB = IsAlive(b);
            if (!aliveA || !aliveB) return aliveA == aliveB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        // Copy used by Instantiate for objects that are not GameObjects or components (materials,
        // scriptable objects): a member-wise copy with its serialized fields deep-copied.
        internal virtual Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
            Cloner.CopyFields(this, copy, null);
            copy.name = name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj)) EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj)) EngineHost.DestroyNow(obj);
        }

        /// <summary>
        /// Unity also warns when the target is not a root GameObject or a component on one; this
        /// stub makes no such check.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Only additive scene loads exist in this stand-in, so nothing is unloaded anyway.
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
    }
}

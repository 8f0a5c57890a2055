// Stand-in for Unity's RequireComponent attribute: the components that GameObject.AddComponent adds first when a component declaring it is added (TextMesh needs its MeshRenderer).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

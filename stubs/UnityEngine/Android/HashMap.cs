// Stand-in for java.util.HashMap.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Java
{
    [JavaClass("java.util.HashMap")]
    internal class HashMap
    {
        private readonly Dictionary<object, object> map = new Dictionary<object, object>();

        public object put(object key, object value)
        {
            object previous;
            // A null key throws here, while Java's HashMap accepts one.
            map.TryGetValue(key, out previous);
            map[key] = value;
            return previous;
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", map.Select(pair => pair.Key + "=" + pair.Value)) + "}";
        }
    }
}

// Stand-in for com.renranix.common.PermissionFragment: the phone grants every permission asked for.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.common.PermissionFragment")]
    internal class PermissionFragment
    {
        private const int Granted = 0;

        private static PermissionFragment instance;
        private readonly HashSet<string> granted = new HashSet<string>();
        private string gameObjectName;
        private string methodName;

        public static PermissionFragment getInstance()
        {
            if (instance == null)
            {
                instance = new PermissionFragment();
            }
            return instance;
        }

        public void SetPermissionCallback(string gameObjectName, string methodName)
        {
            this.gameObjectName = gameObjectName;
            this.methodName = methodName;
        }

        public bool hasPermissions(string[] permissions)
        {
            return permissions.All(granted.Contains);
        }

        // Answers "1 <request code> 1 <result>", the word-counted fields the C# handler reads.
        public void requestPermissions(string[] permissions, int requestCode)
        {
            Debug.Log("Permissions granted: " + string.Join(", ", permissions));
            granted.UnionWith(permissions);
            // The answer is sent inside the call, before it returns, where Android answers only
            // after the user has replied to its permission dialog.
            UnityPlayer.UnitySendMessage(gameObjectName, methodName, "1 " + requestCode + " 1 " + Granted);
        }
    }
}

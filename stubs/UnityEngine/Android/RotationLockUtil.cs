// Stand-in for com.unityutils.RotationLockUtil: the phone stand-in rotates with the device (auto-rotate on).
namespace UnityEngine.Java
{
    [JavaClass("com.unityutils.RotationLockUtil")]
    internal class RotationLockUtil
    {
        public static int GetAutorotateSetting(Activity activity)
        {
            return 1;
        }
    }
}

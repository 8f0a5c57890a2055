// Stand-in for the licence check com.samsung.srpol.zirconiaunity.ZirconiaActivity: always refuses, answering the object named "Zirconia".
namespace UnityEngine.Java
{
    [JavaClass("com.samsung.srpol.zirconiaunity.ZirconiaActivity")]
    internal class ZirconiaActivity
    {
        private const int ErrorNotLicensed = 1;

        private static ZirconiaActivity instance;
        private int error;

        public static ZirconiaActivity getInstance()
        {
            if (instance == null)
            {
                instance = new ZirconiaActivity();
            }
            return instance;
        }

        public void checkLicense(bool checkLocalOnly, bool dontUseThread)
        {
            error = ErrorNotLicensed;
            UnityPlayer.UnitySendMessage("Zirconia", "LicenseCheckedAsInvalid", "not licensed");
        }

        // The check refuses whatever the device id and needs no thread of its own, so these two
        // settings change nothing.
        public void setBogusIMEI(string bogusIMEI)
        {
        }

        public void setThreadPriority(int priority)
        {
        }

        public int getError()
        {
            return error;
        }

        // The check ends at once, so none is ever running.
        public bool isWorking()
        {
            return false;
        }

        // No licence is ever stored, so there is none to delete.
        public bool deleteLicense()
        {
            return false;
        }
    }
}

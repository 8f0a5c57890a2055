// Stand-in for com.renranix.common.SharePlugin: prints what it was asked to share; an app's panel opens only if STUB_INSTALLED_PACKAGES has the app.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.common.SharePlugin")]
    internal class SharePlugin
    {
        private static SharePlugin instance;

        public static SharePlugin getInstance(Activity activity)
        {
            if (instance == null)
            {
                instance = new SharePlugin();
            }
            return instance;
        }

        public void openEmail(string message, string attachmentPath, string subject, string addressee)
        {
            Debug.Log("Share: email to " + addressee + ", subject \"" + subject + "\", attachment " + attachmentPath + ": " + message);
        }

        public bool openSpecificSharePanel(string target, string message, string attachmentPath, string contentType)
        {
            string package = target == "twitter" ? "com.twitter.android" : target == "facebook" ? "com.facebook.katana" : target == "instagram" ? "com.instagram.android" : target;
            bool installed = new PackageManager().getInstalledPackages(0).items.Cast<PackageInfo>().Any(info => info.packageName == package);
            Debug.Log("Share: " + target + " (" + contentType + ", attachment " + attachmentPath + "): " + message + (installed ? "" : " - " + package + " is not installed"));
            return installed;
        }

        // Answers the activity callback once the panel is shown, not when the user picks a service.
        public void openSharePanel(string message, string attachmentPath, string contentType)
        {
            Debug.Log("Share: share panel (" + contentType + ", attachment " + attachmentPath + "): " + message);
            UnityPlayer.UnitySendMessage("SharingGameObject", "SharingActivityCallback", "0");
        }

        // Opens the app's page of the store, as the phone does with a market link.
        public void openRate(string appID)
        {
            Application.OpenURL("market://details?id=" + appID);
        }

        // Copies the picture into the album folder of the phone's pictures and answers the gallery callback.
        public void saveToGallery(string title, string description, string albumName, string imagePath)
        {
            string result = "0";
            try
            {
                string album = Path.Combine(Application.persistentDataPath, "Pictures", albumName);
                Directory.CreateDirectory(album);
                File.Copy(imagePath, Path.Combine(album, title + Path.GetExtension(imagePath)), true);
                Debug.Log("Share: saved " + imagePath + " to album " + albumName + " as " + title + ": " + description);
            }
            catch (Exception e)
            {
                Debug.Log("Share: saving to the gallery failed: " + e.Message);
                result = "2";
            }
            UnityPlayer.UnitySendMessage("SharingGameObject", "SharingGalleryCallback", result);
        }

        public static void updateThumbnail(Activity activity, string path)
        {
            Debug.Log("Share: thumbnail " + path);
        }
    }
}

/*
 * Bridges Unity code to an Android Java plugin that checks and requests runtime permissions. The
 * singleton's constructor finds or creates a persistent root GameObject with an
 * AndroidPermissionsHandler. It then gets the plugin instance and hands it that object's name and
 * the callback method name. A request's result comes back as a string to PermissionCallback, which
 * parses out the request and result codes. They pass to OnPermissionRequest, which raises
 * onPermissionResult.
 */
using UnityEngine;


public class AndroidPermissions
{
    public delegate void PermissionResult(RequestCode permissionCode, Result resultCode);

    public event PermissionResult onPermissionResult
    {
        // Subscription changes take a lock on this instance so concurrent add and remove calls
        // don't lose handlers.
        add { lock (this) { permissionResultHandlers = (PermissionResult)System.Delegate.Combine(permissionResultHandlers, value); } }
        remove { lock (this) { permissionResultHandlers = (PermissionResult)System.Delegate.Remove(permissionResultHandlers, value); } }
    }


    /// <summary>
    /// The integer values go to the plugin with a request and come back in the callback, where they
    /// are cast back to this enum.
    /// </summary>
    public enum RequestCode
    {
        CONTACT = 0,
        CAMERA = 1,
        PHONE = 2,
        LOCATION_COARSE = 5,
        LOCATION_FINE = 6,
        STORAGE = 10,
        RECORD_AUDIO = 11,
    }

    public enum Result
    {
        Granted = 0,
        UserCancelled = 1,
        Denied = 2
    }


    /// <summary>
    /// Permission groups to pass to hasPermissions or requestPermissions; CONTACT and STORAGE each
    /// hold two permission names.
    /// </summary>
    public static string[] CONTACT = {    
        "android.permission.READ_CONTACTS",
        "android.permission.WRITE_CONTACTS"
    };

    public static string[] CAMERA = {    
        "android.permission.CAMERA"
    };

    public static string[] PHONE = {    
        "android.permission.READ_PHONE_STATE"
    };

    public static string[] LOCATION_COARSE = {    
        "android.permission.ACCESS_COARSE_LOCATION"
    };

    public static string[] LOCATION_FINE = {    
        "android.permission.ACCESS_FINE_LOCATION"
    };

    public static string[] STORAGE = {    
        "android.permission.READ_EXTERNAL_STORAGE",
        "android.permission.WRITE_EXTERNAL_STORAGE"
    };

    public static string[] RECORD_AUDIO = {    
        "android.permission.RECORD_AUDIO"
    };

    private GameObject go;
    private AndroidJavaObject PermissionPlugin;
    private static AndroidPermissions _instance;

    private AndroidPermissionsHandler androidPermissionsHandler;

    /// <summary>
    /// Used both to find an existing root object (the "/" prefix) and as the target name given to
    /// the plugin, so callbacks reach the handler on this object.
    /// </summary>
    private string gameObjectName = "PermissionGameObject";

    private PermissionResult permissionResultHandlers;

    public static AndroidPermissions Instance
    {
        get
        {
            // Lazy creation with no locking; the first access runs the constructor, which creates
            // the GameObject and binds the plugin.
            if (_instance == null)
            {
                _instance = new AndroidPermissions();
            }
            return _instance;
        }
    }

    private AndroidPermissions()
    {
        if (go == null)
        {
            go = GameObject.Find("/" + gameObjectName);
            if (go == null)
            {
                go = new GameObject();
                go.name = gameObjectName;
            }

            androidPermissionsHandler = go.GetComponent<AndroidPermissionsHandler>();
            if (androidPermissionsHandler == null)
            {
                androidPermissionsHandler = go.AddComponent<AndroidPermissionsHandler>();
            }
            // Keeps the callback receiver alive across scene loads so results for pending requests
            // still arrive.
            GameObject.DontDestroyOnLoad(go);
        }


        using (var permissionFragmentClass = new AndroidJavaClass("com.renranix.common.PermissionFragment"))
        {
            PermissionPlugin = permissionFragmentClass.CallStatic<AndroidJavaObject>("getInstance");
        }

        // If getInstance returns null, hasPermissions always returns false and requestPermissions
        // does nothing.
        if (PermissionPlugin != null)
        {
            //pass the android active a name and callback  
            PermissionPlugin.Call("SetPermissionCallback", gameObjectName, "PermissionCallback");
        }
    }

    public bool hasPermissions(string[] permissionsIDs)
    {
        if (PermissionPlugin == null)
            return false;

        // The array is wrapped in an object[] so it is passed as one Java string-array argument,
        // not spread into several arguments.
        return PermissionPlugin.Call<bool>("hasPermissions", new object[] { permissionsIDs });//hasPermissions
    }

    public void requestPermissions(string[] permissionsIDs, RequestCode code)
    {
        if (PermissionPlugin == null)
            return;

        PermissionPlugin.Call("requestPermissions", new object[] { permissionsIDs, ((int)code) });//requestPermissions
    }

    /// <summary>
    /// Called from the handler; with no subscribers the result is dropped.
    /// </summary>
    public void OnPermissionRequest(RequestCode requestCode, Result resultCode)
    {
        if (permissionResultHandlers != null)
        {
            permissionResultHandlers(requestCode, resultCode);
        }
    }
}


public class AndroidPermissionsHandler : MonoBehaviour
{
    /// <summary>
    /// The message holds length-prefixed sections: "1 6 1 2" parses to ["6", "2"], which becomes
    /// LOCATION_FINE with Denied.
    /// </summary>
    public void PermissionCallback(string msg)
    {
        string[] messages = processMessageString(msg);

        int requestCode = System.Convert.ToInt16(messages[0]);
        int resultCode = System.Convert.ToInt16(messages[1]);

        AndroidPermissions.Instance.OnPermissionRequest((AndroidPermissions.RequestCode)requestCode, (AndroidPermissions.Result)resultCode);
    }

    private string[] processMessageString(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            return new string[] { };
        }

        string[] tempMessages = msg.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

        System.Collections.Generic.List<string> collectedMessageSections = new System.Collections.Generic.List<string>();

        int collected = 0;
        // Each pass reads a token count, joins that many following tokens with spaces, then skips
        // past them. For "2 a b 1 c", count 2 gives "a b" and collected becomes 3, then count 1
        // gives "c" and collected becomes 5, which ends the loop.
        do
        {
            int count = System.Convert.ToInt16(tempMessages[collected]);

            collectedMessageSections.Add(string.Join(" ", tempMessages, collected + 1, count));

            collected = collected + count + 1;
        } while (collected < tempMessages.Length);

        return collectedMessageSections.ToArray();
    }
}

// Stand-in for com.flurry.android.FlurryAgent: analytics print what they were asked.
namespace UnityEngine.Java
{
    /// <summary>
    /// Nothing is kept or sent: a user id, age or session given here changes nothing later, while
    /// the Flurry SDK keeps them and reports events to its servers.
    /// </summary>
    [JavaClass("com.flurry.android.FlurryAgent")]
    internal class FlurryAgent
    {
        public static void init(Activity context, string apiKey)
        {
            Debug.Log("Flurry: init " + apiKey);
        }

        public static void onStartSession(Activity context, string apiKey)
        {
            Debug.Log("Flurry: start session " + apiKey);
        }

        public static void onEndSession(Activity context)
        {
            Debug.Log("Flurry: end session");
        }

        public static void logEvent(string eventId)
        {
            Debug.Log("Flurry: event " + eventId);
        }

        public static void logEvent(string eventId, HashMap parameters)
        {
            Debug.Log("Flurry: event " + eventId + " " + parameters);
        }

        public static void onError(string errorId, string message, Throwable exception)
        {
            Debug.Log("Flurry: error " + errorId + " " + message + "\n" + exception);
        }

        public static void setContinueSessionMillis(long milliseconds)
        {
            Debug.Log("Flurry: continue session " + milliseconds + " ms");
        }

        public static void onPageView()
        {
            Debug.Log("Flurry: page view");
        }

        public static void setLogEnabled(bool enabled)
        {
            Debug.Log("Flurry: log enabled " + enabled);
        }

        public static void setUserID(string userId)
        {
            Debug.Log("Flurry: user " + userId);
        }

        public static void setAge(int age)
        {
            Debug.Log("Flurry: age " + age);
        }

        public static void setReportLocation(bool reportLocation)
        {
            Debug.Log("Flurry: report location " + reportLocation);
        }
    }
}

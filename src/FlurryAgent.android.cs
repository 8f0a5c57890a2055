#if UNITY_ANDROID
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

public class FlurryAgent: IDisposable{
	private static FlurryAgent _instance;

	AndroidJavaClass cls_FlurryAgent = new AndroidJavaClass("com.flurry.android.FlurryAgent");
	// The thread the agent was made on, Unity's main thread, stays attached to the Java VM.
	int mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

	public static FlurryAgent Instance{
		get{
			if (_instance == null) {
				_instance = new FlurryAgent();
			}
			return _instance; 
		}
	}
	public void onStartSession(string apiKey) {
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")){
                cls_FlurryAgent.CallStatic("init", activity, apiKey);
                cls_FlurryAgent.CallStatic("onStartSession", activity, apiKey);
			}
		}
	}
	
	public void onEndSession() {
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")){
				cls_FlurryAgent.CallStatic("onEndSession", activity);
			}
		}
	}
	
	public void logEvent(string eventId) {
		cls_FlurryAgent.CallStatic<AndroidJavaObject>("logEvent", eventId);
	}
	
	public void setContinueSessionMillis(long milliseconds) {
		cls_FlurryAgent.CallStatic("setContinueSessionMillis", milliseconds);
	}
	
	public void onError(string errorId, string message, Exception exception) {
		AndroidJNI.AttachCurrentThread();
		StackTrace stackTrace = new StackTrace(exception);
		AndroidJavaObject[] stackTraceElements = new AndroidJavaObject[stackTrace.FrameCount];
		for (int i = 0; i < stackTrace.FrameCount; i++)
		{
			StackFrame frame = stackTrace.GetFrame(i);
			string fileName = frame.GetFileName();
			int lineNumber = frame.GetFileLineNumber();
			MethodBase methodBase = frame.GetMethod();
			string className = methodBase.DeclaringType.Name;
			string methodName = methodBase.Name;
			if (fileName == null) {
				lineNumber = -2;
			}
			stackTraceElements[i] = new AndroidJavaObject("java.lang.StackTraceElement", className, methodName, fileName, lineNumber);
		}
		
		using (AndroidJavaObject throwable = new AndroidJavaObject("java.lang.Throwable", exception.Message)) {
		    throwable.Call("setStackTrace", (object)stackTraceElements);
			cls_FlurryAgent.CallStatic("onError", errorId, message, throwable);
		};
		if (System.Threading.Thread.CurrentThread.ManagedThreadId != mainThreadId) {
			AndroidJNI.DetachCurrentThread();
		}
	}
	
	public void onPageView() {
		cls_FlurryAgent.CallStatic("onPageView");
	}
	
	public void setLogEnabled(bool enabled) {
		cls_FlurryAgent.CallStatic("setLogEnabled", enabled);
	}
	
	public void setUserID(string userId) {
		cls_FlurryAgent.CallStatic("setUserID", userId);
	}
	
	public void setAge(int age) {
		cls_FlurryAgent.CallStatic("setAge", age);
	}
	
	public void setReportLocation(bool reportLocation) {
		cls_FlurryAgent.CallStatic("setReportLocation", reportLocation);
	}
	
	public void logEvent(string eventId, Dictionary<string, string> parameters) {
		using (AndroidJavaObject jsonParams = new AndroidJavaObject("java.util.HashMap"))
		{
			IntPtr putMethodId = AndroidJNIHelper.GetMethodID(jsonParams.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
			object[] args = new object[2];
			foreach (KeyValuePair<String, String> kvp in parameters)
			{
				using (AndroidJavaObject key = new AndroidJavaObject("java.lang.String", kvp.Key))
				{
					using (AndroidJavaObject val = new AndroidJavaObject("java.lang.String", kvp.Value))
					{
						args[0] = key;
						args[1] = val;
						AndroidJNI.CallObjectMethod(jsonParams.GetRawObject(), putMethodId, AndroidJNIHelper.CreateJNIArgArray(args));
					}
				}
			}
			
			cls_FlurryAgent.CallStatic<AndroidJavaObject>("logEvent", eventId, jsonParams);
		}
	}
	
	public void Dispose()
	{
		cls_FlurryAgent.Dispose();
	}
}
#endif

/*
 * Bridges Unity to a native speech recognition plugin. Java calls made through the current
 * activity start, stop and query recognition, while a native library holds C# function pointers
 * and calls back with errors, partial transcriptions and final transcriptions. Each static
 * callback forwards to the lazily created Instance, whose instance method raises the matching
 * public event. Microphone permission is requested through AndroidPermissions and reported through
 * onSpeechRecognitionPermission; a denial is also raised as error code 1. Subscribe to the events
 * before calling Start or RequestAuthorization, because events without subscribers are skipped.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SpeechRecognition {

	private static SpeechRecognition _instance = null;

	#region Delegates
	public delegate void OnRecognitionPermission(bool granted);
	public delegate void OnRecognitionError(int errorcode,string errorMessage);
	public delegate void OnRecognitionAvailabilityChange(bool isAvailable);
	/// <summary>
	/// LPArray with SizeParamIndex 1 makes the marshaller build a string array whose length is the
	/// valueCount argument, reading each element from a narrow C string; a count of three gives a
	/// three-element array.
	/// </summary>
	public delegate void OnRecognitionResult([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]string[] values, int valueCount);
	public delegate void OnPartialRecognitionResult([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]string[] values, int valueCount);
	#endregion

	#region Callback registering
	[DllImport("SpeechRecognitionPluginJNI", EntryPoint = "_Recognizer_RegisterErrorCallback")]
	private static extern void _Recognizer_RegisterErrorCallback(IntPtr onError);

	[DllImport("SpeechRecognitionPluginJNI", EntryPoint = "_Recognizer_RegisterResultCallback")]
	private static extern void _Recognizer_RegisterResultCallback(IntPtr onResult);

	[DllImport("SpeechRecognitionPluginJNI", EntryPoint = "_Recognizer_RegisterPartialResultCallback")]
	private static extern void _Recognizer_RegisterPartialResultCallback(IntPtr onPartialResult);
    #endregion

    /// <summary>
    /// These fields keep the delegates reachable for as long as the instance lives; the native side
    /// holds only raw function pointers, and a collected delegate would leave them dangling.
    /// </summary>
    OnRecognitionError callbackError;
    OnRecognitionAvailabilityChange callbackAvailability;
    OnPartialRecognitionResult callbackPartial;
    OnRecognitionResult callbackResult;

    #region Listener events

    public SpeechRecognition()
	{
        callbackError = new OnRecognitionError(OnErrorStatic);
        callbackAvailability = new OnRecognitionAvailabilityChange(OnAvailabilityStatic);
        callbackPartial = new OnPartialRecognitionResult(OnPartialResultStatic);
        callbackResult = new OnRecognitionResult(OnResultStatic);

        // The pointers come from the stored delegates of the static entry points, which
        // ahead-of-time compilation can call from native code; they stay valid while this object
        // is alive.
        _Recognizer_RegisterErrorCallback(Marshal.GetFunctionPointerForDelegate(callbackError));
        _Recognizer_RegisterResultCallback(Marshal.GetFunctionPointerForDelegate(callbackResult));
        _Recognizer_RegisterPartialResultCallback(Marshal.GetFunctionPointerForDelegate(callbackPartial));
	}

	/// <summary>
	/// Result of the upcoming request for permissions
	/// </summary>
	public delegate void SpeechRecognitionPermission( bool granted );
	public event SpeechRecognitionPermission onSpeechRecognitionPermission;

	/// <summary>
	/// Error delegate with code and message
	/// </summary>
	public delegate void SpeechRecognitionError(int code, string message);
	public event SpeechRecognitionError onSpeechRecognitionError;

	/// <summary>
	/// Change availability delegate
	/// </summary>
	public delegate void SpeechRecognitionAvailabilityChange(bool available);
	public event SpeechRecognitionAvailabilityChange onSpeechRecognitionAvailabilityChange;

	/// <summary>
	/// Result of the recognition
	/// </summary>
	public delegate void SpeechRecognitionResult(string[] transcriptions);
	public event SpeechRecognitionResult onSpeechRecognitionResult;

	/// <summary>
	/// Result of the partial recognition. This is streaming data from your speech. For example:
	/// I hello world
	/// I hello world how
	/// I hello world how are
	/// I hello world how are you
	/// </summary>
	public delegate void SpeechRecognitionPartialResult(string[] transcriptions);
	public event SpeechRecognitionPartialResult onSpeechRecognitionPartialResult;

	#endregion

	/// <summary>
	/// The first access constructs the object, which registers the native callbacks as a side
	/// effect.
	/// </summary>
	public static SpeechRecognition Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SpeechRecognition();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns if the recognition is availabe currently.
	/// </summary>
	/// <returns><c>true</c>, if it's available, <c>false</c> otherwise.</returns>
	public bool isAvailable()
    {
        bool result = false;

        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaClass speechRecognition = new AndroidJavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin"))
                {
                    // Queries the plugin class statically, with the activity as context; the using
                    // blocks dispose of every JNI reference afterwards.
                    result = speechRecognition.CallStatic<Boolean>("Available", activity);
                }
            }
        }

        return result;
	}


    /// <summary>
    /// The static entry points carry MonoPInvokeCallback so native code can call them under
    /// ahead-of-time compilation; each one simply forwards to Instance.
    /// </summary>
    [MonoPInvokeCallback(typeof(OnRecognitionPermission))]
    static public void OnRecognitionPermissionStatic(bool granted) {
        
        Instance.OnPermission(granted);
    }

    public void OnPermission(bool granted){

		Debug.Log( "OnPermission " + granted );

		if( onSpeechRecognitionPermission != null )
		{
			onSpeechRecognitionPermission( granted );
		}
	}

	

	/// <summary>
	/// Requests for recognition authorization.
	/// </summary>
	public void RequestAuthorization()
	{
		// Declared null before assignment so the anonymous method can unsubscribe itself on the
		// first microphone permission result it receives.
		AndroidPermissions.PermissionResult onPermissionResultDelegate = null;

		onPermissionResultDelegate = delegate(AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode) {
			
			if( permissionCode != AndroidPermissions.RequestCode.RECORD_AUDIO )
			{
				return;
			}

			AndroidPermissions.Instance.onPermissionResult -= onPermissionResultDelegate;

			// A denial raises onSpeechRecognitionError with code 1 before
			// onSpeechRecognitionPermission(false), so error listeners hear of it first.
			if( resultCode != AndroidPermissions.Result.Granted )
			{
				OnErrorStatic( 1, "No RECORD_AUDIO permission" );
				OnRecognitionPermissionStatic( false );
			} else {
				OnRecognitionPermissionStatic( true );
			}
		};

		if( !AndroidPermissions.Instance.hasPermissions(AndroidPermissions.RECORD_AUDIO) )
		{
			AndroidPermissions.Instance.onPermissionResult+=onPermissionResultDelegate;
			AndroidPermissions.Instance.requestPermissions( AndroidPermissions.RECORD_AUDIO, AndroidPermissions.RequestCode.RECORD_AUDIO );

		} else {
			// When RECORD_AUDIO is already held, the permission event fires synchronously inside
			// this call, so subscribe before calling.
			OnRecognitionPermissionStatic( true );
		}
	}

	[MonoPInvokeCallback(typeof(OnRecognitionError))]
	static public void OnErrorStatic(int code, string message)
	{
		Instance.OnError( code, message );
	} 

	public void OnError(int code, string message)
    {
        Debug.Log("OnError " + message);

        if ( onSpeechRecognitionError != null )
        {
            onSpeechRecognitionError(code, message);
        }
    }

	[MonoPInvokeCallback(typeof(OnRecognitionAvailabilityChange))]
	static public void OnAvailabilityStatic(bool available)
	{
		Instance.OnAvailability( available );
	}

	public void OnAvailability(bool available)
    {
        Debug.Log("OnAvailability " + available);

        if ( onSpeechRecognitionAvailabilityChange != null )
        {
            onSpeechRecognitionAvailabilityChange(available);
        }
    }

    [MonoPInvokeCallback(typeof(OnRecognitionResult))]
    static public void OnResultStatic(string[] transcriptions, int count) {
        Instance.OnResult(transcriptions, count);
    }

    /// <summary>
    /// count equals transcriptions.Length after marshalling and is not passed on; listeners receive
    /// only the array.
    /// </summary>
    public void OnResult(string[] transcriptions, int count)
    {
        if ( onSpeechRecognitionResult != null)
        {
            onSpeechRecognitionResult(transcriptions);
        }
    }

    [MonoPInvokeCallback(typeof(OnPartialRecognitionResult))]
    static public void OnPartialResultStatic(string[] transcriptions, int count) {
        Instance.OnPartialResult(transcriptions, count);
    }

    public void OnPartialResult(string[] transcriptions, int count)
    {
        if ( onSpeechRecognitionPartialResult != null )
        {
            onSpeechRecognitionPartialResult(transcriptions);
        }
    }
	/// <summary>
	/// Start the Recognition service on a given locale.
	/// </summary>
	/// <param name="localeId">Locale identifier.</param>
	public void Start(string localeId)
    {
		// Each call resolves the plugin instance again through getInstance and the current
		// activity, then passes localeId, for example "en-US", unchanged to its Start method.
		using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass speechRecognition = new AndroidJavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin"))
				{
					using (AndroidJavaObject jo = speechRecognition.CallStatic<AndroidJavaObject>("getInstance", activity))
					{
						jo.Call( "Start", localeId );
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops the Recognition service.
	/// </summary>
	public void Stop()
    {
		using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass speechRecognition = new AndroidJavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin"))
				{
					using (AndroidJavaObject jo = speechRecognition.CallStatic<AndroidJavaObject>("getInstance", activity))
					{
						jo.Call( "Stop" );
					}
				}
			}
		}
	}
}

/*
 * Wraps a Java share plugin behind a lazily created singleton, so C# code can open email, social,
 * system share and gallery actions, open the store rating page, and capture screenshots. Each
 * share method turns a file URI into a plain path and reaches the plugin through the current Unity
 * activity. It then reports its outcome by passing a numeric string to a method on
 * SharingDispatcher. The dispatcher parses that string into a SharingResult and hands it back to
 * the Sharing instance, which raises onSharingFinished tagged with the matching SharingMode.
 * CaptureScreenshot and actionWithScreenshot share the static screenshotCameras list and the
 * screenshotReady flag, and the capture coroutine must run before the action coroutine reads the
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Component that turns string results into SharingResult values and forwards them to the owning
/// Sharing instance. Each handler takes a single string, so it can be invoked by method name with a
/// string argument. The string must be numeric: "0" becomes Success, "1" UserCancelled and "2"
/// Error, while non-numeric text makes Convert.ToInt16 throw a FormatException before any event
/// fires.
/// </summary>
public class SharingDispatcher : MonoBehaviour
{
	/// <summary>
	/// Set by the Sharing constructor right after the component is added; every handler below
	/// dereferences it, so a dispatcher created any other way needs this assigned first.
	/// </summary>
	public Sharing sharing;

	public void SharingEmailCallback( string result )
	{
		Debug.Log( "SharingEmailCallback" );
		sharing.SharingEmailCallback( (Sharing.SharingResult) Convert.ToInt16( result ) );
	}

	public void SharingTwitterCallback( string result )
	{
		Debug.Log( "SharingTwitterCallback" );
		sharing.SharingTwitterCallback( (Sharing.SharingResult) Convert.ToInt16( result ) );
	}

	public void SharingFacebookCallback( string result )
	{
		Debug.Log( "SharingFacebookCallback" );
		sharing.SharingFacebookCallback( (Sharing.SharingResult) Convert.ToInt16( result ) );
	}

	public void SharingInstagramCallback( string result )
	{
		Debug.Log( "SharingInstagramCallback" );
		sharing.SharingInstagramCallback( (Sharing.SharingResult) Convert.ToInt16( result ) );
	}

	public void SharingGalleryCallback( string result )
	{
		Debug.Log( "SharingGalleryCallback" );
		sharing.SharingGalleryCallback( (Sharing.SharingResult) Convert.ToInt16( result ) );
	}

	public void SharingActivityCallback( string result )
	{
		Debug.Log( "SharingActivityCallback" );
		sharing.SharingActivityCallback( (Sharing.SharingResult) Convert.ToInt16( result ) );
	}

	public void OpenStoreCallback( string result )
	{
		Debug.Log( "OpenStoreCallback" );
		// The result string is ignored here, and OpenStoreCallback raises no event.
		sharing.OpenStoreCallback();
	}

}
/// <summary>
/// Singleton façade; use Instance rather than construction, because only the private constructor
/// creates the dispatcher object that the share methods call back through.
/// </summary>
public class Sharing
{
	/// <summary>
	/// Helper enum to tell which method has been wrapped and displayed in the callback.
	/// </summary>
	public enum SharingMode
	{
		Email,
		Twitter,
		Facebook,
		Instagram,
		Gallery,
		Activity
	}

	/// <summary>
	/// Sharing result
	/// </summary>
	public enum SharingResult
	{
		Success,
		UserCancelled,
		Error
	}

	/// <summary>
	/// The instantiation.
	/// </summary>
	private static Sharing instance = null;

	private GameObject go;
	private SharingDispatcher dispatcher;

	private Sharing()
	{
		if( go == null )
		{
			go = new GameObject();
			go.name = "SharingGameObject";

			// Adding the component and then pointing its sharing field back at this instance gives
			// the dispatcher its path into onSharingFinished; this runs once because Instance
			// caches the object.
			go.AddComponent<SharingDispatcher>();

			dispatcher = go.GetComponent<SharingDispatcher>();
			dispatcher.sharing = this;

			// Keeps the dispatcher alive across scene loads, so callbacks that arrive after a
			// scene change still reach this instance.
			GameObject.DontDestroyOnLoad( go );
		}
	}

	/// <summary>
	/// Summary callback action. The sharing mode and the result of the action.
	/// </summary>
	public event System.Action<SharingMode, SharingResult> onSharingFinished;

	/// <summary>
	/// Creates the single instance on first access, which also creates SharingGameObject; call this
	/// first on Unity's main thread, since creating a GameObject needs it.
	/// </summary>
	public static Sharing Instance
	{
		get
		{
			if( instance == null )
			{
				instance = new Sharing();
			}

			return instance;
		}
	}

	public void OpenStore( string identifier )
	{
	}

	public void OpenStore( string identifier, string affiliate, string campaign )
	{
	}

	/// <summary>
	/// Open the mail panel to share an email.
	/// </summary>
	/// <description>
	/// The mail form is populated manually so it's not always garanteed that the user will send it. See the modeCallback for the result.
	/// </description>
	/// <param name="message">Message.</param>
	/// <param name="attachmentPath">Attachment path.</param>
	/// <param name="subject">Subject.</param>
	/// <param name="addressee">Addressee.</param>
	public void ShareEmail( string message, string attachmentPath, string subject, string addressee )
	{
		string absolutePath = null;

		if( attachmentPath != null )
		{
			Uri attachmentUri = new Uri( attachmentPath );
			absolutePath = attachmentUri.AbsolutePath;
		}
		// The current Unity activity is the context the plugin's getInstance receives; the using
		// blocks release the JNI references to the plugin class and instance once the call
		// returns.
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity)){
				jo.Call("openEmail", message, absolutePath, subject, addressee);
			}
		}
		// Reports Success as soon as openEmail returns, so listeners learn only that the form was
		// opened, not whether the mail was sent.
		dispatcher.SharingEmailCallback("0");
	}

	public void SharingEmailCallback( SharingResult result )
	{
		if( onSharingFinished != null )
		{
			onSharingFinished.Invoke( SharingMode.Email, result );
		}
	}

	public void OpenStoreCallback()
	{
	}
		

	/// <summary>
	/// Open the share panel of the OS to share a text or image.
	/// </summary>
	/// <description>
	/// The share panel is the standard panel on Android that shows also the connected service apps on the device.
	/// That means, that you'll have access to Whatsapp, Twitter, Facebook, Email, etc.
	/// The callback won't be ever executed as we wait until the main panel is showned and not until the user press a service button.
	/// </description>
	/// <param name="message">Message.</param>
	/// <param name="subject">Subject.</param>
	/// <param name="attachmentPath">Attachment path.</param>
	/// <param name="contentType">Content type to share. Possible values: text/plain, image/*, image/png, image/jpeg.</param>
	public void ShareActivity( string message, string subject, string attachmentPath, string contentType = "text/plain" )
	{

		// The handler is built first and subscribed only when a request is needed. It removes
		// itself on the first storage result it receives, before checking the outcome, so one
		// grant opens the panel once. On denial nothing is shown and no event fires. A local, so
		// that each call's handler removes itself and not a later call's.
		AndroidPermissions.PermissionResult onPermissionResultDelegate = null;
		onPermissionResultDelegate = delegate(AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode) {

			if( permissionCode != AndroidPermissions.RequestCode.STORAGE )
			{
				return;
			}

			AndroidPermissions.Instance.onPermissionResult -= onPermissionResultDelegate;

			if( resultCode == AndroidPermissions.Result.Granted )
			{
				// Step 2: When the user accepts to share data, the share panel is prompted.

				ShowShareOtherDialog( message, attachmentPath, contentType );
			}

		};

		// When storage permission is already held, the panel opens synchronously; otherwise it
		// opens only from the handler above, after the user grants access.
		if( !AndroidPermissions.Instance.hasPermissions(AndroidPermissions.STORAGE) )
		{
			// Step 1. If no permission has been given by the user to use storage, we ask him to do it.

			AndroidPermissions.Instance.onPermissionResult+=onPermissionResultDelegate;
			AndroidPermissions.Instance.requestPermissions( AndroidPermissions.STORAGE, AndroidPermissions.RequestCode.STORAGE );

		} else {

			// If we already have permission, we directly share our data.

			ShowShareOtherDialog ( message, attachmentPath, contentType );

		}
	}

	/// <summary>
	/// The share Activity callback.
	/// </summary>
	/// <param name="result">Result.</param>
	public void SharingActivityCallback( SharingResult result )
	{
		if( onSharingFinished != null )
		{
			onSharingFinished.Invoke( SharingMode.Activity, result );
		}
	}


	/// <summary>
	/// Shares an tweet.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="attachmentPath">Attachment path.</param>
	/// <param name="contentType">Content type. Possible values: text/plain, image/*, image/png, image/jpeg.</param>
	public void ShareTwitter( string message, string attachmentPath, string contentType = "text/plain" )
	{
		string absolutePath = null;

		if( attachmentPath != null )
		{
			Uri attachmentUri = new Uri( attachmentPath );
			absolutePath = attachmentUri.AbsolutePath;
		}
		bool result = false;

		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity))
			{
				// The plugin returns whether the Twitter panel could be opened. True is reported
				// as "0" (Success) and false as "2" (Error) through the dispatcher, which parses
				// the string back into the enum and raises onSharingFinished with
				// SharingMode.Twitter.
				result = jo.Call<bool>("openSpecificSharePanel", "twitter", message, absolutePath, contentType);
			}
		}
		if( result )
		{
			dispatcher.SharingTwitterCallback("0");
		} else {
			dispatcher.SharingTwitterCallback("2");
		}
	}

	/// <summary>
	/// The SharingTwitter callback.
	/// </summary>
	/// <param name="result">Result.</param>
	public void SharingTwitterCallback( SharingResult result )
	{
		if( onSharingFinished != null )
		{
			onSharingFinished.Invoke( SharingMode.Twitter, result );
		}
	}

	/// <summary>
	/// Shares a status on Facebook.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="attachmentPath">Attachment path.</param>
	/// <param name="contentType">Content type. Possible values: text/plain, image/*, image/png, image/jpeg.</param>
	public void ShareFacebook( string message, string attachmentPath, string contentType = "text/plain" )
	{
		string absolutePath = null;

		if( attachmentPath != null )
		{
			Uri attachmentUri = new Uri( attachmentPath );
			absolutePath = attachmentUri.AbsolutePath;
		}
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		bool result = false;
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity))
			{
				// Same flow as ShareTwitter with the "facebook" target; true arrives as Success
				// and false as Error under SharingMode.Facebook.
				result = jo.Call<bool>("openSpecificSharePanel", "facebook", message, absolutePath, contentType);
			}
		}
		if( result )
		{
			dispatcher.SharingFacebookCallback("0");
		} else {
			dispatcher.SharingFacebookCallback("2");
		}
	}

	/// <summary>
	/// The Sharing callback.
	/// </summary>
	/// <param name="result">Result.</param>
	public void SharingFacebookCallback( SharingResult result )
	{
		if( onSharingFinished != null )
		{
			onSharingFinished.Invoke( SharingMode.Facebook, result );
		}
	}



	/// <summary>
	/// Shares an instagram post.
	/// </summary>
	/// <description>
	/// Shares the image directly through the Instagram share panel.
	/// </description>
	/// <param name="message">Message.</param>
	/// <param name="attachmentPath">Attachment path.</param>
	public void ShareInstagram( string message, string attachmentPath )
	{
		string absolutePath = null;

		if( attachmentPath != null )
		{
			Uri attachmentUri = new Uri( attachmentPath );
			absolutePath = attachmentUri.AbsolutePath;
		}
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		bool result = false;
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity))
			{
				// Instagram always receives no message text and a fixed "image/png" type, so only
				// the image path carries content.
				result = jo.Call<bool>("openSpecificSharePanel", "instagram", (string) null, absolutePath, "image/png");
			}
		}
		if( result )
		{
			dispatcher.SharingInstagramCallback("0");
		} else {
			dispatcher.SharingInstagramCallback("2");
		}
	}

	/// <summary>
	/// The Sharing callback.
	/// </summary>
	/// <param name="result">Result.</param>
	public void SharingInstagramCallback( SharingResult result )
	{
		if( onSharingFinished != null )
		{
			onSharingFinished.Invoke( SharingMode.Instagram, result );
		}
	}

	/// <summary>
	/// Saves to the gallery as snapshot.
	/// </summary>
	/// <param name="title">Title.</param>
	/// <param name="description">Description.</param>
	/// <param name="albumName">Album name.</param>
	/// <param name="imagePath">Image path.</param>
	public void SaveToGallery( string title, string description, string albumName, string imagePath )
	{
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity))
			{
				// Unlike the share methods, there is no null check here, so imagePath must be an
				// absolute URI. This method reports nothing itself; a Gallery result can only
				// arrive through the dispatcher's SharingGalleryCallback.
				jo.Call("saveToGallery", title, description, albumName, new Uri(imagePath).AbsolutePath);
			}
		}
	}

	/// <summary>
	/// The Sharing callback.
	/// </summary>
	/// <param name="result">Result.</param>
	public void SharingGalleryCallback( SharingResult result )
	{
		if( onSharingFinished != null )
		{
			onSharingFinished.Invoke( SharingMode.Gallery, result );
		}
	}

	/// <summary>
	/// Open the Store directly for the given App ID.
	/// </summary>
	/// <param name="appID">App ID. Identifier of the app.</param>
	public static void OpenRateApp( string appID )
	{
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity)){
				// Static, so it works without the singleton or its dispatcher, and it reports no
				// result.
				jo.Call("openRate", appID);
			}
		}
	}

	public static void OpenGiftApp( string appID )
	{
	}
		

	/// <summary>
	/// Shows the share panel.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="imagePath">Image path.</param>
	/// <param name="type">Content type.</param>
	public static void ShowShareOtherDialog( string message, string imagePath, string type )
	{
		// Static and without a permission check of its own: ShareActivity reaches it only after
		// storage permission is confirmed, but direct callers skip that step.
		string absolutePath = null;

		if( imagePath != null )
		{
			Uri attachmentUri = new Uri( imagePath );
			absolutePath = attachmentUri.AbsolutePath;
		}
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			using (AndroidJavaObject jo = sharePlugin.CallStatic<AndroidJavaObject>("getInstance", activity)){
				// type is passed on unchanged as the content type, for example "text/plain" for
				// text or "image/png" together with an image path.
				jo.Call("openSharePanel", message, absolutePath, type);
			}
		}

	}






	/// <summary>
	/// Screenshot cameras.
	/// </summary>
	public static List<Camera> screenshotCameras;

	/// <summary>
	/// The screenshot ready.
	/// </summary>
	public static bool screenshotReady = false;

	/// <summary>
	/// Do a screenshot with given cameras.
	/// </summary>
	/// <param name="beforeCameraRendering">The before camera rendering delegate.</param>
	/// <param name="afterCameraRendering">The after camera rendering delegate.</param>
	/// <param name="filename">The filename.</param>
	/// <param name="screenshotWidth">The width of screenshot</param>
	/// <param name="screenshotHeight">The height of screenshot</param>
	public static IEnumerator CaptureScreenshot ( System.Action<Camera> beforeCameraRendering = null, System.Action<Camera> afterCameraRendering = null, string filename = null, int screenshotWidth = 0, int screenshotHeight = 0 )
	{
		// Cleared first so that actionWithScreenshot treats the file as pending until this capture
		// finishes.
		screenshotReady = false;

		// Waiting for the end of the frame lets the current frame finish rendering before any
		// render target is read.
		yield return new WaitForEndOfFrame();

		// The default is screenshot.png in the persistent folder, where Unity's built-in capture
		// writes and the same default that actionWithScreenshot checks for.
		if( string.IsNullOrEmpty( filename ) )
		{
			filename = Path.Combine( Application.persistentDataPath, "screenshot.png" );
		}

		Debug.Log( "CaptureScreenshot: " + filename );

		if( screenshotCameras == null || screenshotCameras.Count == 0 )
		{
			// With no cameras assigned, Unity's built-in capture is used, and screenshotReady
			// stays false on this path. It writes under the persistent folder, so the name is
			// given relative to that folder.
			Application.CaptureScreenshot( Path.GetRelativePath( Application.persistentDataPath, filename ) );
		} else {

			// A zero size falls back to the screen size: 0 x 0 on a 1080 x 1920 screen gives a
			// 1080 x 1920 capture, while 512 x 512 renders every camera into a 512 x 512 target.
			int width = ( screenshotWidth != 0 ) ? screenshotWidth : Screen.width;
			int height = ( screenshotHeight != 0 ) ? screenshotHeight : Screen.height;

			// RGB24 has no alpha channel, so the encoded PNG is opaque.
			Texture2D screenshotTexture = new Texture2D( width, height, TextureFormat.RGB24, false );

			// 24 is the depth buffer bit count, which lets the cameras depth-test while they
			// render into the shared target.
			RenderTexture renderTexture = RenderTexture.GetTemporary( width, height, 24 );

			// Previous targets are stored in list order so that the restore loop can give each
			// camera back its own texture by index; the list must not change between the two
			// loops.
			List<RenderTexture> oldRenderTextures = new List<RenderTexture>();

			foreach( var camera in screenshotCameras )
			{
				oldRenderTextures.Add( camera.targetTexture );
				camera.targetTexture = renderTexture;
			}

			// ReadPixels reads from the active render texture, so this must be set before the read
			// below.
			RenderTexture.active = renderTexture;

			foreach( var camera in screenshotCameras )
			{
				if( beforeCameraRendering != null )
				{
					beforeCameraRendering( camera );
				}
				// Cameras render one after another into the same texture, in list order, so later
				// cameras draw over earlier ones according to their clear flags. The before and
				// after hooks let callers change a camera for this render only.
				camera.Render();

				if( afterCameraRendering != null )
				{
					afterCameraRendering( camera );
				}
			}

			// Copies the full width-by-height rectangle, starting at the bottom-left of the active
			// target, into the texture; Apply uploads it before encoding.
			screenshotTexture.ReadPixels( new Rect( 0, 0, width, height ), 0, 0 );
			screenshotTexture.Apply();

			byte[] data = screenshotTexture.EncodeToPNG();



			// A failed write is logged rather than rethrown, and any partly written file is
			// deleted so that no truncated PNG is left at the path.
			try
			{
				using( FileStream stream = new FileStream( filename, FileMode.Create, FileAccess.Write ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						writer.Write( data );
						writer.Flush();
					}
				}
			}catch( Exception e)
			{
				Debug.LogException( e );

				// In case file is opened. :)
				if( File.Exists( filename ) )
				{
					File.Delete( filename );
				}
			}

			// Restoring the camera targets and releasing the temporary texture come after the try
			// block, so they run whether or not the write succeeded.
			int i = 0;
			foreach( var camera in screenshotCameras )
			{
				camera.targetTexture = oldRenderTextures[i++];
			}

			RenderTexture.ReleaseTemporary( renderTexture );
			UnityEngine.Object.Destroy( screenshotTexture );

			// Set after cleanup whether or not the write succeeded; actionWithScreenshot still
			// checks that the file exists before acting.
			screenshotReady = true;

		}

		// Inform Java sharing plugin, that a new screenshot has been updated.
		AndroidJavaClass unity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		using (AndroidJavaClass sharePlugin = new AndroidJavaClass( "com.renranix.common.SharePlugin" ))
		{
			// Runs on both branches and always passes the plain path of filename to the plugin's
			// static updateThumbnail.
			sharePlugin.CallStatic( "updateThumbnail", activity, new Uri(filename).AbsolutePath );
		}
	}

	/// <summary>
	/// Runs action once the screenshot file exists and storage permission is held; if the file is
	/// missing, it only logs and action never runs.
	/// </summary>
	public static IEnumerator actionWithScreenshot ( System.Action action, string screenshotPath )
	{

		// Yields a single frame when the capture is not ready, then continues without checking the
		// flag again.
		if( !screenshotReady )
		{
			yield return null;
		}

		if( string.IsNullOrEmpty( screenshotPath ) )
		{
			screenshotPath = Path.Combine( Application.persistentDataPath, "screenshot.png" );
		}

		if( !AndroidPermissions.Instance.hasPermissions(AndroidPermissions.STORAGE) )
		{
			// Declared null first so the anonymous method can name itself and unsubscribe, because
			// C# does not allow a local to be used inside its own initializer.
			AndroidPermissions.PermissionResult onPermissionResultDelegate = null;
			onPermissionResultDelegate = delegate(AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode) {

				if( permissionCode != AndroidPermissions.RequestCode.STORAGE )
				{
					return;
				}

				if( resultCode == AndroidPermissions.Result.Granted )
				{
					if( File.Exists( screenshotPath ) )
					{
						action( );
					} else {
						Debug.Log( "FAIL!" );
					}
				}

				// Unsubscribes after handling, on both grant and denial, so the handler serves one
				// storage result only; on denial, action is skipped.
				AndroidPermissions.Instance.onPermissionResult -= onPermissionResultDelegate;
			};

			AndroidPermissions.Instance.onPermissionResult+=onPermissionResultDelegate;
			AndroidPermissions.Instance.requestPermissions( AndroidPermissions.STORAGE, AndroidPermissions.RequestCode.STORAGE );

		} else {

			if( File.Exists( screenshotPath ) )
			{
				action( );
			} else {
				Debug.Log( "FAIL!" );
			}
		}
	}
}

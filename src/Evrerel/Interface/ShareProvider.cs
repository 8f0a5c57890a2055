using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;

namespace Evrerel.Interface
{
/// <summary>
/// Part of the Interface Dependency Injection mechanism.
/// This class have static methods that are stubs to methods defined in other assemblies.
/// Actual implementation should be provided by setting one of the ShareProvider members.
/// For example, to implement a screenshot sharing mechanism, we should implement 
/// a function with signature "System.Collections.Generic.List<Camera> (void)"
/// and assign it to <code>ShareProvider.GetScreenshotCamerasImpl</code>
/// delegate.
/// </summary>
public static class ShareProvider
{
    /// <summary>
    /// Get a list of recently used cameras used for rendering
    /// </summary>
	public delegate List<Camera> GetScreenshotCamerasDelegate();
    /// <summary>
    /// Get a uri that points to a location of an application/pack/etc on the store.
    /// Used when sharing a screenshot to direct the viewer towards the store.
    /// </summary>
	public delegate string GetSharingMessageLinkDelegate();

    /// <summary>
    /// Assign this delegate a method that returns the desired uri.
    /// </summary>
	public static GetSharingMessageLinkDelegate GetSharingMessageLinkImpl { get; set; }
    /// <summary>
    /// Assign this delegate a method that returns the desired cameras.
    /// </summary>
	public static GetScreenshotCamerasDelegate GetScreenshotCamerasImpl { get; set; }
	
    /// <summary>
    /// Call this method where you need actual recently used cameras.
    /// </summary>
    /// <returns>Recently used cameras or null if the implementation is undefined</returns>
	public static List<Camera> GetScreenshotCameras() 
	{
		// Returns null when no implementation has been assigned, so callers must check for null.
		if (GetScreenshotCamerasImpl != null) {
			return GetScreenshotCamerasImpl.Invoke();
		}

		return null;
	}
	
    /// <summary>
    /// Call this method where you need valid url to the app
    /// </summary>
    /// <returns>Valid URL to the app in the store or empty string if the method is undefined</returns>
	public static string GetSharingMessageLink() 
	{
		// With no implementation assigned, callers get an empty string instead of null.
		if (GetSharingMessageLinkImpl != null) {
			return GetSharingMessageLinkImpl.Invoke();
		}

		return string.Empty;
	}
}
}

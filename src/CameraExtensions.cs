/*
 * Converts between Unity screen pixels, whose origin is the bottom-left, and points centered on
 * the camera's pixel size, and chains that with world and viewport conversions. Z is left
 * unchanged. For an 800x600 camera, screen (400,300) becomes (0,0) and (0,0) becomes (-400,-300).
 */
using UnityEngine;

public static class CameraExtensions
{
	public static Vector2 ScreenToScreenCenteredPoint(this Camera camera, Vector2 position) 
	{
		Vector2 result = position;
		result.x -= camera.pixelWidth * 0.5f;
		result.y -= camera.pixelHeight * 0.5f;
		return result;
	}
	
	public static Vector2 ScreenCenteredToScreenPoint(this Camera camera, Vector2 position) 
	{
		Vector2 result = position;
		result.x += camera.pixelWidth * 0.5f;
		result.y += camera.pixelHeight * 0.5f;
		return result;
	}
	
	public static  Vector3 ScreenToScreenCenteredPoint(this Camera camera, Vector3 position) 
	{
		Vector3 result = position;
		result.x -= camera.pixelWidth * 0.5f;
		result.y -= camera.pixelHeight * 0.5f;
		return result;
	}
	
	public static Vector3 ScreenCenteredToScreenPoint(this Camera camera, Vector3 position) 
	{
		Vector3 result = position;
		result.x += camera.pixelWidth * 0.5f;
		result.y += camera.pixelHeight * 0.5f;
		return result;
	}

	/// <summary>
	/// Maps -1..1 to pixels: x = -1 gives 0, x = 0 gives half the width, x = 1 gives the full
	/// width; z is kept.
	/// </summary>
	public static Vector3 ScreenCenteredViewPortToScreenPoint(this Camera camera, Vector3 p)
	{
		p.x = (p.x + 1f) * 0.5f * camera.pixelWidth;
		p.y = (p.y + 1f) * 0.5f * camera.pixelHeight;
		return p;
	}

	public static Vector3 WorldToScreenCenteredPoint(this Camera camera, Vector3 position) 
	{
		return camera.ScreenToScreenCenteredPoint(camera.WorldToScreenPoint(position));
	}
	
	public static Vector3 ScreenCenteredToWorldPoint(this Camera camera, Vector3 position) 
	{
		return camera.ScreenToWorldPoint(camera.ScreenCenteredToScreenPoint(position));
	}
	
	public static Vector3 ViewportToScreenCenteredPoint(this Camera camera, Vector3 position) 
	{
		return camera.ScreenToScreenCenteredPoint(camera.ViewportToScreenPoint(position));
	}
	
	public static Vector3 ScreenCenteredToViewportPoint(this Camera camera, Vector3 position) 
	{
		return camera.ScreenToViewportPoint(camera.ScreenCenteredToScreenPoint(position));
	}
}

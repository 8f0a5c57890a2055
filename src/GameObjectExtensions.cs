/*
 * GetObjectScreenRect projects the eight corners of a renderer's world bounds through a camera,
 * takes their bounding rectangle, pads it by border and clamps it to the camera's pixel area.
 * SetLayerRecursively assigns one layer to an object and all its descendants, depth first.
 */
using UnityEngine;

public static class GameObjectExtensions
{
  public static Rect GetObjectScreenRect ( this GameObject go , Camera cam , float border )
  {
    Renderer renderer = go.GetComponent<Renderer> ();
    Bounds bounds = renderer.bounds;
    Vector3 cen = renderer.bounds.center;
    float ext_x = bounds.extents.x;
    float ext_y = bounds.extents.y;
    float ext_z = bounds.extents.z;

    Vector2[] extent = {
      cam.WorldToScreenPoint ( cen + new Vector3 ( -ext_x , ext_y , ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( ext_x , ext_y , ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( ext_x , -ext_y , ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( -ext_x, -ext_y , ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( -ext_x , ext_y , -ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( ext_x , ext_y , -ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( ext_x , -ext_y , -ext_z ) ), 
      cam.WorldToScreenPoint ( cen + new Vector3 ( -ext_x, -ext_y , -ext_z ) )
		};

    // The minimums start at the pixel size and the maximums at 0, so the rectangle never grows
    // past the viewport edges.
    float minx = cam.pixelWidth;
    float maxx = 0.0f;
    float maxy = 0.0f;
    float miny = cam.pixelHeight;

    // Converting each point to Vector2 drops the depth value from WorldToScreenPoint.
    foreach ( Vector2 point in extent )
    {
      minx = Mathf.Min ( minx , point.x );
      maxx = Mathf.Max ( maxx , point.x );
      maxy = Mathf.Max ( maxy , point.y );
      miny = Mathf.Min ( miny , point.y );
    }

    minx = Mathf.Clamp ( minx - border , 0 , cam.pixelWidth );
		maxy = Mathf.Clamp (maxy + border ,0,cam.pixelHeight);
		maxx = Mathf.Clamp (maxx+border ,0,cam.pixelWidth);
		miny = Mathf.Clamp(miny - border, 0,cam.pixelHeight);
		// E.g. corners spanning x 100 to 300 with border 10 give x 90 and width 220, before
		// clamping.
		return new Rect(minx, miny, maxx- minx, maxy - miny);
  }
  
  public static void SetLayerRecursively(this GameObject gameObject, int layer)
  {
    gameObject.layer = layer;
    foreach (Transform child in gameObject.transform) 
    {
      SetLayerRecursively( child.gameObject, layer);
    }
  }
}

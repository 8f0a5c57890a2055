/*
 * Before each render, hands the current camera's normalized viewport rect to this object's
 * material as _ViewPort, caching the Renderer.
 */
using UnityEngine;

public class BluredInterfaceDynamicObject : MonoBehaviour
{
    private Renderer mainRenderer;
    	
	protected virtual void OnWillRenderObject()
	{
        if(null == mainRenderer)
            mainRenderer = GetComponent<Renderer>();
        if(null == mainRenderer || null == mainRenderer.material) return;

		var currRect = Camera.current.rect;
		Vector4 viewVector = new Vector4(currRect.x, currRect.y, currRect.width, currRect.height);
        mainRenderer.material.SetVector("_ViewPort", viewVector);
	}

}

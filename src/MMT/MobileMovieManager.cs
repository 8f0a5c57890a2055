/*
 * Holds a static instance and, while enabled, issues plugin event 7 to the native side after every
 * rendered frame.
 */
using UnityEngine;
using System.Collections;

namespace MMT
{
public class MobileMovieManager : MonoBehaviour
{
	public static MobileMovieManager Instance;
	
	
	void Awake()
	{
		Instance = this;
	}
	
	
	void OnDestroy()
	{
		Instance = null;
	}
	
	
	void OnEnable()
	{
		// Started by name so that the string overload of StopCoroutine in OnDisable can stop it.
		StartCoroutine( "DecodeCoroutine" );
	}
	
	
	void OnDisable()
	{
		StopCoroutine( "DecodeCoroutine" );
	}
	
	
	IEnumerator DecodeCoroutine()
	{
		while( true )
		{
			yield return new WaitForEndOfFrame();
			
			
			GL.IssuePluginEvent(7);
		}
	}
}
}

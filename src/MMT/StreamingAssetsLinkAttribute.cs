/*
 * Inspector attribute that records a type and a label for a field; both are set once in the
 * constructor and are read-only afterwards.
 */
using System;
using UnityEngine;


namespace MMT
{
public class StreamingAssetsLinkAttribute : PropertyAttribute 
{
	/// <summary>
	/// Links [StreamingAssets] folder instead of [Assets] folder. (Android Only)
	/// </summary>
	public StreamingAssetsLinkAttribute( Type a_type, string a_label )
	{
		LinkType = a_type;
		Label = a_label;
	}


	/// <summary>
	/// Gets the type of the link.
	/// </summary>
	/// <value>The type of the link.</value>
	public Type LinkType
	{
		get;
		private set;
	}
	
	
	/// <summary>
	/// Gets the label.
	/// </summary>
	/// <value>The label.</value>
	public string Label
	{
		get;
		private set;
	}
}
}

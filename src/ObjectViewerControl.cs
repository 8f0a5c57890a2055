/*
 * The touchable area of the viewed object on the main screen: a press on it raises OnTouch.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

public class ObjectViewerControl : Control
{
	public Action OnTouch;

	public override void Awake()
	{
		base.Awake();
		// Registered with MouseManager in OnEnable, so it receives the presses that hit it.
		mouseControl = true;
	}

	public override void OnBegin(Vector2 pos)
	{
		OnTouch.Raise();
	}
}

/*
 * Invokes an Action or Action<T> only when it has subscribers, so callers need no null check.
 */
using UnityEngine;
using System;

public static class Extensions
{
  public static void Raise (this Action @event)
  {
    if (@event != null)
    {
      @event();
    }
  }
  
  public static void Raise<T>(this Action<T> @event, T param)
  {
    if (@event != null)
    {
      @event(param);
    }
  }
}

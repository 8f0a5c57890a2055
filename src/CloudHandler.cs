/*
 * Forwards a message string to OnUpdatedValue whenever a listener is attached.
 */
using UnityEngine;
using System;

public class CloudHandler : MonoBehaviour {

  public Action<string> OnUpdatedValue;

  public void UpdateValueForKey(string msg)
  {
    if (OnUpdatedValue != null)
    {
      OnUpdatedValue ( msg );
    }
  }
}

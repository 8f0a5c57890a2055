/*
 * Singleton store for int, double and string values kept in PlayerPrefs, created eagerly by the
 * static initializer. The local and cloud reader pairs both read PlayerPrefs, except
 * ReadCloudKeyIntegerValue, which returns the default without reading anything. Doubles are stored
 * as round-trip "R" strings, so a value written and read back compares equal. Reads that throw are
 * logged and fall back to the default.
 */
using UnityEngine;
using System;
using Evrerel;

public class CloudManager
{
  public Action<string> OnValueChanged;

	private static readonly CloudManager instance = new CloudManager();
 
	public static CloudManager Instance
	{
		get
		{
			return instance;
		}
	}
 
	public CloudManager()
	{
		NativeLog.Log ("CloudManager configured");
		Finish ();
	}
 
	public static void Finish()
	{
	}
 
	public static void CleanPrefs()
	{
	}
 
 

  /// <summary>
  /// Logs the key, then notifies OnValueChanged subscribers if there are any.
  /// </summary>
  private void UpdateValueForKey(string key)
  {
    NativeLog.Log ("CloudManager.UpdateValueForKey(string) " + key);
    if (OnValueChanged != null)
    {
			OnValueChanged(key);
    }
  }

  public double ReadLocalKeyDoubleValue (string keyString, double defaultValue)
  {
    double value;
    try
    {
      // A missing key yields the default in "R" form, which parses back unchanged; a stored
      // non-numeric string throws a FormatException, which is logged, and the default is returned.
      value = Convert.ToDouble(PlayerPrefs.GetString (keyString, defaultValue.ToString("R")));
    }
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			value = defaultValue;
		}

    return value;
  }
  
  public double ReadCloudKeyDoubleValue (string keyString, double defaultValue)
  {
    double value;
    try
    {
      value = Convert.ToDouble(PlayerPrefs.GetString (keyString, defaultValue.ToString("R")));
    }
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			value = defaultValue;
		}
    return value;
  }
	  
  public void WriteDoubleValue (string keyString, double doubleValue)
  {
    PlayerPrefs.SetString (keyString, doubleValue.ToString("R"));
  }


	public int ReadLocalKeyIntegerValue (string keyString, int defaultValue)
  {
    return PlayerPrefs.GetInt (keyString, defaultValue);
  }
  public int ReadCloudKeyIntegerValue (string keyString, int defaultValue)
  {
    return defaultValue;
  }
	public void WriteIntegerValue (string keyString, int intValue)
  {
    PlayerPrefs.SetInt (keyString, intValue);
  }
  

	public string ReadLocalKeyStringValue (string keyString, string defaultValue)
  {
    string value;
    try
    {
      value = PlayerPrefs.GetString (keyString, defaultValue);
    }
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			value = defaultValue;
		}
    return value;
  }
  public string ReadCloudKeyStringValue (string keyString, string defaultValue)
  {
    string value;
    try
    {
      // A null default makes ToString throw; the catch then returns that null default.
      value = PlayerPrefs.GetString (keyString, defaultValue.ToString());
    }
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			value = defaultValue;
		}
    return value;
  }
	
  public void WriteStringValue (string keyString, string stringValue)
  {
    PlayerPrefs.SetString (keyString, stringValue);
  }
}

/*
 * Wraps a Java licence-check singleton obtained in Awake, forwarding each public call to it by
 * method name. An invalid licence result is logged and quits the application, while a valid result
 * and Update do nothing.
 */
using UnityEngine;

public class Zirconia : MonoBehaviour {
	/// <summary>
	/// Null until Awake runs; every forwarding method calls through it.
	/// </summary>
	private AndroidJavaObject _Zirconia;
	private ILicenseCheckListener _listener;
	
	public interface ILicenseCheckListener
	{
		void LicenseCheckedAsInvalid();
		void LicenseCheckedAsValid();
	}
	
	void Awake() 
	{
		// The class wrapper is disposed once the instance is fetched, while the returned object is
		// kept.
		using (AndroidJavaClass ajc = new AndroidJavaClass ("com.samsung.srpol.zirconiaunity.ZirconiaActivity"))
		{
			_Zirconia = ajc.CallStatic<AndroidJavaObject>("getInstance");
		}
	}
	
	public void CheckLicense(bool checkLocalOnly, bool dontUseThread) 
	{	
		// Both flags are passed unchanged to the Java method.
		_Zirconia.Call ("checkLicense", checkLocalOnly, dontUseThread);
	}
	
	public void SetBogusIMEI(string bogusIMEI)
	{
		_Zirconia.Call ("setBogusIMEI", bogusIMEI);
	}

	public void SetThreadPriority(int priority)
	{
		_Zirconia.Call ("setThreadPriority", priority);
	}

	public int GetError()
	{
		return _Zirconia.Call<int> ("getError");
	}
	
	public bool IsWorking()
	{
		return _Zirconia.Call<bool> ("isWorking");
	}

	public bool DeleteLicense()
	{
		return _Zirconia.Call<bool> ("deleteLicense");
	}

	public void setLicenseCheckListener(ILicenseCheckListener listener)
	{
		_listener = listener;	
	}
	
	
	/// <summary>
	/// invalid license account process.
	/// </summary>
	/// <param name='extras'>
	/// Extra data.
	/// </param>
	private void LicenseCheckedAsInvalid(string extras)
	{
		Debug.Log ("Zirconia license invalid");
		
		Application.Quit();
	}

	/// <summary>
	/// valid license account process. 
	/// </summary>
	/// <param name='extras'>
	/// Extra data.
	/// </param>
	private void LicenseCheckedAsValid(string extras)
	{
	}
	
	void Update() 
	{
	}
}

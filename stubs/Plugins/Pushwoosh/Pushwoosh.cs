// Stand-in for the push plug-in's base component: its handler types and the app's push codes.
using UnityEngine;

public class Pushwoosh : MonoBehaviour
{
	public delegate void NotificationHandler(string payload);
	public delegate void RegistrationSuccessHandler(string token);
	public delegate void RegistrationErrorHandler(string error);

	public static string ApplicationCode;
	public static string GcmProjectNumber;
}

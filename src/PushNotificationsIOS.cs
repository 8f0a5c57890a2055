/*
 * Gives iOS a Pushwoosh component with no behaviour beyond its base class.
 */
using UnityEngine;
using Evrerel.ThirdParty;

public class PushNotificationsIOS : Pushwoosh
{}

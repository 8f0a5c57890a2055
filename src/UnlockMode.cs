/*
 * Ways an item can be unlocked; Buy is value zero.
 */
using UnityEngine;

public enum UnlockMode {
	Buy,					//default, requires payment
	Twitter,
	Facebook,
	Subscribe				//subscribe to our channel
}

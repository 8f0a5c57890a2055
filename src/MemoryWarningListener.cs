/*
 * Unloads unused assets and forces a garbage collection whenever WarningCallback runs.
 */
using UnityEngine;

public class MemoryWarningListener : MonoBehaviour {
	
	public void WarningCallback(string msg ) {
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
    }
}

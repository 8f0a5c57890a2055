// Stand-in for the movie plug-in's player: keeps its settings and, with no video decoder here, plays nothing.
using UnityEngine;

namespace MMT
{
	public class MobileMovieTexture : MonoBehaviour
	{
		// Relative to StreamingAssets.
		public string Path;
		public bool PlayAutomatically;
		public bool SeekKeyFrame;
		public bool ScanDuration;
		// -1 loops forever.
		public int LoopCount;
		public Material[] MovieMaterial;

		void Start()
		{
			if (PlayAutomatically)
			{
				Debug.Log("MobileMovieTexture: no video decoder, " + Path + " is not played");
			}
		}

		public void Stop()
		{
			Debug.Log("MobileMovieTexture: stop " + Path);
		}
	}
}

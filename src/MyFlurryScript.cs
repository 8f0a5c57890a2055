/*
 * Sets the Flurry API key in the constructor of this FlurryScript subclass.
 */
using UnityEngine;
 
public class MyFlurryScript : FlurryScript {

	public MyFlurryScript() {
		ApiKey = "YOUR_FLURRY_API_KEY";
	}
}

/*
 * Builds the application identifier by appending "-google" to the serialized _appId; subclasses
 * may override it.
 */
using UnityEngine;

namespace Evrerel.Interface {
	/// <summary>
	/// Allow to flexible setup app identifier by platform and targeting 
	/// </summary>
	public class AppIdentifier : MonoBehaviour {
		[SerializeField] string _appId;


		public virtual string ApplicationIdentifier {
			get {
				return _appId + "-google";
			}
		}        
	}
}

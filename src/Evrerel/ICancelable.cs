using UnityEngine;

namespace Evrerel {
    /// <summary>
	///   Represents an object that can be cancelled.
	///   <para>
	///     This interface implements the "cooperative-cancelation" pattern.
	///     Keep in mind that cancelation is a *request*, and the cancelation request
	///     may be ignored by the object being canceled (the "cancelee").
	///   </para>
	///   <para>
	///     After the invocation returns, check 'IsCanceled' to see if cancelation occured. 
	///   </para>
	/// </summary>
    public interface ICancelable {

        /// <summary>
        /// Whether the object has been canceled
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// Request cancelation of the object's work
        /// </summary>
        void Cancel();

    }
}

/*
 * SplineKey pairs a sample index with a refinement level, so the same index at different step
 * sizes caches separately. Typed Equals spares boxing in Dictionary lookups.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
  /// <summary>
	/// 補間点のキー
	/// </summary>
	public struct SplineKey : System.IEquatable<SplineKey> {
    public readonly long IJd;
    public readonly int StepLevel;

    public SplineKey(long iJd, int stepLevel) {
      this.IJd = iJd;
      this.StepLevel = stepLevel;
    }

    public override bool Equals(object obj) {
      return obj is SplineKey && Equals((SplineKey)obj);
    }

    public override int GetHashCode() {
      // For index 0 at level 1, the hash is (17 × 23 + 0) × 23 + 1 = 8994; overflow wraps silently
      // inside unchecked.
      unchecked {         // Overflow is fine, just wrap
        int hash = 17;
        hash = hash * 23 + IJd.GetHashCode();
        hash = hash * 23 + StepLevel.GetHashCode();
        return hash;
      }
    }

    public bool Equals(SplineKey other) {
      return this.IJd == other.IJd && this.StepLevel == other.StepLevel;
    }
  }
}

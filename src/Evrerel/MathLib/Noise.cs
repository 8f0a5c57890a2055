/*
 * Noise3 builds a shuffled lookup table and a set of unit gradient vectors once, in its
 * constructor. Value then hashes the lattice cell around a point through that table to choose a
 * gradient at each of the cell's eight corners. It dots each gradient with the offset from its
 * corner to the point and blends the eight results along x, then y, then z, using a smoothed
 * fraction. NormalRandom turns pairs of uniform samples from System.Random into normally
 * distributed values. It returns the cosine half of each pair first and keeps the sine half for
 * the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.MathLib
{
  /// <summary>
  /// This is an implementation of 3D gradient noise in the style of Ken Perlin's original noise
  /// 
  /// To use you can do:
  ///   Noise3 noise = new Noise3();
  ///   Debug.Log(noise.Value(position));
  /// 
  /// Or alternatively to reduce allocation:
  ///   Noise3 noise = null;
  ///   
  ///   // You really only need to do this once
  ///   noise = new Noise3();
  ///   
  ///   for(int x = 0; x < 10; x++) {
  ///     for(int z = 0; z < 10; z++) {
  ///       position.x = x;
  ///       position.z = z;
  ///       Debug.Log(noise.Value(position));
  ///     }
  ///   }
  /// </summary>
  public sealed class Noise3 {
    #region Fields
    /// <summary>
    /// B is the lattice table size (256); BM (255) wraps any lattice coordinate into 0..255.
    /// </summary>
    private const int B = 0x100;
    private const int BM = 0xff;

    /// <summary>
    /// Adding N (4096) before truncating makes inputs above -4096 positive, so the int cast acts as
    /// a floor; for example -0.25 becomes 4095.75, giving index 4095 &amp; 255 = 255 and fraction
    /// 0.75.
    /// </summary>
    private const int N = 0x1000;
    private bool noiseInitialized;
    private List<Vector3> g;
    private List<int> p;
    #endregion

    #region Constructors
    public Noise3 () {
      if (!noiseInitialized) {
        InitNoise ();
      }
    }
    #endregion

    #region Methods
    #region Initialization
    private void InitNoise () {
      g = new List<Vector3> (514);
      p = new List<int> (514);

      // Each lattice index gets one random unit gradient, and p starts as the identity 0..255
      // before the shuffle.
      for (int dimension = 0; dimension < B; dimension++) {
        g.Add (new Vector3 (MathEx.SRandomValue, MathEx.SRandomValue, MathEx.SRandomValue).normalized);

        p.Add (dimension);
      }

      p.Shuffle ();

      // Appending copies of the first 258 entries makes both lists 514 long. Nested lookups such
      // as p[i + y] and g[b + z] add two values of at most 255, reaching index 510, so they stay
      // in range without a second mask.
      for (int i = 0; i < B + 2; i++) {
        p.Add (p [i]);
        g.Add (g [i]);
      }

      noiseInitialized = true;
    }
    #endregion

    #region Value
    public float Value (Vector3 vec) {
      Vector3 b0;
      Vector3 b1;
      Vector3 r0;
      Vector3 r1;

      Setup (vec, out b0, out b1, out r0, out r1);

      // i and j hash the lower and upper x corners; adding a y index and hashing again gives one
      // value per (x, y) corner pair.
      int i = p [(int)b0.x];
      int j = p [(int)b1.x];

      int b00 = p [i + (int)b0.y];
      int b10 = p [j + (int)b0.y];
      int b01 = p [i + (int)b1.y];
      int b11 = p [j + (int)b1.y];

      // The blend weights come from the fractional position inside the cell, not from the raw
      // fraction.
      float tx = sCurve (r0.x);
      float ty = sCurve (r0.y);
      float tz = sCurve (r0.z);

      float u, v;
      // Each dot product uses the vector from its corner to the point: r0 components for lower
      // corners and r1 components for upper ones. a and b blend along x at the two y edges, and c
      // blends them along y, all on the z-lower face.
      u = Vector3.Dot (g [b00 + (int)b0.z], r0);
      v = Vector3.Dot (g [b10 + (int)b0.z], new Vector3 (r1.x, r0.y, r0.z));

      float a = Mathf.Lerp (u, v, tx);

      u = Vector3.Dot (g [b01 + (int)b0.z], new Vector3 (r0.x, r1.y, r0.z));
      v = Vector3.Dot (g [b11 + (int)b0.z], new Vector3 (r1.x, r1.y, r0.z));

      float b = Mathf.Lerp (u, v, tx);

      float c = Mathf.Lerp (a, b, ty);

      // The same four-corner blend is repeated on the z-upper face to give d, and the result is
      // the blend of c and d along z.
      u = Vector3.Dot (g [b00 + (int)b1.z], new Vector3 (r0.x, r0.y, r1.z));
      v = Vector3.Dot (g [b10 + (int)b1.z], new Vector3 (r1.x, r0.y, r1.z));

      a = Mathf.Lerp (u, v, tx);

      u = Vector3.Dot (g [b01 + (int)b1.z], new Vector3 (r0.x, r1.y, r1.z));
      v = Vector3.Dot (g [b11 + (int)b1.z], r1);

      b = Mathf.Lerp (u, v, tx);

      float d = Mathf.Lerp (a, b, ty);

      return Mathf.Lerp (c, d, tz);
    }

    /// <summary>
    /// Computes 3t² - 2t³, which has zero slope at 0 and 1; t = 0.25 gives 0.15625 and t = 0.5
    /// gives 0.5.
    /// </summary>
    private float sCurve (float t) {
      return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// For each axis this yields the lower and upper lattice indices, both wrapped to 0..255, and
    /// the offsets from them. For x = 2.25: t = 4098.25, b0 = 2, b1 = 3, r0 = 0.25, r1 = -0.75.
    /// </summary>
    private void Setup (Vector3 v, out Vector3 b0, out Vector3 b1, out Vector3 r0, out Vector3 r1) {
      b0 = Vector3.zero;
      b1 = Vector3.zero;
      r0 = Vector3.zero;
      r1 = Vector3.zero;

      for (int i = 0; i != 3; i++) {
        float t = v [i] + N;
        int bi = ((int)t & BM);
        b0 [i] = bi;
        b1 [i] = (bi + 1) & BM;
        r0 [i] = t - (int)t;
        r1 [i] = r0 [i] - 1;
      }
    }
    #endregion
    #endregion
  }

  public sealed class NormalRandom {
    #region Fields

    private bool hasSpare = false;
    private double rand1, rand2;
    private System.Random random;

    #endregion Fields

    #region Constructors

    public NormalRandom () {
      random = new System.Random ();
    }

    public NormalRandom (int seed) {
      random = new System.Random (seed);
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Box–Muller: one pair of uniforms u1, u2 gives sqrt(-2 ln u1 · variance) times cos and sin of
    /// 2π u2. The result has mean zero and standard deviation sqrt(variance), and the stored pair
    /// is used up on every second call.
    /// </summary>
    public double Next (double variance) {
      if (hasSpare) {
        hasSpare = false;
        return System.Math.Sqrt (variance * rand1) * System.Math.Sin (rand2);
      } else {
        hasSpare = true;

        rand1 = random.NextDouble ();
        // NextDouble can return 0, and Log(0) is negative infinity, so the floor keeps the radius
        // finite.
        if (rand1 < 1e-100) {
          rand1 = 1e-100;
        }
        rand1 = -2 * System.Math.Log (rand1);
        rand2 = (random.NextDouble () * System.Math.PI) * 2;

        return System.Math.Sqrt (variance * rand1) * System.Math.Cos (rand2);
      }
    }

    #endregion Public Methods
  }
}

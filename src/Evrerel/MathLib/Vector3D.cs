// Three-component vector of doubles, the double-precision counterpart of UnityEngine.Vector3.
using System;

namespace Evrerel.MathLib {
  public struct Vector3D {
    public double x;
    public double y;
    public double z;

    public Vector3D (double x, double y, double z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3D zero { get { return new Vector3D (0.0, 0.0, 0.0); } }
    public static Vector3D one { get { return new Vector3D (1.0, 1.0, 1.0); } }
    public static Vector3D forward { get { return new Vector3D (0.0, 0.0, 1.0); } }
    public static Vector3D back { get { return new Vector3D (0.0, 0.0, -1.0); } }
    public static Vector3D up { get { return new Vector3D (0.0, 1.0, 0.0); } }

    public double magnitude { get { return Math.Sqrt (x * x + y * y + z * z); } }

    /// <summary>
    /// A vector too short to normalise gives zero, as UnityEngine.Vector3 does.
    /// </summary>
    public Vector3D normalized {
      get {
        double len = magnitude;
        return len > 1e-15 ? this / len : zero;
      }
    }

    public static Vector3D Cross (Vector3D a, Vector3D b) {
      return new Vector3D (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static double Dot (Vector3D a, Vector3D b) {
      return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public static Vector3D Scale (Vector3D a, Vector3D b) {
      return new Vector3D (a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public override string ToString () {
      return String.Format ("({0:F4}, {1:F4}, {2:F4})", x, y, z);
    }

    public static Vector3D operator + (Vector3D a, Vector3D b) {
      return new Vector3D (a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Vector3D operator - (Vector3D a, Vector3D b) {
      return new Vector3D (a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static Vector3D operator - (Vector3D a) {
      return new Vector3D (-a.x, -a.y, -a.z);
    }

    public static Vector3D operator * (Vector3D a, double d) {
      return new Vector3D (a.x * d, a.y * d, a.z * d);
    }

    public static Vector3D operator * (double d, Vector3D a) {
      return a * d;
    }

    public static Vector3D operator / (Vector3D a, double d) {
      return new Vector3D (a.x / d, a.y / d, a.z / d);
    }

    /// <summary>
    /// Exact comparison of the components.
    /// </summary>
    public static bool operator == (Vector3D a, Vector3D b) {
      return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator != (Vector3D a, Vector3D b) {
      return !(a == b);
    }

    /// <summary>
    /// Rotates v by q: q * v * q⁻¹ for a unit quaternion.
    /// </summary>
    public static Vector3D operator * (QuaternionD q, Vector3D v) {
      // t = 2 * (q.xyz × v); v' = v + w * t + q.xyz × t
      double tx = 2.0 * (q.y * v.z - q.z * v.y);
      double ty = 2.0 * (q.z * v.x - q.x * v.z);
      double tz = 2.0 * (q.x * v.y - q.y * v.x);
      return new Vector3D (
        v.x + q.w * tx + (q.y * tz - q.z * ty),
        v.y + q.w * ty + (q.z * tx - q.x * tz),
        v.z + q.w * tz + (q.x * ty - q.y * tx));
    }

    public static implicit operator Vector3D (UnityEngine.Vector3 v) {
      return new Vector3D (v.x, v.y, v.z);
    }

    public static explicit operator UnityEngine.Vector3 (Vector3D v) {
      return new UnityEngine.Vector3 ((float)v.x, (float)v.y, (float)v.z);
    }
  }
}

// Four-component vector of doubles, the double-precision counterpart of UnityEngine.Vector4.
namespace Evrerel.MathLib {
  public struct Vector4D {
    public double x;
    public double y;
    public double z;
    public double w;

    public Vector4D (double x, double y, double z, double w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Vector4D operator + (Vector4D a, Vector4D b) {
      return new Vector4D (a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    }

    public static Vector4D operator * (Vector4D a, double d) {
      return new Vector4D (a.x * d, a.y * d, a.z * d, a.w * d);
    }
  }
}

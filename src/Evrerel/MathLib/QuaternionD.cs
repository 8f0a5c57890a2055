using System;

namespace Evrerel.MathLib {
  /// <summary>
  /// Quaternion (Double version)
  /// </summary>
  public struct QuaternionD {
    #region Fields

    public double x;
    public double y;
    public double z;
    public double w;

    #endregion Fields

    #region Constructors

    public QuaternionD (double x, double y, double z, double w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Returns the identity quaternion (Read Only).
    /// </summary>
    public static QuaternionD identity {
      get {
        return (new QuaternionD (0.0, 0.0, 0.0, 1.0));
      }
    }

    /// <summary>
    /// 正規化された Quaternion
    /// </summary>
    public QuaternionD normalized {
      get {
        double len = Math.Sqrt (w * w + x * x + y * y + z * z);
        // A zero quaternion gives an infinite rlen and NaN components.
        double rlen = 1 / len;
        return (this * rlen);
      }
    }

    #endregion Public Properties

    #region Public Methods & Operators

    /// <summary>
    /// 二つの Quaternion から内積を計算します
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static double Dot (QuaternionD a, QuaternionD b) {
      return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    }

    /// <summary>
    /// 二つの Quaternion から角度を計算します(ラジアン)
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static double Angle (QuaternionD a, QuaternionD b) {
      double dot = QuaternionD.Dot (a, b);
      // The absolute dot treats q and -q as the same rotation; the min guards Acos against
      // rounding just above 1.
      return MathEx.toPI (Math.Acos (Math.Min (Math.Abs (dot), 1.0f)) * 2f);
    }

    /// <summary>
    /// 与えられていた角度と軸から Quaternion に変換します
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="axis"></param>
    /// <returns></returns>
    public static QuaternionD AngleAxis (double angle, Vector3D axis) {
      double len = axis.magnitude;
      QuaternionD q = QuaternionD.identity;
      // A zero-length axis returns identity rather than dividing by zero.
      if (len > 0.0) {
        double cosHalfAngle = Math.Cos (angle / 2);
        double sinHalfAngle = Math.Sin (angle / 2);
        q.x = axis.x / len * sinHalfAngle;
        q.y = axis.y / len * sinHalfAngle;
        q.z = axis.z / len * sinHalfAngle;
        q.w = cosHalfAngle;
      }
      return q;
    }

    /// <summary>
    /// 角度と軸を取得します
    /// </summary>
    /// <param name="axis"></param>
    /// <param name="angle"></param>
    public void GetAxisAngle (out Vector3D axis, out double angle) {
      double sqr_length = x * x + y * y + z * z;

      if (sqr_length > 0.0) {
        axis = new Vector3D (x, y, z) / Math.Sqrt (sqr_length);
        // Values of w at or beyond ±1 give angle 0 so Acos never gets an out-of-range argument.
        angle = (w <= -1.0 || w >= 1.0) ? 0.0 : Math.Acos (w) * 2.0;
        angle = MathEx.toPI (angle);
      } else {
        // Without a rotation axis, forward is used with a zero angle so callers always get a
        // usable axis.
        axis = Vector3D.forward;
        angle = 0.0;
      }
    }

    /// <summary>
    /// 角度が負だった場合でも軸を反転させず、正の角度と軸を取得します
    /// </summary>
    /// <param name="axis"></param>
    /// <param name="angle"></param>
    public void GetAxisAngleAbs (out Vector3D axis, out double angle) {
      GetAxisAngle (out axis, out angle);
      if (angle < 0) {
        angle = -angle;
        axis = -axis;
      }
    }

    /// <summary>
    /// Forward, Up の二つのベクトルから回転を求めます
    /// </summary>
    /// <param name="forward"></param>
    /// <param name="up"></param>
    /// <returns></returns>
    public static QuaternionD LookRotation (Vector3D forward, Vector3D up) {
      // Up is rebuilt from forward and right so the three rows are orthogonal even when the given
      // up is not perpendicular to forward.
      forward = forward.normalized;
      Vector3D right = Vector3D.Cross (up, forward).normalized;
      up = Vector3D.Cross (forward, right);
      double m00 = right.x;
      double m01 = right.y;
      double m02 = right.z;
      double m10 = up.x;
      double m11 = up.y;
      double m12 = up.z;
      double m20 = forward.x;
      double m21 = forward.y;
      double m22 = forward.z;

      // With a positive trace, w is the largest component and is solved first; otherwise the
      // largest diagonal picks the component to solve for numerical stability.
      double trace = (m00 + m11) + m22;
      QuaternionD q = QuaternionD.identity;
      double num;

      if ( trace > 0 ) {
        num = Math.Sqrt ( trace + 1 );
        q.w = num * 0.5f;
        num = 0.5f / num;
        q.x = ( m12 - m21 ) * num;
        q.y = ( m20 - m02 ) * num;
        q.z = ( m01 - m10 ) * num;
        return q;
      }

      double num7;
      double num4;
      if ( ( ( m00 >= m11 ) ) && ( ( m00 >= m22 ) ) ) {
        num7 = Math.Sqrt ( ( ( ( 1f + m00 ) - m11 ) - m22 ) );
        num4 = 0.5f / num7;
        q.x = 0.5f * num7;
        q.y = ( m01 + m10 ) * num4;
        q.z = ( m02 + m20 ) * num4;
        q.w = ( m12 - m21 ) * num4;
        return q;
      }
      double num6;
      double num3;
      if ( m11 > m22 ) {
        num6 = Math.Sqrt ( ( ( ( 1f + m11 ) - m00 ) - m22 ) );
        num3 = 0.5f / num6;
        q.x = ( m10 + m01 ) * num3;
        q.y = 0.5f * num6;
        q.z = ( m21 + m12 ) * num3;
        q.w = ( m20 - m02 ) * num3;
        return q;
      }

      double num5;
      double num2;
      num5 = Math.Sqrt ( ( ( ( 1f + m22 ) - m00 ) - m11 ) );
      num2 = 0.5f / num5;
      q.x = ( m20 + m02 ) * num2;
      q.y = ( m21 + m12 ) * num2;
      q.z = 0.5f * num5;
      q.w = ( m01 - m10 ) * num2;
      return q;
    }

    /// <summary>
    /// 与えたベクトルで ForwardVector を加えたと仮定した Quaternion を作成します
    /// </summary>
    /// <param name="forward"></param>
    /// <returns></returns>
    public static QuaternionD LookRotation (Vector3D forward) {
      return LookRotation (forward, Vector3D.up);
    }

    /// <summary>
    /// 二つの与えられたベクトルから回転を求めます
    /// </summary>
    /// <param name="u"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public static QuaternionD FromToRotation (Vector3D u, Vector3D v) {
      Vector3D c = Vector3D.Cross ( u, v );
      // For unit u and v, w = 1 + cos(angle) makes the normalised result the half-angle rotation;
      // opposite vectors give m = 0 and identity.
      double w = 1.0f + Vector3D.Dot ( u, v );
      double x = c.x;
      double y = c.y;
      double z = c.z;
      double m = Math.Sqrt ( x * x + y * y + z * z + w * w );

      if ( m > 0 )
        return new QuaternionD (
          x / m,
          y / m,
          z / m,
          w / m );
      else
        return QuaternionD.identity;
    }

    /// <summary>
    /// 二つの Quaternion を補完します
    /// </summary>
    /// <param name="qa"></param>
    /// <param name="qb"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static QuaternionD Slerp (QuaternionD qa, QuaternionD qb, double t) {
      //Relative rotation from qa to qb
      QuaternionD qc = QuaternionD.Inverse ( qa ) * qb;
      double angle = 0f;
      Vector3D axis = Vector3D.forward;
      // The relative rotation is scaled by t around its own axis, so t = 0 gives qa and t = 1
      // gives qb.
      qc.GetAxisAngle ( out axis, out angle );

      return qa * QuaternionD.AngleAxis ( angle * t, axis );
    }

    /// <summary>
    /// 二つの Quaternion を補完します(uses the absolute angle)
    /// </summary>
    /// <param name="qa"></param>
    /// <param name="qb"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static QuaternionD SlerpAbs (QuaternionD qa, QuaternionD qb, double t) {
      //Relative rotation from qa to qb
      QuaternionD qc = QuaternionD.Inverse ( qa ) * qb;
      double angle = 0f;
      Vector3D axis = Vector3D.forward;
      qc.GetAxisAngleAbs ( out axis, out angle );

      return qa * QuaternionD.AngleAxis ( angle * t, axis );
    }

    /// <summary>
    /// Inverse a Quaternion
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public static QuaternionD Inverse (QuaternionD q) {
      // Matches the true inverse only for unit quaternions; the result is not divided by the
      // squared norm.
      return new QuaternionD ( -q.x, -q.y, -q.z, q.w );
    }

    /// <summary>
    /// Conjugate Quaternion
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public static QuaternionD Conjugate (QuaternionD q) {
      return new QuaternionD ( -q.x, -q.y, -q.z, q.w );
    }

    /// <summary>
    /// Euler Rotation
    /// </summary>
    public Vector3D eulerAngles {
      get {
        // Goes through the single-precision Unity quaternion, so precision drops to float and
        // angles are in degrees.
        return ( ( UnityEngine.Quaternion )this ).eulerAngles;
      }
      set {
        UnityEngine.Quaternion q = UnityEngine.Quaternion.identity;
        q.eulerAngles = ( UnityEngine.Vector3 )value;
        this.x = q.x;
        this.y = q.y;
        this.z = q.z;
        this.w = q.w;
      }
    }

    /// <summary>
    /// Returns a rotation that rotates x radians around the x axis.
    /// </summary>
    /// <param name="radians"></param>
    /// <returns></returns>
    public static QuaternionD XRotation (double radians) {
      double half = radians * 0.5;
      return new QuaternionD ( Math.Sin ( half ), 0.0, 0.0, Math.Cos ( half ) );
    }

    /// <summary>
    /// Returns a rotation that rotates y radians around the y axis.
    /// </summary>
    /// <param name="radians"></param>
    /// <returns></returns>
    public static QuaternionD YRotation (double radians) {
      double half = radians * 0.5;
      return new QuaternionD ( 0.0, Math.Sin ( half ), 0.0, Math.Cos ( half ) );
    }
    /// <summary>
    /// Returns a rotation that rotates z radians around the z axis.
    /// </summary>
    /// <param name="radians"></param>
    /// <returns></returns>
    public static QuaternionD ZRotation (double radians) {
      double half = radians * 0.5;
      return new QuaternionD ( 0.0, 0.0, Math.Sin ( half ), Math.Cos ( half ) );
    }

    /// <summary>
    /// Convert right-handed to left-handed
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public static QuaternionD Rh2Lh (QuaternionD q) {
      // Negating the y and z Euler angles mirrors the rotation across the x axis plane; the result
      // is float precision.
      Vector3D euler = q.eulerAngles;

      euler.y = -euler.y;
      euler.z = -euler.z;

      return UnityEngine.Quaternion.Euler ( ( UnityEngine.Vector3 )euler );
    }
    /// <summary>
    /// Convert right-handed to left-handed
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public static QuaternionD Rh2Lh2 (QuaternionD q) {
      q.z = -q.z;
      q.y = -q.y;

      return q;
    }

    /// <summary>
    /// 渡されたベクトルで回転してほしいベクトルを回すように回転を求める
    /// </summary>
    /// <param name="q"></param>
    /// <param name="UP"></param>
    /// <returns></returns>
    public static QuaternionD SetVertical (QuaternionD q, Vector3D UP) {
      Vector3D currUP = q * Vector3D.up;
      Vector3D currFWD = q * Vector3D.forward;
      // Takes UP without its component along the current forward, so newFWD is perpendicular to
      // forward.
      Vector3D newFWD = (UP - currFWD * Vector3D.Dot (currFWD, UP)).normalized;
      // currUP is flipped when needed so it faces the same half-space as newFWD before the
      // rotation between them is built.
      Vector3D newUP = currUP * ( Vector3D.Dot ( currUP, newFWD ) > 0 ? 1 : -1 );
      return FromToRotation ( newUP, newFWD ) * q;
    }

    /// <summary>
    /// 渡したベクトルにしたい回転を求める
    /// </summary>
    /// <param name="q"></param>
    /// <param name="up"></param>
    /// <returns></returns>
    public static QuaternionD SetUp (QuaternionD q, Vector3D up) {
      return LookRotation (q * Vector3D.forward, up);
    }

    public static QuaternionD EulerRad ( double pitch, double yaw, double roll ) {
      double rollOver2 = roll * 0.5f;
      double sinRollOver2 = Math.Sin ( rollOver2 );
      double cosRollOver2 = Math.Cos ( rollOver2 );
      double pitchOver2 = pitch * 0.5f;
      double sinPitchOver2 = Math.Sin ( pitchOver2 );
      double cosPitchOver2 = Math.Cos ( pitchOver2 );
      double yaw_Over2 = yaw * 0.5f;
      double sinY_Over2 = Math.Sin ( yaw_Over2 );
      double cosY_Over2 = Math.Cos ( yaw_Over2 );

      // Pitch is about x, yaw about y and roll about z; all three angles are in radians.
      return new QuaternionD (
          cosY_Over2 * sinPitchOver2 * cosRollOver2 + sinY_Over2 * cosPitchOver2 * sinRollOver2,
          sinY_Over2 * cosPitchOver2 * cosRollOver2 - cosY_Over2 * sinPitchOver2 * sinRollOver2,
          cosY_Over2 * cosPitchOver2 * sinRollOver2 - sinY_Over2 * sinPitchOver2 * cosRollOver2,
          cosY_Over2 * cosPitchOver2 * cosRollOver2 + sinY_Over2 * sinPitchOver2 * sinRollOver2 );
    }
    public static QuaternionD EulerDeg ( double pitch, double yaw, double roll ) {
      return EulerRad ( pitch * MathEx.Deg2Rad, yaw * MathEx.Deg2Rad, roll * MathEx.Deg2Rad );
    }

    /// <summary>
    /// String Format of Quaternion
    /// </summary>
    /// <returns></returns>
    public override string ToString () {
      return String.Format ( "({0:F4}, {1:F4}, {2:F4}, {3:F4})", x, y, z, w );
    }
    #endregion Public Methods & Operators

    #region Operator Functions

    public static QuaternionD operator * (QuaternionD q, QuaternionD q1) {
      // Hamilton product: the result applies q1 first, then q.
      QuaternionD QQProduct;
      QQProduct.w = ( q.w * q1.w - q.x * q1.x - q.y * q1.y - q.z * q1.z );
      QQProduct.x = ( q.w * q1.x + q.x * q1.w + q.y * q1.z - q.z * q1.y );
      QQProduct.y = ( q.w * q1.y + q.y * q1.w + q.z * q1.x - q.x * q1.z );
      QQProduct.z = ( q.w * q1.z + q.z * q1.w + q.x * q1.y - q.y * q1.x );
      return QQProduct;
    }

    /// <summary>
    /// QuaternionD + QuaternionD
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static QuaternionD operator + (QuaternionD a, QuaternionD b) {
      return new QuaternionD ( a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w );
    }

    /// <summary>
    /// QuaternionD - QuaternionD
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static QuaternionD operator - (QuaternionD a, QuaternionD b) {
      return new QuaternionD ( a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w );
    }

    /// <summary>
    /// QuaternionD * Scalar
    /// </summary>
    /// <param name="a"></param>
    /// <param name="d"></param>
    /// <returns></returns>
    public static QuaternionD operator * (QuaternionD a, double d) {
      return new QuaternionD ( a.x * d, a.y * d, a.z * d, a.w * d );
    }

    /// <summary>
    /// Scalar * QuaternionD
    /// </summary>
    /// <param name="d"></param>
    /// <param name="a"></param>
    /// <returns></returns>
    public static QuaternionD operator * (double d, QuaternionD a) {
      return a * d;
    }

    /// <summary>
    /// Convert QuaternionD to Quaternion
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public static explicit operator UnityEngine.Quaternion (QuaternionD q) {
      return new UnityEngine.Quaternion ( ( float )q.x, ( float )q.y, ( float )q.z, ( float )q.w );
    }

    /// <summary>
    /// Convert Quaternion to QuaternionD
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public static implicit operator QuaternionD (UnityEngine.Quaternion q) {
      return new QuaternionD ( q.x, q.y, q.z, q.w );
    }
    #endregion
  }
}

/*
 * SplineD uses the same adaptive Hermite scheme in double precision, but it stores tangents per
 * unit time and scales them back by the step inside the basis. It accepts a midpoint only when
 * every axis is within a configurable relative epsilon. Regular mode skips the midpoint check and
 * keeps the base step. The cache is created only by SetHashLimit, so that call must come before
 * GetValue.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
  public class SplineD {
    #region Fields
    public CalcValDelegate CalcVal;
    public GetNameDelegate GetName;

    private double _step;
    private double _lastStep;
    private int _stepLevel;
    private long _lastSplineN = -1;
    private bool _firstCall = true;
    /// <summary>
    /// Default limits for refinement are up to level 5, then continuing only while the step stays
    /// at least 0.01. Up to 3000 cached samples are kept, and the per-axis tolerance is 0.001.
    /// </summary>
    private int _maxStepLevel = 5;
    private double _maxStep = 0.01;
    private int _hashLimit = 3000;
    private double _epsilon = 0.001;
    private bool _isRegular;
    private Dictionary<SplineKey, SplinePointD> _hashPositions;
    private SplinePointD _lastSplineT0;
    private SplinePointD _lastSplineT1;
    #endregion

    #region Properties
    /// <summary>
    /// The null-conditional Clear allows Step to be set before SetHashLimit has created the cache.
    /// </summary>
    public double Step { get { return _step; } set { _step = value; _lastStep = _step; _stepLevel = 1; _firstCall = true; _hashPositions?.Clear(); } }
    #endregion

    #region Methods
    /// <summary>
    /// 補間するときの誤差
    /// </summary>
    /// <param name="value"></param>
    public void SetEpsilon(double value) {
      _epsilon = value;
    }

    /// <summary>
    /// A limit of 0 keeps the current limit (3000 by default). Every call replaces the cache with
    /// an empty dictionary, so earlier samples are discarded.
    /// </summary>
    public void SetHashLimit(int limit) {
      if (limit != 0)
        _hashLimit = limit;
      _hashPositions = new Dictionary<SplineKey, SplinePointD>(_hashLimit);
    }

    /// <summary>
    /// エルミート曲線を作成する
    /// </summary>
    /// <param name="t0"></param>
    /// <param name="t1"></param>
    /// <param name="t">初期状態で0.5が渡されてくると開始点と終了点の中間地点を求める</param>
    /// <returns></returns>
    private static Vector3D GetHermiteInternal(SplinePointD t0, SplinePointD t1, double t, double dt) {
      double t2 = t * t;
      double t3 = t2 * t;
      double f = 3.0 * t2 - 2.0 * t3;
      double f2 = 1.0 - f;
      // Tangents are per unit time, so multiplying by dt turns them into per-segment slopes; a
      // tangent of 2 at step 0.5 acts as 1 across the segment.
      double f3 = (t3 - 2.0 * t2 + t) * dt;
      double f4 = (t3 - t2) * dt;
      Vector3D v3d = new Vector3D();
      v3d.x += f2 * t0.val.x + f * t1.val.x + f3 * t0.dir.x + f4 * t1.dir.x;
      v3d.y += f2 * t0.val.y + f * t1.val.y + f3 * t0.dir.y + f4 * t1.dir.y;
      v3d.z += f2 * t0.val.z + f * t1.val.z + f3 * t0.dir.z + f4 * t1.dir.z;

      return v3d;
    }

    private SplinePointD FindSplinePoint(long ijd) {
      var spk = new SplineKey(ijd, _stepLevel);
      SplinePointD splinePoint;
      if (_hashPositions.TryGetValue(spk, out splinePoint)) {
        return splinePoint;
      } else {
        // Past the limit the whole cache is cleared before the new sample is added.
        if (_hashPositions.Count > _hashLimit)
          _hashPositions.Clear();
        var val = new SplinePointD() { val = CalcVal(ijd * _lastStep) };
        _hashPositions.Add(spk, val);
        return val;
      }
    }

    /// <summary>
    /// Setting this also sets the level ceiling: 1 when regular and 5 otherwise.
    /// </summary>
    public bool Regular {
      get {
        return _isRegular;
      }
      set {
        _isRegular = value;
        if (_isRegular)
          _maxStepLevel = 1;
        else
          _maxStepLevel = 5;
      }
    }

    /// <summary>
    /// 補間された値を取得する
    /// </summary>
    /// <param name="jd">ユリウス日</param>
    /// <returns>ユリウス日で補間した位置</returns>
    public Vector3D GetValue(double jd) {
      if (_step == 0.0)
        return this.FindSplinePoint(0).val;

      double v0 = jd / _lastStep;
      long n = (long)System.Math.Floor(v0);
      double tt = v0 - n;

      if (_firstCall || _lastSplineN != n) {
        _firstCall = false;
        _lastStep = _step;
        _stepLevel = 1;
        // Exit happens only through a break. In regular mode that is right after the tangents are
        // filled; otherwise it follows the accuracy test or reaching the limits.
        while (_stepLevel <= _maxStepLevel || _lastStep >= _maxStep) {
          v0 = jd / _lastStep;
          n = (long)System.Math.Floor(v0);
          tt = v0 - n;

          _lastSplineN = n;
          _lastSplineT0 = FindSplinePoint(n);
          _lastSplineT1 = FindSplinePoint(n + 1);
          // For a zero tangent, a central difference over neighbours n-1 and n+1 is divided by the
          // step. If those values differ by 4 at step 0.5, the result is 2 per index, or 4 per
          // unit time.
          if ( _lastSplineT0.dir == Vector3D.zero ) {
            SplinePointD sppm1 = FindSplinePoint ( n - 1 );
            _lastSplineT0.dir = ( _lastSplineT1.val - sppm1.val ) * 0.5;
            // dirは現在の配列のステップ幅での方向を返すので, 実際のステップ幅での傾きはステップ幅を考慮しないといけない
            _lastSplineT0.dir = _lastSplineT0.dir / _lastStep;
          }
          if ( _lastSplineT1.dir == Vector3D.zero ) {
            SplinePointD sppp2 = FindSplinePoint ( n + 2 );
            _lastSplineT1.dir = ( sppp2.val - _lastSplineT0.val ) * 0.5;
            // dirは現在の配列のステップ幅での方向を返すので, 実際のステップ幅での傾きはステップ幅を考慮しないといけない
            _lastSplineT1.dir = _lastSplineT1.dir / _lastStep;
          }
          if (_isRegular) break;
          var hermite_mid = SplineD.GetHermiteInternal(_lastSplineT0, _lastSplineT1, 0.5, _lastStep);
          var true_mid = CalcVal((n + 0.5) * _lastStep);
          var diffVector = true_mid - hermite_mid;
          // The per-axis error is relative to that axis's true value, and _epsilon × 0.001 keeps
          // the divisor above zero. With true x = 100 and error 0.05, the ratio 0.0005 passes the
          // default 0.001.
          diffVector.x = diffVector.x / (Math.Abs(true_mid.x) + _epsilon * 0.001);
          diffVector.y = diffVector.y / (Math.Abs(true_mid.y) + _epsilon * 0.001);
          diffVector.z = diffVector.z / (Math.Abs(true_mid.z) + _epsilon * 0.001);
          // The worst axis decides, so all three axes must fall below _epsilon for the test to
          // pass.
          var diff = System.Math.Max(System.Math.Max(System.Math.Abs(diffVector.x), System.Math.Abs(diffVector.y)), System.Math.Abs(diffVector.z));
          // The last level stops the loop before halving, so the samples and tangents stay those of
          // _lastStep.
          if (diff < _epsilon || (_stepLevel >= _maxStepLevel && _lastStep / 2 < _maxStep))
            break;
          else {
            _lastStep /= 2;
            _stepLevel++;
          }
        }
      }
      // tt and _lastStep come from the accepted level, so tt lies in [0, 1) within that refined
      // segment.
      return SplineD.GetHermiteInternal(_lastSplineT0, _lastSplineT1, tt, _lastStep);
    }
    #endregion
    #region Delegates
    public delegate Vector3D CalcValDelegate(double arg);

    public delegate string GetNameDelegate();
    #endregion
  }
}

/*
 * Spline approximates a vector-valued function of time, given by CalcVal, with cubic Hermite
 * segments between samples taken at multiples of a step. When a request falls in a new segment,
 * GetValue halves the step until the Hermite midpoint matches a direct CalcVal there within 1%
 * relative error. It then reuses that segment's endpoints until the segment index changes. Samples
 * are cached by index and refinement level, and setting Step clears the cache and forces a new
 * search.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.MathLib
{
  /// <summary>
  /// 補間クラス
  /// </summary>
  public class Spline {
    #region Fields
    /// <summary>
    /// Called with time = sample index × current step; it must be assigned before GetValue.
    /// </summary>
    public CalcValDelegate CalcVal;
    public GetNameDelegate GetName;

    private double _step;
    private double _lastStep;
    private int _stepLevel;
    private SplinePoint _lastSplineT0;
    private SplinePoint _lastSplineT1;
    /// <summary>
    /// The key pairs a sample index with the refinement level, because index n means time n × Step
    /// / 2^(level-1), so the same index at another level is a different sample.
    /// </summary>
    private Dictionary<System.Collections.Generic.KeyValuePair<long, int>, SplinePoint> _hashPositions = new Dictionary<System.Collections.Generic.KeyValuePair<long, int>, SplinePoint>();
    private long _lastSplineN = -1;
    private static int _hashLimit = 5000;
    private bool _firstCall = true;
    #endregion

    #region Properties
    /// <summary>
    /// ステップ
    /// </summary>
    public double Step { get { return _step; } set { _step = value; _lastStep = _step; _stepLevel = 1; _firstCall = true; _hashPositions.Clear(); } }
    #endregion

    #region Methods
    /// <summary>
    /// エルミート曲線を作成する
    /// </summary>
    /// <param name="t0"></param>
    /// <param name="t1"></param>
    /// <param name="t">初期状態で0.5fが渡されてくると開始点と終了点の中間地点を求める</param>
    /// <returns></returns>
    private static Vector3 GetHermiteInternal(SplinePoint t0, SplinePoint t1, float t)
    {
      // These are the Hermite basis weights. At t = 0.5 they are 0.5 and 0.5 for the values and
      // 0.125 and -0.125 for the tangents, which here are measured per step, not per unit time.
      float t2 = t * t;
      float t3 = t2 * t;
      float f = 3.0f * t2 - 2.0f * t3;
      float f2 = 1.0f - f;
      float f3 = t3 - 2.0f * t2 + t;
      float f4 = t3 - t2;

      return f2 * t0.val + f * t1.val + f3 * t0.dir + f4 * t1.dir;
    }

    private SplinePoint FindSplinePoint(long ijd)
    {
      var key = new KeyValuePair<long, int>(ijd, _stepLevel);
      if (_hashPositions.ContainsKey(key))
      {
        return _hashPositions[key];
      }
      else
      {
        // Past 5000 entries the whole cache is dropped at once rather than trimmed.
        if (_hashPositions.Count > _hashLimit)
          _hashPositions.Clear();
        var splinePoint = new SplinePoint() { val = CalcVal(ijd * _lastStep) };
        _hashPositions.Add(key, splinePoint);
        return splinePoint;
      }
    }

    /// <summary>
    /// 補間された値を取得する
    /// </summary>
    /// <param name="jd">ユリウス日</param>
    /// <returns>ユリウス日で補間した位置</returns>
    public Vector3 GetValue(double jd)
    {
      if (_step == 0.0)
      {
        // A zero step makes every request return the sample at time 0, whatever jd is.
        return this.FindSplinePoint(0).val;
      }
      // This uses the refined step from the last search, so n matches _lastSplineN only while jd
      // stays inside that same refined segment.
      double v0 = jd / _lastStep;

      long n = (long)System.Math.Floor(v0);
      float tt = (float)(v0 - n);
      if (_firstCall || _lastSplineN != n)
      {
        _firstCall = false;
        _lastStep = _step;
        _stepLevel = 1;
        // The loop exits only through the break below. With Step = 1 and no accurate midpoint,
        // halving continues past level 5 until half the step would drop below 0.01, stopping at
        // step 0.015625, level 7.
        while (_stepLevel <= 5 || _lastStep >= 0.01f)
        {
          v0 = jd / _lastStep;
          n = (long)System.Math.Floor(v0);
          tt = (float)(v0 - n);
          _lastSplineN = n;
          _lastSplineT0 = FindSplinePoint(n);
          _lastSplineT1 = FindSplinePoint(n + 1);
          // A zero tangent is treated as not yet computed and is filled by a central difference
          // over the neighbouring samples, which costs an extra sample at n-1 or n+2.
          if (_lastSplineT0.dir == Vector3.zero)
          {
            SplinePoint splinePoint = FindSplinePoint(n - 1);
            _lastSplineT0.dir = (_lastSplineT1.val - splinePoint.val) * 0.5f;
          }
          if (_lastSplineT1.dir == Vector3.zero)
          {
            SplinePoint splinePoint2 = FindSplinePoint(n + 2);
            _lastSplineT1.dir = (splinePoint2.val - _lastSplineT0.val) * 0.5f;
          }

          var hermite_mid = Spline.GetHermiteInternal(_lastSplineT0, _lastSplineT1, 0.5f);
          var true_mid = CalcVal((n + 0.5) * _lastStep);

          // This is the relative midpoint error; the small constant keeps the division finite when
          // the true midpoint is at the origin.
          var diff = (hermite_mid - true_mid).magnitude / (true_mid.magnitude + 0.000005f);
          // The last level stops the loop before halving, so the samples stay those of _lastStep.
          if (diff < 0.01f || (_stepLevel >= 5 && _lastStep / 2 < 0.01f))
            break;
          else
          {
            _lastStep /= 2;
            _stepLevel++;
          }
        }
      }
      // tt comes from the final level, so it is the position inside the refined segment.
      return GetHermiteInternal(_lastSplineT0, _lastSplineT1, tt);
    }
    #endregion
    #region Delegates
    public delegate Vector3 CalcValDelegate(double arg);

    public delegate string GetNameDelegate();
    #endregion
  }
}

/*
 * Float and double helpers for quaternions, angles and 2D segments. The quaternion helpers
 * conjugate a rotation, read one from a matrix and flip axes between handedness conventions. Every
 * angle helper wraps its inputs with MathEx.CircleRemainder before comparing them, so they work in
 * radians; RecalcMediumAngleInDegrees converts to radians first. Both segment tests use the same
 * parametric test, and LineIntersection adds a bounding-box rejection and computes the crossing
 * point.
 */
using UnityEngine;

namespace Evrerel.MathLib {
	public class Mathfx {
		
		/// <summary>
		/// For a unit quaternion this is the inverse rotation.
		/// </summary>
		public static Quaternion Conjugate(Quaternion q) {
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		/// <summary>
		/// Each component's size comes from the diagonal, clamped at zero against rounding; x, y
		/// and z take their signs from off-diagonal differences, while w stays non-negative. A 90°
		/// turn about z (m00 = m11 = 0, m22 = 1, m10 = 1, m01 = −1) gives w = z ≈ 0.707 and x = y =
		/// 0.
		/// </summary>
		public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
		{
			Quaternion q = new Quaternion();
			q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
			q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
			q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
			q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
			// Multiplying by Sign(q.x · diff) gives q.x the sign of diff; when q.x is 0 it stays 0
			// whatever Sign returns.
			q.x *= Mathf.Sign (q.x * (m[2,1] - m[1,2] ));
			q.y *= Mathf.Sign (q.y * (m[0,2] - m[2,0] ));
			q.z *= Mathf.Sign (q.z * (m[1,0] - m[0,1] ));
			return q;
		}

		/// <summary>
		/// Negates the y and z Euler angles, in degrees as Unity reports them, and rebuilds the
		/// rotation.
		/// </summary>
		public static Quaternion Rh2Lh(Quaternion q) {
			var euler = q.eulerAngles;
			euler.y = -euler.y;
			euler.z = -euler.z;
			return Quaternion.Euler(euler);
		}

		/// <summary>
		/// Negating the y and z parts keeps the rotation angle and turns the axis (x, y, z) into
		/// (x, −y, −z).
		/// </summary>
		public static Quaternion Rh2Lh2(Quaternion q) {
			q.z = -q.z;
			q.y = -q.y;
			return q;
		}

		/// <summary>
		/// Negating only x equals conjugating Rh2Lh2's result: (x, −y, −z, w) conjugated is (−x, y,
		/// z, w).
		/// </summary>
		public static Quaternion Rh2LhAndConjugate(Quaternion q) {
			q.x = -q.x;
			return q;
		}


		/// <summary>
		/// value is not clamped, so values outside 0 to 1 extrapolate.
		/// </summary>
		public static double Lerp(double start, double end, float value) {
			return (1.0-value) * start + value*end;
		}

		/// <summary>
		/// Unlike MathEx.clamp, min wins when min exceeds max, and NaN passes through because both
		/// comparisons are false.
		/// </summary>
		public static double Clamp (double v, double min, double max) {
			if (v < min) { v = min; } else if (v > max) { v = max; }
			return v;
		}
		
		/// <summary>
		/// dif1 and dif2 are the two ways round between the angles, each in [0, 2π). The shorter
		/// one is kept with its sign and taken off toAngle, giving fromAngle up to whole turns and
		/// within π of toAngle. From 0.1 to 6.2 gives dif1 6.1 and dif2 ≈ 0.183, so the result is ≈
		/// 6.383, i.e. 0.1 + 2π.
		/// </summary>
		public static float CorrectFromAngle(float fromAngle, float toAngle) {
			float dif1 = MathEx.CircleRemainder(toAngle - fromAngle);
			float dif2 = MathEx.CircleRemainder(fromAngle - toAngle);
			float dif = Mathf.Abs(dif1) < Mathf.Abs(dif2) ? dif1 : -dif2;
			return toAngle - dif; // изменить fromAngle на ближайший эквивалентный до toAngle
		}

		/// <summary>
		/// Signed shortest turn from fromAngle to toAngle, in [−π, π]: from 0.1 to 6.2 gives 6.1,
		/// which is over π, so ≈ −0.183 is returned.
		/// </summary>
		public static float CorrectFromAngle2(float fromAngle, float toAngle) {
			float to = MathEx.CircleRemainder(toAngle);
			float from = MathEx.CircleRemainder(fromAngle);
			float dif = to - from;
			if(Mathf.Abs(dif) > Mathf.PI) {
				if(dif > 0)
					dif -= Mathf.PI * 2;
				else
					dif += Mathf.PI * 2;
			}
			return dif;
		}

		/// <summary>
		/// Moves the unwrapped toAngle by at most one full turn, chosen from the wrapped gap: from
		/// 0.1 to 6.2 returns 6.2 − 2π ≈ −0.083.
		/// </summary>
		public static float FindNearestAngle(float fromAngle, float toAngle) {
			float to = MathEx.CircleRemainder(toAngle);
			float from = MathEx.CircleRemainder(fromAngle);
			float dif = to - from;
			if(Mathf.Abs(dif) > Mathf.PI) {
				if(dif > 0) {
					toAngle -= Mathf.PI * 2;
				}
				else {
					toAngle += Mathf.PI * 2;
				}
			}
			return toAngle;
		}
		
		/// <summary>
		/// Returns 1 or −1 by comparing the wrapped angles after from is moved a full turn when the
		/// gap exceeds π; equal angles give −1.
		/// </summary>
		public static float RotateDirection(float fromAngle, float toAngle) {
			float to = MathEx.CircleRemainder(toAngle);
			float from = MathEx.CircleRemainder(fromAngle);
			float dif = to - from;
			if(Mathf.Abs(dif) > Mathf.PI) {
				if(dif > 0) {
					from -= Mathf.PI * 2;
				}
				else {
					from += Mathf.PI * 2;
				}
			}
			if(to > from)
				return 1;
			return -1;
		}

		/// <summary>
		/// Weighted mean of two angles along the shorter arc, with coef weighting a1. an1 is raised
		/// to be at least an2, and if they are then over π apart an2 gains a turn instead. For 350°
		/// and 10° with coef 0.5, these become 6.11 and 6.46 rad (370°), which average to 360° and
		/// wrap to 0.
		/// </summary>
		public static float RecalcMediumAngleInDegrees(float a1, float a2, float coef) {
			a1 *= Mathf.Deg2Rad;
			a2 *= Mathf.Deg2Rad;
			float an1 = MathEx.CircleRemainder(a1);
			float an2 = MathEx.CircleRemainder(a2);
			if(an1 < an2)
				an1 += Mathf.PI * 2;
			if((an1 - an2) > Mathf.PI)
				an2 += Mathf.PI * 2;
			float an = MathEx.CircleRemainder(an1 * coef + an2 * (1 - coef));
			return an * Mathf.Rad2Deg;
		}

		/// <summary>
		/// Next's upper bound is exclusive, so num runs 0 to 99999 and the result lies in [min,
		/// max) in 100000 even steps.
		/// </summary>
		public static float RandomNumber(System.Random random, float min, float max) {
			int num = random.Next(0, 100000);
			return min+num*(max-min)/100000;
		}

		/// <summary>
		/// Returns true only when val already equals target on entry, and then resets speed; a call
		/// that snaps val to target still returns false.
		/// </summary>
		public static bool SmoothDamp(ref float val, float target, ref float speed, float time) {
			if(val == target) {
				speed = 0;
				return true;
			}
			
			// Relative gap, so damping time shrinks near the target; when target is 0 the relative
			// gap is always 1, so the gap of val to zero, at most 1, is used instead.
			var dif = Mathf.Abs(val - target) / Mathf.Max(Mathf.Abs(val), Mathf.Abs(target));
			if(target == 0) {
				dif = Mathf.Min(Mathf.Abs(val), 1);
			}

			// Within a 1% gap val snaps to target; otherwise the smoothing time shrinks with the
			// gap, e.g. val 50, target 100 gives dif 0.5 and half of time.
			if(dif > 0.01f) {
				val = Mathf.SmoothDamp(val, target, ref speed, time * dif);
			} else {
				val = target;
			}
			return false;
		}

		/// <summary>
		/// Unlike MathEx.RemapToRange, val is not clamped, so inputs outside the old range
		/// extrapolate.
		/// </summary>
		public static float remap_to_range(float val, float old_min, float old_max, float min, float max) {
			return ((val - old_min) / (old_max - old_min)) * (max - min) + min;
		}

		/// <summary>
		/// Same scale, rotate, translate order as the double version in MathEx.
		/// </summary>
		public static Vector3 TransformPoint(Vector3 point, Vector3 position, Quaternion rotation, Vector3 lossyScale)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}
		public static Vector3 InverseTransformPoint(Vector3 point, Vector3 position, Quaternion rotation, Vector3 lossyScale)
		{
			return Vector3.Scale(new Vector3(1/lossyScale.x, 1/lossyScale.y, 1/lossyScale.z), 
			                      Quaternion.Inverse(rotation) * (point - position));
		}
		
		/// <summary>
		/// Parametric test without division: alpha along p1→p2 and beta along p3→p4 are numerator
		/// over denominator, and each must lie in [0, 1], checked against the denominator's sign.
		/// Touching endpoints count, and parallel or collinear segments return false. For
		/// (0,0)–(2,2) and (0,2)–(2,0), numerator −4 over denominator −8 gives alpha 0.5, and beta
		/// is also 0.5.
		/// </summary>
		public static bool FasterLineSegmentIntersection(
			Vector2 p1, 
			Vector2 p2, 
			Vector2 p3, 
			Vector2 p4) {
	
			Vector2 a = p2-p1;
			Vector2 b = p3-p4;
			Vector2 c = p1-p3;

			float alphaNumerator = b.y*c.x - b.x*c.y;
			float alphaDenominator = a.y*b.x - a.x*b.y;
			float betaNumerator  = a.x*c.y - a.y*c.x;
			float betaDenominator = alphaDenominator;
						
			bool doIntersect = true;
							
			if (alphaDenominator == 0 || betaDenominator == 0) {
				doIntersect = false;	
			} else {
						
				if (alphaDenominator > 0) {
					if (alphaNumerator < 0 || alphaNumerator > alphaDenominator) {
						doIntersect = false;	
					}
							
				} else if (alphaNumerator > 0 || alphaNumerator < alphaDenominator) {
					doIntersect = false;	
				}	
						
				if (doIntersect && betaDenominator > 0) {
					if (betaNumerator < 0 || betaNumerator > betaDenominator) {
						doIntersect = false;	
					}
							
				} else if (betaNumerator > 0 || betaNumerator < betaDenominator) {
					doIntersect = false;	
				}								
			}
			return doIntersect;
		}

		/// <summary>
		/// Writes intersection only when returning true; a cheap bounding-box rejection on x and y
		/// runs before the parametric test.
		/// </summary>
		public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection) 
		{
			float Ax = p2.x-p1.x;
			float Bx = p3.x-p4.x;
			
			// X bound box test/
			float x1lo, x1hi;
			if(Ax<0) 
			{		
				x1lo=p2.x; x1hi=p1.x; 
			} 
			else 
			{				
				x1hi=p2.x; x1lo=p1.x; 
			}
			
			// Bx > 0 means p3 is the right end of the second segment, so the boxes miss if segment
			// one ends left of p4 or starts right of p3.
			if(Bx>0) 
			{				
				if(x1hi < p4.x || p3.x < x1lo) return false;
			}
			else 
			{				
				if(x1hi < p3.x || p4.x < x1lo) return false;
			}
			
			float Ay = p2.y-p1.y;		
			float By = p3.y-p4.y;		
				
			// Y bound box test//
			float y1lo, y1hi;
			
			if(Ay<0) 
			{			
				y1lo=p2.y; y1hi=p1.y; 
			}
			else 
			{				
				y1hi=p2.y; y1lo=p1.y; 
			}
			
			if(By>0) 
			{				
				if(y1hi < p4.y || p3.y < y1lo) return false;
			}
			else 
			{				
				if(y1hi < p3.y || p4.y < y1lo) return false;
			}
			
			float Cx = p1.x-p3.x;
			float Cy = p1.y-p3.y;		

			float d=By*Cx - Bx*Cy;			// alpha numerator//		
			float f=Ay*Bx - Ax*By;			// both denominator//	
			float num;
			
			if(f>0) 
			{			
				if(d<0 || d>f) return false;
			}
			else 
			{				
				if(d>0 || d<f) return false;
			}
			
			// e is the beta numerator; when f is 0 these sign tests let through only d = e = 0,
			// the collinear case, which the parallel check below rejects.
			float e=Ax*Cy-Ay*Cx;
			
			if(f>0) 
			{			
				if(e<0 || e>f) return false;
			}
			else 
			{				
				if(e>0 || e<f) return false;
			}

			// check if they are parallel
			if(f==0) return false;
			
			// compute intersection coordinates //
			
			num = d*Ax; // numerator //
			
			// The crossing is p1 + alpha·(p2 − p1) with alpha = d/f; for the diagonals above, d =
			// −4 and f = −8 give (1, 1).
			intersection.x = p1.x + num / f;
			
			num = d*Ay;
			
			intersection.y = p1.y + num / f;
			
			return true;
		}

	} // class Mathfx
} // namespace Evrerel.MathLib

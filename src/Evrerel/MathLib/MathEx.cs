/*
 * Static math helpers for a Unity project: floor-style remainders and angle wrapping, clamping and
 * rubber-band clamping, stepping a ref value toward a target, tangent offsets to a circle,
 * longitude/latitude conversion on a y-up sphere, cubic and piecewise-linear interpolation, and
 * camera projections. Every conversion between camera space and viewport or screen goes through
 * WorldToSquarePoint or SquareToWorldPoint. These map a camera-relative vector to a square space
 * whose ±1 is the half field of view, then scale by the current Screen size. Three static vectors
 * hold projection results and are overwritten by every call of their method. The go_to methods
 * change their ref argument by at most one step per call and return true on arrival.
 */
using UnityEngine;

namespace Evrerel.MathLib {
	public class MathEx
	{
		
		public const double Deg2Rad = System.Math.PI / 180;
		public const double Rad2Deg = 180 / System.Math.PI;
		
		/// <summary>
		/// Remainder whose result lies in [0, b) for positive b, unlike C#'s %, which keeps the
		/// sign of a: for a = −7, b = 3, −a % b is 1, fmod is −1 and the result is 2; for a = −6
		/// fmod is 0, so 0 is returned rather than b.
		/// </summary>
		public static double Remainder(double a, double b)
		{
			if(a >= 0)
				return a % b;
			
			double fmod = -(-a % b);
			if(fmod != 0)
				return fmod + b;
			
			return 0;
		}
		
		/// <summary>
		/// Integer form of the same rule, so −1 with b = 4 gives 3 where −1 % 4 gives −1.
		/// </summary>
		public static int Remainder(int a, int b)
		{
			if(a >= 0)
				return a % b;
			
			int fmod = -(-a % b);
			if(fmod != 0)
				return fmod + b;
			
			return 0;
		}
		
		public static float CircleRemainder(float a)
		{
			return CircleRemainder(a, (float)(System.Math.PI * 2));
		}
		
		/// <summary>
		/// Same floor-style remainder for float angles: −π/2 with period 2π gives 3π/2, while 5π
		/// gives π.
		/// </summary>
		public static float CircleRemainder(float a, float period)
		{
			if(a >= 0)
				return a % period;
			
			float fmod = -(-a % period);
			if(fmod != 0)
				return fmod + period;
			
			return 0;
		}
		
		public static double CircleRemainder(double a)
		{
			return CircleRemainder(a, System.Math.PI * 2);
		}
		
		public static double CircleRemainder(double a, double period)
		{
			if(a >= 0)
				return a % period;
			
			double fmod = -(-a % period);
			if(fmod != 0)
				return fmod + period;
			
			return 0;
		}
		
		
		/// <summary>
		/// Max is applied before Min, so when minValue exceeds maxValue the result is always
		/// maxValue.
		/// </summary>
		public static double clamp(double x, double minValue, double maxValue) {
			return System.Math.Min(System.Math.Max(x, minValue), maxValue);
		}
		
		public static double clamp01(double x) {
			return clamp(x, 0, 1);
		}
		
		/// <summary>
		/// Soft limit: a value outside [min, max] has its overshoot ratio r = val/bound − 1
		/// squashed to r/(1 + |r|), so the result stays between 0 and twice the bound; val 12 with
		/// max 10 gives r 0.2, then 0.2/1.2 ≈ 0.167 and 11.67, which is then hard-clamped to [min2,
		/// max2].
		/// </summary>
		public static double ClampRubber(double val, double min, double max, double min2, double max2)
		{
			var cl = clamp(val, min, max);
			if(val == cl)
				return val;
			var dif = val/cl - 1;
			var abs = System.Math.Abs(dif);
			abs /= 1 + abs;
			var res = cl * (1 + System.Math.Sign(dif) * abs);
			return clamp(res, min2, max2);
		}
		
		// Moving 'value' to 'target' for 'speed'
		// Retuen 'true', when 'value' == 'target'
		public static bool go_to(ref float value, float target, float speed)
		{
			// Returns true only when value already equals target on entry, so the call that lands
			// on target still returns false and the next call returns true; speed is taken as
			// positive.
			if(value == target) return true;
			
			if(value < target)
			{
				value += speed;
				if(value > target) value = target;
			}
			else if(value > target)
			{
				value -= speed;
				if(value < target) value = target;
			}
			
			return false;
		}
		public static bool go_to(ref double value, double target, double speed)
		{
			if(value == target) return true;
			
			if(value < target)
			{
				value += speed;
				if(value > target) value = target;
			}
			else if(value > target)
			{
				value -= speed;
				if(value < target) value = target;
			}
			
			return false;
		}
		
		// Same as previous but on for Vector3
		public static bool go_to(ref Vector3 value, Vector3 target, Vector3 speed)
		{
			// speed is a whole step vector added as is, not aimed at target; unlike the scalar
			// forms, this snaps and returns true in the same call once the remaining distance is
			// no more than speed's length.
			float distToTarget = (target - value).magnitude;
			float speedMag = speed.magnitude;
			if(distToTarget <= speedMag)
			{
				value = target;
				return true;
			}
			
			value += speed;
			return false;
		}
		
		// Same as previous but on for Color
		public static bool go_to(ref Color value, Color target, float step)
		{
			// Distance is measured in RGBA as a 4D vector, and each step moves exactly step along
			// the straight line to target.
			var dif = target - value;
			var dist = ((Vector4)dif).magnitude;
			if(dist <= step)
			{
				value = target;
				return true;
			}
			value = value + (Color)((Vector4)dif * (step / dist));
			return false;
		}
		
		// Moving with big speed value if value is far from target
		public static bool go_to_advanced(ref float value, float target, float speed, float minval)
		{
			// The step grows with the gap but never below minval times speed: speed 0.1, gap 5,
			// minval 0.2 gives a step of 0.5, while any gap under 0.2 gives 0.02.
			speed *= Mathf.Max(minval, Mathf.Abs(value - target));
			
			if(value == target) return true;
			
			if(value < target)
			{
				value += speed;
				if(value > target) value = target;
			}
			else if(value > target)
			{
				value -= speed;
				if(value < target) value = target;
			}
			return false;
		}
		
		public static void normalize(ref Vector2 v)
		{
			// A zero vector is left unchanged instead of being divided by zero.
			float mag = Vector2.Distance(v, new Vector2(0, 0));
			if (mag != 0 )
			{
				v.x = v.x / mag;
				v.y = v.y / mag;
			}
		}
		
		// from A through C to tangent
		public static Vector3 CircleTangent(Vector3 A, Vector3 C, Vector3 S, float R)
		{
			// Returns an offset, not an absolute point: with d the full A–C distance, length is
			// R²/d and height/2 is R·√(d² − R²)/d, the axial and perpendicular distances from C of
			// where a line from A touches a circle of radius R around C; the axial part is laid
			// along −ax and the perpendicular part toward S's side.
			float cDist, dSqr, length, nom;
			Vector3 ax, dOs, ac, bt, dOp;
		
			ac = A - C;
			bt = ac / 2;
			// C is moved to the midpoint of A and C, so cDist below is half the A–C distance.
			C += bt; // center of the useful ball
			ax = ac;
			ax.Normalize();
		
			cDist = Vector3.Distance(A, C);
			dSqr = R * R;
		
			// cDist holds a plain distance, not a squared one like dSqr.
			length = dSqr / (2 * cDist); // component normal to orign/center vector
		
			// nom is negative when R exceeds twice cDist, and Sqrt then yields NaN for height.
			nom = -dSqr * (dSqr - 4 * cDist * cDist );
			
			// Example: A = (10, 0, 0), C at the origin and R = 6 give cDist 5, length 3.6, nom
			// 2304 and height 9.6, so the offset has parts 3.6 and 4.8, whose length is R.
			float height = 1/cDist * Mathf.Sqrt(nom); // component of the dOp parallel to orign/center vector
		
			dOs = A - S;
			dOs.Normalize(); // direction to S
		
			dOp = -ax * length;
			// For unit ax, ax × (ax × dOs) is minus the part of dOs perpendicular to ax, i.e. the
			// perpendicular part of the direction from A to S, so the tangent is taken on S's
			// side; if S lies on the axis this is zero and only the axial part remains.
			Vector3 cr = Vector3.Cross(ax, Vector3.Cross(ax, dOs)).normalized;
			cr = cr * height / 2;
			dOp = dOp + cr;
			
			return dOp;
		}
		
		/// <summary>
		/// Same construction as CircleTangent, but returns both offsets, mirrored across the A–C
		/// axis in the plane holding S, with the S side first.
		/// </summary>
		public static Vector3[] CircleTangents(Vector3 A, Vector3 C, Vector3 S, float R)
		{
			float cDist, dSqr, length, nom;
			Vector3 ax, dOs, ac, bt, dOp;
		
			ac = A - C;
			bt = ac / 2;
			C += bt; // center of the useful ball
			ax = ac;
			ax.Normalize();
		
			cDist = Vector3.Distance(A, C);
			dSqr = R * R;
		
			length = dSqr / (2 * cDist); // component normal to orign/center vector
		
			nom = -dSqr * (dSqr - 4 * cDist * cDist );
		
			float height = 1/cDist * Mathf.Sqrt(nom); // component of the dOp parallel to orign/center vector
		
			dOs = A - S;
			dOs.Normalize(); // direction to S
		
			dOp = -ax * length;
			Vector3 cr = Vector3.Cross(ax, Vector3.Cross(ax, dOs)).normalized;
			cr = cr * height / 2;
			return new Vector3[]{dOp + cr, dOp - cr};
		}
		
		
		
		/// <summary>
		/// Variant from C toward S in which R2 is used directly as the squared radius.
		/// </summary>
		public static Vector3[] CircleTangent(Vector3 C, Vector3 S, float R, float R2)
		{
			float cDist, dSqr, length, nom;
			Vector3 ax, ac, bt, dOp;
		
			ac = S - C;
			bt = ac / 2;
			C += bt; // center of the useful ball
			ax = ac;
			ax.Normalize();
		
			cDist = Vector3.Distance(S, C);
			dSqr = R2;
		
			length = dSqr / (2 * cDist); // component normal to orign/center vector
		
			nom = -dSqr * (dSqr - 4 * cDist * cDist );
		
			float height = 1/cDist * Mathf.Sqrt(nom); // component of the dOp parallel to orign/center vector
		
			dOp = -ax * length;
			// R only sets the side here: ax × (ax × ref_ch) reduces to R times the part of +z
			// perpendicular to ax, so for positive R the first result is offset toward +z.
			var ref_ch = new Vector3(ax.x, ax.y, ax.z - R);
			Vector3 cr = Vector3.Cross(ax, Vector3.Cross(ax, ref_ch)).normalized;
			cr = cr * height / 2;
			return new Vector3[]{dOp + cr, dOp - cr};
		}
		
		public static Vector3D LonLatDegToDecart(double lon, double lat)
		{
			return LonLatRadToDecart(lon * MathEx.Deg2Rad, lat * MathEx.Deg2Rad);
		}
		/// <summary>
		/// Unit vector on a y-up sphere: latitude sets height y = sin(lat) and longitude turns from
		/// +x toward +z, so lon 90°, lat 0 gives (0, 0, 1).
		/// </summary>
		public static Vector3D LonLatRadToDecart(double lon, double lat)
		{
			var cosBuf = System.Math.Cos(lat);
			return new Vector3D(
				cosBuf * System.Math.Cos(lon),
				System.Math.Sin(lat),
				cosBuf * System.Math.Sin(lon)
			);
		}
		
		public static void DecartToLonLatRad(Vector3D v, out double lon, out double lat)
		{
			// Inverse of LonLatRadToDecart; the vector need not be unit length, lon comes out in
			// (−π, π] and lat in [−π/2, π/2].
			lon = System.Math.Atan2( v.z, v.x);
			lat = System.Math.Atan2( v.y, System.Math.Sqrt(v.x*v.x + v.z*v.z));
		}
		public static void DecartToLonLatDeg(Vector3D v, out double lon, out double lat)
		{
			DecartToLonLatRad(v, out lon, out lat);
			lon *= MathEx.Rad2Deg;
			lat *= MathEx.Rad2Deg;
		}
		public static Vector2 DecartToLonLatRad(Vector3 pos)
		{
			double lon, lat;
			DecartToLonLatRad(pos, out lon, out lat);
			return new Vector2((float)lon, (float)lat);
		}
		public static Vector2 DecartToLonLatDeg(Vector3 pos)
		{
			double lon, lat;
			DecartToLonLatDeg(pos, out lon, out lat);
			return new Vector2((float)lon, (float)lat);
		}
		
		/// <summary>
		/// Uses another zero meridian: lon = −atan2(x, z) is 0 at +z and −90° at +x, so it equals
		/// DecartToLonLatRad's longitude minus 90°, up to a full turn.
		/// </summary>
		public static void OldDecartToLonLatRad(Vector3D v, out double lon, out double lat)
		{
			lon = -System.Math.Atan2(v.x, v.z);
			lat = System.Math.Atan2(v.y, System.Math.Sqrt(v.x*v.x + v.z*v.z));
		}
		
		public static Vector2 OldDecartToLonLatDeg(Vector3 pos)
		{
			double lon, lat;
			OldDecartToLonLatRad(pos, out lon, out lat);
			return new Vector2((float)(lon * MathEx.Rad2Deg), (float)(lat * MathEx.Rad2Deg));
		}
		
		/// <summary>
		/// Cubic Hermite segment over t in [0, T]: a and b make the curve start at x0 with slope s0
		/// and reach x1 with slope s1 at t = T; putting t = T gives (s1 + s0)T + 2(x0 − x1) + 3(x1
		/// − x0) − s1T − 2s0T + s0T + x0 = x1.
		/// </summary>
		public static double Spline(double x0, double x1, double s0, double s1, double T, double t)
		{
			var a = (s1 + s0)/(T * T) + 2 * (x0 - x1)/(T*T*T);
			var b = 3*(x1 - x0)/(T*T) - s1/T - 2*s0/T;
			return a * (t*t*t) + b * (t*t) + s0 * t + x0;
		}
		
		/// <summary>
		/// Input is clamped to [oldMin, oldMax] first, so the output never leaves the new range: 15
		/// in [10, 20] mapped to [0, 100] gives 50, and 25 gives 100.
		/// </summary>
		public static float RemapToRange(float val, float oldMin, float oldMax, float min, float max)
		{
			return ((Mathf.Clamp(val, oldMin, oldMax) - oldMin) / (oldMax - oldMin)) * (max - min) + min;
		}
		public static double RemapToRange(double val, double oldMin, double oldMax, double min, double max)
		{
			return ((clamp(val, oldMin, oldMax) - oldMin) / (oldMax - oldMin)) * (max - min) + min;
		}
		
		/// <summary>
		/// Piecewise-linear lookup over ascending xs with matching ys, held flat outside the table:
		/// for xs {0, 10, 20}, ys {0, 1, 4} and val 15 the loop stops at i = 1 and remaps between
		/// (10, 1) and (20, 4) to 2.5, while val 25 runs i to the last index and returns 4.
		/// </summary>
		public static float Interpolate(float val, float[] xs, float[] ys)
		{
			if(val <= xs[0]) return ys[0];
			int i = 0;
			var len = xs.Length;
			while(i < len - 1 && xs[i + 1] < val) i++;
			if(i == len - 1) return ys[len - 1];
			return RemapToRange(val, xs[i], xs[i + 1], ys[i], ys[i + 1]);
		}
		
		/// <summary>
		/// Wraps an angle into (−π, π]: 4 becomes 4 − 2π ≈ −2.28, and π itself stays π.
		/// </summary>
		public static double toPI(double x) {
			var mod = Remainder(x, 2 * System.Math.PI);
			if(mod > System.Math.PI) return mod - 2 * System.Math.PI;
			return mod;
		}
		
		
		/// <summary>
		/// The ref parameters pass both vectors without copying them; neither is changed.
		/// </summary>
		public static float SqrDistance(ref Vector3 a, ref Vector3 b)
		{
			var x = a.x - b.x;
			var y = a.y - b.y;
			var z = a.z - b.z;
			return x*x+y*y+z*z;
		}
		public static float Distance(ref Vector3 a, ref Vector3 b)
		{
			return Mathf.Sqrt(SqrDistance(ref a, ref b));
		}
		
		
		/// <summary>
		/// Result buffer for WorldToSquarePoint: only x and y are assigned, so its z keeps the
		/// forward value it starts with.
		/// </summary>
		private static Vector3D WTSqPVector = Vector3D.forward;
		
		private static Vector3D WorldToSquarePoint(Vector3D world, QuaternionD cameraRotation, double cameraTan) { // быстрее оригинального - возвращает не z=0, а такой, что тангенс половины fov = 1
			// x, y, z, w are the scalar and vector parts of conj(q)·(0, world), and the next lines
			// multiply that by q, turning the vector by the inverse of cameraRotation into camera
			// space; no camera position is subtracted, so world must already be relative to the
			// camera.
			var x = cameraRotation.x*world.x + cameraRotation.y*world.y + cameraRotation.z*world.z;
			var y = cameraRotation.w*world.x - cameraRotation.y*world.z + cameraRotation.z*world.y;
			var z = cameraRotation.w*world.y - cameraRotation.z*world.x + cameraRotation.x*world.z;
			var w = cameraRotation.w*world.z - cameraRotation.x*world.y + cameraRotation.y*world.x;

			var z2 = x*cameraRotation.z + w*cameraRotation.w + y*cameraRotation.y - z*cameraRotation.x;
			// z2 is depth along the camera's forward axis; points at or behind the camera get
			// Vector3D.back, which callers tell apart by its z.
			if(z2 <= 0) return Vector3D.back;
			var x2 = x*cameraRotation.x + y*cameraRotation.w + z*cameraRotation.z - w*cameraRotation.y;
			var y2 = x*cameraRotation.y + z*cameraRotation.w + w*cameraRotation.x - y*cameraRotation.z;
			// Perspective divide plus field-of-view scaling: with identity rotation, world (1, 0,
			// 2) and cameraTan 0.5, z2 is 2, x2 is 1 and k is 1, so x = 1 where the view angle's
			// tangent equals cameraTan.
			var k = 1 / cameraTan / z2;

			WTSqPVector.x = x2 * k;
			WTSqPVector.y = y2 * k;
			return WTSqPVector;
		}
		
		/// <summary>
		/// Rebuilds the camera-space direction at depth 1 and turns it into world orientation; the
		/// result is a direction, not a point at the original distance.
		/// </summary>
		private static Vector3D SquareToWorldPoint(Vector3D square, QuaternionD cameraRotation, double cameraTan) {
			var vector = new Vector3D(square.x * cameraTan, square.y * cameraTan, 1);
			return cameraRotation * vector;
		}
		
		public static Vector3D WorldToViewportPoint(Vector3D world, QuaternionD cameraRotation, double cameraTan) {
			var sq = WorldToSquarePoint(world, cameraRotation, cameraTan);
			if(sq.z <= 0) return Vector3D.back;
			// Square units use the vertical half-angle on both axes, so x is rescaled by
			// height/width before both axes go from [−1, 1] to [0, 1].
			sq.x = sq.x * Screen.height / Screen.width;
			return (sq + Vector3D.one)/2;
		}
		
		public static Vector3D ViewportToWorldPoint(Vector3D viewport, QuaternionD cameraRotation, double cameraTan) {
			var sq = viewport * 2 - Vector3D.one;
			sq.x = sq.x * Screen.width / Screen.height;
			return SquareToWorldPoint(sq, cameraRotation, cameraTan);
		}
		
		public static Vector3D WorldToScreenPoint(Vector3D world, QuaternionD cameraRotation, double cameraTan) {
			var sq = WorldToSquarePoint(world, cameraRotation, cameraTan);
			if(sq.z <= 0) return Vector3D.back;
			
			// Both axes are scaled by half the screen height and shifted to the screen centre: on
			// 1920×1080, square x = 1 lands at 960 + 540 = 1500.
			WTSPVector.x = Screen.width / 2.0 + sq.x * Screen.height / 2;
			WTSPVector.y = Screen.height / 2.0 + sq.y * Screen.height / 2;
			return WTSPVector;
		}
		
		public static Vector3D ScreenToWorldPoint(Vector3D screen, QuaternionD cameraRotation, double cameraTan) {
			// Inverse of WorldToScreenPoint: pixel x is centred and divided by the height,
			// matching the half-height scale used for both axes.
			var rot = new Vector3D((screen.x * 2 - Screen.width) / Screen.height, 2*screen.y/Screen.height - 1, 1);
			return SquareToWorldPoint(rot, cameraRotation, cameraTan);
		}
		
		private static Vector3D WTSPVector = Vector3D.forward;
		
		private static Vector3D WTSCPVector = Vector3D.forward;
		
		public static Vector3D WorldToScreenCenteredPoint(Vector3D world, QuaternionD cameraRotation, double cameraTan) {
			var sq = WorldToSquarePoint(world, cameraRotation, cameraTan);
			if(sq.z <= 0) return Vector3D.back;
			// Same scaling as WorldToScreenPoint without the shift, so the screen centre is (0,
			// 0).
			WTSCPVector.x = sq.x * Screen.height / 2;
			WTSCPVector.y = sq.y * Screen.height / 2;
			return WTSCPVector;
		}
		
		public static Vector3D ScreenCenteredToWorldPoint(Vector3D sc, QuaternionD cameraRotation, double cameraTan) {
			var rot = new Vector3D(sc.x * 2/Screen.height, sc.y * 2/Screen.height, 1);
			return SquareToWorldPoint(rot, cameraRotation, cameraTan);
		}
		
		/// <summary>
		/// Signed distance past the screen edge in half-height units, on centred coordinates:
		/// negative inside, positive outside; on 1920×1080, (900, 0) gives dx −60, dy −540 and
		/// −60/540 ≈ −0.11.
		/// </summary>
		public static double DistanceFromScreenBorders(Vector3D screenCenteredPos) {
			if(screenCenteredPos.z <= 0) return float.MaxValue;
			var dx = System.Math.Abs(screenCenteredPos.x) - Screen.width/2.0;
			var dy = System.Math.Abs(screenCenteredPos.y) - Screen.height/2.0;
			return System.Math.Max(dx, dy)/(Screen.height/2.0);
		}
		
		/// <summary>
		/// Expects centred coordinates with the origin at the screen centre; points exactly on an
		/// edge count as off screen.
		/// </summary>
		public static bool CheckIsOnScreen(Vector3 screenPos) {
			return Mathf.Abs(screenPos.x) < Screen.width/2f && Mathf.Abs(screenPos.y) < Screen.height/2f;
		}
		
		public static float SRandomValue {
			get
				{
				// Maps Unity's Random.value from 0 to 1 onto −1 to 1.
				return Random.value * 2 - 1;
				}
		}
		
		/// <summary>
		/// Pitch of rot in navigatorRot's frame: for a rotation lifting forward by θ with no roll,
		/// forward.y is sin θ and up.y is cos θ, so the result is θ; using up.y rather than
		/// forward's horizontal length keeps tilts past vertical distinguishable.
		/// </summary>
		public static double RotationLiftOverHorizont(QuaternionD rot, QuaternionD navigatorRot)
		{
			var rotInc = QuaternionD.Inverse(navigatorRot) * rot;
			var vf = rotInc * Vector3D.forward;
			return toPI(System.Math.Atan2(vf.y, (rotInc * Vector3D.up).y));
		}
		
		/// <summary>
		/// Same order as a Unity Transform: scale, then rotate, then translate;
		/// InverseTransformPoint undoes these steps in reverse order.
		/// </summary>
		public static Vector3D TransformPoint(Vector3D point, Vector3D position, QuaternionD rotation, Vector3D lossyScale)
		{
			return position + rotation * Vector3D.Scale(lossyScale, point);
		}
		public static Vector3D InverseTransformPoint(Vector3D point, Vector3D position, QuaternionD rotation, Vector3D lossyScale)
		{
			return Vector3D.Scale(new Vector3D(1/lossyScale.x, 1/lossyScale.y, 1/lossyScale.z), 
			                      QuaternionD.Inverse(rotation) * (point - position));
		}
	}
}

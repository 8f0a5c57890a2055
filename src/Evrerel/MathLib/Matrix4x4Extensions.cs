/*
 * Extension and factory methods for Unity's Matrix4x4: reading rotation, translation and per-axis
 * scale back out of a transform matrix, and building perspective, rotation, translation, scaling
 * and shear matrices. Element mNM is row N, column M, so translation sits in the fourth column.
 */
using UnityEngine;

namespace Evrerel.MathLib {
	public static class Matrix4x4Extensions {
		
		public static Quaternion CalcRotation(this Matrix4x4 matrix)
		{
			// Solves first for the largest of w, x, y and z, so that rotations near 180° (w near
			// zero) divide by a large value too.
			if (matrix.m00 + matrix.m11 + matrix.m22 > 0) {
				// Identity gives trace 3, so w = 1 and x = y = z = 0; the formulas expect an
				// unscaled rotation in the upper 3×3.
				float w = Mathf.Sqrt(1.0f + matrix.m00 + matrix.m11 + matrix.m22) / 2;
				float w4 = (4.0f * w);
				float x = (matrix.m21 - matrix.m12) / w4 ;
				float y = (matrix.m02 - matrix.m20) / w4 ;
				float z = (matrix.m10 - matrix.m01) / w4 ;
				return new Quaternion(x, y, z, w);
			}
			if (matrix.m00 >= matrix.m11 && matrix.m00 >= matrix.m22) {
				float x4 = 2 * Mathf.Sqrt(1.0f + matrix.m00 - matrix.m11 - matrix.m22);
				return new Quaternion(x4 / 4, (matrix.m01 + matrix.m10) / x4, (matrix.m02 + matrix.m20) / x4, (matrix.m21 - matrix.m12) / x4);
			}
			if (matrix.m11 > matrix.m22) {
				float y4 = 2 * Mathf.Sqrt(1.0f - matrix.m00 + matrix.m11 - matrix.m22);
				return new Quaternion((matrix.m01 + matrix.m10) / y4, y4 / 4, (matrix.m12 + matrix.m21) / y4, (matrix.m02 - matrix.m20) / y4);
			}
			float z4 = 2 * Mathf.Sqrt(1.0f - matrix.m00 - matrix.m11 + matrix.m22);
			return new Quaternion((matrix.m02 + matrix.m20) / z4, (matrix.m12 + matrix.m21) / z4, z4 / 4, (matrix.m10 - matrix.m01) / z4);
		}

		/// <summary>
		/// Reads the fourth column, which Translation and Matrix4x4.TRS fill with the position.
		/// </summary>
		public static Vector3 CalcPosition(this Matrix4x4 matrix) // без вычислений по идее
		{
			float m03=matrix.m03;    // перемещение в X
			float m13=matrix.m13;    // перемещение в Y
			float m23=matrix.m23;    // перемещение в Z
			return new Vector3(m03, m13, m23);
		}
		
		public static Vector3 CalcScale(this Matrix4x4 m) { 
            // Each axis scale is the length of its column, the rotated axis times its scale.
            float scaleX = Mathf.Sqrt (m.m00 * m.m00 + m.m10 * m.m10 + m.m20 * m.m20);
            float scaleY = Mathf.Sqrt (m.m01 * m.m01 + m.m11 * m.m11 + m.m21 * m.m21);
            float scaleZ = Mathf.Sqrt (m.m02 * m.m02 + m.m12 * m.m12 + m.m22 * m.m22);

			// Column lengths are never negative, so a mirrored axis still reads as positive scale.
			return new Vector3(scaleX,scaleY,scaleZ); 
		}

		/// <summary>
		/// Frustum projection: row 3 holds −1 in the z column, so clip w is −z of the view-space
		/// point. c and d send view z = −near to depth −1 and z = −far to +1 after the divide. A
		/// symmetric frustum (left = −right, bottom = −top) makes a and b zero.
		/// </summary>
		public static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
		{
			float x = 2.0f * near / (right - left);
			float y = 2.0f * near / (top - bottom);
			float a = (right + left) / (right - left);
			float b = (top + bottom) / (top - bottom);
			float c = -(far + near) / (far - near);
			float d = -(2.0f * far * near) / (far - near);
			float e = -1.0f;
			return new Matrix4x4() {
				[0, 0] = x, [0, 1] = 0, [0, 2] = a, [0, 3] = 0,
				[1, 0] = 0, [1, 1] = y, [1, 2] = b, [1, 3] = 0,
				[2, 0] = 0, [2, 1] = 0, [2, 2] = c, [2, 3] = d,
				[3, 0] = 0, [3, 1] = 0, [3, 2] = e, [3, 3] = 0
			};
		}
		
		
		public static Matrix4x4 Rotation(Quaternion q)
		{
			return Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
		}
        
		public static Matrix4x4 Translation(Vector3 xyz) // быстро
		{
			Matrix4x4 m = Matrix4x4.identity;
			m.m03 = xyz.x;
			m.m13 = xyz.y;
			m.m23 = xyz.z;
			return m;
		}
		
		public static Matrix4x4 Scaling(float xyz) // быстро
		{
			Matrix4x4 ms = Matrix4x4.identity;
			ms.m00 = xyz;
			ms.m11 = xyz;
			ms.m22 = xyz;
			return ms;
		}
		
		public static Matrix4x4 Scaling(Vector3 xyz) // быстро
		{
			Matrix4x4 ms = Matrix4x4.identity;
			ms.m00 = xyz.x;
			ms.m11 = xyz.y;
			ms.m22 = xyz.z;
			return ms;
		}

		/// <summary>
		/// For points, output z becomes z + x·(input x) + y·(input y), while x and y are unchanged.
		/// </summary>
		public static Matrix4x4 ShearingZ(float x, float y) // быстро
		{
			Matrix4x4 m = Matrix4x4.identity;
			m.m20=x;
			m.m21=y;
			return m;
		}
	}
}

/*
 * Spline points hold a value and direction, in double or float precision.
 */
using UnityEngine;

namespace Evrerel.MathLib {
    public struct SplinePointD {
        public Vector3D val;
        public Vector3D dir;
    }

    public struct SplinePoint {
        public Vector3 val;
        public Vector3 dir;
    }

    public enum Curve {
        NonLinear,
        Linear
    }
}

// Engine stand-in: Random, Unity's shared random number source.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random source = new System.Random();

        // A float in [0, 1], both ends included.
        public static float value
        {
            get
            {
                lock (source) return source.Next(0, 0x1000000 + 1) / (float)0x1000000;
            }
        }

        // A float in [min, max], both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // An int in [min, max): max is excluded; min when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (source) return source.Next(min, max);
        }

        // A point inside the sphere of radius 1, uniformly spread.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (Vector3.Dot(p, p) <= 1f) return p;
                }
            }
        }
    }
}

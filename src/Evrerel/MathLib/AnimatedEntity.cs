/*
 * Animates a value of type T from src to target: time holds the fraction still left, starting at 1
 * and falling to 0 as Update subtracts deltaTime/wholeTime. Each step turns the elapsed fraction
 * into progress, eases it by a cosine for Curve.NonLinear, and hands both weights to Interpolate,
 * which the concrete classes implement as a weighted sum or a slerp. StartAnimation must run first
 * to set src, target and time. Update(elapsed, duration) and Finish push values to
 * AnimationUpdate, and StopAnimation fires OnFinish at most once per start through the processing
 * flag.
 */
using UnityEngine;
using System;

namespace Evrerel.MathLib
{
    abstract public class AnimatedEntity<T> {
        public T target = default(T);

        public T src = default(T);

        /// <summary>
        /// Last computed value, exposed through Current.
        /// </summary>
        private T current = default(T);

        public float wholeTime = 1.0f;

        /// <summary>
        /// Fraction of the run still left, from 1 down to 0, not seconds.
        /// </summary>
        private float time = 0;

        /// <summary>
        /// Fraction done after easing, so it can differ from PartElapsed.
        /// </summary>
        private float progress = 0.0f;

        /// <summary>
        /// Lets StopAnimation fire OnFinish only while a run is active.
        /// </summary>
        private bool processing = false;

        public delegate void OnFinishDelegate();
        public OnFinishDelegate OnFinish = null;

        /// <summary>
        /// Receives each value that Update(elapsed, duration) and Finish compute.
        /// </summary>
        public Action<T> AnimationUpdate;

        public Curve curve = Curve.NonLinear;

        public void StopAnimation()
        {
            if (!processing)
                return;
            processing = false;
            if (null != OnFinish)
                OnFinish();
        }

        /// <summary>
        /// Target comes before source here. Restarting during a run does not fire OnFinish for the
        /// run it replaces.
        /// </summary>
        public void StartAnimation(T targetEntity,
                                   T srcEntity, 
                                   Curve animationCurve = Curve.NonLinear,
                                   float animationTime = 1.0f)
        {
            time = 1.0f;
            progress = 0.0f;
            target = targetEntity;
            current = src = srcEntity;
            wholeTime = animationTime;
            curve = animationCurve;
            processing = true;
            // A zero duration ends at once, and OnFinish fires here because processing was just
            // set.
            if (wholeTime == 0.0f)
            {
                time = 0.0f;
                progress = 1.0f;
                current = target;
                StopAnimation();
            }
        }

        public T Update(float deltaTime)
        {
            // If one call drives time to 0, that call returns target, but OnFinish fires only on
            // the next call through this check.
            if (time == 0.0f)
                StopAnimation();
            if (time == 0.0f)
                return current = target;

            if (wholeTime > 0.0f)
            {
                // Example: wholeTime 2 and deltaTime 0.5 take 0.25 off time.
                time = Mathf.Max(0, 
                                 time - deltaTime / wholeTime);

                if (time > 0.0f)
                {
                    progress = 1.0f - time;
                    // Cosine ease-in-out: linear 0 maps to 0, 0.25 to about 0.146, 0.5 to 0.5 and
                    // 1 to 1.
                    if (curve == Curve.NonLinear)
                        progress = (Mathf.Cos((1.0f - progress) * Mathf.PI) * 0.5f + 0.5f);
                    // The two weights always sum to 1.
                    return current = Interpolate(src, target, 1.0f - progress, progress);
                }
            }

            // Reached when time hits 0 in this step or when wholeTime is negative, and the value
            // snaps to target.
            time = 0.0f;
            progress = 1.0f;
            return current = target;
            
        }

        /// <summary>
        /// Starts from srcEntity toward dstEntity over duration seconds and shows the value at
        /// elapsed seconds.
        /// </summary>
        public void SetValueWithAnimation(T srcEntity, T dstEntity, float elapsed, float duration)
        {
            // Passes the current curve field, so the curve stays as it was. Since time is 1 after
            // the start, elapsed becomes the whole first step.
            StartAnimation(dstEntity, srcEntity, curve, duration);
            Update(elapsed, duration);
        }

        /// <summary>
        /// elapsed counts from the start of the animation, not from the last call.
        /// </summary>
        public T Update(float elapsed, float duration)
        {
            wholeTime = duration;
            // Subtracts the seconds already covered. Example: duration 2, time 0.75 and elapsed 1
            // give a step of 1 − 0.25×2 = 0.5, and time drops to 0.5.
            var value = Update(elapsed - (1.0f - time) * duration);
            if (null != AnimationUpdate)
                AnimationUpdate(value);
            return value;
        }

        /// <summary>
        /// Jumps to target, shows it, fires OnFinish and then completion with true.
        /// </summary>
        public void Finish(Action<bool> completion)
        {
            time = 0.0f;
            progress = 1.0f;
            current = target;
            if (null != AnimationUpdate)
                AnimationUpdate(current);
            // OnFinish fires here only if a run was still active, but completion is always called.
            StopAnimation();
            if (null != completion)
                completion(true);
        }

        /// <summary>
        /// alpha1 is the weight of x1, which is 1 − progress, and alpha2 is the weight of x2, which
        /// is progress.
        /// </summary>
        public abstract T Interpolate(T x1, T x2, float alpha1, float alpha2);

        public bool Processing
        {
            get
            {
                return processing;
            }
        }

        public T Current
        {
            get 
            {
                return current;
            }
        }

        public float Progress
        {
            get
            {
                return progress;
            }
        }

        /// <summary>
        /// Linear fraction of the run, without the easing applied to Progress.
        /// </summary>
        public float PartElapsed
        {
            get
            {
                return 1.0f - time;
            }
        }

        public float PartLeft
        {
            get
            {
                return time;
            }
        }
    }

    public class AnimatedFloat : AnimatedEntity<float>
        {
            public override float Interpolate(float x1, float x2, float alpha1, float alpha2)
            {
                return x1 * alpha1 + x2 * alpha2;
            }
            
        }
    public class AnimatedDouble : AnimatedEntity<double>
    {
        public override double Interpolate(double x1, double x2, float alpha1, float alpha2)
        {
            return x1 * alpha1 + x2 * alpha2;
        }

    }

    public class AnimatedVector3 : AnimatedEntity<Vector3>
        {
            public override Vector3 Interpolate(Vector3 x1, Vector3 x2, float alpha1, float alpha2)
            {
                return x1 * alpha1 + x2 * alpha2;
            }
        }

        public class AnimatedVector2 : AnimatedEntity<Vector2>
        {
            public override Vector2 Interpolate(Vector2 x1, Vector2 x2, float alpha1, float alpha2)
            {
                return x1 * alpha1 + x2 * alpha2;
            }
        }

        public class AnimatedVector3D : AnimatedEntity<Vector3D>
        {
            public override Vector3D Interpolate(Vector3D x1, Vector3D x2, float alpha1, float alpha2)
            {
                return x1 * alpha1 + x2 * alpha2;
            }
        }

        public class AnimatedVector4D : AnimatedEntity<Vector4D>
        {
            public override Vector4D Interpolate(Vector4D x1, Vector4D x2, float alpha1, float alpha2)
            {
                return x1 * alpha1 + x2 * alpha2;
            }
        }

        public class AnimatedVector4 : AnimatedEntity<Vector4>
        {
            public override Vector4 Interpolate(Vector4 x1, Vector4 x2, float alpha1, float alpha2)
            {
                return x1 * alpha1 + x2 * alpha2;
            }
        }

        public class AnimatedQuaternion : AnimatedEntity<Quaternion>
        {
            public override Quaternion Interpolate(Quaternion x1, Quaternion x2, float alpha1, float alpha2)
            {
                // Slerp uses only alpha2 as the blend factor, and alpha1 is ignored.
                return Quaternion.Slerp(x1, x2, alpha2);
            }
        }

        public class AnimatedQuaternionD : AnimatedEntity<QuaternionD>
        {
            public override QuaternionD Interpolate(QuaternionD x1, QuaternionD x2, float alpha1, float alpha2)
            {
                return QuaternionD.Slerp(x1, x2, alpha2);
            }
        }
    }

/*
 * Drives per-frame animations of floats, doubles, vectors and quaternions through coroutines
 * started on an owner MonoBehaviour. Each ChangeValue call starts a new coroutine that moves from
 * the value reached so far toward the new target. It also bumps a shared id, so any older
 * coroutine still running exits at its next check without finishing. The wrapped animation object
 * does the interpolation and the per-frame callback; the typed subclasses only pair each value
 * type with its animation type.
 */
using System;
using System.Collections;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel
{
    // Animation wrappers for unity

    public class UnityAnimatedEntity<T, TAnimation> where TAnimation : AnimatedEntity<T>, new()
    {
        /// <summary>
        /// The initial value goes through ChangeValue with zero duration, so a coroutine is already
        /// running on the owner before the constructor returns.
        /// </summary>
        public UnityAnimatedEntity(T initialValue, Action<T> animationUpdate, MonoBehaviour owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");

            this._owner = owner;
            this._animationUpdate = animationUpdate;

            ChangeValue(initialValue);
        }

        public T Value
        {
            get { return _animation.Current; }
            set { ChangeValue(value); }
        }

        /// <summary>
        /// Set as soon as ChangeValue is called, so it reports the destination while Value is still
        /// moving toward it.
        /// </summary>
        public T Target { get; private set; }

        public void ChangeValue(
            T targetValue,
            float animationDuration = 0.0f,
            Action<bool> completion = null)
        {
            Target = targetValue;

            // Starting from the current value rather than the previous target lets an interrupting
            // animation carry on from wherever the old one stopped.
            var src = _animation.Current;
            var dst = targetValue;
            // Unity runs the coroutine up to its first yield inside StartCoroutine, so the id is
            // bumped before this call returns. If the owner's GameObject is deactivated or
            // destroyed, the coroutine stops and the completion is never called.
            _owner.StartCoroutine(AnimationCoroutine(src, dst, animationDuration, completion));
        }

        IEnumerator AnimationCoroutine(
            T src, T dst, float animationDuration,
            Action<bool> completion)
        {
            _animation.AnimationUpdate = _animationUpdate;
            var current = _animationId + 1;
            _animationId = current;
            // Time.time does not change within a frame, so elapsed time is 0 here and the wait
            // below happens only for a positive duration. For example, with 0.5 s starting at
            // 10.0, the next frame at 10.02 starts at elapsed 0.02, updates each frame until
            // elapsed reaches 0.5, then finishes.
            float startTime = Time.time;
            // wait for 1 frame if the animation has a duration
            if ((Time.time - startTime) < animationDuration)
                yield return null;

            // check if animation is being interrupted by new animation
            if (current != _animationId) yield break;
            else
            {
                _animation.SetValueWithAnimation(src, dst, Time.time - startTime, animationDuration);
                yield return null;
            }

            while ((Time.time - startTime) < animationDuration)
            {
                // A replaced run leaves without calling Finish, so its completion callback is
                // dropped.
                if (current != _animationId) yield break;
                _animation.Update(Time.time - startTime, animationDuration);
                yield return null;
            }

            // Reached once elapsed time passes the duration, or on the second frame when the
            // duration is zero.
            if (current == _animationId)
            {
                _animation.Finish(completion);
                yield break;
            }
            yield return null;
        }

        int _animationId;
        TAnimation _animation = new TAnimation();

        Action<T> _animationUpdate;
        MonoBehaviour _owner;
    }

    /// <summary>
    /// Each subclass only fixes T and its animation type, so callers need not spell out both
    /// generic arguments.
    /// </summary>
    public class UnityAnimatedFloat : UnityAnimatedEntity<float, AnimatedFloat>
    {
        public UnityAnimatedFloat(float initialValue, Action<float> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }
    public class UnityAnimatedDouble : UnityAnimatedEntity<double, AnimatedDouble>
    {
        public UnityAnimatedDouble(double initialValue, Action<double> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }

    public class UnityAnimatedVector3 : UnityAnimatedEntity<Vector3, AnimatedVector3>
    {
        public UnityAnimatedVector3(Vector3 initialValue, Action<Vector3> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }
    public class UnityAnimatedVector2 : UnityAnimatedEntity<Vector2, AnimatedVector2>
    {
        public UnityAnimatedVector2(Vector2 initialValue, Action<Vector2> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }

    public class UnityAnimatedVector3D : UnityAnimatedEntity<Vector3D, AnimatedVector3D>
    {
        public UnityAnimatedVector3D(Vector3D initialValue, Action<Vector3D> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }

    public class UnityAnimatedVector4D : UnityAnimatedEntity<Vector4D, AnimatedVector4D>
    {
        public UnityAnimatedVector4D(Vector4D initialValue, Action<Vector4D> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }

    public class UnityAnimatedVector4 : UnityAnimatedEntity<Vector4, AnimatedVector4>
    {
        public UnityAnimatedVector4(Vector4 initialValue, Action<Vector4> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }

    public class UnityAnimatedQuaternion : UnityAnimatedEntity<Quaternion, AnimatedQuaternion>
    {
        public UnityAnimatedQuaternion(Quaternion initialValue, Action<Quaternion> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }

    public class UnityAnimatedQuaternionD : UnityAnimatedEntity<QuaternionD, AnimatedQuaternionD>
    {
        public UnityAnimatedQuaternionD(QuaternionD initialValue, Action<QuaternionD> animationUpdate, MonoBehaviour owner) : base(initialValue, animationUpdate, owner)
        {
        }
    }
}

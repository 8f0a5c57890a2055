/*
 * Builds small frame-driven animations that a caller steps by calling Update with the elapsed time
 * each frame until HasEnded is true. The leaf animators either run one action once or move a float
 * over a duration and pass each value to a callback. The queue and parallel animators compose them
 * into sequences and groups. No animator has a reset, so a new one is built for each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrerel
{
	public abstract class Animator
	{
		public abstract bool HasEnded { get; }

		/// <summary>
		/// Once HasEnded is true, further updates are ignored, which also keeps QueueAnimator from
		/// indexing past its last child.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (!HasEnded)
			{
				UpdateImpl(deltaTime);
			}
		}

		protected abstract void UpdateImpl(float deltaTime);

		#region Builder

		public static Animator Single(Action action)
		{
			return new SingleAnimator(action);
		}

		public static Animator Lerp(float x0, float x1, float speed, Action<float> action)
		{
			return new LerpAnimator(x0, x1, speed, action);
		}

		public static Animator Queue(params Animator[] animators)
		{
			return new QueueAnimator(animators);
		}

		public static Animator Parallel(params Animator[] animators)
		{
			return new ParallelAnimator(animators);
		}

		#endregion
	}

	#region Animator implemetation

	class LerpAnimator : Animator
	{
		private float _x0, _x1, _currentTime, _duration;
		private Action<float> _action;

		public LerpAnimator(float x0, float x1, float speed, Action<float> action)
		{
			_x0 = x0;
			_x1 = x1;
			_currentTime = 0;
			// The duration comes from distance over speed: going from 1 to 0 at speed 10 takes 0.1
			// time units, and two updates of 0.05 pass 0.5 and then exactly 0.
			_duration = Math.Abs(x0 - x1) / speed;
			_action = action;
		}

		public override bool HasEnded
		{
			get { return _currentTime >= _duration; }
		}

		protected override void UpdateImpl(float deltaTime)
		{
			_currentTime += deltaTime;
			_action(HasEnded ? _x1 : UnityEngine.Mathf.Lerp(_x0, _x1, _currentTime / _duration));
		}
	}

	class SingleAnimator : Animator
	{
		private bool _hasEnded;
		private Action _action;

		public SingleAnimator(Action action)
		{
			_hasEnded = false;
			_action = action;
		}

		public override bool HasEnded
		{
			get { return _hasEnded; }
		}

		protected override void UpdateImpl(float deltaTime)
		{
			_hasEnded = true;
			_action();
		}
	}

	class QueueAnimator : Animator
	{
		private Animator[] _animators;
		private int _currentAnimatorIndex;

		public QueueAnimator(params Animator[] animators)
		{
			_animators = animators;
			_currentAnimatorIndex = 0;
		}

		public override bool HasEnded
		{
			get { return _currentAnimatorIndex >= _animators.Length; }
		}

		protected override void UpdateImpl(float deltaTime)
		{
			CurrentAnimator.Update(deltaTime);
			if (CurrentAnimator.HasEnded)
			{
				// A finished child only advances the index; the next child gets its first time
				// step on the following update, and an empty queue has ended from the start.
				++_currentAnimatorIndex;
			}
		}

		private Animator CurrentAnimator
		{
			get { return _animators[_currentAnimatorIndex]; }
		}
	}

	class ParallelAnimator : Animator
	{
		public ParallelAnimator(params Animator[] animators)
		{
			_animators = animators;
		}

		public override bool HasEnded
		{
			get { return _animators.All(x => x.HasEnded); }
		}

		protected override void UpdateImpl(float deltaTime)
		{
			foreach (var animator in _animators)
			{
				animator.Update(deltaTime);
			}
		}

		private Animator[] _animators;
	}
	#endregion
}

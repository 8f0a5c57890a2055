/*
 * Lazily created singleton whose Start and Stop take a tag. StopwatchInfo accumulates stopwatch
 * time over a window of frames. Once the window is full, it passes itself to a completion callback
 * and starts a new window.
 */
using System;
using System.Diagnostics;
using UnityEngine;
namespace Evrerel
{
	public class TimeLogger
	{
		private class StopwatchInfo
		{
			public Stopwatch stopwatch;
			public long maxCallCount;
            public long startFrame;

            public StopwatchInfo(long maxCallCount)
            {
                this.maxCallCount = maxCallCount;
                this.stopwatch = new Stopwatch();
                this.startFrame = Time.frameCount;
            }

            public void Start()
            {
                // A repeated Start does not restart timing, so time accumulates across Start and
                // Stop pairs within one window.
                if (stopwatch.IsRunning)
                {
                    return;
                }

                stopwatch.Start();
            }
            public void Stop()
            {
                Stop(null);
            }

            public void Stop(Action<StopwatchInfo> completion)
            {
                stopwatch.Stop();
                // Before the window is full, Stop only pauses the stopwatch and keeps its elapsed
                // time.
                if (IsComplete)
                {
                    if (completion != null)
                    {
                        completion(this);
                    }

                    Reset();
                }
            }

            private bool IsComplete
            {
                get
                {
                    // With maxCallCount 300 and startFrame 100, the window is full from frame 399
                    // on, because 399 minus 100 is 299.
                    return (Time.frameCount - startFrame) >= (maxCallCount - 1);
                }
            }

            private void Reset()
            {                
                stopwatch.Reset();
                // The next window starts at the current frame.
                startFrame = Time.frameCount;
            }
		}


        private static TimeLogger _instance;

        private TimeLogger()
        {
        }

        public static TimeLogger Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new TimeLogger();

                return _instance;
            }
        }

		public void Start(string tag, long maxCallCount = 300)
        {
            return; // turn off all feature of a class
		}

        public void Stop(string tag)
        {
            return; // turn off all feature of a class
		}
	}
}

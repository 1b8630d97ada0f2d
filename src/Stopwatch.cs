/*
 * Wraps the platform's System.Diagnostics.Stopwatch under the Crestron.SimplSharp namespace. Every
 * instance member forwards to one inner stopwatch created in the constructor, and every static
 * member forwards straight to the static members of the same type.
 */
using System;
using System.Diagnostics;

namespace Crestron.SimplSharp
{
    public class Stopwatch
    {
        readonly System.Diagnostics.Stopwatch m_pInternalStopWatch;

		public Stopwatch()
		{
            if (m_pInternalStopWatch != null)
			{
                m_pInternalStopWatch.Reset();
			    return;
			}

			// The inner stopwatch starts out stopped with zero elapsed time, so a new wrapper
			// reports IsRunning false until Start is called.
			m_pInternalStopWatch = new System.Diagnostics.Stopwatch();
        }

		public TimeSpan Elapsed { get { return m_pInternalStopWatch.Elapsed; } }

		public long ElapsedMilliseconds { get { return m_pInternalStopWatch.ElapsedMilliseconds;} }
		
		public long ElapsedTicks { get { return m_pInternalStopWatch.ElapsedTicks;} }

		public bool IsRunning { get { return m_pInternalStopWatch.IsRunning;} }

		public void Start()
		{
			m_pInternalStopWatch.Start();
		}

		public void Stop()
		{
			m_pInternalStopWatch.Stop();
		}

		public void Reset()
		{
			m_pInternalStopWatch.Reset();
		}

		public static long Frequency { get { return System.Diagnostics.Stopwatch.Frequency;} }

		public static bool IsHighResolution { get { return System.Diagnostics.Stopwatch.IsHighResolution;} }

		public static long GetTimestamp()
		{
			return System.Diagnostics.Stopwatch.GetTimestamp();
		}

		/// <summary>
		/// Returns a watch that is already running, so Elapsed starts counting from this call.
		/// </summary>
		public static Stopwatch StartNew()
		{
		    var stopWatch = new Stopwatch();
		    stopWatch.Start();
		    return stopWatch;
		}
	}
}

/*
 * Calls onTimedout on its own thread every interval. Failed doubles the interval up to
 * backoffMaximum seconds, Succeeded restores the normal one, PollNow wakes the thread at once and
 * Stop ends it. An exception from onTimedout is reported through onException.
 */
using System;
using System.Threading;


namespace SOLNOTEC.Support
	{
	//---------------------------------------------------------------------------
	public class SOLNOTECPolling : IDisposable
		{
		public Action<string>				onConsole;
		public Action<string, Exception>	onException;
		public Action						onTimedout;

		readonly AutoResetEvent	wake = new AutoResetEvent(false);
		volatile bool			stopped;
		/// <summary>
		/// seconds is the normal interval, and interval is the current wait, which backoff raises.
		/// </summary>
		int						seconds;
		int						interval;


		public int		backoffMaximum { get; set; }
		public bool		lowPriority { get; set; } = true;


		//-----------------------------------------------------------------------
		public void Start(int seconds)
			{
			onConsole?.Invoke(string.Format("SOLNOTECPolling Start({0})", seconds));
			this.seconds = seconds;
			interval = seconds;
			new Thread(run) { IsBackground = true,
							  Priority = lowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal }.Start();
			}


		//-----------------------------------------------------------------------
		public void Failed()
			{
			// For example, with seconds 60 and backoffMaximum 600, the interval goes 120, 240,
			// 480, 600. With a maximum below seconds, such as the default 0, the cap is seconds
			// and there is no backoff.
			interval = Math.Min(Math.Max(backoffMaximum, seconds), interval * 2);
			}


		//-----------------------------------------------------------------------
		public void Succeeded()
			{
			interval = seconds;
			}


		//-----------------------------------------------------------------------
		public void PollNow()
			{
			// The event auto-resets, so several PollNow calls before the thread wakes give only
			// one poll.
			wake.Set();
			}


		//-----------------------------------------------------------------------
		public void Stop()
			{
			// stopped is set before the wake, so the woken thread returns. A poll already running
			// finishes first.
			stopped = true;
			wake.Set();
			}


		//-----------------------------------------------------------------------
		public void Dispose()
			{
			Stop();
			}


		//-----------------------------------------------------------------------
		void run()
			{
			while (true)
				{
				// The first poll comes after a full interval, not at Start. The interval is read
				// again on each loop, so Failed and Succeeded take effect at the next wait.
				wake.WaitOne(TimeSpan.FromSeconds(interval));
				if (stopped)
					return;
				try
					{
					onTimedout?.Invoke();
					}
				catch (Exception e)
					{
					// The loop keeps running after an exception, and Failed is not called for it.
					onException?.Invoke("SOLNOTECPolling onTimedout", e);
					}
				}
			}
		}
	}

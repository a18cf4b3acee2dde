/*
 * Helpers for WinForms timers: one stops a timer from inside its own Tick handler, and the other
 * restarts a timer.
 */
using System.Windows.Forms;
using System;

namespace Utils
{
	public static class TimerHelper
	{
		public static void DisableTimerTickEvent( object sender, EventArgs ea )
		{
			Timer tmr = sender as Timer;
			if (tmr != null)
				tmr.Enabled = false;
		}
		public static void RestartTimerAtFullIntervall(Timer timer)
		{
			timer.Enabled = false;
			timer.Interval = timer.Interval;
			timer.Enabled = true;
		}
	}
}

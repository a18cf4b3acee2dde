using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace Utils
{
	public static class Timers
	{
		public class WaitMin
		{ // Diese Klasse verzögert eine bestimmte minimale Zeit.
		  // Ideal sind Zeiten nutzbar die über 2000µs liegen. Ansonsten Systenbedingt eher ungenau.
			TimerHighRes ht = new TimerHighRes();

			public WaitMin()
			{
				this.Start();
			}

			/// <summary>
			/// Start des Zeitnehmens initialisieren
			/// </summary>
			public void Start()
			{
				this.ht.StpWatchStart();
			}

			/// <summary>
			/// Wartet bis auch falls erfor. die eingestellte Zeit abgelaufen ist
			/// </summary>
			/// <param name="minWaitTime">Die Minimale Wartezeit in ms</param>
			/// <returns>Wartezeit hat gebraucht und ist abgelaufen</returns>
			public bool Wait(int minWaitTime)
			{
				// Elapsed time is cast to int, so after about 24 days the cast wraps.
				int wait = minWaitTime - (int)ht.StpWatchSplit();
				bool ret = wait > 0;
				if (ret)
					Thread.Sleep(wait);
				return ret;
			}

			/// <summary>
			/// Prüft ob eine Wartezeit nötig ist bis zu der ausgehenden Zeit
			/// </summary>
			public bool IsWaitRequired(int minWaitTime)
			{
				int wait = minWaitTime - (int)ht.StpWatchSplit();
				return wait > 0;
			}

			/// <summary>
			/// Gibt die verflossenen Zeit seit dem letzten Start() zurück in ms
			/// </summary>
			/// <returns>Zeit in ms</returns>
			public long StpWatchSplit()
			{
				return ht.StpWatchSplit();
			}
		}

		public class TimerHighRes
		{
			public const long GUARANTEED_TIMEDIFF = 31536000; // 1 Jahr ist garantiert; wenn StpWatchSplit eine kleinere 
			                                                  // Zeit anzeigt, stimmt etwas nicht!

			public readonly long Frequency; // in Hz je sec
			public readonly long FrequencyInMs; // in Hz je ms

			private long fStartTick; // Startzeit

			/// <summary>
			/// QueryPerformanceFrequency: Number of times per second the counter is
			/// incremented. Available on Quadrocore, Dual-Core, dual CPU and HyperThreading.)
			/// Might be unavailable on some systems ... so be sure to call IsHighFrequencyTimerAvailable() 
			/// </summary>
			[DllImport("kernel32.dll")]
			static extern bool QueryPerformanceFrequency(out long countsPerSecond);

			/// <summary>
			/// Accuracy: end result error is +/- 1 counter increment. 
			/// </summary>
			[DllImport("kernel32.dll")]
			static extern bool QueryPerformanceCounter(out long count);

			public TimerHighRes()
			{
				if (!QueryPerformanceFrequency(out Frequency))
				{
					throw new Exception("The high resolution timer is not available on this device.");
				}

				// Integer division; frequencies below 1000 Hz give zero and later division by
				// zero.
				FrequencyInMs = Frequency / 1000;

				fStartTick = GetPerformanceCount();

				// Ensures the counter range covers at least the guaranteed span before use.
				if (GetMaxTimeDiff() < GUARANTEED_TIMEDIFF)
				{
					throw new Exception("Max Time StpWatchSplit() < GUARANTEED_TIMEDIFF!");
				}
			}
			public long GetTimestampMs()
			{   // in ms, stimmt natürlich nicht genau, sind nur Ticks den TimerHiRes Frequenz
				long time;
				QueryPerformanceCounter(out time);
				return (long)Math.Round(time / (double)FrequencyInMs);
			}
			public long GetPerformanceCount()
			{
				long time;
				QueryPerformanceCounter(out time);
				return time;
			}
			/// <summary>
			/// Example: at 10 MHz, Int64.MaxValue/1e7*2-1 is about 1.8e12.
			/// </summary>
			public long GetMaxTimeDiff() { return Int64.MaxValue / Frequency * 2 - 1; }

			public void StpWatchStart()
			{ // Setze den Startpunkt bei der nächsten Zeitmessung
				fStartTick = GetPerformanceCount();
			}
			public long StpWatchSplit()
			{ // Liefert die seit dem Startpunkt verstrichene Zeit in ms
				long now = GetPerformanceCount();
				// Rounds to the nearest ms; the result can be negative if the counter went back.
				return (long)Math.Round((now - fStartTick) / (double)FrequencyInMs);
			}
		}
	}
}

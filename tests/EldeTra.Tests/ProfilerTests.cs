using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Language;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using Xunit;
using Profiler = EldeTra.MVVM.ProfilerNew.Profiler;
using SetPointRow = EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>;
using SetPointRows = EldeTra.lib.PropertyCollection.PropertyRecords<EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>>;

namespace EldeTra.Tests
{
	/// <summary>
	/// Setpoint programs run by ProfilerNew's Profiler (the model behind VMProfiler's Start/Next/Pause/Stop/Open/Save),
	/// with a program adapter (ProfilerDataFluke7011) or the reader's own set-point rows, and a reader of the test's own
	/// at the reader boundary (VMProfiler itself holds WPF types). The profiler's DispatcherTimer belongs to the thread
	/// that first starts it, so every timed test runs on one thread that pumps its dispatcher. (Mono's DispatcherTimer
	/// posts its ticks from a thread-pool timer, so a tick posted before Stop may still run; the reader therefore
	/// notes each step when it is told, not when it is done with it.)
	/// </summary>
	[Collection("Controller")]
	public class ProfilerTests
	{
		#region program steps the way VMProfiler drives them

		/// <summary>VMProfiler.OnRunRelayCommandStart, not paused, start now.</summary>
		internal static void Start(MBasicInstrumentReaderWithProfiler reader, SetPointRows rows, IProfilerData data)
		{
			data?.DoStartAtTime(false, DateTime.Now, -1);
			Profiler.Instance.Setup(reader, rows, data);
			Profiler.Instance.DoStartAtTime(false, DateTime.Now, null);
			Profiler.Instance.Start(reader, rows, data);
		}

		/// <summary>VMProfiler.OnRunRelayCommandStart while paused (program with adapter data).</summary>
		private static void Resume(ProbeReader reader, SetPointRows rows)
		{
			Profiler.Instance.UpdateStartTime2();
			Profiler.Instance.GoAhead(reader, rows, null);
		}

		private static ProfilerDataFluke7011 Program(double durationInSec, params double[] temperatures)
		{
			var data = new ProfilerDataFluke7011();
			data.Initialize(new ObservableCollection<ObservableRecord>(temperatures.Select((t, i) =>
			{
				ObservableRecord step = data.CreateDefault(i + 1);
				step.GetProperty(PropertyKeysE.Temperature).Value = t;
				step.GetProperty(PropertyKeysE.DurationInHours).Value = 0.0;
				step.GetProperty(PropertyKeysE.DurationInSec).Value = durationInSec;
				return step;
			})), true);
			return data;
		}

		/// <summary>Rows as VMProfiler.OnRunRelayCommandAdd makes them: copies of the reader's template row.</summary>
		private static SetPointRows Rows(ProbeReader reader, string hours, string minutes, string seconds, params double[] temperatures)
		{
			var rows = new SetPointRows();
			foreach (double t in temperatures)
			{
				var row = new SetPointRow(reader.TemplateRecord);
				row.Get(PropertyKeysE.DurationInHours).Value = hours;
				row.Get(PropertyKeysE.DurationInMin).Value = minutes;
				row.Get(PropertyKeysE.DurationInSec).Value = seconds;
				row.Get(PropertyKeysE.Temperature).Value = t.ToString(CultureInfo.InvariantCulture);
				rows.Records.Add(row);
			}
			return rows;
		}

		#endregion

		[Fact]
		public void Program_SetsTheStepsSetpointsInOrder_EachAfterThePreviousDuration_AndCompletes()
		{
			OnProfilerThread(() =>
			{
				var reader = new ProbeReader();
				ProfilerDataFluke7011 data = Program(0.3, 20, 30, 40);

				Start(reader, new SetPointRows(), data);
				Assert.Equal(Profiler.StatusE.Started, Profiler.Instance.Status);
				PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 5);

				Assert.Equal(Profiler.StatusE.Completed, Profiler.Instance.Status);
				Assert.Equal(new[] { "20/0", "30/1", "40/2" }, reader.Told());
				Assert.All(data.Records.Records, r => Assert.Equal(StatusE.Completed, r.GetProperty(PropertyKeysE.Status).Value));
				DateTime[] starts = data.Records.Records.Select(r => (DateTime)r.GetProperty(PropertyKeysE.Start).Value).ToArray();
				Assert.Equal(TimeSpan.FromSeconds(0.6), starts[2] - starts[0]);
				// Each step reaches the reader at its start, not before.
				for (int i = 0; i < 3; i++)
				{
					Assert.True(reader.Times[i] >= starts[i], "step " + i + " told early");
				}
			});
		}

		#region step times

		[Fact]
		public void StepTimes_FollowEachOthersDurations_FromTheStartTime_KeepingTheStepsUpToBeginAfter()
		{
			EnsureLanguage();
			var reader = new ProbeReader();
			var ten = new DateTime(2026, 1, 5, 10, 0, 0);

			// Set-point rows: hours, minutes and seconds all count.
			SetPointRows rows = Rows(reader, "1", "2", "30", 20, 30, 40);
			Profiler.Instance.Setup(reader, rows, null);
			Profiler.Instance.DoStartAtTime(true, ten, null);
			Assert.Equal(new[] { ten, ten.AddSeconds(3750), ten.AddSeconds(7500) }, rows.Records.Select(r => (DateTime)r.Get(PropertyKeysE.Start).Value));
			Assert.All(rows.Records, r => Assert.Equal(MSetPointBase.StatusE.Initialized, r.Get(PropertyKeysE.Status).Value));

			Profiler.Instance.DoStartAtTime(true, ten.AddHours(5), Profiler.Instance.TimeTable.Steps[0]);
			Assert.Equal(new[] { ten, ten.AddHours(5), ten.AddHours(5).AddSeconds(3750) }, rows.Records.Select(r => (DateTime)r.Get(PropertyKeysE.Start).Value));

			// Adapter records: the same rule by step index; every step goes back to Initialized.
			ProfilerDataFluke7011 data = Program(15, 20, 30, 40);
			data.Records.Records[1].GetProperty(PropertyKeysE.DurationInHours).Value = 2.0;
			data.UpdateStartTime(ten);
			data.DoStartAtTime(true, ten.AddDays(1), 0);
			Assert.Equal(new[] { ten, ten.AddDays(1), ten.AddDays(1).AddHours(2).AddSeconds(15) }, data.Records.Records.Select(r => (DateTime)r.GetProperty(PropertyKeysE.Start).Value));
			Assert.All(data.Records.Records, r => Assert.Equal(StatusE.Initialized, r.GetProperty(PropertyKeysE.Status).Value));
		}

		#endregion

		#region set-point rows, pause, next and stop

		[Fact]
		public void SetPointRows_TellTheReaderEachStepsStartAndEnd_BeforeTheNextStep_EvenWhenTheReaderIsSlow()
		{
			OnProfilerThread(() =>
			{
				// The reader takes longer than the profiler's timer interval; the timer must not start
				// a step twice or run ahead of the step before.
				var reader = new ProbeReader { Delay = 150 };
				SetPointRows rows = Rows(reader, "0", "0", "0.3", 20, 30, 40);

				Start(reader, rows, null);
				PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 5);

				Assert.Equal(Profiler.StatusE.Completed, Profiler.Instance.Status);
				Assert.Equal(new[] { "20/0 Running", "20/0 Completed", "30/1 Running", "30/1 Completed", "40/2 Running", "40/2 Completed" }, reader.Told(withStatus: true));
				var secondStart = (DateTime)rows.Records[1].Get(PropertyKeysE.Start).Value;
				Assert.True(reader.Times[2] >= secondStart);
			});
		}

		[Fact]
		public void Pause_HoldsTheProgram_EvenWhileTheReaderIsBeingTold_AndStartResumesWithTheRunningStepAgain()
		{
			OnProfilerThread(() =>
			{
				var reader = new ProbeReader { Delay = 300 };
				var rows = new SetPointRows();
				Start(reader, rows, Program(0.3, 20, 30));
				PumpUntil(() => reader.Entered == 1, 3);

				Profiler.Instance.Pause();
				PumpUntil(() => false, 1);
				Assert.Equal(Profiler.StatusE.Paused, Profiler.Instance.Status);
				Assert.Equal(new[] { "20/0" }, reader.Told());

				Resume(reader, rows);
				PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 4);
				Assert.Equal(new[] { "20/0", "20/0", "30/1" }, reader.Told());
			});
		}

		[Fact]
		public void Next_SkipsTheRunningStep_AndStopEndsTheProgram()
		{
			OnProfilerThread(() =>
			{
				var reader = new ProbeReader();
				ProfilerDataFluke7011 data = Program(3600, 20, 30, 40);
				Start(reader, new SetPointRows(), data);
				PumpUntil(() => reader.Told().Length == 1, 3);

				Profiler.Instance.Next();
				PumpUntil(() => reader.Told().Length == 2, 3);
				PumpUntil(() => false, 0.1);
				Assert.Equal(new[] { "20/0", "30/1" }, reader.Told());
				Assert.Equal(StatusE.Skipped, data.Records.Records[0].GetProperty(PropertyKeysE.Status).Value);

				Profiler.Instance.Stop();
				Assert.Equal(Profiler.StatusE.Stopped, Profiler.Instance.Status);
				Profiler.Instance.TimeTable.Steps[2].Record.GetProperty(PropertyKeysE.Start).Value = DateTime.Now;
				PumpUntil(() => false, 0.5);
				Assert.Equal(new[] { "20/0", "30/1" }, reader.Told());
			});
		}

		#endregion

		[Fact]
		public void SaveAndOpen_RoundTripTheProgram()
		{
			EnsureLanguage();
			string file = Path.Combine(Path.GetTempPath(), "ProfilerTests-" + Guid.NewGuid().ToString("N") + ".prf");
			ProfilerDataFluke7011 data = Program(12.5, 20.5, -3);
			data.Records.Records[1].GetProperty(PropertyKeysE.Status).Value = StatusE.Skipped;
			SetPointRows rows = Rows(new ProbeReader(), "0", "1", "0", 21.5);

			// VMProfiler.OnRunRelayCommandSave, then OnRunRelayCommandOpen into a fresh window.
			rows.Serialize(file);
			data.Serialize(file + ".newprofilerversion");
			var openedRows = new SetPointRows();
			var opened = new ProfilerDataFluke7011();
			openedRows.Deserialize(file);
			opened.Deserialize(file + ".newprofilerversion");
			File.Delete(file);
			File.Delete(file + ".newprofilerversion");

			Assert.Equal(Shown(data), Shown(opened));
			Assert.Equal(StatusE.Skipped, opened.Records.Records[1].GetProperty(PropertyKeysE.Status).Value);
			Assert.Equal(-3.0, opened.Records.Records[1].GetProperty(PropertyKeysE.Temperature).Value);
			Assert.Equal(rows.Records.Single().Properties.Select(p => p.Key + "=" + p.Value), openedRows.Records.Single().Properties.Select(p => p.Key + "=" + p.Value));
		}

		private static IEnumerable<string> Shown(ProfilerDataBase data)
		{
			return data.Records.Records.SelectMany(r => r.Record.Select(p => p.GetName() + "=" + p.Value + ":" + p.GetContentType().Name));
		}

		#region reader and dispatcher

		/// <summary>
		/// A reader at the end of the profiler: takes each step's setpoint the way the adapter readers do
		/// (MFluke7011Reader, MKambicTempBathReader: skip a completed step) or, for set-point rows, like the
		/// template readers (MG2Reader: the row's value), taking Delay ms as an instrument would.
		/// </summary>
		private class ProbeReader : MBasicInstrumentReaderWithProfiler
		{
			private readonly List<string> _told = new List<string>();
			public readonly List<DateTime> Times = new List<DateTime>();
			public int Delay;
			public volatile int Entered;

			/// <summary>"setpoint/index", with the row's status when asked, in the order the profiler told them.</summary>
			public string[] Told(bool withStatus = false)
			{
				lock (_told)
				{
					return _told.Select(t => withStatus ? t : t.Split(' ')[0]).ToArray();
				}
			}

			protected override void Profiler_RegisterProperties()
			{
				TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Temperature, "Temperature", "0", "e"));
			}

			public override bool Profiler_NotificationReceived(SetPointRow setPoint, int index = 0, Step step = null)
			{
				double value;
				if (step?.Record != null)
				{
					Dictionary<Enum, IObservableProperty> p = step.Record.GetProperties(new List<Enum> { PropertyKeysE.Temperature, PropertyKeysE.Status });
					if ((StatusE)p[PropertyKeysE.Status].Value == StatusE.Completed) return true;
					value = (double)p[PropertyKeysE.Temperature].Value;
				}
				else
				{
					value = Convert.ToDouble(setPoint.GetValue(PropertyKeysE.Temperature), CultureInfo.InvariantCulture);
				}
				string status = setPoint == null ? "" : " " + setPoint.Get(PropertyKeysE.Status).Value;
				lock (_told)
				{
					Times.Add(DateTime.Now);
					_told.Add(value.ToString(CultureInfo.InvariantCulture) + "/" + index + status);
				}
				Entered++;
				Thread.Sleep(Delay);
				return true;
			}
		}

		/// <summary>Runs the dispatcher of this thread until done() or the time is up.</summary>
		internal static void PumpUntil(Func<bool> done, double seconds)
		{
			var frame = new DispatcherFrame();
			var poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
			DateTime end = DateTime.Now.AddSeconds(seconds);
			poll.Tick += (s, e) =>
			{
				if (done() || DateTime.Now > end)
				{
					poll.Stop();
					frame.Continue = false;
				}
			};
			poll.Start();
			Dispatcher.PushFrame(frame);
		}

		private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
		private static readonly Thread ProfilerThread = StartProfilerThread();

		private static Thread StartProfilerThread()
		{
			var thread = new Thread(() => { foreach (Action a in Work.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = "profiler" };
			thread.Start();
			return thread;
		}

		internal static void OnProfilerThread(Action body)
		{
			EnsureLanguage();
			Exception failure = null;
			using (var done = new ManualResetEventSlim())
			{
				Work.Add(() =>
				{
					try { body(); }
					catch (Exception e) { failure = e; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
		}

		/// <summary>
		/// LanguageMan (step status texts) loads Settings\Language\English.lng from the application directory.
		/// </summary>
		private static void EnsureLanguage()
		{
			// What the program's start does: the application directory with the shipped language file.
			InstrumentFamiliesTests.PrepareApplicationDirectory();
		}

		#endregion
	}
}

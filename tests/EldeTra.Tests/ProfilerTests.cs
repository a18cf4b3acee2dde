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
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.FCR;
using EldeTra.MVVM.Fluke7011;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.Virtual.Type1;
using Xunit;
using Profiler = EldeTra.MVVM.ProfilerNew.Profiler;
using SetPointRow = EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>;
using SetPointRows = EldeTra.lib.PropertyCollection.PropertyRecords<EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>>;

namespace EldeTra.Tests
{
	/// <summary>
	/// Setpoint programs run by ProfilerNew's Profiler (the model behind VMProfiler's Start/Next/Pause/Stop/Open/Save;
	/// VMProfiler itself holds WPF types): programs of the Fluke 7011 bath's adapter (ProfilerDataFluke7011) told to
	/// its reader, connected through the Controller to the stand-in bath of ApiTests, and set-point rows told to the
	/// Shinko FCR's reader on the stand-in of BathFamiliesTests (the virtual instrument, the main window's button, gives
	/// the rows of the tests that run none). The profiler's DispatcherTimer belongs to the thread that first starts it,
	/// so every timed test runs on one thread that pumps its dispatcher.
	/// </summary>
	[Collection("Controller")]
	public class ProfilerTests : IClassFixture<ApiTests.ConnectedBath>, IDisposable
	{
		private readonly MFluke7011Reader _bath;
		private readonly MVirtualType1Reader _virtual;

		public ProfilerTests(ApiTests.ConnectedBath connected)
		{
			_bath = (MFluke7011Reader)connected.Reader;
			List<UniqueKey> before = Controller.Instance.BasicReaders.Keys.ToList();
			Controller.Instance.ActivateVirtualInstrument();
			_virtual = (MVirtualType1Reader)Controller.Instance.BasicReaders.Single(r => !before.Contains(r.Key)).Value;
		}

		public void Dispose()
		{
			Controller.Instance.DisconnectInstrument(_virtual.ConcreteComm);
		}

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
		private static void Resume(MBasicInstrumentReaderWithProfiler reader, SetPointRows rows)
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
		private static SetPointRows Rows(MBasicInstrumentReaderWithProfiler reader, PropertyKeysE setPointKey, string hours, string minutes, string seconds, params double[] setPoints)
		{
			var rows = new SetPointRows();
			foreach (double t in setPoints)
			{
				var row = new SetPointRow(reader.TemplateRecord);
				row.Get(PropertyKeysE.DurationInHours).Value = hours;
				row.Get(PropertyKeysE.DurationInMin).Value = minutes;
				row.Get(PropertyKeysE.DurationInSec).Value = seconds;
				row.Get(setPointKey).Value = t.ToString(CultureInfo.InvariantCulture);
				rows.Records.Add(row);
			}
			return rows;
		}

		#endregion

		[Fact]
		public void Program_SetsTheStepsSetpointsInOrder_EachAfterThePreviousDuration_AndCompletes_EvenWhenTheBathIsBusy()
		{
			OnProfilerThread(() =>
			{
				ProfilerDataFluke7011 data = Program(0.3, 25, 30, 40);
				using (var told = new BathSetPoints(_bath))
				{
					Start(_bath, new SetPointRows(), data);
					Assert.Equal(Profiler.StatusE.Started, Profiler.Instance.Status);
					PumpUntil(() => told.Values.Length == 1, 3);
					// Another user of the bath's port holds it for longer than a step: the reader, told the second
					// step, waits for it, and the timer must not run ahead to the third step meanwhile.
					_bath.SerialPort.Lock("ProfilerTests");
					SleepPast(data, 1);
					PumpUntil(() => false, 0.7);
					object[] held = data.Records.Records.Select(r => r.GetProperty(PropertyKeysE.Status).Value).ToArray();
					_bath.SerialPort.Unlock("ProfilerTests");
					PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 5);

					Assert.Equal(new object[] { StatusE.Completed, StatusE.Running, StatusE.Initialized }, held);
					Assert.Equal(Profiler.StatusE.Completed, Profiler.Instance.Status);
					Assert.Equal(new[] { 25.0, 30, 40 }, told.Values);
					Assert.All(data.Records.Records, r => Assert.Equal(StatusE.Completed, r.GetProperty(PropertyKeysE.Status).Value));
					DateTime[] starts = data.Records.Records.Select(r => (DateTime)r.GetProperty(PropertyKeysE.Start).Value).ToArray();
					Assert.Equal(TimeSpan.FromSeconds(0.6), starts[2] - starts[0]);
					// Each step reaches the bath at its start, not before.
					for (int i = 0; i < 3; i++)
					{
						Assert.True(told.Times[i] >= starts[i], "step " + i + " told early");
					}
				}
			});
		}

		#region step times

		[Fact]
		public void StepTimes_FollowEachOthersDurations_FromTheStartTime_KeepingTheStepsUpToBeginAfter()
		{
			EnsureLanguage();
			var ten = new DateTime(2026, 1, 5, 10, 0, 0);

			// Set-point rows: hours, minutes and seconds all count.
			SetPointRows rows = Rows(_virtual, PropertyKeysE.V1SetPoint1, "1", "2", "30", 20, 30, 40);
			Profiler.Instance.Setup(_virtual, rows, null);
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
		public void SetPointRows_StartAndEndEachStep_BeforeTheNextStep_AndTheirSetPointsReachTheBath()
		{
			using (var device = new BathFamiliesTests.FcrDevice())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.ShinkoFCR), device.ProgramEnd, "ShinkoFCR", "FCR-P", "");
				var fcr = (MFCRReader)InstrumentFamiliesTests.Connect(iosp);
				try
				{
					OnProfilerThread(() =>
					{
						SetPointRows rows = Rows(fcr, PropertyKeysE.Temperature, "0", "0", "0.3", 20, 30, 40);
						Start(fcr, rows, null);
						// Each row's status as the profiler moves it on, and the bath's set point at each end.
						var told = new List<string>();
						for (int i = 0; i < rows.Records.Count; i++)
						{
							SetPointRow row = rows.Records[i];
							string step = i + " ";
							row.Get(PropertyKeysE.Status).PropertyChanged += (s, e) =>
							{
								string status = row.Get(PropertyKeysE.Status).Value.ToString();
								told.Add(step + status + (DateTime.Now < (DateTime)row.Get(PropertyKeysE.Start).Value ? " early" : "") + (status == "Completed" ? " " + device.SetPoint : ""));
							};
						}
						PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 5);

						Assert.Equal(Profiler.StatusE.Completed, Profiler.Instance.Status);
						Assert.Equal(new[] { "0 Running", "0 Completed 20", "1 Running", "1 Completed 30", "2 Running", "2 Completed 40" }, told);
					});
				}
				finally
				{
					InstrumentFamiliesTests.Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void Pause_HoldsTheProgram_EvenWhileTheReaderIsBeingTold_AndStartResumesWithTheRunningStepAgain()
		{
			OnProfilerThread(() =>
			{
				var rows = new SetPointRows();
				ProfilerDataFluke7011 data = Program(0.3, 50, 60);
				using (var told = new BathSetPoints(_bath))
				{
					// The bath's port is held, so the reader is still being told the first step when Pause comes.
					_bath.SerialPort.Lock("ProfilerTests");
					Start(_bath, rows, data);
					PumpUntil(() => (StatusE)data.Records.Records[0].GetProperty(PropertyKeysE.Status).Value == StatusE.Running, 3);
					Profiler.Instance.Pause();
					_bath.SerialPort.Unlock("ProfilerTests");
					PumpUntil(() => false, 1);
					Assert.Equal(Profiler.StatusE.Paused, Profiler.Instance.Status);
					Assert.Equal(new[] { 50.0 }, told.Values);

					// Set by hand while paused; resuming sets the running step's temperature again.
					_bath.SendSetPt(Fluke7011Key.SetPtTemperature, Physics.UnitMan.Instance.ToSI(55, Physics.UnitE.TemperatureInCelsius));
					PumpUntil(() => told.Values.Length == 2, 3);
					Resume(_bath, rows);
					PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 4);
					Assert.Equal(new[] { 50.0, 55, 50, 60 }, told.Values);
				}
			});
		}

		[Fact]
		public void Next_SkipsTheRunningStep_AndStopEndsTheProgram()
		{
			OnProfilerThread(() =>
			{
				ProfilerDataFluke7011 data = Program(0.5, 70, 80, 90);
				using (var told = new BathSetPoints(_bath))
				{
					Start(_bath, new SetPointRows(), data);
					PumpUntil(() => told.Values.Length == 1, 3);

					Profiler.Instance.Next();
					PumpUntil(() => told.Values.Length == 2, 3);
					PumpUntil(() => false, 0.1);
					Assert.Equal(new[] { 70.0, 80 }, told.Values);
					Assert.Equal(StatusE.Skipped, data.Records.Records[0].GetProperty(PropertyKeysE.Status).Value);

					Profiler.Instance.Stop();
					Assert.Equal(Profiler.StatusE.Stopped, Profiler.Instance.Status);
					SleepPast(data, 2);
					PumpUntil(() => false, 0.3);
					Assert.Equal(new[] { 70.0, 80 }, told.Values);
				}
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
			SetPointRows rows = Rows(_virtual, PropertyKeysE.V1SetPoint1, "0", "1", "0", 21.5);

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

		#region bath and dispatcher

		/// <summary>
		/// The bath's set point in °C as its reader reads it back (it does at once after sending one), each new value
		/// with the time it was read.
		/// </summary>
		private sealed class BathSetPoints : IDisposable
		{
			private readonly MFluke7011Reader _reader;
			private readonly List<double> _values = new List<double>();
			private readonly List<DateTime> _times = new List<DateTime>();
			private double _last;

			public BathSetPoints(MFluke7011Reader reader)
			{
				_reader = reader;
				_last = Read();
				_reader.EvtDataUpdateComplete += OnRead;
			}

			public double[] Values { get { lock (_values) return _values.ToArray(); } }

			public DateTime[] Times { get { lock (_values) return _times.ToArray(); } }

			private double Read()
			{
				return _reader.Data.GetValueInUnitMachine(Fluke7011Key.SetPtTemperature.ToString());
			}

			private void OnRead()
			{
				lock (_values)
				{
					double value = Read();
					if (value != _last)
					{
						_last = value;
						_values.Add(value);
						_times.Add(DateTime.Now);
					}
				}
			}

			public void Dispose()
			{
				_reader.EvtDataUpdateComplete -= OnRead;
			}
		}

		/// <summary>
		/// Keeps this thread, and so its dispatcher, busy until just after the step's start: a tick the profiler's
		/// timer posts for that start runs after it. (Mono's DispatcherTimer may post it up to a millisecond early,
		/// and a tick that finds the step not yet due sets the timer again instead.)
		/// </summary>
		private static void SleepPast(ProfilerDataFluke7011 data, int step)
		{
			var start = (DateTime)data.Records.Records[step].GetProperty(PropertyKeysE.Start).Value;
			Thread.Sleep(Math.Max(0, (int)(start.AddMilliseconds(50) - DateTime.Now).TotalMilliseconds));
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

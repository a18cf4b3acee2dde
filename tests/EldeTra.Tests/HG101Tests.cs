/*
 * Tests the HG-101 wrapper and driver against two fake generators that share one Bench fixture
 * across the tests. The constructor sets the driver's static port list so the HG-201 comes before
 * the HG-101, which means Connect has to tell the devices apart by their identification. Each
 * FakeGenerator answers from public fields that the tests set before a call and check after it.
 * Setting Silent mutes a generator, so wrapper calls on it come back ERRONEOUS.
 */
using System;
using System.Globalization;
using Xunit;
using Driver = HG101Driver.HG101Driver;
using Wrapper = HG101Wrapper.HG101Wrapper;

namespace EldeTra.Tests
{
	/// <summary>
	/// HG101Wrapper and HG101Driver against stand-in generators at the far end of socat pty pairs.
	/// </summary>
	public class HG101Tests : IClassFixture<HG101Tests.Bench>
	{
		private readonly Bench _bench;
		private readonly Wrapper _hg101 = new Wrapper();

		public HG101Tests(Bench bench)
		{
			_bench = bench;
			// Driver.PortNames is static, so every test instance sets it again. The other
			// generator is listed first on purpose.
			Driver.PortNames = new[] { bench.Other.ProgramEnd, bench.Generator.ProgramEnd };
		}

		[Fact]
		public void Connect_FindsTheGeneratorByItsIdentification()
		{
			double fw = 0;
			// With the HG-101 muted, only the HG-201 answers, and Connect must not accept a device
			// with the wrong identification.
			_bench.Generator.Silent = true;
			try
			{
				Assert.Equal(Wrapper.ResultE.ERRONEOUS, _hg101.Connect());
			}
			finally
			{
				// The Bench is shared across tests, so Silent is reset in finally to keep later
				// tests from meeting a mute generator.
				_bench.Generator.Silent = false;
			}
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.GetFirmware(ref fw));
			Assert.Equal(1.05, fw);
		}

		[Fact]
		public void GetRH_ReturnsTenthsOfPercent()
		{
			double rh = 0;
			_bench.Generator.Rh = 412;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.GetRH(ref rh));
			Assert.Equal(412, rh);
		}

		[Fact]
		public void GetTemperature_ReturnsDegreesCelsius()
		{
			double t = 0;
			_bench.Generator.T = 224;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.GetTemperature(ref t));
			// The generator holds tenths, so 224 becomes 22.4 °C; the comparison allows for binary
			// rounding to 9 decimals.
			Assert.Equal(22.4, t, 9);
		}

		[Fact]
		public void SetRHw_WritesTheSetpoint()
		{
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.SetRHw(157));
			Assert.Equal(157, _bench.Generator.RhSet);
		}

		[Fact]
		public void SetManualMode_SwitchesControlOff()
		{
			_bench.Generator.Ctrl = 1;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.SetManualMode());
			Assert.Equal(0, _bench.Generator.Ctrl);
		}

		[Fact]
		public void SilentGenerator_TimesOutAsFailure()
		{
			double rh = -1;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			_bench.Generator.Silent = true;
			try
			{
				Assert.Equal(Wrapper.ResultE.ERRONEOUS, _hg101.GetRH(ref rh));
				// A failed read is expected to leave the ref argument at its old value.
				Assert.Equal(-1, rh);
			}
			finally
			{
				_bench.Generator.Silent = false;
			}
		}

		/// <summary>
		/// Two stand-in devices: the HG-101 and, on a port scanned before it, another generator.
		/// </summary>
		public class Bench : IDisposable
		{
			public FakeGenerator Other { get; } = new FakeGenerator("Fensor HG-201");
			public FakeGenerator Generator { get; } = new FakeGenerator("Fensor HG-101");

			public void Dispose()
			{
				Other.Dispose();
				Generator.Dispose();
			}
		}

		/// <summary>
		/// Stand-in humidity generator on the far end of a socat pty pair; answers each "\r"-ended
		/// command from its own state.
		/// </summary>
		public sealed class FakeGenerator : PtyDevice
		{
			private readonly string _id;

			public volatile bool Silent;
			public double Rh = 157, T = 224, RhSet = 0, Ctrl = 1;

			public FakeGenerator(string id) : base("hg101", 9600)
			{
				_id = id;
			}

			protected override void Serve()
			{
				string command = Port.ReadTo("\r");
				// The command is read even when Silent, so its bytes do not linger and corrupt the
				// next command.
				string answer = Silent ? null : Answer(command);
				if (answer != null)
				{
					Port.Write(answer + "\r");
				}
			}

			private string Answer(string command)
			{
				// ":SETRH=157" splits into ":SETRH" and "157", and the value is echoed back.
				// Queries contain no '=', and any unknown command gets no reply.
				string[] set = command.Split('=');
				switch (set[0])
				{
					case ":ID?": return _id;
					case ":FW?": return "1.05";
					case ":RH?": return Rh.ToString(CultureInfo.InvariantCulture);
					case ":T?": return T.ToString(CultureInfo.InvariantCulture);
					case ":SETRH": RhSet = double.Parse(set[1], CultureInfo.InvariantCulture); return set[1];
					case ":SETCTRL": Ctrl = double.Parse(set[1], CultureInfo.InvariantCulture); return set[1];
					default: return null;
				}
			}
		}
	}
}

using System;
using System.Linq;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Bronkhorst.BrooksGF80;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// The flow controllers and meters as the program joins them: Controller.ConnectNewInstrument
	/// creates the family's reader, whose reading cycle talks to a stand-in instrument at the far end
	/// of a socat pty pair; the stand-in's answers are computed from what the reader sent.
	/// </summary>
	[Collection("Controller")]
	public class FlowFamiliesTests
	{
		public FlowFamiliesTests()
		{
			// The application directory and the English language file, as for the other families.
			PrepareApplicationDirectory();
		}

		private static void Disconnect(ConcreteCommunication iosp)
		{
			Controller.Instance.DisconnectInstrument(UniqueKey.Get(iosp.Communication.Key, iosp.Serial));
			Controller.Instance.AvailableInstruments.Remove(iosp);
		}

		[Fact]
		public void BrooksGF80_FindsTheControllerByTheSerialEntered_ReadsFlowAndTemperature_AndASetPointReachesIt()
		{
			using (var device = new BrooksGF80Tests.FlowController())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.BrooksGF80), device.ProgramEnd, "BrooksGF80");
				var reader = (MBrooksGF80Reader)Connect(iosp);
				try
				{
					// The serial number entered moves the reader and its data to their new key.
					reader.SerialNumber = BrooksGF80Tests.FlowController.SerialNumber;
					UniqueKey key = UniqueKey.Get(InstrumentCommunications.KeyE.BrooksGF80, BrooksGF80Tests.FlowController.SerialNumber.ToString());
					Assert.True(Until(reader, () => Controller.Instance.BasicDatas.ContainsKey(key)
						&& Near(Controller.Instance.BasicDatas[key].GetValueInUnitMachine(BrooksGF80Key.Temperature.ToString()), 21.5)));
					MBasicInstrumentData data = Controller.Instance.BasicDatas[key];
					Assert.Same(reader, Controller.Instance.BasicReaders[key]);
					Assert.Equal(0.0, data.GetValueInUnitMachine(BrooksGF80Key.FlowRate.ToString()));

					// Flow in SI is l/min; the stand-in's flow is at its set point at once.
					reader.SendSetPt(BrooksGF80Key.SetPtFlow, 0.5);
					Assert.True(Until(reader, () => Math.Abs(data.GetValueInUnitMachine(BrooksGF80Key.SetPtFlow.ToString()) - 0.5) < 1e-5
						&& Math.Abs(data.GetValueInUnitMachine(BrooksGF80Key.FlowRate.ToString()) - 0.5) < 1e-5));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}
	}
}

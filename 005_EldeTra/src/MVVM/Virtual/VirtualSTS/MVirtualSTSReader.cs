/*
 * Builds a virtual saturator reader that turns input channels into saturator, outlet and head
 * pressures, plus reference dew and frost points and UUT deviations. The constructor registers
 * input channels and two constants on the base reader. It then adds this reader's own output
 * channels to Data, four of them backed by calculated values from CVrefDP and CVdevDP.
 * DoAdditionalWork reads each input in SI units from the Data of the reader that owns its channel,
 * and writes the derived pressures and the copied saturator temperature into the outputs. A result
 * is -999 when an input it needs is missing.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.MVVM.Virtual.VirtualSTS
{
	class MVirtualSTSReader : MVirtualBaseReader
	{
		public static MVirtualSTSReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
		{
			var reader = new MVirtualSTSReader(iosp, data, debugMode);
			// A new reader in state Undefined counts as ready; any other state makes the factory return
			// null.
			if (reader.State == StateE.Undefined)
			{
				reader.State = StateE.Ready;
			}
			if (reader.State == StateE.Ready)
			{
				return reader;
			}
			return null;
		}
		public MVirtualSTSReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
			: base(iosp, data, debugMode)
		{
			var key = "Saturator Temperature";
			// Input channels are registered with only a category and a key; GetChannel later finds
			// them by these exact keys, so renaming a key here also means changing it in
			// DoAdditionalWork and in CVrefDP.
			this.AddChannel(Physics.CategoryE.Temperature, key);
			key = "Ambient Pressure";
			this.AddChannel(Physics.CategoryE.Pressure, key);
			key = "Sat Pressure rel.";
			this.AddChannel(Physics.CategoryE.Pressure, key);
			// Correction constant entered in hPa with default 0; DoAdditionalWork converts it to
			// SI before adding it.
			this.AddConstantChannel("Sat Pressure Correction", Physics.UnitMan.Instance.GetUnitString(Physics.UnitE.PressureInHectoPascal), 0);
			key = "Sat Outlet Pressure rel.";
			this.AddChannel(Physics.CategoryE.Pressure, key);
			// Dimensionless ratio with default 0, so until it is set the head pressure computed
			// later equals the ambient pressure.
			this.AddConstantChannel("Head P / Sat Outlet", "", 0);
			// UUTDisplay and UUT2ndPRT are the inputs CVdevDP reads for deviation 1 and deviation
			// 2.
			this.AddChannel(Physics.CategoryE.Temperature, CommonChannelKey.UUTDisplay.ToString());
			this.AddChannel(Physics.CategoryE.Temperature, CommonChannelKey.UUT2ndPRT.ToString());

			key = "Saturator Temperature";
			// From here on the channels go into this reader's own Data as outputs. 'Saturator
			// Temperature' exists both as an input and as an output with the same key, and
			// DoAdditionalWork copies one into the other.
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius));
			key = "Saturator Pressure";
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInHectoPascal, Physics.UnitE.PressureInHectoPascal));
			key = "Outlet Pressure";
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInHectoPascal, Physics.UnitE.PressureInHectoPascal));
			key = "Head Pressure";
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInHectoPascal, Physics.UnitE.PressureInHectoPascal));
			key = CommonChannelKey.ReferenceDewpoint.ToString();
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius));
			// The calculated value is attached under the key of the channel just added; false
			// keeps the plain dew point, while the frostpoint twin below passes true.
			this.Data.AddCalculatedValue(new CVrefDP(this, key, false));
			key = CommonChannelKey.ReferenceFrostpoint.ToString();
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius));
			this.Data.AddCalculatedValue(new CVrefDP(this, key, true));
			key = "UUT Deviation";
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius));
			// The last argument picks UUTDisplay (1) or UUT2ndPRT (2) as the UUT temperature.
			this.Data.AddCalculatedValue(new CVdevDP(this, key, 1));
			key = "UUT Deviation 2";
			this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius));
			this.Data.AddCalculatedValue(new CVdevDP(this, key, 2));

		}
		protected override void DoAdditionalWork()
		{
			// Sentinel for a missing reading; the checks below treat any value at or below -999 as
			// invalid, so a sentinel never enters a sum.
			int invalidValue = -999;
			var key = "Saturator Temperature";
			var chn = GetChannel(key);
			// The value comes from the Data of the reader that owns the channel, in SI units (Pa
			// for pressures).
			double actTempC = chn != null ? (double)chn.Owner.Reader.Data.GetValueInUnitSI(chn.Key) : invalidValue;
			this.Data.SetValueInUnitSI("Saturator Temperature", actTempC);

			key = "Ambient Pressure";
			chn = GetChannel(key);
			double ambPSI_abs = chn != null ? (double)chn.Owner.Reader.Data.GetValueInUnitSI(chn.Key) : invalidValue;
			key = "Sat Pressure rel.";
			chn = GetChannel(key);
			double satPSI_rel = chn != null ? (double)chn.Owner.Reader.Data.GetValueInUnitSI(chn.Key) : invalidValue;
			key = "Sat Outlet Pressure rel.";
			chn = GetChannel(key);
			double outPSI_rel = chn != null ? (double)chn.Owner.Reader.Data.GetValueInUnitSI(chn.Key) : invalidValue;

			// Both constants are cast from double?, so a missing constant throws here instead of
			// falling back to -999.
			// The correction is entered in hPa, the pressures are in SI (Pa).
			var corrPSat = Physics.UnitMan.Instance.ToSI((double)GetConstant("Sat Pressure Correction"), Physics.UnitE.PressureInHectoPascal);
			var ratioSatHead = (double)GetConstant("Head P / Sat Outlet");

			// Absolute saturator pressure is ambient + relative + correction, e.g. 101325 Pa +
			// 20000 Pa + 0.5 hPa (50 Pa) = 121375 Pa.
			var satPSI_abs = (ambPSI_abs > invalidValue && satPSI_rel > invalidValue && corrPSat > invalidValue) ? ambPSI_abs + satPSI_rel + corrPSat : invalidValue;
			this.Data.SetValueInUnitSI("Saturator Pressure", satPSI_abs);
			var outPSI_abs = (ambPSI_abs > invalidValue && outPSI_rel > invalidValue) ? ambPSI_abs + outPSI_rel : invalidValue;
			this.Data.SetValueInUnitSI("Outlet Pressure", outPSI_abs);
			// Only the relative outlet pressure is scaled by the ratio, e.g. 101325 + 5000 * 1.2 =
			// 107325 Pa, while the outlet pressure above would be 106325 Pa.
			var headPSI_abs = (ambPSI_abs > invalidValue && outPSI_rel > invalidValue && ratioSatHead > invalidValue) ? ambPSI_abs + outPSI_rel * ratioSatHead : invalidValue;
			this.Data.SetValueInUnitSI("Head Pressure", headPSI_abs);
		}
	}
}

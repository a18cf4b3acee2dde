/*
 * Enums for the profiler: PropertyKeysE numbers its keys in blocks, each block starting at an
 * explicit value with each next member one higher, and StatusE lists five step states from 0.
 */
using EldeTra.Configuration;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;

namespace EldeTra.MVVM.Profiler
{
	public enum MyEnum { EnumFirstName, EnumLastName, EnumAge }

	public enum PropertyKeysE
	{
		/// <summary>
		/// Start is 0, so this first block runs up to StatusString at 5.
		/// </summary>
		Start,
		DurationInHours,
		DurationInMin,
		DurationInSec,
		Status,
		StatusString,

		/// <summary>
		/// Use2Pressure is 100, so BathSatTemperature is 101 and the block ends with Switch2 at
		/// 113, directly before Humidity is fixed at 114, leaving no clash.
		/// </summary>
		Use2Pressure = 100,

		BathSatTemperature,
		PreSatTemperature,
		SatTemperature,
		DewPoint,
		Flow,

		ControlMode,
		ControlValue,
		SetPoint2,

		LEDcurrent,
		Heater1,
		Heater2,
		Switch1,
		Switch2,

		/// <summary>
		/// From Humidity at 114 the keys run on to MixValue at 124.
		/// </summary>
		Humidity = 114,
		Description,
		SatPressure,
		Temperature,
		RH,
		Ramp,
		Heaters,
		HumidityCTS,
		HumidityCTC,
		Pressure,
		MixValue,

		/// <summary>
		/// V1SetPoint1 is 200 and V1SetPoint2 is 201; the last two keys stand alone at 300 and 500.
		/// </summary>
		V1SetPoint1 = 200,
		V1SetPoint2,
		KambicTemperatureSetPoint = 300,
		KeysightCurrentSetPoint = 500,
	}

	public enum StatusE { Initialized, Running, Completed, Skipped, Error }
}

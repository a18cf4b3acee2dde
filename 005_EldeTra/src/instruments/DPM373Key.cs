/*
 * Channel keys numbered from 0 in declaration order, so FrostPoint is 0 and PostEvapTemp is 23.
 * Inserting a member renumbers every key after it.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
namespace EldeTra.instruments
{
	public enum DPM373Key
	{
		FrostPoint,
		DewPoint,
		HeadPressure,
		AmbientPressure,
		MirrorTemp,
		MirrorOhms,
		ExternalTemp,
		ExternalOhms,
		Flow,
		PreCoolerTemp,
		RH,
		RHw,
		PPMv,
		HeadTemp,
        Photodiode,
        Lampvoltage,
		Stable,
		PPMw,
		AbsoluteHumidity,
		SpecificHumidity,
		VaporPressure,
        LDRPIDOutput,
        MirrorTempPidOutput,
        PostEvapTemp,
	}
}

/*
 * Two keys: actual temperature is 0 and the temperature set point is 1.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared;

namespace EldeTra.instruments
{
	public enum Fluke7011Key
	{
		ActualTemperature,
		SetPtTemperature,
	}
}

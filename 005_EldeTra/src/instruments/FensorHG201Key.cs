/*
 * Keys 0 to 5: actual humidity, temperature and control, then a set point for each.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
namespace EldeTra.instruments
{
	public enum FensorHG201Key
	{
		ActualHumidity,
		ActualTemperature,
		ActualControl,
		SetPtHumidity,
		SetPtTemperature,
		SetPtControl
	}
}

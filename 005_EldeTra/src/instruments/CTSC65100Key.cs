/*
 * Keys 0 to 3: actual and set-point values for temperature, then for RH.
 */
using System.IO.Ports;
using System.Windows.Threading;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
namespace EldeTra.instruments
{
	public enum CTSC65100Key
	{
		ActualTemperature,
		SetPtTemperature,
		ActualRH,
		SetPtRH,
	}
}

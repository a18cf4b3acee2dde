/*
 * Internal enum with explicit values 0 to 5 for flow, three pressures, temperature and Reynolds.
 */
using System.IO.Ports;
using EldeTra.MVVM.Basic;
namespace EldeTra.instruments
{
	enum DHI
	{
		Flow = 0,
		PressureAvg = 1,
		PressureUP = 2,
		PressureDOWN = 3,
		Temperature = 4,
		Reynolds = 5,
	}
}

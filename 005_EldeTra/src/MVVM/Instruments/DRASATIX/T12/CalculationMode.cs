/*
 * Calculation modes with explicit values CVD 1 and ITS90 2, so the enum's default value 0 names no
 * member.
 */
using EldeTra.Configuration;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;
using EldeTra.MVVM.Profiler;
namespace EldeTra.MVVM.Instruments.DRASATIX.T12
{
	public enum CalculationMode
	{
		CVD = 1,
		ITS90 = 2,		
	}
}

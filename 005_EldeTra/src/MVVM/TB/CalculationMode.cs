/*
 * Calculation modes numbered from 1, so the default value 0 names no member.
 */
using System.Windows.Controls;
using EldeTra.Configuration;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.TB
{
	public enum CalculationMode
	{
		CVD = 1,
		ITS90 = 2,
	}
}

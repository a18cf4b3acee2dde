/*
 * Scripting contracts: IScripting keeps ISetPt objects in a string-keyed dictionary and reads or
 * writes set points and channel values by key. Its reads can optionally return a ValueTypeE
 * statistic instead of the plain value.
 */
using System.Collections.Generic;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Instruments._Shared.Scripting
{
	public interface IScripting
	{
		Dictionary<string, ISetPt> SetPoints { get; set; }
		void RegisterSetPoints(Dictionary<string, ISetPt> setPoints);
		bool SetPt(string key, double value);
		/// <summary>
		/// The ref overload lets the callee hand back an error text alongside the bool result.
		/// </summary>
		bool SetPt(string key, double value, ref string error);
		double GetPt(string key);
		double GetPt(string key, ValueTypeE valueType);

		double GetChannelValue(string key);
		double GetChannelValue(string key, ValueTypeE valueType);
	}

	public interface ISetPt
	{
		string Key { get; }
		bool Set(double value);
		bool Set(double value, ref string error);
		double Get();
	}
	
	/// <summary>
	/// Members count from 0, Actual, up to NumOfUsedSamplesForAvgAndStddev at 3.
	/// </summary>
	public enum ValueTypeE
	{
		Actual,
		Average,
		StdDeviation,
		NumOfUsedSamplesForAvgAndStddev
	}
}

/*
 * Contract for profiler data: a record set that is saved to and loaded from a file path, filled
 * with defaults, and timed from a start time.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
	public interface IProfilerData
	{
		ProfilerRecords Records { get; }
		void Serialize(string filePath);
		void Deserialize(string filePath);
		/// <summary>
		/// index defaults to 99 when the caller omits it.
		/// </summary>
		ObservableRecord CreateDefault(int index = 99);
		void Initialize(ObservableCollection<ObservableRecord> records = null, bool forceInit = false);
		void UpdateStartTime();
		void UpdateStartTime(DateTime start);
		/// <summary>
		/// beginAfterStep defaults to -1 when omitted.
		/// </summary>
		void DoStartAtTime(bool enabled, DateTime start, int beginAfterStep = -1);
	}
}

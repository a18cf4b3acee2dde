/*
 * Small contracts for instrument view models: command dispatch by reason, a new-values event,
 * profiler data access, preset save and load, and a settable unique id.
 */
namespace EldeTra.MVVM.Basic
{
	public interface IActionHandler
	{
		void HandleCommand(NaviItem.ReasonE reason, object data, System.Type type);
	}

	public interface IBasicInstrumentData
	{
		event MBasicInstrumentData.NewValuesEventHandler NewValues;
	}

	internal interface IProfiler
	{
		EldeTra.MVVM.Instruments._Shared.Profiler.IProfilerData PData { get; set; }
		
	}

	public interface ISettingsChanged
	{
		void SavePreset(object sender);
		void LoadPreset(object sender);
	}

	public interface IUnique
	{
		string UniqueId { get; set; }
	}
}

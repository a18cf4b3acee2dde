/*
 * Contract for a scripted step that is initialised, checked and executed against an
 * MBasicInstrumentReader, summarised as text, and can be paused, continued or cancelled.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action
{
	public interface IAction
	{
		Configuration.Configuration.InstrumentInfo GetInstrumentInfo(string name = "");
		void Initialize();
		void Cancel();
		void Pause();
		void Continue();
		ActionResult Execute(MBasicInstrumentReader reader);
		ActionResult CanExecute(MBasicInstrumentReader reader);
		ActionResult CheckExecution(MBasicInstrumentReader reader);
		string GetSummary();
	}
}

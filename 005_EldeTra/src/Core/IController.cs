/*
 * Contract for a controller that returns a list of InstrumentInfo entries from FxAPI.
 */
using System.Collections.Generic;
using static EldeTra.API.FxAPI;

namespace EldeTra.Core
{
	public interface IController
	{
		List<InstrumentInfo> GetInstruments();
	}
}

/*
 * Exposes three observable collections: known communication types, connected instruments and
 * available instruments. Each raises change notifications when items are added or removed.
 */
using System.Collections.ObjectModel;
using EldeTra.DataView;
using EldeTra.instruments;

namespace EldeTra.Core.Scanning
{
	public interface IInstrumentsOverview
	{
		ObservableCollection<InstrumentCommunication> KnownCommunications { get; }
		ObservableCollection<ConcreteCommunication> InstrumentsConnected { get; }
		ObservableCollection<ConcreteCommunication> AvailableInstruments { get; }
	}
}

/*
 * Contract giving read-write access to a virtual settings model and read access to a view model.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
	public interface IVirtualReader
	{
		MVirtualBaseSettings Model { get; set; }
		VMBasicInstrument DV { get; }
		
	}
}

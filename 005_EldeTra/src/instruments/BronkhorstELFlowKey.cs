/*
 * Instrument keys numbered 0 to 3 in declaration order, ending with the flow set point.
 */
using EldeTra.DataView;
namespace EldeTra.instruments
{
	public enum BronkhorstELFlowKey
	{
		Measure,
		FMeasure,
		Temperature,
		SetPtFlow,
	}
}

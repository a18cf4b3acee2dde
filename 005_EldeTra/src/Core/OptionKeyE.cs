/*
 * Option keys with explicit values 0 to 5, which pin each key's number regardless of declaration
 * order.
 */
namespace EldeTra.Core
{
	public enum OptionKeyE
	{
		ShowDiagChannels = 0,
		ShowStatisticChannels = 1,
		ShowStatisticReadTimeoutInMs = 2,
		UseDataSmoothing = 3,
		CrackerExtension = 4,
		ShowLdrChannels = 5
	}
}

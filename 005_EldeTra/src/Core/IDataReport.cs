/*
 * Contract with one method that adds the implementer to a report and returns a bool.
 */
namespace EldeTra.Core
{
	public interface IDataReport
	{
		bool AddToReport();
	}
}

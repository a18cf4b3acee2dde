/*
 * Contract with one method that returns a comment string and, by its name, clears it.
 */
namespace EldeTra.Core
{
	public interface IJobData
	{
		string GetAndClearComment();
	}
}

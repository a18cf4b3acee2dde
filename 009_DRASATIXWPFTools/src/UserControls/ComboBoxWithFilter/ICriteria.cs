/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter
{
	public class ICriteria
	{
		public ICriteria()
		{
		}
	}
}

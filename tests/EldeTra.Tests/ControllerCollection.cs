using EldeTra.MVVM.Settings;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// The tests that share Controller.Instance run one after another, after what the program's
	/// start does before any reader exists: the application directory is set and the settings are
	/// loaded (a reader that loads them first re-enters their construction).
	/// </summary>
	[CollectionDefinition("Controller")]
	public class ControllerCollection : ICollectionFixture<ControllerCollection.ProgramStart>
	{
		public class ProgramStart
		{
			public ProgramStart()
			{
				InstrumentFamiliesTests.PrepareApplicationDirectory();
				Assert.NotNull(MGeckoSettings.Instance);
			}
		}
	}
}

using Xunit;

namespace EldeTra.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void Crc()
		{
			Assert.True(true);
		}
	}
}

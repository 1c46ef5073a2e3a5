using Xunit;

namespace Zalvazo.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void Runs()
		{
			Assert.True(true);
		}
	}
}

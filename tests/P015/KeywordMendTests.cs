using Sony.RaldaVo.MediaMgr;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// Keyword text whose AND or OR has nothing on its right.
	/// </summary>
	public class KeywordMendTests
	{
		[Fact]
		public void Keywords_EndingInAnOperator_AreRejected()
		{
			Assert.Throws<MediaMgrException>(() => new KeywordParser().Parse("beach AND"));
		}

		[Fact]
		public void Keywords_WithTwoOperatorsInARow_AreRejected()
		{
			Assert.Throws<MediaMgrException>(() => new KeywordParser().Parse("beach AND OR dog"));
		}
	}
}

using Xunit;

namespace ZalsaDex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void MaskKeepsEnds()
        {
            Assert.Equal("ab**ef", CommonFunction.GetMaskedValue("abcdef", 2, 2));
        }
    }
}

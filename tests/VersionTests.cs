using Xunit;

namespace GameLauncher.Tests
{
    // The rule behind the game's and the launcher's update checks: a version file's text is
    // read into a Version and compared with the one that the server gives.
    public class VersionTests
    {
        [Fact]
        public void VersionFileTextWithLineEndingReadsAsThatVersion()
        {
            Assert.Equal("1.2.3", new Version("1.2.3\r\n").ToString());
        }

        [Fact]
        public void VersionsDifferWhenAnyOnePartDiffers()
        {
            Version local = new Version("1.2.3");

            Assert.True(new Version("2.2.3").IsDifferentThan(local));
            Assert.True(new Version("1.3.3").IsDifferentThan(local));
            Assert.True(new Version("1.2.4").IsDifferentThan(local));
            Assert.False(new Version("1.2.3\n").IsDifferentThan(local));
        }

        [Fact]
        public void TextThatIsNotThreeDotSeparatedPartsReadsAsZero()
        {
            Assert.Equal("0.0.0", new Version("1.2").ToString());
            Assert.Equal("0.0.0", new Version("1.2.3.4").ToString());
        }
    }
}

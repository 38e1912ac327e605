using Xunit;

namespace ALVITIA.Tests
{
    public class SmokeTests : TestBase
    {
        [Fact]
        public void SettingRoundTrips()
        {
            var wrapper = NewWrapper();
            wrapper.Settings().Set("color", "blue");
            Assert.Equal("blue", (string)NewWrapper().Settings().Get("color"));
        }
    }
}

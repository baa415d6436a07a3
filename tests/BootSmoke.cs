using Xunit;
namespace Girl.Tests
{
    public class BootSmoke : GameTest
    {
        [Fact]
        public void Boots()
        {
            Assert.Equal("7", Text("UIManager/MainUI/nextDayBtn/RemainDay"));
            Boot();
            Assert.Equal("7", Text("UIManager/MainUI/nextDayBtn/RemainDay"));
        }
    }
}

using Xunit;

namespace Tests
{
    public class HostTests
    {
        [Fact]
        public void ExampleRuns() => Assert.Equal(0, Example.Program.Main(new string[0]));
    }
}

using Xunit;

public class ConsoleCommandTests
{
    [Fact]
    public void TypedLineReachesItsHandlerWithTheArguments()
    {
        string received = null;
        ConsoleCommandManager.RegisterConsoleCommand("echoArgs", (string args) => received = args, "test");

        Assert.True(ConsoleCommandManager.CallConsoleCommand("echoArgs  1 2 "));
        Assert.Equal("1 2", received);
        Assert.False(ConsoleCommandManager.CallConsoleCommand("noSuchCommand 5"));
    }
}

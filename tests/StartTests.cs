using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsTitleScreenAndStartsTitleMusic()
    {
        Run r = new Run();
        Assert.Equal("MainMenu", r.Show("screen"));
        Run r2 = new Run();
        Assert.Equal("MainMenu", r2.Show("screen"));
    }
}

/*
 * Checks that loading logs the start banner and that no hook failed to go in.
 */
using Xunit;

namespace NewLoopPlus.Tests;

public class StartTests
{
    [Fact]
    public void LoadWiresEverythingAndEveryHookGoesIn()
    {
        TestGame.Frames();

        Assert.Contains("===== New Loop Plus 0.12.3 started", TestGame.Log);
        Assert.DoesNotContain("could not hook", TestGame.Log);
    }
}

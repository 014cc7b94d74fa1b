/*
 * Checks that salvaging item 10 sometimes yields exactly one material beyond its usual 3 while
 * TestGame.Own(5009, 2) is in force. It also checks that the bonus never appears once the using
 * block has disposed of that ownership.
 */
using Xunit;

namespace NewLoopPlus.Tests;

public class TinkererTests
{
    [Fact]
    public void ASalvageMayGiveOneMoreMaterialWithThePerkOnly()
    {
        int Extra() => TestGame.World._SalvageManager.Salvage(10).Sum(material => material.Count) - 3;

        using (TestGame.Own(5009, 2))
        {
            TestGame.Frames();
            // A chance of 0.3: in 200 clicks some give one more, and none more than one.
            var extras = Enumerable.Range(0, 200).Select(_ => Extra()).ToList();
            Assert.Contains(1, extras);
            Assert.All(extras, extra => Assert.InRange(extra, 0, 1));
        }
        Assert.Contains("Tinkerer: salvaging item 10 gave one more of material", TestGame.Log);
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(0, Extra()));
    }
}

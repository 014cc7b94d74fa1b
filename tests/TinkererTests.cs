using NewLoopPlus.Adapters;
using Xunit;

namespace NewLoopPlus.Tests;

public class TinkererTests
{
    /// <summary>Always rolls 0: under any chance above 0, and the first material picked.</summary>
    private sealed class ZeroDice : Random
    {
        public override double NextDouble() => 0;
    }

    [Fact]
    public void ASalvageGivesOneMoreMaterialWithThePerkOnly()
    {
        var owned = TestGame.Save.TalentData.TalentLevelMap;
        Tinkerer.Dice = new ZeroDice();
        owned[5009] = 1;
        TestGame.Frames();
        var withPerk = TestGame.World._SalvageManager.Salvage(10).Select(m => (m.ItemId, m.Count));
        owned.Remove(5009);
        var without = TestGame.World._SalvageManager.Salvage(10).Select(m => (m.ItemId, m.Count));
        Tinkerer.Dice = new Random();

        Assert.Equal([(1, 2), (2, 1), (3, 1)], withPerk);
        Assert.Contains("Tinkerer: salvaging item 10 gave one more of material 1 (2 now)", TestGame.Log);
        Assert.Equal([(1, 1), (2, 1), (3, 1)], without);
    }
}

using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Adapters;
using NewLoopPlus.Core;
using Xunit;

namespace NewLoopPlus.Tests;

public class TalentFileTests
{
    [Fact]
    public void AFirstStartWritesTheDefaultAndAppliesIt()
    {
        TestGame.Frames();
        var config = TestGame.Game.Config;

        Assert.True(File.Exists(Path.Combine(TestGame.Game.Dir, "BepInEx", "config", "NewLoopPlus.Talents.json")));
        Assert.Contains("wrote the default talents file", TestGame.Log);
        Assert.DoesNotContain("was skipped", TestGame.Log);
        Assert.Equal(5017, config._Config_Talent_Dict[50173].TalentID);
        Assert.Equal("Interest", config.customCache.EnglishLanguageMap["NewLoopPlus_Talent_Name_50011"]);
        Assert.Equal("利息", config.customCache.ChineseLanguageMap["NewLoopPlus_Talent_Name_50011"]);
        Assert.Equal(600, config._Config_Effect_Dict[config._Config_Buff_Dict[config._Config_Talent_Dict[10116].BuffID].EffectConfigId].IntValue0);
        Assert.Equal(3, config._Config_Buff_Dict[config._Config_Talent_Dict[20103].BuffID].Layer);

        TestGame.Save.TalentData.TalentLevelMap[5010] = 2;
        try
        {
            Assert.Equal(10, Perks.Whole("family-recipe"));
            Assert.Equal(2, Perks.Value("family-recipe", "IntValue1"));
        }
        finally { TestGame.Save.TalentData.TalentLevelMap.Remove(5010); }
    }

    [Fact]
    public void ARewardWithTwoGivesAddsAndRemovesBothBuffs()
    {
        TestGame.Frames();
        var buffs = TestGame.Leader.Buffs;

        buffs.AddBuff(TestGame.Leader.InstanceId, 501010);
        Assert.True(buffs.IsBuffConfigExist(501011));
        buffs.RemoveBuff(501010);
        Assert.False(buffs.IsBuffConfigExist(501010) || buffs.IsBuffConfigExist(501011));
    }

    [Fact]
    public void DoorsAndWindowsGetTheBuffTheReinforceRulePicks()
    {
        TestGame.Frames();

        var pieces = TestGame.World._AgentManager.Agents.OfType<Furniture>().ToList();
        Assert.NotEmpty(pieces);
        Assert.All(pieces, piece => Assert.True(piece.Buffs.IsBuffConfigExist(900001)));
        Assert.Contains("reinforced 2 doors and windows", TestGame.Log);
    }

    [Fact]
    public void AFileWithProblemsHasThemLoggedWhileItsGoodTalentsStillApply()
    {
        var path = Path.Combine(Path.GetTempPath(), $"nlp-talents-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, """
            { // comments and trailing commas are forgiven
              "talents": [
                { "id": 5001, "copyFrom": 1001, "levels": [ { "cost": 100 }, ],
                  "gives": [ { "effect": "nlp:interest", "levels": [ { "FloatValue0": 0.1 } ] } ] },
                { "id": 5003, "copyFrom": 1001, "fields": { "Icon": {} }, "levels": [ { "cost": "ten" } ] },
                { "copyFrom": 1001 },
                { "id": 5004, "copyFrom": 1001, "gives": [ { "effect": "nlp:nothing" } ] },
              ],
            }
            """);
        var log = new List<string>();
        var file = TalentFileStore.Load(path, log.Add);
        File.Delete(path);

        Assert.Equal([
            "talents file: talent 5003 \"fields\": field \"Icon\" must be a number, a text, true or false, or a list of whole numbers",
            "talents file: talent 5003 level 1: \"cost\" must be a whole number",
            "talents file: the file: \"talents\" item 3 was skipped: it needs \"id\" as a whole number",
        ], log);
        var plan = TalentPlan.Build(file, new SampleTables());
        Assert.StartsWith("talent 5004 was skipped: give 1 is \"nlp:nothing\"", Assert.Single(plan.Problems));
        Assert.Contains(plan.Rows, row => row.Id == 50011);
        Assert.Contains(plan.Rows, row => row.Id == 50031);
        Assert.Equal("interest", Assert.Single(plan.Grants).Effect);
    }

    [Fact]
    public void ParseReadsWhatIsLeftOutAsTheGameHasIt()
    {
        var talent = Assert.Single(TalentFile.Parse("""{ "talents": [ { "id": 2010 } ] }""").Talents);

        Assert.True(talent.Enabled);
        Assert.Null(talent.Levels);
        Assert.StartsWith("the file is not JSON", Assert.Single(TalentFile.Parse("{ \"talents\": [").Problems));
    }

    /// <summary>The sample's talent 1001, whose effect runs Buff_Empty.</summary>
    private sealed class SampleTables : ITableIndex
    {
        public IReadOnlyList<int> TalentLevels(int talentId) => talentId == 1001 ? [1] : [];
        public bool HasTalentRow(int rowId) => rowId == 10011;
        public bool HasBuff(int id) => id == 100101;
        public bool HasEffect(int id) => id == 1001010;
        public int? LevelBuff(int talentId, int lv) => talentId == 1001 && lv == 1 ? 100101 : null;
        public GiveTemplate? Template(string script, int talentId, int lv) => script == "Buff_Empty" ? new(1001010, 100101) : null;
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Model;
using Game.Settings;
using Kiloo.Common.Backend;
using UnityEngine;
using Xunit;

public class DataTests
{
    // A new player's start reads the levels, their quests, the island quests, the definition and booster
    // tables, the language and the online settings; every id the code or the levels name must resolve.
    [Fact]
    public void NewPlayerStartDataResolves()
    {
        Engine.Reset();
        var levels = Resources.LoadAll("Level", typeof(LevelInfo)).Cast<LevelInfo>().ToDictionary(l => l.levelID);
        Assert.Equal(Enumerable.Range(1, 2 * Config.NumLevelPerIsland).Concat(new[] { 10000, 10001, 10002 }), levels.Keys.OrderBy(id => id));

        var definitions = new Definitions
        {
            database = Resources.Load<Database>("Database"),
            boosterDatabase = Resources.Load<BoosterDatabase>("BoosterDatabase"),
        };
        foreach (LevelInfo level in levels.Values)
        {
            Assert.Equal(level.width * level.height, level.tiles.Length);
            Assert.Equal(level.num_waves, level.waves.Length);
            Assert.All(level.waves.SelectMany(w => w.enemies), e => Assert.NotNull(definitions.MonsterWithID(e.monsterID)));
            Assert.True(level.chestRewardID < 0 || definitions.ChestWithID(level.chestRewardID) != null);
            Assert.True(level.heroRewardID < 0 || definitions.HeroWithID(level.heroRewardID) != null);
            Assert.Equal(level.IsTutorial() ? 0 : 3, level.quests.Count(q => q != null));
        }
        // One quest asset shared by two levels is one object.
        Assert.Same(levels[1].quests[0], levels[2].quests[0]);
        Assert.IsType<CompleteLevelQuest>(levels[1].quests[0]);
        // The boss level ends with the island's dragon.
        Assert.True(definitions.MonsterWithID(levels[8].waves.Last().enemies.Last().monsterID).tracked);

        // Island 1 (with the tutorial) puts a special stone, a block and a wall on the board, hands out a healer and a
        // second hero of a colour the team has (for the hero switch).
        TileInfo[] island1 = levels.Values.Where(l => l.GetIsland() == 1).SelectMany(l => l.tiles).ToArray();
        Assert.Contains(island1, t => t.type == StoneType.HorizontalBomb || t.type == StoneType.AroundBomb || t.type == StoneType.ColorStone);
        Assert.Contains(island1, t => t.type == StoneType.Block || t.type == StoneType.DoubleBlock || t.type == StoneType.TripleBlock);
        Assert.Contains(island1, t => t.walls != TileSide.Null);
        var given = levels.Values.Where(l => l.GetIsland() == 1 && l.heroRewardID > 0).Select(l => definitions.HeroWithID(l.heroRewardID)).ToList();
        Assert.Contains(given, h => h.levels[0].healingPower > 0);
        Assert.Contains(given.Append(definitions.HeroWithID(4)).GroupBy(h => h.color), g => g.Count() > 1);

        Assert.IsType<StarQuest>(Resources.Load("IslandQuests/StarQuest1"));
        foreach (string name in new[] { "DefeatEnemies1", "DefeatEnemy1" })
            Assert.NotNull(definitions.MonsterWithID(Assert.IsType<DefeatEnemyQuest>(Resources.Load("IslandQuests/" + name)).EnemyID));

        for (int id = 1; id <= Config.NumberOfHeroes; id++)
            Assert.NotNull(definitions.HeroWithID(id));
        for (int id = 1; id <= Config.NumberOfItems; id++)
            Assert.NotNull(definitions.ItemWithID(id));
        int[] chestIds =
        {
            Config.FirstKeyChestID, Config.FirstPouchChestID, Config.FirstSkullChestID, Config.FirstGiantChestID, Config.FirstEpicChestID,
            Config.FreePouchChestID, Config.FirstSpinwheelChestID, Config.FirstSpinwheel2xChestID, Config.DailyLoginSpecialChestID,
        };
        Assert.All(chestIds, id => Assert.NotNull(definitions.ChestWithID(id)));
        Assert.All(definitions.database.chestList, c => Assert.True(c.commonCards.from >= 1, c.ToString()));
        Assert.All(Config.ActiveBoosters, id => Assert.NotNull(definitions.BoosterWithID(id)));

        // English first (the default), and a second language with the same keys for the settings' language button.
        var languages = Resources.Load<LocalizationData>("Localization").languages;
        Language english = languages[0];
        Assert.Equal("English", english.systemName);
        Assert.Equal("My Team", english["my_team"]);
        Assert.Equal(2, languages.Count);
        Assert.Equal(english.values.Select(v => v.key), languages[1].values.Select(v => v.key));
        // Every key the code names in a "key".LocalizedString() call has its string (else the key shows raw).
        string src = Path.Combine(AppContext.BaseDirectory, "../../../../../src");
        var used = Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(\\w+)\"\\.LocalizedString\\(\\)").Select(m => m.Groups[1].Value));
        Assert.All(used.Distinct(), key => Assert.True(english.Dictionary.ContainsKey(key), key));
        Assert.NotNull(SoundSettings.Get());

        var settings = new OnlineSettings<GeneralSettings>(new Uri(Config.KilooSettingsURL));
        bool downloaded = false;
        settings.downloaded += success => downloaded = success;
        settings.Download();
        Engine.Step();
        Assert.True(downloaded);
        Assert.StartsWith("http://127.0.0.1/", settings.data.urls.log);
    }
}

using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("Game")]
public class MapTests
{
    private readonly GameFixture game;

    public MapTests(GameFixture game)
    {
        this.game = game;
        game.Hold();
    }

    [Fact]
    public void EveryShippedMapLoadsAndRuns()
    {
        string[] files = Directory.GetFiles(Path.Combine("Content", "Levels"), "*.tmx");
        Assert.Equal(42, files.Length);
        Level level = game.Start(LevelNameEnum.Level1Update1, GameModeType.BossRushMode);
        foreach (string file in files)
        {
            LevelNameEnum stage = Enum.Parse<LevelNameEnum>(Path.GetFileNameWithoutExtension(file));
            Assert.True(ScreenManager.mapDictionary.ContainsKey(stage), stage.ToString());
            game.Run(() => level.setStage(new WarpLocation(stage, Vector2.Zero)));
            game.Frames(30);
            Assert.Equal(stage, level.Name);
            Assert.True(level.Player.Active, stage.ToString());
            // Its song plays in a loop; the intro of the first stage plays once, then the song it leads to.
            string song = ScreenManager.mapDictionary[stage].Root.Element("properties").Element("property").Attribute("value").Value;
            Assert.True(ScreenManager.audioManager.IsSoundActive(song == "3 - Ruined City (Intro)" ? "4 - Ruined City" : song), song);
        }
    }

    [Fact]
    public void EveryPasswordLeadsToALoadedMap()
    {
        foreach (LevelNameEnum stage in Enum.GetValues<LevelNameEnum>())
        {
            string code = LevelTransitionManager.getCode(stage);
            if (code == "")
                continue;
            Assert.Equal(stage, LevelTransitionManager.getStageName(code));
            Assert.True(ScreenManager.mapDictionary.ContainsKey(stage), code);
        }
    }

    [Fact]
    public void TheWarlocksTalkFromTheFloorBesideHimShowsTheDoor()
    {
        Level level = game.Start(LevelNameEnum.Level4Part5, GameModeType.StoryMode);
        Event warlock = level.Events.First(e => e.Type == EntityType.WARLOCK);
        Assert.True(level.hideDoor);
        game.Hold(Keys.D);
        Assert.True(game.FramesUntil(() => level.Player.HitboxWorld().Center.X >= warlock.HitboxWorld().Center.X, 300));
        game.Hold(Keys.W);
        Assert.True(game.FramesUntil(() => level.Player.Talking, 5));
        game.Hold();
        for (int i = 0; i < 500 && level.hideDoor; i++)
            game.Tap(Keys.G);
        Assert.False(level.hideDoor);
    }

    [Fact]
    public void TheDoorOfTheFirstStageLeadsOnAndContinueResumesThere()
    {
        File.Delete("SaveFile.sav");
        Level level = game.Start(LevelNameEnum.Level1Update1, GameModeType.StoryMode);
        Event door = level.Events.First(e => e.EndTile);
        game.Run(() =>
        {
            level.Player.Position = new Vector2(door.Position.X - 8, door.Position.Y - 16);
            level.Player.DesiredPosition = level.Player.Position;
        });
        game.Frames(20);
        game.Hold(Keys.W);
        Assert.True(game.FramesUntil(() => level.Name == LevelNameEnum.Level1Tower, 300));
        game.Hold();
        Assert.StartsWith("Level1Tower King StoryMode", File.ReadAllLines("SaveFile.sav")[0]);

        game.Show(() => new MainMenuScreen());
        game.Tap(Keys.S, Keys.Space);   // CONTINUE, listed below STORY MODE once there is a save
        game.Frames(5);
        GameplayScreen resumed = game.Top<GameplayScreen>();
        Assert.Equal(LevelNameEnum.Level1Tower, GameFixture.Field<Level>(resumed, "level").Name);
        File.Delete("SaveFile.sav");
    }
}

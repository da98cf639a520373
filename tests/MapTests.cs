/*
 * Checks the shipped maps and the rules that maps must keep. It loads every level file into one
 * running level and checks its music, round-trips each stage password, and plays a story scene
 * that reveals a door. It follows the first stage's door into a save and then resumes it through
 * Continue. It also checks tiles beyond the map's edges, where the camera starts on a new stage,
 * and reading a decimal property under a comma-decimal culture. These tests drive the same fixture
 * as the other test classes.
 */
using System.Globalization;
using System.Xml.Linq;
using CurseOfTheCrescentIsleDX.Collision;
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
        // The path is relative to the test's working directory.
        string[] files = Directory.GetFiles(Path.Combine("Content", "Levels"), "*.tmx");
        // An exact count, so adding or removing a map file makes this test fail until the number
        // is changed.
        Assert.Equal(42, files.Length);
        // One level is started once, then switched to each stage in turn through setStage.
        Level level = game.Start(LevelNameEnum.Level1Update1, GameModeType.BossRushMode);
        foreach (string file in files)
        {
            // Each file name must match a member of the enum, or Enum.Parse throws.
            LevelNameEnum stage = Enum.Parse<LevelNameEnum>(Path.GetFileNameWithoutExtension(file));
            Assert.True(ScreenManager.mapDictionary.ContainsKey(stage), stage.ToString());
            game.Run(() => level.setStage(new WarpLocation(stage, Vector2.Zero)));
            // Thirty frames let each stage load and start its music.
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
            // An empty code marks a stage that has no password.
            if (code == "")
                continue;
            // The code must lead back to the same stage, so no two stages share one.
            Assert.Equal(stage, LevelTransitionManager.getStageName(code));
            Assert.True(ScreenManager.mapDictionary.ContainsKey(stage), code);
        }
    }

    [Fact]
    public void TheWarlocksTalkFromTheFloorBesideHimShowsTheDoor()
    {
        Level level = game.Start(LevelNameEnum.Level4Part5, GameModeType.StoryMode);
        Event warlock = level.Events.First(e => e.Type == EntityType.WARLOCK);
        // The door starts hidden.
        Assert.True(level.hideDoor);
        game.Hold(Keys.D);
        // Walks right until the player's hitbox centre is level with or past the warlock's.
        Assert.True(game.FramesUntil(() => level.Player.HitboxWorld().Center.X >= warlock.HitboxWorld().Center.X, 300));
        game.Hold(Keys.W);
        Assert.True(game.FramesUntil(() => level.Player.Talking, 5));
        game.Hold();
        // Taps through the dialogue, at most five hundred times, and stops as soon as the door
        // shows.
        for (int i = 0; i < 500 && level.hideDoor; i++)
            game.Tap(Keys.G);
        Assert.False(level.hideDoor);
    }

    [Fact]
    public void TheDoorOfTheFirstStageLeadsOnAndContinueResumesThere()
    {
        // With any old save removed, the file read later can only come from this run.
        File.Delete("SaveFile.sav");
        Level level = game.Start(LevelNameEnum.Level1Update1, GameModeType.StoryMode);
        Event door = level.Events.First(e => e.EndTile);
        game.Run(() =>
        {
            // Eight pixels left and a tile above the door, so the player drops in front of it.
            level.Player.Position = new Vector2(door.Position.X - 8, door.Position.Y - 16);
            level.Player.DesiredPosition = level.Player.Position;
        });
        game.Frames(20);
        game.Hold(Keys.W);
        Assert.True(game.FramesUntil(() => level.Name == LevelNameEnum.Level1Tower, 300));
        game.Hold();
        // The first line of the save begins with the stage, the hero and the mode.
        Assert.StartsWith("Level1Tower King StoryMode", File.ReadAllLines("SaveFile.sav")[0]);

        game.Show(() => new MainMenuScreen());
        game.Tap(Keys.S, Keys.Space);   // CONTINUE, listed below STORY MODE once there is a save
        game.Frames(5);
        GameplayScreen resumed = game.Top<GameplayScreen>();
        Assert.Equal(LevelNameEnum.Level1Tower, GameFixture.Field<Level>(resumed, "level").Name);
        // Leaves no save behind for the menu tests.
        File.Delete("SaveFile.sav");
    }

    [Fact]
    public void BeyondTheMapTheSidesAreSolidAndAboveAndBelowAreOpen()
    {
        Level level = game.Start(LevelNameEnum.Level1Update1, GameModeType.StoryMode);
        game.Run(() =>
        {
            // Column -1, left of the map, is solid.
            Assert.Equal(CollisionType.Impassable, level.getTile(-1, 3).CollisionType);
            // Rows -1 and Height are just above and just below the map.
            foreach (int row in new[] { -1, level.Height })
            {
                Entity outside = level.getTile(5, row);
                Assert.Equal(CollisionType.Passable, outside.CollisionType);
                // A tile outside the map still gets its grid position: column 5 at row -1 sits at
                // (80, -16).
                Assert.Equal(new Point(80, row * 16), outside.HitboxWorld().Location);
            }
        });
    }

    [Fact]
    public void ANewStagePlacesTheCameraWhereItsUpdateAims()
    {
        // Sixty tiles wide and twelve high, which is 192 px, with walls on both sides and a solid
        // bottom row.
        string[] wide = Enumerable.Range(0, 12).Select(y => y < 11 ? "#" + new string('.', 58) + "#" : new string('#', 60)).ToArray();
        Level level = EventTests.Play(game, wide, 30, 9);
        Player player = level.Player;
        game.Run(() => level.Camera.SetForNewStage(player));
        // The player's position plus a tile, less half the 320-wide view; at the foot of the
        // 192-high stage, a 180-high view stops 12 px down.
        Assert.Equal(new Vector2(player.Position.X + 16 - 160, 12), game.Run(() => level.Camera.offSet));
    }

    [Fact]
    public void AnEventsLayerIsReadWithADotWhateverTheCulture()
    {
        // A three by three empty map with the start at tile (1, 1) and one enemy whose layer
        // property is written "0.25".
        ScreenManager.mapDictionary[LevelNameEnum.PQTestStage] = XDocument.Parse("<map width=\"3\" height=\"3\"><layer><data>" +
            string.Concat(Enumerable.Repeat("<tile gid=\"0\"/>", 9)) + "</data></layer><objectgroup>" +
            "<object x=\"16\" y=\"32\"><properties><property name=\"startTile\" value=\"true\"/></properties></object>" +
            "<object gid=\"" + (int)EntityType.MOBYM + "\" x=\"0\" y=\"32\"><properties><property name=\"layer\" value=\"0.25\"/></properties></object>" +
            "</objectgroup></map>");
        // The culture is read and set on the game's own thread, where the map gets parsed.
        CultureInfo culture = game.Run(() => CultureInfo.CurrentCulture);
        try
        {
            game.Run(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));   // comma decimals, dotted thousands
            GameplayScreen screen = game.Show(() => new GameplayScreen(1, PlayerSelection.King, LevelNameEnum.PQTestStage, GameModeType.BossRushMode, 0));
            Level level = GameFixture.Field<Level>(screen, "level");
            // The layer must come out as 0.25; a parse that followed the German culture would not
            // give 0.25.
            Assert.Equal(0.25f, game.Run(() => level.Events.First(e => e.Type == EntityType.MOBYM).Layer));
        }
        finally
        {
            // Restored in finally so that later tests run in the first culture even when the
            // assert fails.
            game.Run(() => CultureInfo.CurrentCulture = culture);
        }
    }
}

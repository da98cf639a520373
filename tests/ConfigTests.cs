/*
 * Checks the loaded configuration inside the shared Game fixture: 16-pixel tiles, a 320x180
 * logical view at any camera scale, non-empty tile lists and positive pool sizes. It also checks
 * that named frames and tile-number frames lie on a sheet of at most 2048 pixels, and that each
 * cutscene name opens a CutsceneScreen with dialogue.
 */
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Screens;
using Xunit;

[Collection("Game")]
public class ConfigTests
{
    private readonly GameFixture game;

    public ConfigTests(GameFixture game)
    {
        this.game = game;
    }

    [Fact]
    public void TheShippedConfigGivesSixteenPixelTilesAndA320By180View()
    {
        Assert.Equal(16, Global.TileSizeX);
        Assert.Equal(16, Global.TileSizeY);
        // Dividing by the camera scale recovers the logical view at whatever resolution is saved:
        // 640 / 2 = 320.
        Assert.Equal(320, Global.ScreenWidth / Global.CameraScale.X);
        Assert.Equal(180, Global.ScreenHeight / Global.CameraScale.Y);
        Assert.NotEmpty(Global.PassableTiles);
        Assert.NotEmpty(Global.PlatformTiles);
        Assert.True(Global.EntityPoolSize > 0 && Global.EventPoolSize > 0);
    }

    [Fact]
    public void EveryFrameTheCodeNamesIsOnTheSheet()
    {
        string[] names = { "_0", "Logo", "TitleWater", "Background7", "IsleTest", "IsleTestShadow", "IsleTestShadowBottom", "Moon",
            "Background10", "CursorVine", "DialogueBox", "KingClimb1", "KingClimb2", "QueenClimb1", "QueenClimb2", "PrincessClimb1",
            "PrincessClimb2", "BOSS1", "Boss1Eye5", "Boss1Eye6", "Boss2Shot1_1", "Boss3Eye3", "BuffaloArmless" };
        foreach (string name in names)
        {
            // Enum.Parse throws for a name missing from FrameType, which fails the test just as a
            // missing dictionary key would.
            Frame frame = Global.frameDictionary[Enum.Parse<FrameType>(name)];
            Assert.False(frame.TextureLocation.IsEmpty, name);
            Assert.True(frame.TextureLocation.Right <= 2048 && frame.TextureLocation.Bottom <= 2048, name);
        }
        // A figure drawn by its tile number gets the frame of its underscored name.
        foreach (FrameType figure in new[] { FrameType._996, FrameType._2190, FrameType._2579, FrameType._16375 })
            Assert.Equal(Global.frameDictionary[figure].TextureLocation, Frame.getRectangle(figure.ToString().Substring(1)));
    }

    [Fact]
    public void EveryCutsceneTheScreensNameOpens()
    {
        var cutscenes = new (string, GameModeType)[] { ("OpeningWithKing", GameModeType.StoryMode), ("OpeningWithQueen", GameModeType.StoryMode),
            ("OpeningWithKingAndQueen", GameModeType.StoryMode), ("Ending", GameModeType.StoryMode), ("BossRush", GameModeType.BossRushMode),
            ("SpeedRun", GameModeType.SpeedRunMode) };
        foreach ((string cutscene, GameModeType mode) in cutscenes)
        {
            // 75123 is expected to appear as 00:01:15:123 in the SpeedRun dialogue: 75 s is 1
            // minute 15 seconds, plus 123 ms.
            CutsceneScreen screen = game.Show(() => new CutsceneScreen(1, PlayerSelection.King, cutscene, mode, 75123));
            // Two frames pass before the screen's dialogue list is read.
            game.Frames(2);
            // The field is named as a string, so renaming dialogueList in CutsceneScreen must be
            // matched here.
            List<string> pages = GameFixture.Field<List<string>>(screen, "dialogueList");
            Assert.NotEmpty(pages);
            if (cutscene == "SpeedRun")
                Assert.Contains("00:01:15:123", string.Join(" ", pages));
        }
    }
}

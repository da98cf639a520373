/*
 * Drives the menu screens with key taps and checks what each one opens, plays, writes or changes.
 * Each test shows a screen through the shared fixture, taps keys, then looks at the top screen,
 * the music that is playing, the files on disk or private fields. Anything a test changes that
 * outlives it, such as save and settings files, key bindings, the resolution or the exit flag, is
 * put back before the test ends. The password helpers set the selected entry directly, so typing a
 * code needs no moves across the letter grid.
 */
using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("Game")]
public class ScreenTests
{
    private readonly GameFixture game;

    public ScreenTests(GameFixture game)
    {
        this.game = game;
        game.Hold();
    }

    /// <summary>
    /// Each S tap moves the menu selection one entry down.
    /// </summary>
    private void down(int times)
    {
        for (int i = 0; i < times; i++)
            game.Tap(Keys.S);
    }

    [Fact]
    public void TheTitleGoesToTheMainMenuAndBothPlayTheTitleMusic()
    {
        game.Show(() => new PressStartScreen());
        game.Frames(2);
        // Two frames are enough for the title music to start.
        Assert.True(ScreenManager.audioManager.IsSoundActive("1 - Title Screen"));

        game.Tap(Keys.Space);
        game.Frames(3);
        Assert.IsType<PressStartScreen>(game.Top<GameScreen>());   // the start timer runs first

        // The last screen in the list is the topmost one.
        Assert.True(game.FramesUntil(() => game.Screens.GetScreens().Last() is MainMenuScreen, 400));
        Assert.True(ScreenManager.audioManager.IsSoundActive("1 - Title Screen"));
    }

    [Fact]
    public void StartOnTheTitleFadesItAndOpensTheLogoBeforeTheMenu()
    {
        PressStartScreen title = game.Show(() => new PressStartScreen());
        // Waits up to seven hundred frames for the title animation to pass its ten-second mark, so
        // Start comes after the intro.
        Assert.True(game.FramesUntil(() => GameFixture.Field<TimerCustom>(title, "animationTimer").CurrentMilliseconds > DefaultSettings.TEN_SECOND_LENGTH, 700));

        game.Tap(Keys.Space);
        // The logo's full width is read from the width of its source rectangle.
        int logoWidth = game.Run(() => GameFixture.Field<AnimatedSprite>(title, "logo").SourceRectangle.Width);
        // The logo rectangle grows until it reaches that full width.
        Assert.True(game.FramesUntil(() => GameFixture.Field<Rectangle>(title, "logoRectangle").Width >= logoWidth, 300));
        // A red value of zero shows the first sprite has faded out.
        Assert.Equal(0, game.Run(() => GameFixture.Field<List<AnimatedSprite>>(title, "sprites")[0].Color.R));
        Assert.IsType<PressStartScreen>(game.Top<GameScreen>());

        Assert.True(game.FramesUntil(() => game.Screens.GetScreens().Last() is MainMenuScreen, 400));
    }

    [Fact]
    public void ExitOnTheMainMenuAsksAndAcceptingClosesTheGame()
    {
        game.Show(() => new MainMenuScreen());
        game.Tap(Keys.W, Keys.Space);   // up from the first entry wraps to EXIT
        Assert.IsType<MessageBoxScreen>(game.Top<GameScreen>());

        // G declines, which closes the box and leaves the menu on top.
        game.Tap(Keys.G);
        Assert.IsType<MainMenuScreen>(game.Top<GameScreen>());

        // From the menu, G and then Space must end with the game told to exit.
        game.Tap(Keys.G, Keys.Space);
        Assert.True(GameFixture.Field<bool>(game.Game, "_shouldExit", typeof(Game)));
        // Cleared so the shared game keeps running for the tests that follow.
        GameFixture.SetField(game.Game, "_shouldExit", false, typeof(Game));
    }

    [Fact]
    public void ContinueStartsAOnePlayerSaveWithOnePlayerWhateverTheToggle()
    {
        // A one-player save for Level1Update1.
        File.WriteAllLines("SaveFile.sav", new[] { "Level1Update1 King StoryMode 5" });
        try
        {
            game.Show(() => new MainMenuScreen());
            game.Tap(Keys.S, Keys.S, Keys.Space);   // PLAYERS: 2
            game.Tap(Keys.W, Keys.Space);           // CONTINUE
            game.Frames(3);
            GameplayScreen gameplay = game.Top<GameplayScreen>();
            // The saved game starts with one player, not the two picked on the menu.
            Assert.Equal(1, GameFixture.Field<int>(gameplay, "numberOfPlayers"));
        }
        finally
        {
            File.Delete("SaveFile.sav");
        }
    }

    [Fact]
    public void OptionsWriteTheResolutionThatGame1Reads()
    {
        game.Show(() => new OptionsMenuScreen());
        try
        {
            game.Tap(Keys.Space);
            // The settings file holds exactly these two lines.
            Assert.Equal(new[] { "resolution-4-4-1280-720", "fullScreen-False" }, File.ReadAllLines("CurseDXSettings.sav"));
            Assert.Equal(1280, game.Run(() => game.Game.GraphicsDevice.PresentationParameters.BackBufferWidth));
        }
        finally
        {
            File.Delete("CurseDXSettings.sav");
            game.Run(() =>
            {
                // Puts back a 960 by 540 window at a scale of 3, the 320-pixel view times three,
                // for the tests that follow.
                Global.CameraScale = new Vector3(3, 3, 3);
                Global.ScreenWidth = 960;
                Global.ScreenHeight = 540;
                Game1.graphics.PreferredBackBufferWidth = 960;
                Game1.graphics.PreferredBackBufferHeight = 540;
                Game1.graphics.ApplyChanges();
            });
        }
    }

    [Fact]
    public void ControlsRebindAKeyPressedAfterTheEntryIsArmed()
    {
        game.Show(() => new ControlsMenuScreen());
        try
        {
            down(2);                      // 1-Jump
            game.Tap(Keys.Enter);         // arms it
            Assert.Equal(Keys.Space, Global.jumpKeyPlayer1);   // kept while the entry waits
            // K is held for one frame and then released.
            game.Hold(Keys.K);
            game.Frames(1);
            game.Hold();
            Assert.Equal(Keys.K, Global.jumpKeyPlayer1);
            // The label shown on the menu follows the new key.
            Assert.Equal("K", ControlsMenuScreen.jumpCurrentKey);
        }
        finally
        {
            // The default binding is put back even when an assert fails.
            Global.jumpKeyPlayer1 = Keys.Space;
            ControlsMenuScreen.jumpCurrentKey = "Space";
        }
    }

    [Fact]
    public void ClearingTheInputsForgetsAKeyStillHeld()
    {
        game.Show(() => new MainMenuScreen());
        game.Hold(Keys.S);
        game.Frames(1);
        // Reads the screen manager's own input state.
        InputState input = GameFixture.Field<InputState>(game.Screens, "input");
        Assert.True(game.Run(() => input.IsKeyDown(Keys.S, PlayerIndex.One)));
        // No frame runs between clearing and releasing, so the false reading comes from the clear
        // and not from the key going up.
        game.Run(() => input.clearInputs());
        game.Hold();
        Assert.False(game.Run(() => input.IsKeyDown(Keys.S, PlayerIndex.One)));
    }

    [Fact]
    public void CreditsCloseOnSelect()
    {
        game.Show(() => new MainMenuScreen());
        // The credits sit on top of the main menu, which must be on top again after one select.
        game.Run(() => game.Screens.AddScreen(new CreditsScreen(), PlayerIndex.One));
        game.Tap(Keys.Space);
        Assert.IsType<MainMenuScreen>(game.Top<GameScreen>());
    }

    [Fact]
    public void TheMusicPlayerPlaysTheChosenTrackUntilItIsLeft()
    {
        game.Show(() => new MusicPlayerScreen());
        // Three steps down pick the fourth entry.
        down(3);
        game.Tap(Keys.Space);
        Assert.True(ScreenManager.audioManager.IsSoundActive("4 - Ruined City"));

        game.Tap(Keys.G);
        Assert.False(ScreenManager.audioManager.IsSoundActive("4 - Ruined City"));
        // Leaving removes the music player and leaves no screen at all.
        Assert.Empty(game.Run(() => game.Screens.GetScreens()));
    }

    /// <summary>
    /// Selects the password screen's entry: 0-25 the letters, 26 BACKSPACE, 27 ENTER.
    /// </summary>
    private void choose(int entry)
    {
        // The field lives on MenuScreen, the base type, so it is set there.
        GameFixture.SetField(game.Top<PasswordScreen>(), "selectedEntry", entry, typeof(MenuScreen));
        game.Tap(Keys.Space);
    }

    private void type(string code)
    {
        foreach (char letter in code)
            choose(letter - 'A');
        // Entry 27 submits the code.
        choose(27);
    }

    [Fact]
    public void AWrongPasswordFailsAndAWordGrantsItsAchievement()
    {
        game.Show(() => new PasswordScreen(PlayerSelection.King, 1));
        type("ZZZZ");
        Assert.Equal("PASSWORD FAILED.", GameFixture.Field<string>(game.Top<PasswordScreen>(), "message"));

        // Four backspaces clear the failed code.
        for (int i = 0; i < 4; i++)
            choose(26);
        // The console output is captured because the achievement is only seen in the message it
        // prints.
        string output = GameFixture.ConsoleDuring(() =>
        {
            type("POOP");
            game.Frames(2);
        });
        Assert.Contains("Stored achievement ACH_BAD_WORD_PW", output);
    }

    [Fact]
    public void ARightPasswordStartsItsStage()
    {
        game.Show(() => new PasswordScreen(PlayerSelection.King, 1));
        // CAPS is the password for Level2Part1.
        type("CAPS");
        game.Frames(3);
        GameplayScreen gameplay = game.Top<GameplayScreen>();
        Assert.Equal(LevelNameEnum.Level2Part1, GameFixture.Field<Level>(gameplay, "level").Name);
    }

    [Fact]
    public void ThePauseMenuShowsTheStagePasswordAndResumes()
    {
        Level level = game.Start(LevelNameEnum.Level1Update1, GameModeType.BossRushMode);
        game.Tap(Keys.Escape);
        PauseMenuScreen pause = game.Top<PauseMenuScreen>();
        // The pause menu shows HOME, the password of Level1Update1.
        Assert.Equal("HOME", GameFixture.Field<string>(pause, "code"));
        Vector2 frozen = level.Player.Position;
        game.Frames(10);
        // Ten frames pass with the player not moving at all, so gameplay is frozen under the pause
        // menu.
        Assert.Equal(frozen, level.Player.Position);

        // Space picks the first entry, which resumes play.
        game.Tap(Keys.Space);
        Assert.IsType<GameplayScreen>(game.Top<GameScreen>());
    }

    [Fact]
    public void MenusWrapUpAndDownAndCancelLeaves()
    {
        game.Show(() => new PasswordScreen(PlayerSelection.King, 1));
        game.Tap(Keys.W);                 // A wraps up to BACK
        game.Tap(Keys.S, Keys.W);         // down wraps to A and back up to BACK
        game.Tap(Keys.Space);             // BACK cancels: the password screen goes, the main menu comes
        Assert.IsType<MainMenuScreen>(game.Top<GameScreen>());
        // The main menu replaces the password screen instead of opening on top of it.
        Assert.Single(game.Run(() => game.Screens.GetScreens()));
    }
}

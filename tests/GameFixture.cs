using System.Collections.Concurrent;
using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The one game of the test run (its config and maps load once per process), on a thread of its
/// own, since the graphics device belongs to the thread that made it.
/// </summary>
public sealed class GameFixture : IDisposable
{
    private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    public Game1 Game { get; private set; }
    public ScreenManager Screens { get; private set; }

    public GameFixture()
    {
        new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        Run(() =>
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Game1();
            Game.RunOneFrame();
            Screens = Game.Components.OfType<ScreenManager>().Single();
        });
    }

    public T Run<T>(Func<T> function)
    {
        var done = new TaskCompletionSource<T>();
        work.Add(() =>
        {
            try { done.SetResult(function()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action action)
    {
        Run(() => { action(); return 0; });
    }

    /// <summary>
    /// Updates and draws the screens, as the game loop does, for the given number of 16 ms frames.
    /// </summary>
    public void Frames(int count)
    {
        Run(() =>
        {
            for (int i = 0; i < count; i++)
            {
                var time = new GameTime(TimeSpan.FromMilliseconds(16 * i), TimeSpan.FromMilliseconds(16));
                FrameworkDispatcher.Update();
                Screens.Update(time);
                Game.GraphicsDevice.Clear(Color.Black);
                Screens.Draw(time);
            }
        });
    }

    /// <summary>
    /// Runs frames until the condition holds, at most the given number; whether it came to hold.
    /// </summary>
    public bool FramesUntil(Func<bool> condition, int most)
    {
        for (int i = 0; i < most && !Run(condition); i++)
            Frames(1);
        return Run(condition);
    }

    /// <summary>
    /// Holds the given keys down on the keyboard that the game reads (none: all up).
    /// </summary>
    public void Hold(params Keys[] keys)
    {
        typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
    }

    /// <summary>
    /// Presses each key for one frame and lets it go for one.
    /// </summary>
    public void Tap(params Keys[] keys)
    {
        foreach (Keys key in keys)
        {
            Hold(key);
            Frames(1);
            Hold();
            Frames(1);
        }
    }

    public T Top<T>() where T : GameScreen
    {
        return Run(() => Screens.GetScreens().Last() as T);
    }

    public static T Field<T>(object owner, string name, Type declaringType = null)
    {
        return (T)(declaringType ?? owner.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public static void SetField(object owner, string name, object value, Type declaringType = null)
    {
        (declaringType ?? owner.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
    }

    /// <summary>
    /// Removes every screen and shows the given one alone.
    /// </summary>
    public T Show<T>(Func<T> screen) where T : GameScreen
    {
        return Run(() =>
        {
            foreach (GameScreen old in Screens.GetScreens())
                Screens.RemoveScreen(old);
            T shown = screen();
            Screens.AddScreen(shown, PlayerIndex.One);
            return shown;
        });
    }

    /// <summary>
    /// Shows a stage of the shipped maps, as the modes start one, and gives its level, whose
    /// chance from then on is the same in every run.
    /// </summary>
    public Level Start(LevelNameEnum stage, GameModeType mode, PlayerSelection selection = PlayerSelection.King)
    {
        GameplayScreen screen = Show(() => new GameplayScreen(1, selection, stage, mode, 0));
        Level level = Field<Level>(screen, "level");
        level.rand = new Random(1);
        Global.random = new Random(1);
        Frames(2);
        return level;
    }

    /// <summary>
    /// What the console shows while the action runs.
    /// </summary>
    public static string ConsoleDuring(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Presents the last frame before the game goes, as the game loop does after each draw:
    /// Present waits until the software renderer has drawn it. Disposed with drawing still in
    /// flight, Mesa's llvmpipe could wait for ever for a worker thread that had already ended.
    /// </summary>
    public void Dispose()
    {
        Run(() =>
        {
            Game.GraphicsDevice.Present();
            Game.Dispose();
        });
        work.CompleteAdding();
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

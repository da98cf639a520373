using System.Collections.Concurrent;
using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;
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
                Screens.Update(time);
                Game.GraphicsDevice.Clear(Color.Black);
                Screens.Draw(time);
            }
        });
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

    public void Dispose()
    {
        Run(() => Game.Dispose());
        work.CompleteAdding();
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

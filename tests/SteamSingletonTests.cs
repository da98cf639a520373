/*
 * Checks the achievement wrapper against Steam's user stats: an achievement set twice in one frame
 * is stored and reported only once and ends up achieved, while a new instance that was never
 * initialized stores nothing even after Update.
 */
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Steamworks;
using Steamworks;
using Xunit;

[Collection("Game")]
public class SteamSingletonTests
{
    private readonly GameFixture game;

    public SteamSingletonTests(GameFixture game)
    {
        this.game = game;
    }

    [Fact]
    public void AnAchievementSetTwiceIsStoredAndReportedOnce()
    {
        string output = GameFixture.ConsoleDuring(() =>
        {
            game.Run(() =>
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_GHOST);
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_GHOST);
            });
            game.Frames(3);
        });

        // Exactly one output line may report the store.
        Assert.Single(output.Split('\n'), line => line.Trim() == "Stored achievement ACH_GHOST");
        SteamUserStats.GetAchievement("ACH_GHOST", out bool achieved);
        Assert.True(achieved);
    }

    [Fact]
    public void NothingIsStoredBeforeSteamIsInitialized()
    {
        // A fresh instance, not the shared one, so it has never been initialized.
        var steam = new SteamSingleton();
        steam.setAchievement(Achievement.ACH_IT_TAKES_TWO);
        steam.Update();
        SteamUserStats.GetAchievement("ACH_IT_TAKES_TWO", out bool achieved);
        Assert.False(achieved);
    }
}

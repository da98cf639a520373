/*
 * Switches from one set of screens to another. Load tells every current screen to exit and adds a
 * LoadingScreen. That screen's Update waits until it is the only screen left, then removes itself
 * and adds the queued screens, so the old screens finish leaving before the new ones arrive.
 */
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Takes the place of every screen shown, waits until they have all gone, then adds the next
    /// screens.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        private bool loadingIsSlow;
        private GameScreen[] screensToLoad;

        private LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // The screen list is taken before AddScreen, so the new LoadingScreen is not among the
            // screens told to exit.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad), controllingPlayer);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // A count of 1 means every other screen has finished exiting and been removed, leaving
            // only this one.
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
            {
                ScreenManager.RemoveScreen(this);
                foreach (GameScreen screen in screensToLoad)
                    ScreenManager.AddScreen(screen, ControllingPlayer);
                // Resets the game clock, so the time spent loading the new screens is not handed
                // to their first Update as one long step.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Only a load flagged as slow shows text. A fast one draws nothing.
            if (!loadingIsSlow)
                return;
            DrawText("LOADING...", new Vector2(240, 160));
        }
    }
}

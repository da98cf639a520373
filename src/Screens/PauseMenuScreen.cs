/*
 * A pause popup over a level. Resume closes it the way cancel does. Quit replaces every screen
 * with the background and title screens through LoadingScreen. The level's password is looked up
 * once when the popup is built and drawn beneath the menu.
 */
using CurseOfTheCrescentIsleDX.LevelProcessing;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// A popup over the stage: resume, or quit to the title. It shows the stage's password.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        private string code;

        public PauseMenuScreen(Level level) : base("PAUSED")
        {
            IsPopup = true;
            code = LevelTransitionManager.getCode(level.Name);

            MenuEntry resumeEntry = new MenuEntry("RESUME", new Vector2(130, 70));
            MenuEntry quitEntry = new MenuEntry("QUIT", new Vector2(130, 85));
            resumeEntry.Selected += OnCancel;
            quitEntry.Selected += quitEntry_Selected;
            MenuEntries.Add(resumeEntry);
            MenuEntries.Add(quitEntry);
        }

        private void quitEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new PressStartScreen());
        }

        public override void Draw(GameTime gameTime)
        {
            // The fade is drawn first, so the menu and password appear over the darkened stage.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
            if (code == "")
                return;
            DrawText("PASSWORD: " + code, new Vector2(130, 110));
        }
    }
}

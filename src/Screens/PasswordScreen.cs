/*
 * A screen for entering a four-character password. It is laid out as a menu of letter entries plus
 * BACKSPACE, ENTER and BACK. The letter and backspace handlers edit the password in place, and it
 * stays four characters long, with '-' marking empty slots. ENTER first checks a fixed set of
 * words that each unlock an achievement and show a reply. Otherwise it asks LevelTransitionManager
 * for a stage, then shows a failure message or loads a story-mode gameplay screen with the stored
 * player count and selection. Draw shows the password and the message, scaled by the global camera
 * scale.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Steamworks;


namespace CurseOfTheCrescentIsleDX.Screens
{
    class PasswordScreen : MenuScreen
    {
        private PlayerSelection playerSelection;
        private int playerCount;

        public PasswordScreen(PlayerSelection playerSelection, int playerCount)
            : base("")
        {
            password = "----";
            message = "";
            this.playerSelection = playerSelection;
            this.playerCount = playerCount;

            // The letters A to Z take indices 0 to 25, in rows of five spaced 15 units apart. The
            // handlers below depend on that order.
            MenuEntries.Add(new MenuEntry("A", new Vector2(20, 20)));
            MenuEntries.Add(new MenuEntry("B", new Vector2(30, 20)));
            MenuEntries.Add(new MenuEntry("C", new Vector2(40, 20)));
            MenuEntries.Add(new MenuEntry("D", new Vector2(50, 20)));
            MenuEntries.Add(new MenuEntry("E", new Vector2(60, 20)));

            MenuEntries.Add(new MenuEntry("F", new Vector2(20, 35)));
            MenuEntries.Add(new MenuEntry("G", new Vector2(30, 35)));
            MenuEntries.Add(new MenuEntry("H", new Vector2(40, 35)));
            MenuEntries.Add(new MenuEntry("I", new Vector2(50, 35)));
            MenuEntries.Add(new MenuEntry("J", new Vector2(60, 35)));

            MenuEntries.Add(new MenuEntry("K", new Vector2(20, 50)));
            MenuEntries.Add(new MenuEntry("L", new Vector2(30, 50)));
            MenuEntries.Add(new MenuEntry("M", new Vector2(40, 50)));
            MenuEntries.Add(new MenuEntry("N", new Vector2(50, 50)));
            MenuEntries.Add(new MenuEntry("O", new Vector2(60, 50)));

            MenuEntries.Add(new MenuEntry("P", new Vector2(20, 65)));
            MenuEntries.Add(new MenuEntry("Q", new Vector2(30, 65)));
            MenuEntries.Add(new MenuEntry("R", new Vector2(40, 65)));
            MenuEntries.Add(new MenuEntry("S", new Vector2(50, 65)));
            MenuEntries.Add(new MenuEntry("T", new Vector2(60, 65)));

            MenuEntries.Add(new MenuEntry("U", new Vector2(20, 80)));
            MenuEntries.Add(new MenuEntry("V", new Vector2(30, 80)));
            MenuEntries.Add(new MenuEntry("W", new Vector2(40, 80)));
            MenuEntries.Add(new MenuEntry("X", new Vector2(50, 80)));
            MenuEntries.Add(new MenuEntry("Y", new Vector2(60, 80)));

            MenuEntries.Add(new MenuEntry("Z", new Vector2(20, 95)));
            MenuEntries.Add(new MenuEntry("BACKSPACE", new Vector2(20, 110)));
            // Index 26 is correct only because exactly 26 letters were added before this entry.
            MenuEntries[26].Selected += backspace;
            MenuEntries.Add(new MenuEntry("ENTER", new Vector2(160, 110)));
            MenuEntries[27].Selected += enter;

            // The loop stops at 25, so BACKSPACE and ENTER get only their own handlers. BACK is
            // added after the loop at index 28, so it never receives the letter handler.
            for (int i = 0; i < 26; i++)
            {
                MenuEntries[i].Selected += letter_Selected;
            }

            MenuEntry backEntry = new MenuEntry("BACK", new Vector2(20, 125));
            backEntry.Selected += OnCancel;
            MenuEntries.Add(backEntry);

            //play ambience music
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySoundIfNotPlaying("9 - Boss Defeated (Loop)");
        }

        /// <summary>
        /// This is set to "----" in the constructor. Its length never changes, because every edit
        /// inserts one character and removes one.
        /// </summary>
        private String password;
        private String message;

        /// <summary>
        /// Fills the leftmost empty slot. If there is none, nothing changes. Because backspace
        /// clears from the right, filled characters always form a prefix.
        /// </summary>
        private void letter_Selected(object sender, PlayerIndexEventArgs e)
        {
            String letter = ((MenuEntry)sender).Text;

            for (int i = 0; i < password.Length; i++)
            {
                if (password[i] == '-')
                {
                    // Only the first character of the entry text is used. For the letter entries
                    // that is the whole text.
                    char[] c = letter.ToCharArray();
                    // The insert pushes the '-' one place right and the remove drops it, keeping
                    // four characters. For example, "AB--" plus C gives "ABC--" and then "ABC-".
                    password = password.Insert(i, c[0].ToString());
                    password = password.Remove(i + 1, 1);
                    return;
                }
            }
        }



        /// <summary>
        /// Clears the rightmost filled slot, so "ABC-" becomes "AB--". An all-dash password is left
        /// unchanged.
        /// </summary>
        private void backspace(object sender, PlayerIndexEventArgs e)
        {
            for (int i = password.Length - 1; i > -1; i--)
            {
                if (password[i] != '-')
                {
                    password = password.Remove(i, 1);
                    password = password.Insert(i, "-");
                    return;
                }
            }
        }

        private void enter(object sender, PlayerIndexEventArgs e)
        {
            // These are exact, case-sensitive matches. Each of these words sets the same
            // achievement, shows its own reply, and returns before any stage lookup, so they can
            // never load a level.
            if (password == "FUCK")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "KISS YOUR MOTHER WITH THAT MOUTH?";
                return;
            }
            else if (password == "SHIT")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "YOUR MAMA!";
                return;
            }
            else if (password == "PISS")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "INDEED.";
                return;
            }
            else if (password == "CUNT")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "THAT WORD DEMEANS US BOTH.";
                return;
            }
            else if (password == "TITS")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "SHAKING MY HEAD.";
                return;
            }
            else if (password == "DICK")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "HURR HURR HURR.";
                return;
            }
            else if (password == "POOP")
            {
                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BAD_WORD_PW);
                message = "GOES IN THE POTTY, YOUNG MAN";
                return;
            }

            // LevelNameEnum.NONE is the value that signals no stage matched.
            LevelNameEnum levelName = LevelTransitionManager.getStageName(password);

            // A partly filled password such as "AB--" is looked up as is. The failure message
            // stays on screen until ENTER is pressed again.
            if (levelName == LevelNameEnum.NONE)
            {
                message = "PASSWORD FAILED.";
            }
            else
            {
                // The player who pressed ENTER becomes the controlling player. The message is not
                // cleared here.
                LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                new GameplayScreen(playerCount, playerSelection, levelName, GameModeType.StoryMode, 0));
            }
        }

        /// <summary>
        /// After the base cancel handling, the audio is stopped and a new main menu is added. BACK
        /// and the cancel input both end up here.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.AddScreen(new MainMenuScreen(), null);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            base.Draw(gameTime);

            // Only the scale does anything in this matrix. Unlike the game-over screen, there is
            // no camera offset.
            Matrix transform = Matrix.Identity *
                               Matrix.CreateTranslation(0, 0, 0) *
                               Matrix.CreateRotationZ(0) *
                               Matrix.CreateTranslation(0, 0, 0) *
                               Matrix.CreateScale(new Vector3(
                                   Global.CameraScale.X,
                                   Global.CameraScale.Y, 1));

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, transform);

            // The password is drawn to the right of the letter grid. The message is drawn below
            // BACK (y 125) at y 155, and an empty message shows nothing.
            spriteBatch.DrawString(font, password, new Vector2(100, 20), Color.White);
            spriteBatch.DrawString(font, message, new Vector2(20, 155), Color.Red);

            spriteBatch.End();
        }
    }
}

/*
 * A menu screen that shows the credits after a short black pause. It has one menu entry, and
 * selecting that entry is handled the same as cancelling the menu. Update advances creditsDelay by
 * the frame time, and Draw only clears to black until that timer is done. After that it draws the
 * base menu and the credit lines under a transform scaled by the camera scale.
 */
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// The credits screen lists the people who made the game and
    /// closes when its single entry is selected.
    /// </summary>
    class CreditsScreen : MenuScreen
    {
        /// <summary>
        /// The game keeps the screen blank for this many milliseconds before anything is drawn.
        /// </summary>
        TimerCustom creditsDelay = new TimerCustom(512);

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsScreen() : base("")
        {
            // Dividing the screen centre by CameraScale puts the entry in the same unscaled units
            // as the text, which is later multiplied by the camera scale.
            MenuEntry credits = new MenuEntry("", new Vector2(Global.ScreenWidth/2/Global.CameraScale.X, Global.ScreenHeight/2/Global.CameraScale.Y));
            credits.Selected += OnCancel;
            MenuEntries.Add(credits);
        }

        #endregion

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                   bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // ElapsedGameTime.Milliseconds is only the milliseconds part of the TimeSpan, which
            // covers frame times under a second.
            creditsDelay.Update(gameTime.ElapsedGameTime.Milliseconds);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!creditsDelay.Done)
            {
                ScreenManager.GraphicsDevice.Clear(Color.Black);
                // Returning before base.Draw also hides the menu entry while the pause is running.
                return;
            }
            base.Draw(gameTime);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            SpriteBatch sprites = ScreenManager.SpriteBatch;

            // The translations and the zero rotation change nothing, so only the scale matters: a
            // text position of (40, 20) lands at 40 and 20 times CameraScale.
            Matrix global_transformation = Matrix.Identity *
                     Matrix.CreateTranslation(0, 0, 0) *
                     Matrix.CreateRotationZ(0f) *
                     Matrix.CreateTranslation(0, 0, 0) *
                     Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));
            // PointClamp keeps the scaled-up font's pixels sharp.
            sprites.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, global_transformation);

            // Each string holds two lines through \n, and the entries are spaced 30 units apart
            // going down.
            sprites.DrawString(ScreenManager.Font, "COVER ART: ALEX RIVERA -\n https://social.example/arivera", new Vector2(40, 20), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sprites.DrawString(ScreenManager.Font, "COMPOSER: SAM PORTER -\n https://social.example/sporter", new Vector2(40, 50), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sprites.DrawString(ScreenManager.Font, "ARRANGER: JORDAN BLAKE -\n https://social.example/jblake", new Vector2(40, 80), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sprites.DrawString(ScreenManager.Font, "GRAPHICS: CASEY MORGAN -\n https://social.example/cmorgan", new Vector2(40, 110), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sprites.DrawString(ScreenManager.Font, "DESIGN & PROGRAMMING: TAYLOR REED -\n https://social.example/treed", new Vector2(40, 140), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            sprites.End();
        }
    }
}

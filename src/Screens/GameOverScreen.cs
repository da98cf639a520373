/*
 * A game-over menu screen. On construction it resets the shared camera, stops all audio and plays
 * one sound. It offers a single OK entry and draws a fixed two-line message through the camera's
 * offset and scale. Choosing OK closes this screen and loads a background screen and a press-start
 * screen through the loading screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class GameOverScreen : MenuScreen
    {
        Camera camera;
        /// <summary>
        /// The embedded newline splits the text over two lines when it is drawn.
        /// </summary>
        String gameOverText = "GAME OVER. \n" +
            "TRY AGAIN?";

        public GameOverScreen(Camera camera)
            : base("")
        {
            this.camera = camera;
            // The reset runs only once, here, so Draw uses whatever offset and scale the camera
            // holds from then on.
            camera.Reset();

            MenuEntry okMenuEntry = new MenuEntry("OK", new Vector2(300, 200));
            okMenuEntry.Selected += okMenuEntry_Selected;
            MenuEntries.Add(okMenuEntry);

            SetMenuEntryText();

            // Stopping everything first keeps earlier music from playing under the game-over
            // sound.
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySound("princess mayonnaise", 1f, -0f, 0f, false);
        }
        
        void okMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            LoadingScreen.Load(ScreenManager, false, null,
                new BackgroundScreen(), new PressStartScreen());
        }

        #region SetMenuEntryText Method

        void SetMenuEntryText()
        {
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // XNA multiplies row vectors, so points are shifted by the negative camera offset
            // first and then scaled. The rotation of zero and the zero translation change nothing.
            // With offset (10, 0) and scale 2, the text origin (250, 50) becomes (240, 50) and
            // then (480, 100).
            Matrix transform = Matrix.Identity *
                                    Matrix.CreateTranslation(-camera.offSet.X, -camera.offSet.Y, 0) *
                                    Matrix.CreateRotationZ(0) *
                                    Matrix.CreateTranslation(0, 0, 0) *
                                    Matrix.CreateScale(new Vector3(camera.Scale.X, camera.Scale.Y, 1));

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, transform);

            // The position is given before the camera transform, so the text moves with the camera
            // offset and scale.
            spriteBatch.DrawString(ScreenManager.Font, gameOverText, new Vector2(250f, 50f), Color.White);
            
            spriteBatch.End();
        }
        #endregion
    }
}

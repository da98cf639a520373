/*
 * Stretches one texture over the whole viewport and counts down a hold time. When the hold runs
 * out, LoadingScreen swaps every screen for the title screen. The fade in and out comes from
 * GameScreen's TransitionAlpha.
 */
using System;
using CurseOfTheCrescentIsleDX.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    /// <summary>
    /// Shows the named splash art, fading it on and off, then goes on to the title screen.
    /// </summary>
    class SplashScreen : GameScreen
    {
        private string artName;
        private Texture2D art;
        private TimeSpan holdTime;

        public SplashScreen(string artName, int holdSeconds)
        {
            this.artName = artName;
            holdTime = TimeSpan.FromSeconds(holdSeconds);
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            art = ScreenManager.Game.Content.Load<Texture2D>(artName);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ScreenState == ScreenState.Active)
            {
                // The hold counts down only while the screen is Active. The half-second fade-in
                // therefore does not use it up, and a 3-second hold shows the art in full for
                // about 3 seconds.
                holdTime -= gameTime.ElapsedGameTime;
                if (holdTime <= TimeSpan.Zero)
                    LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new PressStartScreen());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            ScreenManager.SpriteBatch.Begin();
            // Multiplying white by TransitionAlpha scales all four channels. This matches the
            // premultiplied blending of the default Begin, so the art fades toward transparent.
            ScreenManager.SpriteBatch.Draw(art, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White * TransitionAlpha);
            ScreenManager.SpriteBatch.End();
        }
    }
}

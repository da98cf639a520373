/*
 * Plays an animated title sequence and waits for the player to confirm the single menu entry.
 * LoadContent builds the sprites and the ripple table. Update advances several independent timers
 * each frame. Draw renders a perspective-warped water layer and then a flat layer on top, and
 * draws nothing until the timeline has started. The elapsed time on animationTimer drives the
 * sequence: the prompt types in letter by letter, then after ten seconds the water and isle fade
 * in while both moons rise. Selecting the entry sets startGame, which blocks further input, fades
 * the scene to black, widens the logo from its center, and hands off to the main menu once
 * startTimer finishes.
 */
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// PressStartScreen is the title screen and the first screen.
    /// </summary>
    class PressStartScreen : MenuScreen
    {
        #region Fields
        const float ONE_PIXEL_SCALED = 0.0625F;
        /// <summary>
        /// Master timeline; its elapsed milliseconds gate drawing, the typed prompt, both fade
        /// windows and the start sequence.
        /// </summary>
        private TimerCustom animationTimer;
        private TimerCustom spriteTimer;
        private TimerCustom moonTimer;
        private TimerCustom mode7MoonTimer;
        private TimerCustom rippleTimer;
        private TimerCustom colorTimer;
        private TimerCustom startTimer;
        /// <summary>
        /// The two water tiles, scrolled as a pair; index 0 leads and index 1 is kept right beneath
        /// it, and sprites[0].Color is the reference the fade-out copies onto the other sprites.
        /// </summary>
        private List<AnimatedSprite> sprites;
        private AnimatedSprite starsBackground;
        private AnimatedSprite isleTest;
        private AnimatedSprite isleTestShadow;
        private AnimatedSprite isleTestLowerShadow;
        private AnimatedSprite moon;
        private AnimatedSprite mode7Moon;
        private AnimatedSprite logo;
        /// <summary>
        /// Destination rectangle for the logo; it starts zero wide at the logo's horizontal center,
        /// so the logo stays hidden until the fade-out widens it.
        /// </summary>
        private Rectangle logoRectangle;
        /// <summary>
        /// Set by selecting the entry; it stops input handling, selects the fade-out branch and
        /// lets startTimer run.
        /// </summary>
        private bool startGame = false;
        private bool renderWater = true;
        /// <summary>
        /// Event args kept from the selection so the player index can be passed to the loading
        /// screen later.
        /// </summary>
        private PlayerIndexEventArgs e = null;
        private int edgeOffsetX = 284;
        private Rectangle waterSourceRectangle;
        /// <summary>
        /// Starting Y of the reflected moon and the base its visible height is measured from:
        /// height is this value minus the current Y.
        /// </summary>
        private int mode7MoonHomePosition = 180;
        private MenuEntry pressStartMenuEntry;
        private bool okayToDraw = false;
        /// <summary>
        /// Per-row horizontal offsets for the reflected moon; its 32 entries also bound how many
        /// rows Draw may index.
        /// </summary>
        private int[] rippleArray = new int[32];
        private Color lerpColor = Color.Black;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PressStartScreen()
            : base("")
        {
            // Text starts empty; Update types it in and moves the entry left by five pixels for
            // each added letter.
            pressStartMenuEntry = new MenuEntry("", new Vector2(110, 130));

            pressStartMenuEntry.Selected += PressStartMenuEntrySelected;

            MenuEntries.Add(pressStartMenuEntry);

            animationTimer = new TimerCustom(60000);
            spriteTimer = new TimerCustom(DefaultSettings.TWO_HUNDRED_FIFTY_MILLISECONDS);
            moonTimer = new TimerCustom(DefaultSettings.TWO_HUNDRED_FIFTY_MILLISECONDS + DefaultSettings.TWO_HUNDRED_MILLISECONDS);
            mode7MoonTimer = new TimerCustom(DefaultSettings.TWO_HUNDRED_FIFTY_MILLISECONDS + DefaultSettings.TWO_HUNDRED_MILLISECONDS);
            rippleTimer = new TimerCustom(DefaultSettings.FIFTY_MILLISECONDS + DefaultSettings.THIRTY_MILLISECONDS);
            colorTimer = new TimerCustom(DefaultSettings.HUNDRED_TWENTY_EIGHT_MILLISECONDS);
            // Advanced only while startGame is set, so it measures the delay between the press and
            // loading the main menu.
            startTimer = new TimerCustom(DefaultSettings.FOUR_SECOND_LENGTH + DefaultSettings.ONE_SECOND_LENGTH);

            //Audio
            ScreenManager.audioManager.StopAllSounds();
        }
        #endregion

        #region Handle Input


        /// <summary>
        /// Left empty, so this action has no effect on the title screen.
        /// </summary>
        protected override void OnMinus(int entryIndex, PlayerIndex playerIndex)
        {
        }


        /// <summary>
        /// Event handler for when the Start Game menu entry is selected.
        /// </summary>
        void PressStartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {

            // From here HandleInput stops passing input to the base menu, so further presses are
            // ignored.
            startGame = true;
            this.e = e;
        }
        #endregion

        #region Load Content
        public override void LoadContent()
        {
            base.LoadContent();

            ScreenManager.audioManager.StopAllSounds();

            sprites = new List<AnimatedSprite>();

            #region Ocean & Sky
            // Two tiles let one cover the gap while the other scrolls off. The second gets layer
            // depth 0.76, which puts it behind the first under BackToFront sorting.
            for (int i = 0; i < 2; i++)
            {
                // Starts black so the fade-in in Update can brighten it from zero.
                AnimatedSprite tempSprite = new AnimatedSprite(new Vector2(0, i * 180), Color.Black, ScreenManager.SpriteSheet, 0.000f, Vector2.Zero, Vector2.One,
                SpriteEffects.None, 0.75f + (i * 0.01f), Animation.getAnimation("TitleWater"));

                // Replaces the provisional 180 offset with the real tile height so the tiles
                // touch.
                tempSprite.Position = new Vector2(0, i * tempSprite.SourceRectangle.Height);
                tempSprite.CurrentAnimation.Start();
                tempSprite.CurrentAnimation.AnimationMultiplier = 1.0f;
                tempSprite.SpriteEffectsRef = SpriteEffects.FlipVertically;

                sprites.Add(tempSprite);
            }
            #endregion

            logo = new AnimatedSprite(new Vector2(0, 0), Color.White, ScreenManager.SpriteSheet, 0.000f, Vector2.Zero, Vector2.One,
               SpriteEffects.None, 0.01f, Animation.getAnimation("Logo"));

            // X is the logo's horizontal midpoint, because the rectangle grows outward from there.
            logoRectangle = new Rectangle((int)logo.Position.X + (logo.SourceRectangle.Width / 2), -40, 0, logo.SourceRectangle.Height);

            starsBackground = new AnimatedSprite(new Vector2(0, -120), Color.White, ScreenManager.SpriteSheet, 0.000f, Vector2.Zero, Vector2.One,
              SpriteEffects.None, 0.1f, Animation.getAnimation("Background7"));

            waterSourceRectangle = new Rectangle(sprites[0].SourceRectangle.X, sprites[0].SourceRectangle.Y, sprites[0].SourceRectangle.Width, sprites[0].SourceRectangle.Height);
            isleTest = new AnimatedSprite(new Vector2(50, 27), Color.Black, ScreenManager.SpriteSheet, 0.000f, new Vector2(51, 0), Vector2.One,
              SpriteEffects.FlipHorizontally, 0f, Animation.getAnimation("IsleTest"));
            // Y scale 0 makes the shadow flat at first; Update grows it during the fade-in.
            isleTestShadow = new AnimatedSprite(new Vector2(50, 63), Color.Black, ScreenManager.SpriteSheet, 0.000f, new Vector2(51, 0), new Vector2(1.0f, 0.0f),
                SpriteEffects.FlipHorizontally, 0f, Animation.getAnimation("IsleTestShadow"));
            isleTestLowerShadow = new AnimatedSprite(new Vector2(50, 60), Color.Black, ScreenManager.SpriteSheet, 0.000f, new Vector2(100, 10), new Vector2(1.0f, 0.4f),
                SpriteEffects.FlipHorizontally, 0.1f, Animation.getAnimation("IsleTestShadowBottom"));
            moon = new AnimatedSprite(new Vector2(144, 60), Color.White, ScreenManager.SpriteSheet, 0.000f, new Vector2(0, 0), Vector2.One,
                SpriteEffects.None, 0.05f, Animation.getAnimation("Moon"));
            // Dim copy of the moon drawn as the reflection; it starts at mode7MoonHomePosition and
            // rises from there.
            mode7Moon = new AnimatedSprite(new Vector2(154, mode7MoonHomePosition), new Color(50,50,50,50), ScreenManager.SpriteSheet, 0.000f, new Vector2(16, 16), new Vector2(1.0f, 1.0f),
                SpriteEffects.None, 0.05f, Animation.getAnimation("Moon"));
            // Fills a triangle wave with period 16: indices 0 to 7 count 0 up to 7, indices 8 to
            // 15 count 8 down to 1, and the pattern repeats for 16 to 31.
            for (int i = 0; i < rippleArray.Length; i++)
            {
                if ((i / 8) % 2 == 0)
                {
                    rippleArray[i] = i % 8;
                }
                else
                {
                    // Simplifies to 8 - (i % 8); e.g. i = 9 gives 1 + 8 - 2 = 7.
                    rippleArray[i] = (i % 8) + 8 - ((i % 8) * 2);
                }
            }

            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySound("1 - Title Screen", 0.5f, 0f, 0f, true);
           
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Respond to user input, changing menu selection.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Once the start sequence runs, no input reaches the menu, so the entry cannot be
            // selected twice.
            if (startGame == false)
            {
                base.HandleInput(input);
            }
        }


        /// <summary>
        /// Cancelling does nothing on the title screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }


        /// <summary>
        /// Event handler for when the user selects yes on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }
        #endregion


        #region Update
        /// <summary>
        /// Updates the title animation and the start prompt.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Each frame's elapsed time is fed in whole milliseconds; rippleTimer is advanced
            // further down and startTimer only during the start sequence.
            animationTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            spriteTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            moonTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            mode7MoonTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            colorTimer.Update(gameTime.ElapsedGameTime.Milliseconds);

            // Unlocks Draw once the timeline passes SIXTY_FOUR milliseconds.
            if (animationTimer.CurrentMilliseconds > DefaultSettings.SIXTY_FOUR)
            {
                okayToDraw = true;
            }

            if (startGame == true)
            {
                startTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                // Called on every frame of the wait, not just once.
                ScreenManager.audioManager.StopAllSounds();
                // The main menu is loaded once startTimer finishes, after the fade-out and logo
                // reveal below. The music is stopped first so it does not carry over.
                if (startTimer.Done)
                {
                    // Uses the player index captured at selection; clearing startGame keeps this
                    // block from loading the menu again.
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new MainMenuScreen());
                    startGame = false;
                }
            } 
            
            // The chain tests the latest threshold first, so the first match is the largest
            // threshold passed. Each later step adds one letter about every 300 ms, ending with
            // the full prompt after ten seconds.
            if (animationTimer.CurrentMilliseconds > DefaultSettings.TEN_SECOND_LENGTH)
            {
                pressStartMenuEntry.Position = new Vector2(110, 130);
                pressStartMenuEntry.Text = "PRESS START";
            }
            else if(animationTimer.CurrentMilliseconds > DefaultSettings.NINE_SECOND_LENGTH + DefaultSettings.SEVEN_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(115, 130);
                pressStartMenuEntry.Text = "PRESS STAR";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.NINE_SECOND_LENGTH + DefaultSettings.FOUR_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(120, 130);
                pressStartMenuEntry.Text = "PRESS STA";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.NINE_SECOND_LENGTH + DefaultSettings.ONE_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(125, 130);
                pressStartMenuEntry.Text = "PRESS ST";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.EIGHT_SECOND_LENGTH + DefaultSettings.EIGHT_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(130, 130);
                pressStartMenuEntry.Text = "PRESS S";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.EIGHT_SECOND_LENGTH + DefaultSettings.FIVE_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(135, 130);
                pressStartMenuEntry.Text = "PRESS ";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.EIGHT_SECOND_LENGTH + DefaultSettings.TWO_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(140, 130);
                pressStartMenuEntry.Text = "PRESS";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.SEVEN_SECOND_LENGTH + DefaultSettings.NINE_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(145, 130);
                pressStartMenuEntry.Text = "PRES";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.SEVEN_SECOND_LENGTH + DefaultSettings.SIX_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(150, 130);
                pressStartMenuEntry.Text = "PRE";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.SEVEN_SECOND_LENGTH + DefaultSettings.THREE_HUNDRED)
            {
                pressStartMenuEntry.Position = new Vector2(155, 130);
                pressStartMenuEntry.Text = "PR";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.SEVEN_SECOND_LENGTH)
            {
                pressStartMenuEntry.Position = new Vector2(160, 130);
                pressStartMenuEntry.Text = "P";
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.SIX_SECOND_LENGTH + DefaultSettings.SEVEN_HUNDRED)
            {
                // Below the earliest threshold no branch runs, so the text keeps the empty string
                // set in the constructor.
                pressStartMenuEntry.Position = new Vector2(165, 130);
                pressStartMenuEntry.Text = "";
            }

            // While the timeline is under ten seconds, neither fade branch runs, even after a
            // press.
            if (startGame == true && animationTimer.CurrentMilliseconds > DefaultSettings.TEN_SECOND_LENGTH)
            {
                for (int i = 0; i < sprites.Count; i++)
                {
                    if (sprites[i].Color.R > 0)
                    {
                        // All four channels drop by one per frame, not per timer tick. R reaches
                        // at most 128, so it hits 0 within 128 frames, and the int Color
                        // constructor clamps each channel to 0 to 255.
                        sprites[i].Color = new Color(sprites[i].Color.R - 1, sprites[i].Color.G - 1, sprites[i].Color.B - 1, sprites[i].Color.A - 1);
                    }
                }
                // The other sprites take the reference color instead of fading on their own.
                isleTest.Color = sprites[0].Color;
                isleTestShadow.Color = sprites[0].Color;
                isleTestLowerShadow.Color = sprites[0].Color;
                mode7Moon.Color = sprites[0].Color;
                moon.Color = sprites[0].Color;
                starsBackground.Color = sprites[0].Color;

                // R is a byte, so this holds once it reaches exactly 0.
                if (isleTest.Color.R <= 0)
                {
                    // Layer 1.0 is the back-most depth under BackToFront sorting, so the isle
                    // moves behind the other sprites in its batch.
                    isleTest.Layer = 1.0f;
                    isleTestShadow.Layer = 1.0f;
                    isleTestLowerShadow.Layer = 1.0f;
                    if (logoRectangle.Width < logo.SourceRectangle.Width)
                    {
                        // Moving X left by one while adding two to the width keeps the rectangle
                        // centered, so the logo opens outward from its middle until it reaches
                        // full source width.
                        logoRectangle = new Rectangle(logoRectangle.X - 1, logoRectangle.Y, logoRectangle.Width + 2, logoRectangle.Height);
                    }
                }
            }
            else if (animationTimer.CurrentMilliseconds > DefaultSettings.TEN_SECOND_LENGTH && animationTimer.CurrentMilliseconds < (DefaultSettings.TEN_SECOND_LENGTH + DefaultSettings.FIVE_SECOND_LENGTH))
            {
                // Fade-in window between ten and fifteen seconds; the water animation frames
                // advance only inside it.
                for (int i = 0; i < sprites.Count; i++)
                {
                    sprites[i].Update(gameTime);
                    if (spriteTimer.Done)
                    {
                        // Adds one per spriteTimer tick and stops at R 128, so it takes 128 ticks
                        // from black. Alpha starts at 255 and stays clamped there.
                        if (sprites[i].Color.R < 128)
                        {
                            sprites[i].Color = new Color(sprites[i].Color.R + 1, sprites[i].Color.G + 1, sprites[i].Color.B + 1, sprites[i].Color.A + 1);
                        }
                    }
                }
                // Reset after the loop so both tiles see the same Done state in this frame.
                if (spriteTimer.Done)
                {
                    spriteTimer.Reset();
                }
            }

            logo.Update(gameTime);
            isleTest.Update(gameTime);
            isleTestShadow.Update(gameTime);
            isleTestLowerShadow.Update(gameTime);
            moon.Update(gameTime);
            // The moon climbs one pixel per moonTimer tick from Y 60 until it reaches Y 10.
            if (moon.Position.Y > 10 && moonTimer.Done)
            {
                moonTimer.Reset();
                moon.Position = new Vector2(moon.Position.X, moon.Position.Y - 1.0f);
            }
            // Visible height is 60 minus Y: 0 at the start and 50 when the moon stops. The sprite
            // is uncovered from its top as it rises.
            moon.SourceRectangle = new Rectangle(moon.SourceRectangle.X, moon.SourceRectangle.Y, moon.SourceRectangle.Width, (int)(60 - moon.Position.Y));

            mode7Moon.Update(gameTime);
            rippleTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            // Each tick rotates the offsets left by one, so the wave travels up the reflection.
            if (rippleTimer.Done)
            {
                rippleTimer.Reset();
                int first = rippleArray[0];
                for (int i = 0; i < rippleArray.Length; i++)
                {
                    // On the last index, (i + 1) % Length is 0, which already holds the old second
                    // entry, so the saved first value is written back after the loop.
                    rippleArray[i] = rippleArray[(i + 1) % rippleArray.Length];
                }
                rippleArray[rippleArray.Length - 1] = first;
            }

            // The reflection moves up one pixel per tick from 180 until Y reaches 60.
            if (mode7Moon.Position.Y > 60 && mode7MoonTimer.Done)
            {
                mode7MoonTimer.Reset();
                mode7Moon.Position = new Vector2(mode7Moon.Position.X, mode7Moon.Position.Y - 1.0f);
            }
            // Height follows 180 minus Y but is capped at 32, so Draw never reads rippleArray past
            // its end. For example, at Y 160 the height is 20, and from Y 148 upward it stays 32.
            if (mode7Moon.SourceRectangle.Height <= 32)
            {
                mode7Moon.SourceRectangle = new Rectangle(mode7Moon.SourceRectangle.X, mode7Moon.SourceRectangle.Y, mode7Moon.SourceRectangle.Width, (int)(mode7MoonHomePosition - mode7Moon.Position.Y));

                if (mode7Moon.SourceRectangle.Height > 32)
                {
                    mode7Moon.SourceRectangle = new Rectangle(mode7Moon.SourceRectangle.X, mode7Moon.SourceRectangle.Y, mode7Moon.SourceRectangle.Width, 32);
                }
            }

            // The isle brightens only inside the same ten-to-fifteen-second window, on colorTimer
            // ticks.
            if (animationTimer.CurrentMilliseconds > DefaultSettings.TEN_SECOND_LENGTH && isleTest.Color != Color.White && animationTimer.CurrentMilliseconds < (DefaultSettings.TEN_SECOND_LENGTH + DefaultSettings.FIVE_SECOND_LENGTH))
            {
                if (colorTimer.Done)
                {
                    colorTimer.Reset();
                    if (isleTest.Color.R < 128)
                    {
                        // The three-argument constructor sets alpha to 255.
                        isleTest.Color = new Color(isleTest.Color.R + 1, isleTest.Color.G + 1, isleTest.Color.B + 1);
                    }

                    // The shadow's Y scale starts at 0 and grows by 0.015 per tick, needing about
                    // 67 ticks to pass 1. The lower shadow starts at 0.4 and needs about 40. Each
                    // shadow copies the isle color only while it is still growing.
                    if (isleTestShadow.Scale.Y <= 1)
                    {
                        isleTestShadow.Scale = new Vector2(isleTestShadow.Scale.X, isleTestShadow.Scale.Y + 0.015f);
                        isleTestShadow.Color = isleTest.Color;
                    }

                    if (isleTestLowerShadow.Scale.Y <= 1)
                    {
                        isleTestLowerShadow.Scale = new Vector2(isleTestLowerShadow.Scale.X, isleTestLowerShadow.Scale.Y + 0.015f);
                        isleTestLowerShadow.Color = isleTest.Color;
                    }
                }
            }

            // Once the lead tile has moved up a full height, it snaps back to 0 to loop the
            // scroll.
            if (sprites[0].Position.Y <= -sprites[0].SourceRectangle.Height)
            {
                sprites[0].Position = new Vector2(sprites[0].Position.X, 0);
            }
            else
            {
                // Speed is elapsed milliseconds divided by 24, e.g. a 16 ms frame moves it about
                // 0.67 pixels up.
                sprites[0].Position = new Vector2(sprites[0].Position.X, sprites[0].Position.Y - gameTime.ElapsedGameTime.Milliseconds / 24f);
                if (sprites[0].Position.Y < 0 && sprites[0].Position.Y > -sprites[0].SourceRectangle.Height)
                {
                    // Places the second tile directly below the first so the pair covers the
                    // scroll gap.
                    sprites[1].Position = new Vector2(sprites[1].Position.X, sprites[0].Position.Y + sprites[0].SourceRectangle.Height);
                }
            }
            starsBackground.Update(gameTime);
            
            // Brightens by one step per frame; the int constructor clamps each channel at 255.
            lerpColor = new Color(lerpColor.R + 1, lerpColor.G + 1, lerpColor.B + 1);
        }
        #endregion

        #region Affine Transform Code

        /// <summary>
        /// Maps the unit square affinely: with XNA row vectors, (0,0) goes to ptUL, (1,0) to ptUR
        /// and (0,1) to ptLL.
        /// </summary>
        static Matrix ComputeAffineTransform(Vector2 ptUL, Vector2 ptUR, Vector2 ptLL)
        {
            Matrix transform = new Matrix(ptUR.X - ptUL.X, ptUR.Y - ptUL.Y, 0, 0,
                                       ptLL.X - ptUL.X, ptLL.Y - ptUL.Y, 0, 0,
                                       0, 0, 1, 0,
                                       ptUL.X, ptUL.Y, 0, 1);

            return transform;
        }


        /// <summary>
        /// Returns the same matrix as the three-point form, since ptLR does not enter the result.
        /// </summary>
        static Matrix ComputeAffineTransform(Vector2 ptUL, Vector2 ptUR, Vector2 ptLL, Vector2 ptLR)
        {
            Matrix transform = new Matrix(ptUR.X - ptUL.X, ptUR.Y - ptUL.Y, 0, 0,
                                       ptLL.X - ptUL.X, ptLL.Y - ptUL.Y, 0, 0,
                                       0, 0, 1, 0,
                                       ptUL.X, ptUL.Y, 0, 1);

            return transform;
        }

        // Compute the matrix associated with a projective transform from
        // an axis aligned quadrilateral to a rotated, shifted and skewed
        // quadrilateral.


        public static Matrix ComputeMatrix(Vector2 size, Vector2 ptUL, Vector2 ptUR, Vector2 ptLL, Vector2 ptLR)
        {
            // A maps a rectangle of the given size onto the unit square, so points pass through A,
            // then P, then X.
            Matrix A = Matrix.CreateScale(1f / size.X, 1f / size.Y, 1f);
            Matrix X = ComputeAffineTransform(ptUL, ptUR, ptLL);

            // Compute the projective transformation P.
            Matrix P;
            P = new Matrix();

            // Determinant of X's 2x2 part. It is zero when ptUR and ptLL lie on one line through
            // ptUL, and then s and t are not finite.
            float denominator = X.M11 * X.M22 - X.M12 * X.M21;
            // s and t are ptLR written in X's basis, so X maps (s, t) onto ptLR. For Draw's points
            // they come out as about 0.36 and 1.
            float s = (X.M22 * ptLR.X - X.M21 * ptLR.Y + X.M21 * X.M42 - X.M22 * X.M41) / denominator;
            float t = (X.M11 * ptLR.Y - X.M12 * ptLR.X + X.M12 * X.M41 - X.M11 * X.M42) / denominator;
            // P keeps (0,0), (1,0) and (0,1) fixed and sends (1,1) to (s, t). The w component is
            // x*M14 + y*M24 + 1, which for (1,1) equals 1 / (s + t - 1). With Draw's points, M11
            // is 1 and M22 is about 2.78.
            P.M11 = s / (s + t - 1.0f);
            P.M22 = t / (s + t - 1.0f);
            P.M33 = 1.0f;
            P.M14 = P.M11 - 1.0f;
            P.M24 = P.M22 - 1.0f;
            P.M44 = 1.0f;

            return (A * P * X);
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            // The okayToDraw flag is only set in Update, so nothing is drawn until Update has run
            // past the start of the timeline.
            if (okayToDraw)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

                Matrix matrix = Matrix.Identity;

                Vector2 Size = new Vector2(320, 180);
                // The row at y 180 is stretched by edgeOffsetX on both sides, so with 284 it spans -284
                // to 604 (888 wide) while the row at y 0 keeps 0 to 320. This gives the narrow far
                // edge at the top and the wide near edge at the bottom.
                Vector2 ptUL = new Vector2(0 - edgeOffsetX, 180.0F);
                Vector2 ptUR = new Vector2(320 + edgeOffsetX, 180.0F);
                Vector2 ptLL = new Vector2(0, 0);
                Vector2 ptLR = new Vector2(320, 0);


                // The warp is applied first, then the camera scale, then a shift of 50 scaled
                // pixels down.
                matrix = ComputeMatrix(Size, ptUL, ptUR, ptLL, ptLR);
                matrix = matrix * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1.0f));
                matrix = matrix * Matrix.CreateTranslation(0.0f, Global.CameraScale.Y * 50.0f, 0.0f);



                // This batch holds the warped water and the reflected moon.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, matrix);
                if (renderWater)
                {
                    for (int i = 0; i < sprites.Count; i++)
                    {
                        spriteBatch.Draw(sprites[i].Texture, new Vector2((int)sprites[i].Position.X, (int)sprites[i].Position.Y),
                                                                          sprites[i].SourceRectangle,
                                                                          sprites[i].Color, sprites[i].Rotation,
                                                                          sprites[i].Origin, sprites[i].Scale,
                                                                          sprites[i].SpriteEffectsRef, sprites[i].Layer);
                    }
                }

                Rectangle newSourcer = mode7Moon.SourceRectangle;
                Vector2 newPosition = new Vector2((int)mode7Moon.Position.X, (int)mode7Moon.Position.Y);
                // Draws the reflection one source row at a time, each row shifted right by its
                // rippleArray value. The height cap in Update keeps i below 32.
                for (int i = 0; i < mode7Moon.SourceRectangle.Height; i++)
                {
                    newSourcer = new Rectangle(mode7Moon.SourceRectangle.X,
                        mode7Moon.SourceRectangle.Y + i, mode7Moon.SourceRectangle.Width, 1);

                    spriteBatch.Draw(mode7Moon.Texture, newPosition + new Vector2(rippleArray[i], i),
                                                                          newSourcer,
                                                                          mode7Moon.Color, mode7Moon.Rotation,
                                                                          mode7Moon.Origin, mode7Moon.Scale,
                                                                          mode7Moon.SpriteEffectsRef, mode7Moon.Layer);
                }


                spriteBatch.End();

                // The zero translations and zero rotation leave only the camera scale, so this
                // batch draws flat in screen space.
                matrix = Matrix.Identity * Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateRotationZ(0) * Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1.0f));
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, matrix);
                // Under BackToFront sorting, stacking follows the layer depths, not the order
                // these calls are made.
                isleTestLowerShadow.Draw(spriteBatch);
                starsBackground.Draw(spriteBatch);
                moon.Draw(spriteBatch);
                isleTest.Draw(spriteBatch);
                isleTestShadow.Draw(spriteBatch);

                // Drawn into logoRectangle as a destination, so the logo is stretched to the
                // rectangle's current width and is invisible while that width is 0.
                spriteBatch.Draw(logo.Texture, logoRectangle,
                                                                  logo.SourceRectangle,
                                                                  logo.Color, logo.Rotation,
                                                                  logo.Origin, logo.SpriteEffectsRef, logo.Layer);
                spriteBatch.End();

                // Runs after both batches have ended.
                base.Draw(gameTime);
            }
        }

   
        #endregion

    }
}

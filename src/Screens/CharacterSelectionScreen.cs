/*
 * Runs the character-choice screen. One or two vine cursors hang at the top, a king stands on the
 * left and a queen on the right, plus and minus input slides the cursors between the two vines,
 * and select starts a climb. Three phases are kept in flags: idle, where cursors are snapped to
 * their vine and the chosen figure jumps; sliding, where cursors move 2 px per update; and
 * climbing, where figures rise and the scene fades. When the climb timer ends, the game mode and
 * selection decide which screen is handed to LoadingScreen, and onlyOnce then stops the logic
 * while sprites keep animating. LoadContent must run before Update or Draw, since it builds every
 * sprite they touch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

using System.Media;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class CharacterSelectionScreen : MenuScreen
    {
        AnimatedSprite background;
        AnimatedSprite king;
        AnimatedSprite queen;
        AnimatedSprite cursor;
        /// <summary>
        /// Second vine cursor, created only when playerCount is above 1; every use of it checks for
        /// null first.
        /// </summary>
        AnimatedSprite cursor2;
        AnimatedSprite dialogueBox;
        
        /// <summary>
        /// -1 means nothing chosen (one player only), 0 means the king on the left vine, 1 the
        /// queen on the right. With two players, 0 puts cursor left and cursor2 right, and 1 swaps
        /// them.
        /// </summary>
        int selectedCharacter = -1;
        /// <summary>
        /// Keeps Draw from touching sprites until LoadContent has built them.
        /// </summary>
        bool loading = true;
        int playerCount;

        /// <summary>
        /// Caps how long a slide may last; reaching a vine ends it sooner through ForceComplete.
        /// </summary>
        TimerCustom vineMoveTimer;
        /// <summary>
        /// Length of the climb and fade before the next screen is loaded.
        /// </summary>
        TimerCustom climbingTimer;
        TimerCustom climbSoundTimer;

        bool vineMoving;
        bool climbing;
        /// <summary>
        /// Set just before LoadingScreen.Load, so the switch is requested a single time even though
        /// Update keeps being called.
        /// </summary>
        bool onlyOnce;

        /// <summary>
        /// Starts at white so sprites draw untinted until the fade darkens it.
        /// </summary>
        Color fadeColor = Color.White;

        GameModeType gameModeType;

        /// <summary>
        /// Used as sprite layer depths with BackToFront sorting, where a smaller value is drawn
        /// nearer the front.
        /// </summary>
        float backgroundLayer;
        float foregroundLayer;
        float cursorLayer;

        Vector2 vineStartPosition;
        Vector2 leftVinePosition;
        Vector2 rightVinePosition;

        public CharacterSelectionScreen(int playerCount, GameModeType gameModeType) : base("") 
        {
            this.playerCount = playerCount;
            this.gameModeType = gameModeType;

            // Timer lengths are in milliseconds, matching the ElapsedGameTime.Milliseconds values
            // fed to them in Update.
            vineMoveTimer = new TimerCustom(1400);
            climbingTimer = new TimerCustom(2500);
            climbSoundTimer = new TimerCustom(DefaultSettings.HUNDRED_TWENTY_EIGHT_MILLISECONDS);
            vineMoving = false;
            climbing = false;
            // Order from back to front: background 0.3, cursors 0.2, figures 0.1, with the
            // dialogue box at 0.01 in front of them all.
            backgroundLayer = 0.3f;
            cursorLayer = 0.2f;
            foregroundLayer = 0.1f;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // All three cursor spots share Y = -32; only X changes, so the slide and clamp logic
            // compare X alone.
            vineStartPosition = new Vector2(150, -32);
            leftVinePosition = new Vector2(60, -32);
            rightVinePosition = new Vector2(234, -32);

            background = new AnimatedSprite(new Vector2(0, 0), Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, backgroundLayer, Animation.getAnimation("Background10"));
            cursor = new AnimatedSprite(vineStartPosition, Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, cursorLayer, Animation.getAnimation("CursorVine"));
            // With two players, both characters are always taken, so the home position is skipped
            // and selection starts at 0.
            if (playerCount > 1)
            {
                cursor.Position = leftVinePosition;
                selectedCharacter = 0;
                // This literal matches rightVinePosition, so cursor2 starts on the right vine.
                cursor2 = new AnimatedSprite(new Vector2(234, -32), Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, cursorLayer, Animation.getAnimation("CursorVine"));
            }

            king = new AnimatedSprite(new Vector2(50, 52), Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, foregroundLayer, Animation.getAnimation("KingStanding"));
            // Mirrors the king so the two figures face each other.
            king.SpriteEffectsRef = SpriteEffects.FlipHorizontally;

            queen = new AnimatedSprite(new Vector2(230, 48), Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, foregroundLayer, Animation.getAnimation("QueenStanding"));

            // Translucent blue (alpha 200); it relies on the NonPremultiplied blend state used in
            // Draw.
            dialogueBox = new AnimatedSprite(new Vector2(90, 106), new Color(0, 0, 150, 200), ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.01f, Animation.getAnimation("DialogueBox"));

            loading = false;
            // A first Update snaps the cursors to their vines and sets the figure animations
            // before anything is drawn. The elapsed time given is 6 s: 5 s plus 1000 ms.
            Update(new GameTime(new TimeSpan(), new TimeSpan(0, 0, 0, 5, 1000)), false, false);
        }

        /// <summary>
        /// The empty override makes cancel do nothing on this screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }

        /// <summary>
        /// True while either cursor still sits exactly at the start point, which means no character
        /// has been chosen yet. A slide between the vines passes the start point, so this is false
        /// while a vine is moving.
        /// </summary>
        bool atHomePosition()
        {
            if (!vineMoving && (cursor.Position == vineStartPosition ||
               (cursor2 != null && cursor2.Position == vineStartPosition)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// From the home position, plus always heads right to the queen. Otherwise it flips the
        /// choice, but only when no slide or climb is under way, so extra presses during motion are
        /// dropped.
        /// </summary>
        protected override void OnPlus(int entryIndex, PlayerIndex playerIndex)
        {
            if (atHomePosition())
            {
                selectedCharacter = 1;
                vineMoving = true;
                return;
            }

            if (!vineMoving && !climbing)
            {
                // With just two choices, increment plus modulo flips them: 0 becomes 1, and 1
                // becomes 2 % 2 = 0.
                selectedCharacter++;
                selectedCharacter %= 2;
                vineMoving = true;
            }

        }

        /// <summary>
        /// Mirrors OnPlus, except that from home it heads left to the king. Past that point it
        /// flips the selection the same way, so plus and minus act alike once a vine is chosen.
        /// </summary>
        protected override void OnMinus(int entryIndex, PlayerIndex playerIndex)
        {
            if (atHomePosition())
            {
                selectedCharacter = 0;
                vineMoving = true;
                return;
            }

            if (!vineMoving && !climbing)
            {
                selectedCharacter++;
                selectedCharacter %= 2;
                vineMoving = true;
            }
        }

        /// <summary>
        /// A climb can start only once a cursor rests on a vine. One player still at home, or any
        /// cursor mid-slide, is ignored.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (!vineMoving && !atHomePosition())
            {
                climbing = true;
            }
            
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Sprites animate every frame, even after onlyOnce is set, so the scene stays alive
            // while the loading screen takes over.
            background.Update(gameTime);
            cursor.Update(gameTime);
            if (cursor2 != null)
            {
                cursor2.Update(gameTime);
            }
            king.Update(gameTime);
            queen.Update(gameTime);
            dialogueBox.Update(gameTime);

            if (onlyOnce)
            {
                return;
            }

            if (!climbing)
            {
                if (!vineMoving)
                {
                    // Idle phase: each frame pins cursors to the vine matching the selection. A
                    // slide stopped by its timer short of a vine is therefore snapped into place
                    // here.
                    if (playerCount == 1 && selectedCharacter == -1)
                    {
                        cursor.Position = vineStartPosition;
                    }
                    else if (playerCount == 1 && selectedCharacter == 0)
                    {
                        cursor.Position = leftVinePosition;
                        king.SwitchAnimation("KingJumpShort");
                        queen.SwitchAnimation("QueenStanding");
                        // The jump sound fires only when the jump animation sits at 0 ms of its
                        // first frame, so it plays once per jump cycle instead of every frame.
                        if (king.CurrentAnimation.CurrentFrameIndex == 0 &&
                            king.CurrentAnimation.FrameList[0].CurrentMilliseconds == 0)
                        {
                            ScreenManager.audioManager.PlaySound("JumpRemix 4", 0.5f);
                        }
                    }
                    else if (playerCount == 1 && selectedCharacter == 1)
                    {
                        cursor.Position = rightVinePosition;
                        king.SwitchAnimation("KingStanding");
                        queen.SwitchAnimation("QueenJumpShort");
                        if (queen.CurrentAnimation.CurrentFrameIndex == 0 &&
                            queen.CurrentAnimation.FrameList[0].CurrentMilliseconds == 0)
                        {
                            ScreenManager.audioManager.PlaySound("JumpRemix 4", 0.5f);
                        }
                    }
                    else if (playerCount == 2 && selectedCharacter == 0)
                    {
                        cursor.Position = leftVinePosition;
                        cursor2.Position = rightVinePosition;
                        king.SwitchAnimation("KingJumpShort");
                        queen.SwitchAnimation("QueenJumpShort");
                        // Both figures jump together, so only the queen's animation is checked;
                        // that gives one sound per pair of jumps.
                        if (queen.CurrentAnimation.CurrentFrameIndex == 0 &&
                            queen.CurrentAnimation.FrameList[0].CurrentMilliseconds == 0)
                        {
                            ScreenManager.audioManager.PlaySound("JumpRemix 4", 0.5f);
                        }
                    }
                    else
                    {
                        // Reached with two players and selectedCharacter 1: cursor now hangs on
                        // the right vine and cursor2 on the left.
                        cursor2.Position = leftVinePosition;
                        cursor.Position = rightVinePosition;
                        king.SwitchAnimation("KingJumpShort");
                        queen.SwitchAnimation("QueenJumpShort");
                        if (queen.CurrentAnimation.CurrentFrameIndex == 0 &&
                            queen.CurrentAnimation.FrameList[0].CurrentMilliseconds == 0)
                        {
                            ScreenManager.audioManager.PlaySound("JumpRemix 4", 0.5f);
                        }
                    }
                }
                else
                {
                    // Sliding phase: both figures stand still until the cursors settle.
                    king.SwitchAnimation("KingStanding");
                    queen.SwitchAnimation("QueenStanding");
                    // Timer advances by the real frame time; when it finishes, the flag drops and
                    // the idle branch snaps the cursors on the next update.
                    vineMoveTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    if (vineMoveTimer.Done)
                    {
                        vineMoveTimer.Reset();
                        vineMoving = false;
                    }
                    else
                    {
                        // Each cursor moves 2 px per update toward its target vine. From the start
                        // at X 150, the right vine at 234 is 84 px away, so it is about 42
                        // updates.
                        if (playerCount == 1 && selectedCharacter == 0)
                        {
                            cursor.Position = new Vector2(cursor.Position.X - 2, cursor.Position.Y);
                        }
                        else if (playerCount == 1 && selectedCharacter == 1)
                        {
                            cursor.Position = new Vector2(cursor.Position.X + 2, cursor.Position.Y);
                        }
                        else if (playerCount == 2 && selectedCharacter == 0)
                        {
                            cursor.Position = new Vector2(cursor.Position.X - 2, cursor.Position.Y);
                            cursor2.Position = new Vector2(cursor2.Position.X + 2, cursor2.Position.Y);
                        }
                        else
                        {
                            cursor.Position = new Vector2(cursor.Position.X + 2, cursor.Position.Y);
                            cursor2.Position = new Vector2(cursor2.Position.X - 2, cursor2.Position.Y);
                        }
                        

                        // Overshooting a vine clamps the cursor onto it and ends the slide. For
                        // example, cursor moving right from 234 to 236 is set back to 234.
                        if (cursor.Position.X < leftVinePosition.X)
                        {
                            cursor.Position = leftVinePosition;
                            vineMoveTimer.ForceComplete();
                        }
                        else if (cursor.Position.X > rightVinePosition.X)
                        {
                            cursor.Position = rightVinePosition;
                            vineMoveTimer.ForceComplete();
                        }


                        // cursor2 gets the same clamp, moving the opposite way to cursor.
                        if (cursor2 != null && cursor2.Position.X < leftVinePosition.X)
                        {
                            cursor2.Position = leftVinePosition;
                            vineMoveTimer.ForceComplete();
                        }
                        else if (cursor2 != null && cursor2.Position.X > rightVinePosition.X)
                        {
                            cursor2.Position = rightVinePosition;
                            vineMoveTimer.ForceComplete();
                        }
                    }
                }
            }
            else
            {
                // Climbing phase: fade, climb sound and climb timer all advance once per update.
                HandleFadeToBlack();
                HandleClimbSound();
                climbingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (climbingTimer.Done)
                {
                    // Story mode picks the opening cutscene from the selection. One player uses 0
                    // for the king and 1 for the queen, and any other count gets the joint
                    // cutscene.
                    if (gameModeType == GameModeType.StoryMode)
                    {
                        if (playerCount == 1)
                        {
                            if (selectedCharacter == 0)
                            {
                                onlyOnce = true;
                                LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new CutsceneScreen(playerCount, PlayerSelection.King, "OpeningWithKing", gameModeType, 0));
                            }
                            else if (selectedCharacter == 1)
                            {
                                onlyOnce = true;
                                LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new CutsceneScreen(playerCount, PlayerSelection.Queen, "OpeningWithQueen", gameModeType, 0));
                            }
                        }
                        else
                        {
                            onlyOnce = true;
                            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new CutsceneScreen(playerCount, PlayerSelection.KingAndQueen, "OpeningWithKingAndQueen", gameModeType, 0));
                        }
                    }

                    // The other modes go straight to gameplay or the password screen. One player
                    // maps 0 to King and anything else to Queen; any other player count maps to
                    // KingAndQueen.
                    if (gameModeType != GameModeType.StoryMode)
                    {
                        if (gameModeType == GameModeType.BossRushMode)
                        {
                            PlayerSelection playerChoice;
                            if (playerCount == 1)
                            {
                                if (selectedCharacter == 0)
                                {
                                    playerChoice = PlayerSelection.King;
                                }
                                else
                                {
                                    playerChoice = PlayerSelection.Queen;
                                }
                            }
                            else
                            {
                                playerChoice = PlayerSelection.KingAndQueen;
                            }

                            onlyOnce = true;
                            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameplayScreen(playerCount, playerChoice, LevelNameEnum.BossRoom1, gameModeType, 0));
                            
                        }
                        else if (gameModeType == GameModeType.SpeedRunMode)
                        {
                            PlayerSelection playerChoice;
                            if (playerCount == 1)
                            {
                                if (selectedCharacter == 0)
                                {
                                    playerChoice = PlayerSelection.King;
                                }
                                else
                                {
                                    playerChoice = PlayerSelection.Queen;
                                }
                            }
                            else
                            {
                                playerChoice = PlayerSelection.KingAndQueen;
                            }

                            onlyOnce = true;
                            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameplayScreen(playerCount, playerChoice, LevelNameEnum.Level1Update1, gameModeType, 0));
                        }
                        else if (gameModeType == GameModeType.PasswordMode)
                        {
                            PlayerSelection playerChoice;
                            if (playerCount == 1)
                            {
                                if (selectedCharacter == 0)
                                {
                                    playerChoice = PlayerSelection.King;
                                }
                                else
                                {
                                    playerChoice = PlayerSelection.Queen;
                                }
                            }
                            else
                            {
                                playerChoice = PlayerSelection.KingAndQueen;
                            }

                            onlyOnce = true;
                            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new PasswordScreen(playerChoice, playerCount));
                        }
                    }
                }
                else
                {
                    // Until the timer ends, each chosen figure plays its climb animation and rises
                    // 1 px per update.
                    if (playerCount == 1)
                    {
                        if (selectedCharacter == 0)
                        {
                            king.SwitchAnimation("KingClimb");
                            king.Position = new Vector2(king.Position.X, king.Position.Y - 1);
                        }
                        else if (selectedCharacter == 1)
                        {
                            queen.SwitchAnimation("QueenClimb");
                            queen.Position = new Vector2(queen.Position.X, queen.Position.Y - 1);
                        }
                    }
                    else
                    {
                        king.SwitchAnimation("KingClimb");
                        queen.SwitchAnimation("QueenClimb");
                        king.Position = new Vector2(king.Position.X, king.Position.Y - 1);
                        queen.Position = new Vector2(queen.Position.X, queen.Position.Y - 1);
                    }
                    
                }    
            }   
        }

        /// <summary>
        /// Lowers red by 4, green by 3 and blue by 1 each update, starting from white. Red reaches
        /// 0 after 64 updates and green after 85, so the scene darkens through a bluish tone. The
        /// Color int constructor clamps values below zero.
        /// </summary>
        void HandleFadeToBlack()
        {
            // This three-value Color constructor sets alpha to 255, so the fade changes hue and
            // brightness but not opacity.
            fadeColor = new Color(fadeColor.R - 4, fadeColor.G - 3, fadeColor.B - 1);
            background.Color = fadeColor;
            king.Color = fadeColor;
            queen.Color = fadeColor;
            cursor.Color = fadeColor;
            if (cursor2 != null)
            {
                cursor2.Color = fadeColor;
            }
            // The box keeps its own translucent blue and darkens with the blue channel.
            dialogueBox.Color = new Color(dialogueBox.Color.R, dialogueBox.Color.G, dialogueBox.Color.B - 1, dialogueBox.Color.A);
        }

        /// <summary>
        /// The timer is fed a fixed 16 per call rather than real elapsed time, so the climb sound's
        /// pace follows the update count. Resetting before playing makes the sound repeat for as
        /// long as the climb lasts.
        /// </summary>
        void HandleClimbSound()
        {
            climbSoundTimer.Update(16);
            if (climbSoundTimer.Done)
            {
                climbSoundTimer.Reset();
                ScreenManager.audioManager.PlaySound("climb 2", 0.5f);
            }

        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn until LoadContent has finished building the sprites.
            if (!loading)
            {
                ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
                base.Draw(gameTime);
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                // The translations and the zero rotation leave only the scale by
                // Global.CameraScale, so the whole screen is magnified uniformly.
                Matrix levelMatrix = Matrix.Identity * Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateRotationZ(0)
                                * Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));

                // BackToFront sorts by each sprite's layer depth, not by call order. PointClamp
                // samples texels without smoothing when the scale enlarges them.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, levelMatrix);

                background.Draw(spriteBatch);
                cursor.Draw(spriteBatch);
                if (cursor2 != null)
                {
                    cursor2.Draw(spriteBatch);
                }
                king.Draw(spriteBatch);
                queen.Draw(spriteBatch);
                dialogueBox.Draw(spriteBatch);
                // The prompt uses fadeColor so it darkens with the scene. It sits 6 px inside the
                // box's top-left corner, and DrawString's default depth of 0 keeps it in front of
                // the box.
                spriteBatch.DrawString(ScreenManager.Font, "PLEASE SELECT \n       PLAYER", dialogueBox.Position + new Vector2(6, 6), fadeColor);
                spriteBatch.End();
            }
            
        }
    }
}

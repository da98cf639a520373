/*
 * Runs one gameplay session. LoadContent builds the players, level, camera and collision handler,
 * and must run before Update, HandleInput or Draw, because all three dereference level and
 * players. Each active Update advances the level, resolves collisions and moves the camera. It
 * also steps the ripple, reflection and scrolling-background counters that Draw later reads. A
 * dead player freezes the frame into a tantrum and then restarts the stage. A finished stage fades
 * to black and warps onward. Killing the fourth boss sets achievements and replaces this screen
 * with a cutscene chosen by game mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;
using CurseOfTheCrescentIsleDX.Steamworks;

namespace CurseOfTheCrescentIsleDX.Screens
{
    public class GameplayScreen : GameScreen
    {
        #region constants

        protected global::Steamworks.Callback<global::Steamworks.UserAchievementStored_t> m_achievementStored;

        #endregion


        #region fields

        

        private ContentManager content;          // The content manager that is being used to load our assets.
        private SpriteFont gameFont;             // sprite font used to output text.
        /// <summary>
        /// Stays in the range 0 to 1 and moves by 1/32 per Update call, so a full fade in or out
        /// takes 32 updates. Draw uses it to darken the screen while a pause screen covers it.
        /// </summary>
        private float pauseAlpha;                // alpha value of the screen.
        private Texture2D tilesheet;             // tilesheet. all sprites are stored as sections within this large image file.

        /// <summary>
        /// Holds exactly numberOfPlayers entries. Index 0 drives the camera and is also stored as
        /// level.Player.
        /// </summary>
        private List<Player> players;              // List of All players. Created when screen loads.
        private Camera camera;                   // Camera. Created when screen loads
        private CollisionHandler collisionHandler;
        private Level level;
        /// <summary>
        /// Loop bound for the per-player work in Update and HandleInput, so it must never exceed
        /// players.Count.
        /// </summary>
        private int numberOfPlayers;
        
        /// <summary>
        /// Also decides each player's isQueen and isPrincess flags and their tantrum animation. The
        /// code handles King, Queen, Princess and KingAndQueen values.
        /// </summary>
        private PlayerSelection playerSelection; // Queen or Queen & King.
        private GameModeType gameModeType;
        /// <summary>
        /// Coin count at screen creation, copied into level.numCoins in LoadContent.
        /// </summary>
        private int numCoins;

        private AnimatedSprite clouds;   // animated sprite used for Level 2 background.
        private AnimatedSprite coin; 
        
        // Variables used for scrolling clouds background
        private float cloudsPos;

        /// <summary>
        /// Adds each Update's ElapsedGameTime.Milliseconds before the IsActive check, so paused
        /// time is counted too. The total is handed to the ending cutscene.
        /// </summary>
        private int speedRunMilliseconds;

        /// <summary>
        /// Start offset into reflectArray for the first reflected row. It advances every 256 ms and
        /// stays in the range 0 to 8.
        /// </summary>
        private int reflectionIndex;

        /// <summary>
        /// Copied from level.backgroundColor on every Update so that Draw can clear the target with
        /// it.
        /// </summary>
        private Color backgroundColor;
        /// <summary>
        /// Rebuilt from scratch in each Draw call: once for the perspective background pass and
        /// once for the camera pass.
        /// </summary>
        private Matrix matrix;
        /// <summary>
        /// The initializer value acts as a marker checked in the constructor, which then replaces
        /// it with the requested starting stage.
        /// </summary>
        private LevelNameEnum firstStage = LevelNameEnum.Level1Update1;

        private List<Entity> entityGroup = new List<Entity>();



        private TimerCustom batteryAnimationSoundTimer = new TimerCustom(DefaultSettings.EIGHT_SECOND_LENGTH);
        /// <summary>
        /// After the stage has faded to black, the screen waits 3000 ms before warping to the next
        /// stage.
        /// </summary>
        private TimerCustom endOfStageTimer = new TimerCustom(3000);
        /// <summary>
        /// Accumulates only while a player's health is at or below zero. When it finishes, the
        /// current stage restarts, and its progress drives the red-to-black fade.
        /// </summary>
        private TimerCustom deathTimer = new TimerCustom(DefaultSettings.FOUR_SECOND_LENGTH);
        private Color deathColor = Color.Red;

        /// <summary>
        /// Goes up by one on each active Update and wraps at 180, so it stays between 0 and 179.
        /// Draw adds it to the perspective background's Y position to scroll it.
        /// </summary>
        private int mode7offsetY = 0;

        /// <summary>
        /// Every 80 ms the entries of Global.rippleArray shift one place.
        /// </summary>
        private TimerCustom rippleTimer = new TimerCustom(80);

        /// <summary>
        /// Vertical stretch in pixels for successive reflected rows. One pass over all nine values
        /// covers 1+2+3+1+2+3+2+1+2 = 17 screen rows.
        /// </summary>
        private int[] reflectArray = new int[] { 1, 2, 3, 1, 2, 3, 2, 1, 2 };
        /// <summary>
        /// Every 256 ms the reflection pattern starts one entry later, which makes the reflection
        /// appear to shimmer.
        /// </summary>
        TimerCustom reflectTimer = new TimerCustom(256);

        #endregion

        #region performance

        string memoryString = "";
        private int memory;

        string[] digits = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        string[] intCharBuffer = new string[10];
        float[] intXPositionBuffer = new float[10];

        readonly string intMinValue = int.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

        string[] longCharBuffer = new string[20];
        float[] longXPositionBuffer = new float[20];

        readonly string longMinValue = long.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Counts Draw calls since the last one-second window closed.
        /// </summary>
        int _total_frames = 0;
        float _elapsed_time = 0.0f;
        /// <summary>
        /// Number of frames drawn in the most recent window of about one second, e.g. 60 if Draw
        /// ran 60 times before _elapsed_time reached 1000.
        /// </summary>
        int _fps = 0;
        #endregion


        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(int playerCount, PlayerSelection playerSelection, LevelNameEnum startingStage, GameModeType gameModeType, int coinCount)
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            collisionHandler = new CollisionHandler();
            camera = new Camera(Global.CameraScale);
            numberOfPlayers = playerCount;
            

            this.playerSelection = playerSelection;

            this.gameModeType = gameModeType;

            numCoins = coinCount;
            // Field initializers run before the constructor body, so this test is true whenever
            // the constructor runs, and firstStage always becomes startingStage.
            if (firstStage == LevelNameEnum.Level1Update1)
            {
                firstStage = startingStage;
            }

            // Writes the nine stretch values, which equal the field initializer's, so the pattern
            // still sums to 17 pixels per full cycle.
            reflectArray[0] = 1;
            reflectArray[1] = 2;
            reflectArray[2] = 3;
            reflectArray[3] = 1;
            reflectArray[4] = 2;
            reflectArray[5] = 3;
            reflectArray[6] = 2;
            reflectArray[7] = 1;
            reflectArray[8] = 2;
            

            // Speed-run time and the frame-rate counters start at zero for each new gameplay
            // session.
            speedRunMilliseconds = 0;

            _total_frames = 0;
            _elapsed_time = 0.0f;
            _fps = 0;
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Creates the content manager only on the first load. A second LoadContent call reuses
            // it, and UnloadContent releases it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Set game font
            gameFont = ScreenManager.Font;
            // Set actual game tile sheet.
            tilesheet = ScreenManager.SpriteSheet;

            
            // Pre-sizes the list for the player count. Each player gets slot number i + 1, shares
            // collisionHandler, and starts at the origin with animation "1".
            players = new List<Player>(numberOfPlayers);
            for (int i = 0; i < numberOfPlayers; i++ )
            {
                // Init player object.
                // if only 1 player is present, players[0] is always player 1 and players[1] will be set to null.
                // index 0 is always player 1 and index 1 will always be player 2.
                players.Add(new Player(new Vector2(0, 0), Color.White, tilesheet, 0, 
                        Vector2.Zero, Vector2.One, SpriteEffects.None, 0, Animation.getAnimation("1"), 
                        new Rectangle(0, 0, 24, 24), new Vector2(0, 0), CollisionType.Impassable, true, true, true, 
                        new Vector2(0, 0), Vector2.Zero, Vector2.Zero, new Vector2(0,0), 
                        collisionHandler, ScreenManager.Font, i + 1, playerSelection));

                // King makes every player a king and Queen makes every player a queen. Princess
                // only sets isPrincess and leaves isQueen at the value the Player constructor gave
                // it. Any other selection makes player 1 the king and player 2 the queen.
                if (playerSelection == PlayerSelection.King)
                {
                    players[i].isQueen = false;
                }
                else if (playerSelection == PlayerSelection.Queen)
                {
                    players[i].isQueen = true;

                }
                else if (playerSelection == PlayerSelection.Princess)
                {
                    players[i].isPrincess = true;

                }
                else
                {
                    if (i == 0)
                    {
                        players[i].isQueen = false;
                    }
                    else
                    {
                        players[i].isQueen = true;
                    }
                }
            }
            

            // Init other graphics objects.
            clouds = new AnimatedSprite(new Vector2(0, 24),
                Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One,
                SpriteEffects.None, 0.95f, Animation.getAnimation("13"));

            // Animated coin icon drawn in the HUD next to the coin count.
            coin = new AnimatedSprite(new Vector2(280, 68), Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None,
                    0, Animation.getAnimation("3373"));

            
            // The level shares this screen's collision handler, so collisions resolved in Update
            // act on the same entities that the level spawns.
            level = new Level(tilesheet, ScreenManager.mapDictionary, collisionHandler, gameModeType);
            level.numCoins = numCoins;

            // Each player needs a reference to the level before setStage runs, since stage setup
            // may place or query them.
            for (int i = 0; i < players.Count; i++)
            {
                players[i].Level = level;
            }

            // Player 1 becomes the level's main player. The end-of-stage sequence and the debug
            // overlay work on this player only.
            level.Player = players[0];
            
            level.Camera = camera;
            level.Players = players;

            // Loads the first stage with a zero warp position. Death restarts reuse the same call
            // with level.Name.
            level.setStage(new WarpLocation(firstStage, new Vector2(0, 0)));
            
            // Yields the rest of this thread's time slice after the potentially long stage load.
            Thread.Sleep(0);

            // Stops the game loop from treating the loading time as one huge frame, which would
            // otherwise trigger catch-up updates.
            ScreenManager.Game.ResetElapsedTime();
        }

        

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases assets loaded through this screen's own content manager. Font and sprite
            // sheet belong to ScreenManager and are not loaded through it.
            content.Unload();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for the covered flag, so the base transition logic runs as if nothing
            // covers the screen. The real flag still drives pauseAlpha below.
            base.Update(gameTime, otherScreenHasFocus, false);

            // Runs before the IsActive check, so the speed-run clock keeps counting while the
            // pause menu is open.
            speedRunMilliseconds += gameTime.ElapsedGameTime.Milliseconds;

            backgroundColor = level.backgroundColor;
            // Update frame-rate info
            _elapsed_time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Closes each roughly one-second window. Any time past 1000 ms is dropped rather than
            // carried into the next window.
            if (_elapsed_time >= 1000)
            {
                _fps = _total_frames;
                _total_frames = 0;
                _elapsed_time = 0;
            }

            // Gradually fade in or out depending on whether we are covered by the pause screen.
            if (coveredByOtherScreen)
                pauseAlpha = Math.Min(pauseAlpha + 1f / 32, 1);
            else
                pauseAlpha = Math.Max(pauseAlpha - 1f / 32, 0);

            // If the screen is active (aka if the game is running)
            if (IsActive)
            {
                // All timers here advance only while the screen is active, so ripples, reflections
                // and scrolling freeze during a pause.
                rippleTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (rippleTimer.Done)
                {
                    rippleTimer.Reset();

                    // Moves each entry toward index 0. The last entry reads index 0 after it has
                    // already been overwritten, so [a,b,c] becomes [b,c,b].
                    for (int i = 0; i < Global.rippleArray.Length; i++)
                    {
                        Global.rippleArray[i] = Global.rippleArray[(i + 1) % Global.rippleArray.Length];
                    }
                }

                reflectTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (reflectTimer.Done)
                {
                    reflectTimer.Reset();

                    // Wraps within the nine entries of reflectArray, giving 0 to 8.
                    reflectionIndex = (reflectionIndex + 1) % reflectArray.Length;
                }

                // Wraps so that the 3×3 grid of backgrounds in Draw always covers the view.
                mode7offsetY++;
                mode7offsetY = mode7offsetY % 180;
                

                bool gameOver = false;
                // The first player found with zero or less health handles the whole death
                // sequence. The return below skips other players, collisions, camera and the
                // end-of-stage logic for this frame.
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    if (players[i].Health <= 0)
                    {
                        // Called on every frame while a player is dead, not just once.
                        ScreenManager.audioManager.FadeAllSounds();

                        
                        gameOver = true;

                        // When the death timer finishes, the same stage reloads with a zero warp
                        // position and the timer is reset for the next death.
                        deathTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (deathTimer.Done)
                        {
                            deathTimer.Reset();
                            level.setStage(new WarpLocation(level.Name, Vector2.Zero));
                        }
                        else
                        {
                            players[i].Timers[6].ForceComplete();
                            
                            // Goes from 1 down to 0 as the death timer runs, fading the level from
                            // red to black. Example: at 25% done, red is scaled by 0.75, so R =
                            // 255 × 0.75 ≈ 191, while alpha is forced back to 255.
                            float percentLeft = 1.0f - deathTimer.PercentDone();
                            level.TurnColor(new Color((int)((Color.Red * percentLeft).R), (int)((Color.Red * percentLeft).G), (int)((Color.Red * percentLeft).B), 255));
                        }
                        

                        // Clears any tint on the dead player so the tantrum animation shows in its
                        // own colors.
                        players[i].Color = Color.White;

                        // The level is not updated during death, so the tantrum animation is
                        // advanced by hand here. The animation name follows the player's queen or
                        // princess flag, and a king is the fallback.
                        if (players[i].isQueen)
                        {
                            players[i].SwitchAnimation("QueenTantrum");
                            players[i].CurrentAnimation.Update(gameTime.ElapsedGameTime.Milliseconds, players[i]);
                        }
                        else if (players[i].isPrincess)
                        {
                            players[i].SwitchAnimation("PrincessTantrum");
                            players[i].CurrentAnimation.Update(gameTime.ElapsedGameTime.Milliseconds, players[i]);
                        }
                        else
                        {
                            players[i].SwitchAnimation("KingTantrum");
                            players[i].CurrentAnimation.Update(gameTime.ElapsedGameTime.Milliseconds, players[i]);
                        }
                        
                        return;
                    }
                }

                // The stage counts as complete once all stones are set and no chakram, lotus,
                // shell or mace event remains at an X scale of 1.9 or below. Larger ones are
                // ignored by isTypePresent.
                if (level.AllStonesSet && !isTypePresent(EntityType.CHAKRAM) && !isTypePresent(EntityType.LOTUS) && !isTypePresent(EntityType.SHELL) && !isTypePresent(EntityType.MACE))
                {
                    gameOver = true;
                }

                if (gameOver)
                {
                    // In the ending sequence, the level keeps fading toward black while tiles and
                    // player 1 still update, but player 1's input is locked.
                    if (level.AllStonesSet)
                    {
                        level.TurnBlack(-2);
                        level.UpdateTilesOnly(gameTime);
                        level.Player.Update(gameTime);
                        level.Player.lockInput();
                        // The tile at grid cell (3, 119) marks the end of the fade. Once its red
                        // channel reaches 0, the hold timer starts. If that cell holds no tile,
                        // the sequence never reaches the next stage.
                        Entity tile = level.getTile(3, 119);
                        if (tile != null && tile.Color.R <= 0)
                        {
                            // The hold timer is at 0 only on the first frame of the hold, so the
                            // tile animation change and its sound happen once per ending.
                            if (endOfStageTimer.CurrentMilliseconds == 0)
                            {
                                changeVishnuTiles();
                            }
                            endOfStageTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                            if (endOfStageTimer.Done)
                            {
                                endOfStageTimer.Reset();
                                // Resetting before the warp leaves the timer at 0, ready for the
                                // next stage's ending.
                                level.setStage(level.afterStageWarpLocation);
                            }
                        }
                    }
                }
                else
                {
                    // Normal frame order: the level updates first, then collisions are resolved,
                    // and the camera follows player 1's position after collisions.
                    level.Update(gameTime);


                    // Resolve collisions regarding players, enemies, etc. and the actual level.
                    collisionHandler.resolveCollisionWithGroups(level.Players, level.Events);
                    // Events are tested against each other. Then players and events are each
                    // resolved against the level's tiles, in that order.
                    collisionHandler.resolveCollisionWithGroups(level.Events, level.Events);
                    collisionHandler.resolveCollisionWithLevel(level.Players, level);
                    collisionHandler.resolveCollisionWithLevel(level.Events, level);

                    // Update the camera based on player 1.
                    camera.Update(players[0]);


                    
                    // If any player is switching stage, clouds are turned off. This method only
                    // ever turns them off.
                    for (int i = 0; i < level.Players.Count; i++)
                    {
                        if (level.Players[i].SwitchingStage)
                        {
                            level.RenderClouds = false;
                        }
                    }

                    
                    if (level.RenderClouds)
                    {
                        // Animate sprites
                        clouds.Update(gameTime);

                        // Wraps the clouds to x = 320 once they have scrolled fully past the left
                        // edge. At 0.02 px per update and 60 updates per second, they drift about
                        // 1.2 px per second.
                        if (cloudsPos < (-1) * clouds.SourceRectangle.Width)
                        {
                            cloudsPos = 320;
                        }
                        cloudsPos -= 0.02f;
                    }


                    // Checked every frame while the boss on that stage is dying or dead, so the
                    // achievement calls can repeat until ExitScreen takes effect.
                    if ((level.Name == LevelNameEnum.Level4Part7) || (level.Name == LevelNameEnum.BossRushLevel4Part7))
                    {
                        if (level.boss4.bossState == Boss4.State.Dead || level.boss4.bossState == Boss4.State.Dying)
                        {
                            // A Princess selection earns neither the king nor the queen
                            // achievement here. KingAndQueen earns both.
                            if (playerSelection == PlayerSelection.King)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_KING_MODE);
                            }
                            else if (playerSelection == PlayerSelection.Queen)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_QUEEN_MODE);
                            }
                            else if (playerSelection == PlayerSelection.KingAndQueen)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_KING_MODE);
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_QUEEN_MODE);
                            }

                            // Grants the coin achievement for 26 or more coins with at least one
                            // coin picked up, or the other one for finishing with zero coins and
                            // none ever picked up. Counts in between earn neither.
                            if (level.numCoins >= 26 && level.pickedUpCoin)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_ALL_COINS);
                            }
                            else if (level.numCoins == 0 && !level.pickedUpCoin)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_MO_MONEY);
                            }
                            

                            // Only story, boss-rush and speed-run modes leave the screen. Each
                            // passes the accumulated speed-run time and its own cutscene name to
                            // the cutscene screen.
                            if (gameModeType == GameModeType.StoryMode)
                            {
                                ExitScreen();
                                ScreenManager.AddScreen(new CutsceneScreen(numberOfPlayers, playerSelection, "Ending", gameModeType, speedRunMilliseconds), ControllingPlayer);
                            }
                            else if (gameModeType == GameModeType.BossRushMode)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_RUSH_MORE);

                                ExitScreen();
                                ScreenManager.AddScreen(new CutsceneScreen(numberOfPlayers, playerSelection, "BossRush", gameModeType, speedRunMilliseconds), ControllingPlayer);
                            }
                            else if (gameModeType == GameModeType.SpeedRunMode)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_SPEED_RUN);

                                ExitScreen();
                                ScreenManager.AddScreen(new CutsceneScreen(numberOfPlayers, playerSelection, "SpeedRun", gameModeType, speedRunMilliseconds), ControllingPlayer);
                            }
                        }
                    }
                }

            }
        }


       

        /// <summary>
        /// Plays the expansion sound once, then scans every grid cell of the level. Each tile of
        /// type V1 to V12 switches to the animation with the same name and plays it at double
        /// speed. The cost grows with level width × height.
        /// </summary>
        private void changeVishnuTiles()
        {
            ScreenManager.audioManager.PlaySound("Expanding 2");
            for (int i = 0; i < level.Width; i++)
            {
                for (int j = 0; j < level.Height; j++)
                {
                    Entity tile = level.getTile(i, j);
                    if (tile != null)
                    {
                        switch(tile.Type)
                        {
                            case EntityType.V1: tile.SwitchAnimation("V1"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V2: tile.SwitchAnimation("V2"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V3: tile.SwitchAnimation("V3"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V4: tile.SwitchAnimation("V4"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V5: tile.SwitchAnimation("V5"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V6: tile.SwitchAnimation("V6"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V7: tile.SwitchAnimation("V7"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V8: tile.SwitchAnimation("V8"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V9: tile.SwitchAnimation("V9"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V10: tile.SwitchAnimation("V10"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V11: tile.SwitchAnimation("V11"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                            case EntityType.V12: tile.SwitchAnimation("V12"); tile.CurrentAnimation.AnimationMultiplier = 2; break;
                        }
                        
                    }
                }
            }
            
        }


        /// <summary>
        /// Same presence test as the single-argument overload, but also updates every matching
        /// event with the given game time.
        /// </summary>
        private bool isTypePresent(GameTime gameTime, EntityType type)
        {
            bool returnBool = false;

            for (int i = 0; i < level.Events.Count; i++)
            {
                if (level.Events[i] != null && level.Events[i].Type == type)
                {
                    // Events scaled wider than 1.9 do not count as present.
                    if (level.Events[i].Scale.X > 1.9)
                    {
                        
                    }
                    else
                    {
                        returnBool = true;
                    }
                    level.Events[i].Update(gameTime);
                   
                }
            }

            return returnBool;
        }

        /// <summary>
        /// Returns the first non-null event of the given type in list order, or null if there is
        /// none.
        /// </summary>
        private Event getFirstOfType(EntityType type)
        {
            for (int i = 0; i < level.Events.Count; i++)
            {
                if (level.Events[i] != null && level.Events[i].Type == type)
                {
                    return level.Events[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A null event list counts as no match. The loop visits every event and returns true if
        /// any of them has the type and an X scale of 1.9 or less.
        /// </summary>
        private bool isTypePresent(EntityType type)
        {
            bool returnBool = false;

            if (level.Events != null)
            {
                for (int i = 0; i < level.Events.Count; i++)
                {
                    if (level.Events[i] != null && level.Events[i].Type == type)
                    {
                        if (level.Events[i].Scale.X > 1.9)
                        {

                        }
                        else
                        {
                            returnBool = true;
                        }

                    }
                }
            }

            return returnBool;
        }

        /// <summary>
        /// Horizontal inset of the perspective background's bottom corners. Draw sets it to 80
        /// before each use.
        /// </summary>
        int edgeOffsetX = 284;
        Random random = new Random();

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            // The player index comes from ControllingPlayer.Value, so this screen must be added
            // with a controlling player. The gamepad state is used for the disconnect check below.
            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected && input.GamePadWasConnected[playerIndex];

            // Pausing opens a menu that receives the level, and no player input is handled on that
            // frame.
            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(level), ControllingPlayer);
            }
            else
            {
                // Otherwise move the player position for both players.
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    // Player 1 always reads PlayerIndex.One. For a Queen or Princess selection,
                    // player 2 also reads PlayerIndex.One (i − 1 = 0), so both players share one
                    // input. In every other case player 2 reads PlayerIndex.Two.
                    if ((i == 0 && playerSelection == PlayerSelection.King))
                    {
                        players[i].HandleInput(input, (PlayerIndex)i);
                    }
                    else if ((i == 0 && playerSelection == PlayerSelection.Queen))
                    {
                        players[i].HandleInput(input, (PlayerIndex)(i));
                    }
                    else if ((i == 0 && playerSelection == PlayerSelection.Princess))
                    {
                        players[i].HandleInput(input, (PlayerIndex)(i));
                    }
                    else if ((i == 1 && playerSelection == PlayerSelection.Queen))
                    {
                        players[i].HandleInput(input, (PlayerIndex)(i - 1));
                    }
                    else if ((i == 1 && playerSelection == PlayerSelection.Princess))
                    {
                        players[i].HandleInput(input, (PlayerIndex)(i - 1));
                    }
                    else
                    {
                        players[i].HandleInput(input, (PlayerIndex)(i));
                    }

                    
                }
            }
        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Clear the screen with the level's background color.
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, backgroundColor, 0, 0);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Shifts the world by the camera offset, then scales it; the zero rotation and zero
            // translation have no effect. Example: offset (100, 50) and scale 2 map world point
            // (110, 60) to (20, 20).
            matrix = Matrix.Identity *
                            Matrix.CreateTranslation(-camera.offSet.X, -camera.offSet.Y, 0) *
                                Matrix.CreateRotationZ(0) *
                                     Matrix.CreateTranslation(0, 0, 0) *
                                            Matrix.CreateScale(new Vector3(camera.Scale.X, camera.Scale.Y, 1));
            
            // The perspective background is drawn in its own batch with a projective matrix,
            // before and apart from the camera-space batch.
            if (level.backgroundMode7 != null)
            {
                

                // With an inset of 80, the 320×180 source maps to a trapezoid: the top edge runs
                // (0,0)–(320,0) and the bottom edge (80,180)–(240,180).
                edgeOffsetX = 80;

                matrix = ComputeMatrix(new Vector2(320, 180),
                       new Vector2(0, 0),
                       new Vector2(320, 0),
                       new Vector2(edgeOffsetX, 180),
                       new Vector2(320 - edgeOffsetX, 180));

                // The perspective matrix works in 320×180 units, so it is scaled up by the global
                // camera scale to reach screen pixels.
                matrix *= Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));
                matrix *= Matrix.CreateTranslation(0, 0, 0);
                 
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp,
                        DepthStencilState.Default, RasterizerState.CullNone, null, matrix);

                // Draws a 3×3 grid of background copies centred on the origin, all shifted down by
                // mode7offsetY. This leaves no gap while the offset cycles from 0 to 179.
                for (int i = -1; i < 2; i++)
                {
                    for (int j = -1; j < 2; j++)
                    {
                        spriteBatch.Draw(level.backgroundMode7.Texture,
                                        new Vector2(i * level.backgroundMode7.SourceRectangle.Width, j * level.backgroundMode7.SourceRectangle.Height + mode7offsetY),
                                        new Rectangle?(level.backgroundMode7.SourceRectangle),
                                        level.backgroundMode7.Color,
                                        level.backgroundMode7.Rotation,
                                        level.backgroundMode7.Origin,
                                        level.backgroundMode7.Scale,
                                        level.backgroundMode7.SpriteEffectsRef,
                                        level.backgroundMode7.Layer);
                    }
                }

                
                spriteBatch.End();

            }



            // Rebuilds the camera matrix because the perspective pass overwrote the field.
            matrix = Matrix.Identity *
                            Matrix.CreateTranslation(-camera.offSet.X, -camera.offSet.Y, 0) *
                                Matrix.CreateRotationZ(0) *
                                     Matrix.CreateTranslation(0, 0, 0) *
                                            Matrix.CreateScale(new Vector3(camera.Scale.X, camera.Scale.Y, 1));

           
            // BackToFront sorting stacks sprites by their Layer value rather than by call order.
            // PointClamp keeps pixel art sharp.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp,
                    DepthStencilState.Default, RasterizerState.CullNone, null, matrix);

           


            // Debug mode skips the background, midground, clouds and reflection layers.
            if (!Global.debug)
            {
                // A background drawn at the camera offset stays fixed on screen. The tiled variant
                // is used only when no single background image exists.
                if (level.backgroundImage != null)
                {
                    spriteBatch.Draw(level.backgroundImage.Texture,
                                        new Vector2(camera.offSet.X, camera.offSet.Y),
                                        new Rectangle?(level.backgroundImage.SourceRectangle),
                                        level.backgroundImage.Color,
                                        level.backgroundImage.Rotation,
                                        level.backgroundImage.Origin,
                                        level.backgroundImage.Scale,
                                        level.backgroundImage.SpriteEffectsRef,
                                        level.backgroundImage.Layer);
                }
                else if (level.backgroundImageTiled != null)
                {
                    // Covers the level's pixel extent with floor(levelPixels / tilePixels) + 1
                    // copies per axis. Example: a 640 px wide level with a 320 px image draws
                    // columns at 0, 320 and 640.
                    for (int i = 0; i <= (level.Width * Global.TileSizeX) / level.backgroundImageTiled.SourceRectangle.Width; i++)
                    {
                        for (int j = 0; j <= (level.Height * Global.TileSizeY) / level.backgroundImageTiled.SourceRectangle.Height; j++)
                        {
                            spriteBatch.Draw(level.backgroundImageTiled.Texture,
                                                new Vector2(i * level.backgroundImageTiled.SourceRectangle.Width, j * level.backgroundImageTiled.SourceRectangle.Height),
                                                new Rectangle?(level.backgroundImageTiled.SourceRectangle),
                                                level.backgroundImageTiled.Color,
                                                level.backgroundImageTiled.Rotation,
                                                level.backgroundImageTiled.Origin,
                                                level.backgroundImageTiled.Scale,
                                                level.backgroundImageTiled.SpriteEffectsRef,
                                                level.backgroundImageTiled.Layer);
                        }
                    }
                }

               
                if (level.midgroundImage != null)
                {
                    spriteBatch.Draw(level.midgroundImage.Texture,
                                        new Vector2(camera.offSet.X, camera.offSet.Y),
                                        new Rectangle?(level.midgroundImage.SourceRectangle),
                                        level.midgroundImage.Color,
                                        level.midgroundImage.Rotation,
                                        level.midgroundImage.Origin,
                                        level.midgroundImage.Scale,
                                        level.midgroundImage.SpriteEffectsRef,
                                        level.midgroundImage.Layer);
                }
                // Clouds sit at screen-relative x = cloudsPos, truncated to whole pixels, and y =
                // 24.
                if (level.RenderClouds)
                {
                    spriteBatch.Draw(clouds.Texture,
                                    new Vector2(camera.offSet.X + (int)cloudsPos, camera.offSet.Y + 24),
                                    new Rectangle?(clouds.SourceRectangle),
                                    clouds.Color,
                                    clouds.Rotation,
                                    clouds.Origin,
                                    clouds.Scale,
                                    clouds.SpriteEffectsRef,
                                    clouds.Layer);
                }

                

                // Builds a vertically mirrored reflection one source row at a time. Screen row i
                // takes the source row i + 1 from the bottom, stretched by the current
                // reflectArray value and stacked below the previous one. Example: starting at
                // index 0, the first three rows are 1, 2 and 3 px tall at offsets 0, 1 and 3.
                if (level.reflectImage != null)
                {
                    int index = reflectionIndex;
                    int yOffset = 0;
                   
                    for (int i = 0; i < level.reflectImage.SourceRectangle.Height; i++)
                    {
                        spriteBatch.Draw(level.reflectImage.Texture,
                                        new Vector2(camera.offSet.X + level.reflectImage.Position.X,
                                                    camera.offSet.Y + level.reflectImage.Position.Y + yOffset),
                                        new Rectangle?(new Rectangle(level.reflectImage.SourceRectangle.X,
                                                                    level.reflectImage.SourceRectangle.Y + level.reflectImage.SourceRectangle.Height - (i + 1),
                                                                    level.reflectImage.SourceRectangle.Width,
                                                                    1)),
                                        level.reflectImage.Color,
                                        level.reflectImage.Rotation,
                                        level.reflectImage.Origin,
                                        new Vector2(level.reflectImage.Scale.X, reflectArray[index]),
                                        level.reflectImage.SpriteEffectsRef,
                                        level.reflectImage.Layer);
                        yOffset += reflectArray[index];

                        index = (index + 1) % reflectArray.Length;
                    }
                }

            }
            
            level.Draw(spriteBatch);
            
            // The frame-rate counter counts Draw calls, while Update closes each one-second
            // window.
            _total_frames++;

            // The coin icon sits at a fixed screen position (272, 68) relative to the camera.
            spriteBatch.Draw(coin.Texture,
                            new Vector2(camera.offSet.X + 272, camera.offSet.Y + 68),
                            new Rectangle?(coin.SourceRectangle),
                            coin.Color,
                            coin.Rotation,
                            coin.Origin,
                            coin.Scale,
                            coin.SpriteEffectsRef,
                            coin.Layer);

            // The coin text is placed relative to Camera.viewPort instead of the camera offset
            // used by the other HUD items.
            spriteBatch.DrawString(gameFont, level.coinAmount, new Vector2(Camera.viewPort.X + 287, Camera.viewPort.Y + 70), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            
            // The debug overlay tints player 1 black and prints player, camera and first-event
            // data. It expects level.Events to hold at least one element.
            if (Global.debug)
            {
                level.Player.Color = Color.Black;


                spriteBatch.DrawString(gameFont, "Position X: " + players[0].Position.X + "  Y: " + players[0].Position.Y,
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 10), Color.White);

                spriteBatch.DrawString(gameFont, "Velocity X: " + players[0].Velocity.X + "  Y: " + players[0].Velocity.Y + " on " + players[0].IsOnSomething,
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 20), Color.White);

                

                spriteBatch.DrawString(gameFont, "Level Name: " + level.Name,
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 30), Color.White);


                spriteBatch.DrawString(gameFont, "Camera X: " + camera.offSet.X + "  Y: " + camera.offSet.Y,
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 40), Color.White);

                if (players[0].carryingEnemy != null)
                {
                    spriteBatch.DrawString(gameFont, "Carrying: X " + players[0].carryingEnemy.Position.X + "  Y: " + players[0].carryingEnemy.Position.Y,
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 50), Color.White);
                    spriteBatch.DrawString(gameFont, "Carrying Diff: X " + (players[0].Position.X - players[0].carryingEnemy.Position.X) + "  Y: " + (players[0].Position.Y - players[0].carryingEnemy.Position.Y),
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 60), Color.White);
                }

                spriteBatch.DrawString(gameFont, "Hitbox " + players[0].HitboxWorld().ToString(),
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 70), Color.White);

                spriteBatch.DrawString(gameFont, "Enemy Pos + Vel " + level.Events[0].Position + " \n" + level.Events[0].Velocity + " \n" + level.Events[0].HitboxWorld().ToString(),
                                                            new Vector2(camera.offSet.X, camera.offSet.Y + 80), Color.White);

            }
            
            spriteBatch.End();

            // If the game is transitioning between screens, fade it out.
            if (TransitionPosition > 0 || pauseAlpha > 0)
            {
                // With no pause, alpha is 1 − TransitionAlpha. A full pause moves it halfway
                // toward 1. Example: fully on screen (TransitionAlpha 1) and fully paused gives
                // Lerp(0, 1, 0.5) = 0.5 black.
                float alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha / 2);

                ScreenManager.FadeBackBufferToBlack(alpha);
            }
        }

        private void renderBackgroundTexture(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(ScreenManager.SpriteSheet, Rectangle.Empty, Color.White);
        }



        /// <summary>
        /// Builds an affine matrix for XNA's row-vector convention that maps unit-square corners:
        /// (0,0) to UL, (1,0) to UR and (0,1) to LL, with the translation in M41 and M42. (1,1)
        /// lands on UR + LL − UL, which makes the result a parallelogram.
        /// </summary>
        private static Matrix ComputeAffineTransform(Vector2 ptUL, Vector2 ptUR, Vector2 ptLL)
        {
            Matrix m = new Matrix();
            m.M11 = ptUR.X - ptUL.X;
            m.M12 = ptUR.Y - ptUL.Y;
            m.M21 = ptLL.X - ptUL.X;
            m.M22 = ptLL.Y - ptUL.Y;
            m.M33 = 1.0f;
            m.M41 = ptUL.X;
            m.M42 = ptUL.Y;
            m.M44 = 1.0f;
            return m;
        }

        /// <summary>
        /// Maps a size.X × size.Y rectangle onto an arbitrary quadrilateral. It first scales the
        /// rectangle to the unit square, then applies a perspective warp that bends the square's
        /// (1,1) corner, and finally applies the affine map, so the four corners land on UL, UR, LL
        /// and LR.
        /// </summary>
        public static Matrix ComputeMatrix(
            Vector2 size,
            Vector2 ptUL,
            Vector2 ptUR,
            Vector2 ptLL,
            Vector2 ptLR)
        {
            // The matrix to map width to (0,1)
            Matrix mtxScaleFromWidth = Matrix.CreateScale(1.0f / size.X, 1.0f / size.Y, 1.0f);

            // The affine tranform that maps (0, 1) to the quadrilateral,
            // so it maps the unit square to our quadrilateral.
            Matrix mtxFromWidth = ComputeAffineTransform(ptUL, ptUR, ptLL);

            // The inverse mapping with perspective.
            Matrix mtxToWidth = new Matrix();
            // Determinant of the affine map's 2×2 part. It is zero when UL, UR and LL are
            // collinear, and the divisions below then yield infinities or NaN.
            float denominator = mtxFromWidth.M11 * mtxFromWidth.M22 - mtxFromWidth.M12 * mtxFromWidth.M21;
            // Solves the inverse affine map for LR, which gives its unit-square coordinates (u,
            // v). For the perspective-background call (UL 0,0; UR 320,0; LL 80,180; LR 240,180),
            // the determinant is 57600, u = 0.5 and v = 1.
            float m13 = (mtxFromWidth.M22 * ptLR.X - mtxFromWidth.M21 * ptLR.Y + mtxFromWidth.M21 * mtxFromWidth.M42 - mtxFromWidth.M22 * mtxFromWidth.M41) / denominator;
            float m23 = (mtxFromWidth.M11 * ptLR.Y - mtxFromWidth.M12 * ptLR.X + mtxFromWidth.M12 * mtxFromWidth.M41 - mtxFromWidth.M11 * mtxFromWidth.M42) / denominator;
            // Sets x' = a·x, y' = b·y and w = (a−1)x + (b−1)y + 1, which keeps (1,0) and (0,1)
            // fixed and sends (1,1) to (u, v). With u = 0.5 and v = 1, a = 1 and b = 2, so y = 0.5
            // maps to 1/1.5 ≈ 0.667. If LR already completes the parallelogram, u + v − 1 is zero
            // and the divisions fail.
            mtxToWidth.M11 = m13 / (m13 + m23 - 1.0f);
            mtxToWidth.M22 = m23 / (m13 + m23 - 1.0f);
            mtxToWidth.M33 = 1.0f;
            mtxToWidth.M14 = mtxToWidth.M11 - 1.0f;
            mtxToWidth.M24 = mtxToWidth.M22 - 1.0f;
            mtxToWidth.M44 = 1.0f;

            // Row vectors apply these left to right: scale to the unit square, then the
            // perspective warp, then the affine map.
            return mtxScaleFromWidth * mtxToWidth * mtxFromWidth;
        }
        #endregion
    }
}

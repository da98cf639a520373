/*
 * Runs a water boss fight as a state machine stepped once per frame by Update. The boss waits
 * until any player carries or grabs an enemy, then rises one pixel per frame. At the top it fires
 * projectiles in turn from its eyes and loses a life once three eyes show their closed animation.
 * After that it sinks, moves to another spawn point and waits again. At zero life it spends a
 * 20-second dying phase with flashes and explosions, then sinks and fades. Four eye events created
 * in the constructor are moved to fixed offsets at the end of every Update, and splashes and rocks
 * come from their own timers while the boss moves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Common;
using System.Xml.Linq;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Steamworks;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public class Boss3 : Event
    {
        /// <summary>
        /// Numbers 4 and 5 are skipped: Retreating is set to 6, and the values after it count on
        /// from there.
        /// </summary>
        public enum State
        {
            Waiting,
            Presenting,
            FiringCarfees,
            WaitingForDamage,
            Retreating = 6,
            Retreated,
            Dying,
            Dead
        }

        public enum EyeState
        {
            Open = 1,
            Closed = 2
        }

        private State bossState;
        private int life;
        public int Life
        {
            get { return life; }
            set { life = value; }
        }

        private int retreatCount;
        private List<Vector2> respawnLocs;
        private List<Vector2> eyeOffsets;

        /// <summary>
        /// Both are recomputed each Update. Screen Y grows downward, so maxHeight is the smaller Y,
        /// the highest point the boss reaches. Example: a level 60 tiles tall with 16-pixel tiles
        /// gives minHeight 960, and a hitbox 512 tall gives maxHeight 448.
        /// </summary>
        private int maxHeight;
        private int minHeight;
        /// <summary>
        /// Pixel Y of tile row 47, used as the water surface. It is computed when the boss is
        /// constructed, so Global.TileSizeY must already be set by then.
        /// </summary>
        private int waterHeight = 47 * Global.TileSizeY;
        /// <summary>
        /// Controls rising and sinking, splashing while retreating, and the eye positioning at the
        /// end of Update.
        /// </summary>
        private bool updatePos = true;

        private List<Event> eyes;

        private TimerCustom splashTimerDelta;
        private TimerCustom rockSpawn;
        private TimerCustom firingCarfeesTimer;
        private TimerCustom dyingTimer;
        private TimerCustom flashTimer;

        /// <summary>
        /// Starts at 0; it is used so the boss never respawns at the same point twice in a row.
        /// </summary>
        private int lastRespawnIndex;

        /// <summary>
        /// Index of the eye that fires next. It wraps modulo 3, so only the first three eyes take
        /// turns firing.
        /// </summary>
        private int fireIndex;

        /// <summary>
        /// Never reset, so the premature-attack achievement is granted only if no shot has been
        /// fired in the whole fight before a life is lost.
        /// </summary>
        private int shotsFired;

        private bool playedOnce;

        /// <summary>
        /// Adds itself to level.Events and spawns its four eyes through level.spawnEvent, so the
        /// level must be ready before a boss is constructed.
        /// </summary>
        public Boss3(Vector2 position, Vector2 direction, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool active, bool looped, bool holdLastFrame, bool visible, int currentFrameIndex, float speed, Animation currentAnimation, CollisionType collisionType, Level level)
            : base(
            position,
            color,
            texture,
            rotation,
            Vector2.Zero,
            scale,
            spriteEffects,
            layer,
            currentAnimation,
            new Rectangle(0, 0, 60, 512),
            Vector2.Zero,
            collisionType,
            true,
            active,
            visible,
            Vector2.Zero,
            Vector2.Zero,
            new Vector2(Global.dragX, Global.dragY),
            new Vector2(Global.maxVelocityX, Global.maxVelocityY))
        {
            // Three spawn points on tile row 49, in columns 8, 24 and 37.
            respawnLocs = new List<Vector2>();
            respawnLocs.Add(new Vector2(8 * Global.TileSizeX, 49 * Global.TileSizeY));
            respawnLocs.Add(new Vector2(24 * Global.TileSizeX, 49 * Global.TileSizeY));
            respawnLocs.Add(new Vector2(37 * Global.TileSizeX, 49 * Global.TileSizeY));

            // Eye positions relative to the boss, 128 pixels apart vertically. The X of 48 is used
            // only when facing left; facing right uses an X of 0.
            eyeOffsets = new List<Vector2>();
            eyeOffsets.Add(new Vector2(48, 69));
            eyeOffsets.Add(new Vector2(48, 197));
            eyeOffsets.Add(new Vector2(48, 325));
            eyeOffsets.Add(new Vector2(48, 453));

            eyes = new List<Event>();
            // These starting positions only last until the end of the first Update, which moves
            // every eye to its offset.
            eyes.Add(level.spawnEvent(new Vector2(0 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.BOSS3_EYE));
            eyes.Add(level.spawnEvent(new Vector2(0 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.BOSS3_EYE));
            eyes.Add(level.spawnEvent(new Vector2(0 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.BOSS3_EYE));
            eyes.Add(level.spawnEvent(new Vector2(0 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.BOSS3_EYE));

            life = 3;

            // The boss is given a much smaller depth than its eyes so that the two always keep the
            // same drawing order.
            this.layer = .0000001f;
            for (int i = 0; i < eyes.Count; i++)
            {
                eyes[i].Layer = .1f;
            }

            type = EntityType.BOSS3;
            movable = false;
            pickupAble = false;

            bossState = State.Waiting;
            level.Events.Add(this);

            // Timer lengths are in milliseconds, because each timer is advanced by the frame's
            // elapsed milliseconds: splashes first after 1 s, rocks every 128 ms, shots every 3 s,
            // dying lasts 20 s and flashes every 160 ms.
            splashTimerDelta = new TimerCustom(1000);
            rockSpawn = new TimerCustom(128);
            firingCarfeesTimer = new TimerCustom(3000);
            dyingTimer = new TimerCustom(20000);
            flashTimer = new TimerCustom(160);

            collidesWithEnemies = true;

            playedOnce = false;


        }

        public override void Update(GameTime gameTime)
        {
            // The base update runs first, so the state machine below works from this frame's base
            // state.
            base.Update(gameTime);

            minHeight = Level.Height * Global.TileSizeY;
            maxHeight = Level.Height * Global.TileSizeY - hitbox.Height;

            // Facing is based only on Level.Player. It is set to left when that player is to the
            // right of the boss.
            if (Level.Player.Position.X > position.X)
            {
                facing = Facing.left;
            }
            else
            {
                facing = Facing.right;
            }

            // The death check comes before the switch, so the Dying case runs in the same frame
            // that life reaches zero.
            if (life <= 0 && bossState != State.Dying && bossState != State.Dead && bossState != State.Dead && bossState != State.Dying)
            {
                ScreenManager.audioManager.StopAllSounds();
                ScreenManager.audioManager.PlaySound("8 - Boss Defeated", .5f);
                bossState = State.Dying;
                ResetEyeColor();
            }

            switch (bossState)
            {
                case State.Waiting:
                    // Any player carrying or grabbing an enemy starts the encounter.
                    for (int i = 0; i < Level.Players.Count; i++)
                    {
                        //Check to see if the player is carrying barnabus
                        if (Level.Players[i].carryingEnemy != null || Level.Players[i].grabbingEnemy != null)
                        {
                            bossState = State.Presenting;
                        }
                    }
                    ResetEyeColor();
                    break;
                case State.Presenting:
                    {
                        // Shakes every frame while rising; the shake call with no arguments is
                        // made once the top is reached.
                        Level.shake(40000, 3, 3, false);

                        if (updatePos)
                        {
                            // Rises one pixel per Update, so the time to rise depends on frame
                            // count. A 512-pixel hitbox takes 512 frames to go from minHeight up
                            // to maxHeight.
                            if (position.Y >= maxHeight)
                            {
                                position = new Vector2(position.X, position.Y - 1);
                            }
                            else
                            {
                                Level.shake();
                                bossState = State.FiringCarfees;
                            }
                        }

                        HandleSplashing(gameTime);
                        HandleRockSpawning(gameTime);
                        ResetEyeColor();

                        break;
                    }
                case State.FiringCarfees:
                    {
                        // This state lasts only one frame before the boss starts waiting for
                        // damage.
                        bossState = State.WaitingForDamage;
                        ResetEyeColor();
                        break;
                    }
                case State.WaitingForDamage:
                    {
                        // Counts the eyes showing "Boss3Eye3". If the eye due to fire is closed,
                        // fireIndex moves on by one. The eye due to fire that is still open
                        // flashes to signal the next shot, and all other eyes go back to white.
                        int eyesClosed = 0;
                        for (int i = 0; i < eyes.Count; i++)
                        {
                            if (eyes[i].CurrentAnimation.Name == "Boss3Eye3")
                            {//Closed Eye
                                eyesClosed++;
                                if (i == fireIndex)
                                {
                                    fireIndex++;
                                    fireIndex %= 3;
                                }
                                eyes[i].Color = Color.White;
                            }
                            else
                            {//Need this case in the case that the brightening lasts a little too long
                                if (i == fireIndex)
                                {
                                    eyes[i].SolidFlash();
                                }
                                else
                                {
                                    eyes[i].Color = Color.White;
                                }
                            }
                        }
                        // Three closed eyes cost the boss one life and send it into retreat. The
                        // eye count is checked before firing, so a shot can still go off in the
                        // same frame.
                        if (eyesClosed >= 3)
                        {
                            life--;
                            bossState = State.Retreating;
                            if (shotsFired == 0)
                            {
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BOSS_3_PREMATURE_ATTACK);
                            }
                        }
                        // Fires only while at or above the top position (Y at or below maxHeight).
                        if (position.Y <= maxHeight)
                        {
                            firingCarfeesTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                            if (firingCarfeesTimer.Done)
                            {
                                firingCarfeesTimer.Reset();
                                // The projectile spawns 8 pixels below the firing eye and is given
                                // the opposite of the boss's facing value.
                                if (facing == Facing.right)
                                {
                                    Event carfee = Level.spawnEvent(eyes[fireIndex].Position + new Vector2(0, 8), EntityType.HORIZONTAL_FIRE);
                                    carfee.Facing = Facing.left;
                                }
                                else
                                {
                                    Event carfee = Level.spawnEvent(eyes[fireIndex].Position + new Vector2(0, 8), EntityType.HORIZONTAL_FIRE);
                                    carfee.Facing = Facing.right;
                                }
                                // Levels flagged as echo play the echo version of the sound.
                                if (LevelTransitionManager.isEcho(Level.Name))
                                {
                                    ScreenManager.audioManager.PlaySound("Fireball 1 echo", .5f);
                                }
                                else
                                {
                                    ScreenManager.audioManager.PlaySound("Fireball 1", .5f);
                                }
                                fireIndex++;
                                fireIndex %= 3;
                                shotsFired++;
                            }
                        }
                        break;
                    }
                case State.Retreating:
                    {
                        if (updatePos)
                        {
                            Level.shake(40000, 3, 3, false);
                            // Sinks one pixel per frame until Y passes minHeight, the bottom of
                            // the level.
                            if (position.Y <= minHeight)
                            {
                                position = new Vector2(position.X, position.Y + 1);
                            }
                            else
                            {
                                Level.shake();
                                bossState = State.Retreated;
                            }

                            HandleSplashing(gameTime);
                            HandleRockSpawning(gameTime);
                        }
                        ResetEyeColor();
                        break;
                    }
                case State.Retreated:
                    {

                        // All four eyes switch to the same animation before the boss moves.
                        for (int i = 0; i < eyes.Count; i++)
                        {
                            eyes[i].SwitchAnimation("16374");
                        }
                        int index;
                        // The first retreat always goes to index 2 (column 37); later ones pick at
                        // random from the three points. A pick that repeats the last point is
                        // moved one step forward, for example 2 becomes 0.
                        if (retreatCount == 0)
                        {
                            index = 2;
                        }
                        else
                        {
                            index = Level.rand.Next(0, respawnLocs.Count);
                        }

                        if (index == lastRespawnIndex)
                        {
                            index++;
                            index %= respawnLocs.Count;
                        }

                        lastRespawnIndex = index;
                        position = respawnLocs[index];
                        bossState = State.Waiting;
                        ResetEyeColor();
                        retreatCount++;
                        break;
                    }
                case State.Dying:
                    {
                        // The dying phase runs for 20 s of game time. During it, the boss and all
                        // its eyes flash every 160 ms.
                        dyingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);

                        if (dyingTimer.Done)
                        {
                            bossState = State.Dead;
                            ScreenManager.audioManager.StopAllSounds();
                            Level.removeAllInstancesOf(EntityType.DRILL);
                            ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BOSS3);
                        }

                        flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (flashTimer.Done)
                        {
                            flashTimer.Reset();
                            for (int i = 0; i < eyes.Count; i++)
                            {
                                eyes[i].SolidFlash();
                            }
                            SolidFlash();
                        }


                        // Picks a random point from 32 pixels left of the boss to its right edge,
                        // and across its height. An explosion spawns only when X is even, which
                        // happens on about half the frames.
                        int explosionX = Level.rand.Next((int)position.X - 32, (int)position.X + sourceRectangle.Width);
                        int explosionY = Level.rand.Next((int)position.Y, (int)position.Y + sourceRectangle.Height);

                        if (explosionX % 2 == 0)
                        {
                            Level.spawnEvent(new Vector2(explosionX, explosionY), EntityType.EXPLOSION);
                        }
                        break;
                    }
                case State.Dead:
                    {
                        // playedOnce makes the victory loop start only on the first frame spent in
                        // Dead.
                        if (!playedOnce)
                        {
                            playedOnce = true;
                            ScreenManager.audioManager.StopAllSounds();
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("9 - Boss Defeated (Loop)");
                        }

                        // Sinks one pixel per frame until the bottom of the level. Every step
                        // shows the blue tiles and the door again, and splashing and rocks keep
                        // going.
                        if (position.Y < this.Level.Height * Global.TileSizeY)
                        {
                            position = new Vector2(position.X, position.Y + 1);

                            Level.SetBlueTilesVisible(true);
                            Level.hideDoor = false;

                            HandleSplashing(gameTime);
                            HandleRockSpawning(gameTime);
                        }
                        // Positions move in whole pixels, so while sinking this lowers every color
                        // channel by one every second frame. Once sinking stops, the same check
                        // gives the same answer every frame.
                        if (position.Y % 2 == 0)
                        {
                            Color newColor = new Color(color.R - 1, color.G - 1, color.B - 1, color.A - 1);
                            this.color = newColor;
                            for (int i = 0; i < eyes.Count; i++)
                            {
                                eyes[i].Color = newColor;
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Runs after the switch so the eyes follow this frame's position. Facing left draws
            // the sprite unflipped with eyes at X offset 48; facing right flips it and puts the
            // eyes at X offset 0. The eyes themselves always face left and are made non-pickable
            // again each frame.
            if (updatePos)
            {
                if (facing == Facing.left)
                {

                    spriteEffects = SpriteEffects.None;

                    for (int i = 0; i < eyes.Count; i++)
                    {
                        eyes[i].DesiredPosition = position + eyeOffsets[i];
                        eyes[i].Position = eyes[i].DesiredPosition;
                        eyes[i].Facing = Facing.left;
                        eyes[i].pickupAble = false;
                    }
                }
                else
                {
                    spriteEffects = SpriteEffects.FlipHorizontally;
                    for (int i = 0; i < eyes.Count; i++)
                    {
                        eyes[i].DesiredPosition = position + new Vector2(0, eyeOffsets[i].Y);
                        eyes[i].Position = eyes[i].DesiredPosition;
                        eyes[i].Facing = Facing.left;
                        eyes[i].pickupAble = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears any flash tint so no eye keeps a highlight after a state change.
        /// </summary>
        private void ResetEyeColor()
        {
            for (int i = 0; i < eyes.Count; i++)
            {
                eyes[i].Color = Color.White;
            }
        }

        /// <summary>
        /// Every 128 ms, spawns rocks at the boss's X, one pixel above the water line.
        /// </summary>
        private void HandleRockSpawning(GameTime gameTime)
        {
            rockSpawn.Update(gameTime.ElapsedGameTime.Milliseconds);
            if (rockSpawn.Done)
            {
                rockSpawn.Reset();
                int randX = Level.rand.Next(0, 1);
                Level.convertPositionToTilePosition(new Vector2(position.X, waterHeight - 1));

                spawnRocks(new Vector2(position.X + 1 * 64 * randX, waterHeight - 1));

            }
        }

        /// <summary>
        /// After each splash, the next delay is drawn from 100 to 599 ms. A water tile from 0 to 3
        /// columns right of the boss's column, on the water row, is checked. Only a WATER1 tile
        /// still showing animation "141" splashes. Its splash plays once and holds the last frame,
        /// so a tile that has already splashed is not triggered again.
        /// </summary>
        private void HandleSplashing(GameTime gameTime)
        {
            splashTimerDelta.Update(gameTime.ElapsedGameTime.Milliseconds);
            if (splashTimerDelta.Done)
            {
                splashTimerDelta.MaxMilliseconds = (ushort)Level.rand.Next(100, 600);
                splashTimerDelta.Reset();
                int randX = Level.rand.Next(0, 4);
      

                Vector2 targetPosition = Level.convertPositionToTilePosition(new Vector2(position.X, waterHeight));

                // getTile can return nothing where there is no tile at that spot, so the result is
                // checked before use.
                Entity water = Level.getTile((int)targetPosition.X + randX, (int)targetPosition.Y);

                if (water != null)
                {
                    if (water.Type == EntityType.WATER1 && water.CurrentAnimation.Name == "141")
                    {
                        // Draws the tile 32 pixels higher so the taller splash frames rise above
                        // the water line.
                        water.RenderOffset = new Vector2(0, -32);
                        water.SwitchAnimation("WaterSplashing");
                        water.CurrentAnimation.Looped = false;
                        water.CurrentAnimation.HoldLastFrame = true;

                        //This is hard-coding a sound which is suboptimal, but will 
                        //work fine for the vast majority of cases
                        if (LevelTransitionManager.isEcho(Level.Name))
                        {
                            ScreenManager.audioManager.PlaySound("WaterSplash 4 echo");
                        }
                        else            
                        {
                            ScreenManager.audioManager.PlaySound("WaterSplash 4");
                        }
                    }
                }

            }
        }
    }
}

/*
 * Runs a boss fight as a per-frame state machine in Update. The boss idles until the player
 * carries or grabs an enemy, then alternates between a Teleporting step and an attack phase.
 * Freezing the boss ends each round, with attackIndex choosing the phase and subAttackIndex
 * counting rounds within it. Four BOSS2_SHOT events built in the constructor stay in bossShotList
 * and are reused, as orbiting platforms in the second phase and as launched pillars in the third.
 * Life reaching zero, or a third freeze in the third phase, leads through Dying and Dying2, which
 * dim the level, to Dead, which brightens it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public class Boss2Part1 : Event
    {
        /// <summary>
        /// For attackIndex 0 to 2, Teleporting resolves in the frame it is handled and hands over
        /// to Attacking, Attacking2 or Attacking3. Taking_Damage and Taking_Damage2 have no case in
        /// Update and fall to default.
        /// </summary>
        public enum State { Waiting = 1, Attacking = 2, Taking_Damage = 3, Attacking2 = 4, Taking_Damage2 = 5, Attacking3 = 6, Teleporting = 7, Dead = 8, Dying = 9, Dying2 = 10 };

        /// <summary>
        /// Shared by all three attack phases. It starts at 3000 ms and is raised to 6000 ms when
        /// the second phase ends, so in the third phase it paces pillar launches.
        /// </summary>
        TimerCustom shootingTimer;
        /// <summary>
        /// dyingTimer (15 s) bounds Dying, dying2Timer (4 s) bounds Dying2, and flashTimer fires
        /// SolidFlash every 160 ms while dying. teleportTimer is driven only by
        /// UpdateTeleportTimer.
        /// </summary>
        TimerCustom teleportTimer, dyingTimer, flashTimer, dying2Timer;
        State bossState;
        bool done;
        int life;
        Vector2 teleportSpot1, teleportSpot2, teleportSpot3;
        /// <summary>
        /// attackIndex picks the phase that Teleporting moves into (0, 1 or 2). subAttackIndex
        /// counts freezes within the first and third phases and picks the spawn spot and drift
        /// direction.
        /// </summary>
        int attackIndex, subAttackIndex;
        /// <summary>
        /// The four reusable shots. Indices 0 to 3 line up with shotDifference, pillarTimers and
        /// the values held in currentlyActiveShot.
        /// </summary>
        public List<Event> bossShotList;
        /// <summary>
        /// Second-phase orbit radius in pixels for each shot. It starts at 80 and grows by 1 per
        /// frame, up to 130, while that shot is frozen.
        /// </summary>
        List<int> shotDifference;
        /// <summary>
        /// Orbit angle in degrees, advanced by 0.1 per frame in the second phase and wrapped with %
        /// 360.
        /// </summary>
        float baseAngle;
        /// <summary>
        /// Indices of pillars launched in the third phase, with no duplicates; emptied each time
        /// the boss relocates.
        /// </summary>
        List<int> currentlyActiveShot;
        /// <summary>
        /// One 2000 ms delay per shot, between its launch and the start of its sideways travel.
        /// </summary>
        List<TimerCustom> pillarTimers;
        TimerCustom slitherTimer; bool slitheringRight = true;
        
        /// <summary>
        /// transparencyValue is the gray level (0 to 255) given to the level tint and the player;
        /// it counts down in Dying2 and back up in Dead. playedOnce limits the Dead music start to
        /// one frame.
        /// </summary>
        int transparencyValue; bool playedOnce;
        public State BossState { get { return bossState; } set { bossState = value; } }
        public bool Done { get { return done; } set { done = value; } }
        public int Life { get { return life; } set { life = value; } }

        /// <summary>
        /// Adds itself to level.Events and spawns its four shots through the level, so the level
        /// must already be able to spawn events.
        /// </summary>
        public Boss2Part1(Vector2 position, Vector2 direction, Color color, 
        Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool active,
        bool looped, bool holdLastFrame, bool visible, int currentFrameIndex, float speed, 
        Animation currentAnimation, CollisionType collisionType, Level level)
            : base(position, color, texture, rotation, Vector2.Zero, scale, spriteEffects, layer, currentAnimation,
            new Rectangle(0, 0, 32, 16), Vector2.Zero, collisionType, true, active, visible, Vector2.Zero, Vector2.Zero,
            new Vector2(Global.dragX, Global.dragY), new Vector2(Global.maxVelocityX, Global.maxVelocityY))
        {
            // Zeroing the limits passed to the base keeps physics from moving the boss; the states
            // below move it by assigning position directly.
            this.maxVelocity = Vector2.Zero;
            this.acceleration = Vector2.Zero;
            // Read by Update's death check. Nothing in this class lowers it; it changes through
            // the public Life property.
            life = 3;
            bossState = State.Waiting;
            type = EntityType.BOSS2;

            transparencyValue = 255;

            flashTimer = new TimerCustom(160);
            shootingTimer = new TimerCustom(3000);
            teleportTimer = new TimerCustom(3000);
            dyingTimer = new TimerCustom(15000);
            dying2Timer = new TimerCustom(4000);
            slitherTimer = new TimerCustom(1500);

            slitheringRight = true;

            pillarTimers = new List<TimerCustom>();
            for (int i = 0; i < 4; i++)
            {
                pillarTimers.Add(new TimerCustom(2000));
            }

            teleportSpot1 = new Vector2(34 * Global.TileSizeX, 92 * Global.TileSizeY);
            teleportSpot2 = new Vector2(67 * Global.TileSizeX, 92 * Global.TileSizeY);
            teleportSpot3 = new Vector2(51 * Global.TileSizeX, 92 * Global.TileSizeY);

            level.Events.Add(this);

            bossShotList = new List<Event>();
            for (int i = 0; i < 4; i++)
            {
                // Shots are parked in a row at y = 64, at x = 304, 368, 432 and 496 (i * 64 +
                // 304). Attacking2 treats a first-shot y below 100 as this parked state.
                Event temp = level.spawnEvent(new Vector2(i * 64 + 304, 64), EntityType.BOSS2_SHOT);
                temp.MaxVelocity = Vector2.Zero;
                bossShotList.Add(temp);
            }

            shotDifference = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                shotDifference.Add(80);
            }

            currentlyActiveShot = new List<int>();

            collidesWithEnemies = true;
            pickupAble = false;
            playedOnce = false;
        }

        /// <summary>
        /// Fills a rectangle, starting at position, with a grid of SMOKE events every everyXPixels,
        /// each given a random acceleration on both axes; only the rectangle's size is used. A
        /// 32×16 rectangle at step 5 gives columns 0 to 30 and rows 0 to 15, so 7×4 = 28 puffs.
        /// everyXPixels must be positive, or the loops never advance.
        /// </summary>
        void spawnSmoke(Vector2 position, Rectangle widthHeight, int everyXPixels)
        {
            for (int i = 0; i < widthHeight.Width; i+=everyXPixels)
            {
                for (int j = 0; j < widthHeight.Height; j+=everyXPixels)
                {
                    Event temp = Level.spawnEvent(new Vector2(position.X + i, position.Y + j), EntityType.SMOKE);
                    temp.acceleration = new Vector2(Level.rand.Next(-500, 500), Level.rand.Next(-500, 500));
                }
            }
        }

        /// <summary>
        /// Each frame runs the base update, then the death check, then one case of the switch. A
        /// state set inside a case is handled from the next frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Set again after base.Update every frame, so the boss cannot be picked up.
            pickupAble = false;

            // Enters Dying once life drops to zero from any state not already dying or dead, so
            // the defeat sound starts only once.
            if (life <= 0 && bossState != State.Dying && bossState != State.Dead && bossState != State.Dying &&
                bossState != State.Dying2)
            {
                ScreenManagerGroup.ScreenManager.audioManager.StopAllSounds();
                ScreenManagerGroup.ScreenManager.audioManager.PlaySound("8 - Boss Defeated");
                bossState = State.Dying;
            }
            
            switch (bossState)
            {
                case State.Waiting:
                    {
                        // The fight starts only when the player carries or grabs an enemy.
                        if (Level.Player.carryingEnemy != null || Level.Player.grabbingEnemy != null)
                        {
                            bossState = State.Teleporting;
                            // spawnSmoke sizes its grid from sourceRectangle, so this frame sets
                            // the smoke area for the teleports that follow.
                            sourceRectangle = Frame.getRectangle(FrameType.Boss2Shot1_1);
                            SwitchAnimation("boss2TeleportLeftIceEye");
                        }
                        break;
                    }
                case State.Teleporting:
                    {
                        // subAttackIndex 0 and 2 use tile (60, 89) and 1 uses (39, 89).
                        // attackIndex 1 goes to (60, 86) for Attacking2, and 2 goes to (36, 92)
                        // for Attacking3. Larger attackIndex values match nothing and leave the
                        // boss in Teleporting.
                        if (attackIndex == 0)
                        {
                            color = Color.White;
                            if (subAttackIndex == 0)
                            {
                                position = new Vector2(60 * Global.TileSizeX, 89 * Global.TileSizeY);
                                spawnSmoke(position, sourceRectangle, 5);
                                bossState = State.Attacking;
                            }
                            else if (subAttackIndex == 1)
                            {
                                position = new Vector2(39 * Global.TileSizeX, 89 * Global.TileSizeY);
                                spawnSmoke(position, sourceRectangle, 5);
                                bossState = State.Attacking;
                            }
                            else if (subAttackIndex == 2)
                            {
                                position = new Vector2(60 * Global.TileSizeX, 89 * Global.TileSizeY);
                                spawnSmoke(position, sourceRectangle, 5);
                                bossState = State.Attacking;
                            }
                        }
                        else if (attackIndex == 1)
                        {
                            position = new Vector2(60 * Global.TileSizeX, 86 * Global.TileSizeY);
                            spawnSmoke(position, sourceRectangle, 5);
                            bossState = State.Attacking2;
                        }
                        else if (attackIndex == 2)
                        {
                            position = new Vector2(36 * Global.TileSizeX, 92 * Global.TileSizeY);
                            spawnSmoke(position, sourceRectangle, 5);
                            bossState = State.Attacking3;
                        }

                        break;
                    }
                case State.Attacking:
                    {
                        if (Level.Player.Position.X < position.X)
                        {
                            facing = Facing.left;
                        }
                        else
                        {
                            facing = Facing.right;
                        }

                        // Every 3000 ms an extra BOSS2_SHOT spawns at the boss with its current
                        // facing; these shots are separate from the reserved four.
                        shootingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (shootingTimer.Done)
                        {
                            shootingTimer.Reset();

                            Event temp = Level.spawnEvent(position, EntityType.BOSS2_SHOT);
                            temp.Facing = facing;
                        }

                        // Freezing the boss ends a round: it shakes the screen, puffs smoke,
                        // clears spawned shots, counts the round and teleports on the next frame.
                        if (enemyState == EnemyState.Frozen)
                        {
                            Level.shake(256, 6, 6, true);
                            ResetButKeepState();
                            CurrentAnimation = Animation.getAnimation("boss2TeleportLeftIceEye");
                            enemyState = EnemyState.Normal;
                            color = Color.White;
                            Level.convertPositionToTilePosition(position);
                            spawnSmoke(position, sourceRectangle, 5);
                            // The level is asked to remove BOSS2_SHOT instances, with bossShotList
                            // passed as the exceptions so the reserved four stay.
                            Level.removeAllInstancesOfExcept(EntityType.BOSS2_SHOT, bossShotList, EntityType.SMOKE);

                            subAttackIndex++;

                            bossState = State.Teleporting;
                        }

                        // After the third freeze, the phase advances before Teleporting runs. For
                        // example, subAttackIndex 2 becomes 3 on the freeze, then resets to 0, and
                        // attackIndex goes from 0 to 1, so Teleporting picks Attacking2.
                        if (subAttackIndex >= 3)
                        {
                            subAttackIndex = 0;
                            attackIndex++;
                        }

                        break;
                    }
                case State.Attacking2:
                    {
                        SwitchAnimation("boss2MoveLeft");
                        hitbox = new Rectangle(0, 0, 32, 64);

                        baseAngle += .1f;

                        shootingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (shootingTimer.Done)
                        {
                            shootingTimer.Reset();

                            Event temp = Level.spawnEvent(position, EntityType.BOSS2_SHOT);
                            temp.Facing = facing;
                        }

                        // A first shot with y below 100 means the shots are still parked in their
                        // row. They are then set in a cross around the boss: 80 px left, 80 px
                        // past the right edge, 32 px above and 32 px below, with DesiredPosition
                        // matched.
                        if (bossShotList[0].Position.Y < 100)
                        {
                            bossShotList[0].Position = new Vector2(position.X - 80, position.Y);
                            bossShotList[1].Position = new Vector2((position.X + CurrentAnimation.SourceRectangle.Width) + 80, position.Y);
                            bossShotList[2].Position = new Vector2(position.X, position.Y - 32);
                            bossShotList[3].Position = new Vector2(position.X, (position.Y + CurrentAnimation.SourceRectangle.Height) + 32);
                            bossShotList[0].DesiredPosition = bossShotList[0].Position;
                            bossShotList[1].DesiredPosition = bossShotList[1].Position;
                            bossShotList[2].DesiredPosition = bossShotList[2].Position;
                            bossShotList[3].DesiredPosition = bossShotList[3].Position;

                            // Each shot is reset but keeps its state, is unfrozen and gets zero
                            // max velocity, so it moves only where it is placed.
                            for (int i = 0; i < bossShotList.Count; i++)
                            {
                                bossShotList[i].ResetButKeepState();
                                bossShotList[i].enemyState = EnemyState.Normal;
                                bossShotList[i].MaxVelocity = Vector2.Zero;
                            }
                        }

                        for (int i = 0; i < bossShotList.Count; i++)
                        {
                            baseAngle %= 360;

                            // Degrees are converted to radians and then multiplied by 2π, so each
                            // 0.1° step turns a shot by about 0.011 rad, and the index offset is
                            // i·π², about 9.87 rad. For example, with baseAngle 0 and radius 80,
                            // shot 0 sits at (x + 80, y).
                            int newX = (int)(position.X + Math.Cos(MathHelper.ToRadians(baseAngle + (i * 90))
                                                        * (Math.PI) * 2) * shotDifference[i]);
                            int newY = (int)(position.Y + Math.Sin(MathHelper.ToRadians(baseAngle + (i * 90))
                                                        * (Math.PI) * 2) * shotDifference[i]);
                            // This frame's move, taken from truncated integer positions, carries
                            // any player standing on the shot.
                            int differenceX = newX - (int)bossShotList[i].Position.X;
                            int differenceY = newY - (int)bossShotList[i].Position.Y;

                            bossShotList[i].Position = new Vector2(newX, newY);
                            bossShotList[i].DesiredPosition = bossShotList[i].Position;

                            bossShotList[i].resetTimer(TimerNameType.FREEZE_TIMER_NAME);
                                
                            // A frozen shot acts as a moving platform: riders move with it, it
                            // turns light blue and its orbit widens by 1 px per frame up to 130.
                            if (bossShotList[i].enemyState == EnemyState.Frozen)
                            {
                                    
                                for (int j = 0; j < Level.Players.Count; j++)
                                {
                                    if (Level.Players[j].standOnEnemy == bossShotList[i])
                                    {
                                        Level.Players[j].Position += new Vector2(differenceX, differenceY);
                                    }
                                }

                                bossShotList[i].Color = Color.LightBlue;

                                if (shotDifference[i] < 130)
                                {
                                    shotDifference[i]++;
                                }
                            }
                            else
                            {
                                bossShotList[i].Color = Color.White;
                            }
                        }

                        // Freezing the boss ends the second phase. Spawned shots are removed, the
                        // reserved four are unfrozen and parked back at y = 64, and shooting slows
                        // to 6000 ms for the third phase.
                        if (enemyState == EnemyState.Frozen)
                        {
                            Level.shake(256, 6, 6, true);
                            enemyState = EnemyState.Normal;
                            color = Color.White;
                            Level.convertPositionToTilePosition(position);
                            spawnSmoke(position, sourceRectangle, 5);
                            Level.removeAllInstancesOfExcept(EntityType.BOSS2_SHOT, bossShotList, EntityType.SMOKE);
                            
                            for (int i = 0; i < bossShotList.Count; i++)
                            {
                                bossShotList[i].enemyState = EnemyState.Normal;
                                bossShotList[i].Position = new Vector2(i * 64 + 304, 64);
                                bossShotList[i].Facing = facing;
                            }

                            shootingTimer.MaxMilliseconds = 6000;

                            attackIndex++;

                            bossState = State.Teleporting;
                        }

                        break;
                    }
                case State.Attacking3:
                    {
                        if (Level.Player.Position.X < position.X)
                        {
                            facing = Facing.left;
                        }
                        else
                        {
                            facing = Facing.right;
                        }

                        color = Color.White;
                        SwitchAnimation("bossSerpent3MoveLeft");

                        // The drift direction alternates every 1500 ms; on the frame the timer
                        // fires, the boss only flips and does not move. Rounds 0 and 2 move +0.3
                        // px per frame while slitheringRight is set and −0.2 px otherwise; round 1
                        // is the mirror. If each half lasted 90 frames, the net drift would be 9
                        // px per cycle.
                        slitherTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (slitherTimer.Done)
                        {
                            slitherTimer.Reset();

                            slitheringRight = !slitheringRight;
                        }
                        else
                        {
                            if (slitheringRight)
                            {
                                if(subAttackIndex == 0 || subAttackIndex == 2)
                                {
                                    position = new Vector2(position.X + .3f, position.Y);
                                    desiredPosition = position;
                                }
                                else
                                {
                                    position = new Vector2(position.X - .3f, position.Y);
                                    desiredPosition = position;
                                }
                            }
                            else
                            {
                                if(subAttackIndex == 0 || subAttackIndex == 2)
                                {
                                    position = new Vector2(position.X - .2f, position.Y);
                                    desiredPosition = position;
                                }
                                else
                                {
                                    position = new Vector2(position.X + .2f, position.Y);
                                    desiredPosition = position;
                                }
                            }
                        }
                        
                        // Pillars launch only while the player is within ScreenWidth divided by
                        // the camera's X scale; otherwise the shooting timer pauses.
                        if (isCloserThan(Level.Player, (int)(Global.ScreenWidth / Global.CameraScale.X)))
                        {
                            shootingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                            if (shootingTimer.Done)
                            {
                                shootingTimer.Reset();

                                // With fewer than four active, at least one index from 0 to 3 is
                                // free, so the redraw loop can find it and the new index is never
                                // a duplicate.
                                if (currentlyActiveShot.Count < 4)
                                {
                                    int random = Level.rand.Next(0, 4);
                                    while(currentlyActiveShot.Contains(random))
                                    {
                                        random = Level.rand.Next(0, 4);
                                    }
                                    currentlyActiveShot.Add(random);
                                }
                            }
                        }
                        
                        // An active shot waits its own 2000 ms, then moves 3 px per frame toward
                        // the boss's current facing, so it turns whenever the boss turns. Inactive
                        // shots stay stacked at y − 24, y, y + 24 and y + 48 on the side the boss
                        // faces.
                        for (int i = 0; i < bossShotList.Count; i++)
                        {
                            if (currentlyActiveShot.Contains(i))
                            {
                                pillarTimers[i].Update(gameTime.ElapsedGameTime.Milliseconds);
                                bossShotList[i].CurrentAnimation.Start();
                                if (pillarTimers[i].Done)
                                {
                                    if (facing == Facing.right)
                                    {
                                        bossShotList[i].Position = new Vector2(bossShotList[i].Position.X + 3, bossShotList[i].Position.Y);
                                    }
                                    else if (facing == Facing.left)
                                    {
                                        bossShotList[i].Position = new Vector2(bossShotList[i].Position.X - 3, bossShotList[i].Position.Y);
                                    }
                                }
                            }
                            else
                            {
                                bossShotList[i].CurrentAnimation.Stop();
                                bossShotList[i].Color = Color.White;
                                bossShotList[i].Facing = facing;
                                if (facing == Facing.right)
                                {
                                    bossShotList[i].Position = new Vector2((position.X + CurrentAnimation.SourceRectangle.Width), (position.Y + (i * 24) - 24));
                                }
                                else if (facing == Facing.left)
                                {
                                    bossShotList[i].Position = new Vector2((position.X - 32), (position.Y + (i * 24) - 24));
                                }
                            }
                        }

                        // Each freeze in this phase is one round. The third ends the fight; the
                        // others reset the shots and move the boss across the arena.
                        if (enemyState == EnemyState.Frozen)
                        {
                            Level.shake(256, 6, 6, true);
                            enemyState = EnemyState.Normal;
                            color = Color.White;
                            subAttackIndex++;
                            Level.removeAllInstancesOfExcept(EntityType.BOSS2_SHOT, bossShotList, EntityType.SMOKE);

                            if (subAttackIndex >= 3)
                            {
                                spawnSmoke(position, sourceRectangle, 5);
                                if (bossState != State.Dead && bossState != State.Dying)
                                {
                                    ScreenManagerGroup.ScreenManager.audioManager.StopAllSounds();
                                    ScreenManagerGroup.ScreenManager.audioManager.PlaySound("8 - Boss Defeated");
                                    Level.removeAllInstancesOf(EntityType.BOSS2_SHOT);
                                }
                                bossState = State.Dying;
                            }
                            else
                            {
                                Level.convertPositionToTilePosition(position);
                                spawnSmoke(position, sourceRectangle, 5);

                                // Clears the launched pillars; each reserved shot is soft-reset,
                                // reactivated at the boss and unfrozen, and its pillar delay
                                // restarts.
                                currentlyActiveShot = new List<int>();
                                for (int i = 0; i < bossShotList.Count; i++)
                                {
                                    bossShotList[i].SoftReset();
                                    bossShotList[i].Activate(position, EntityType.BOSS2_SHOT, Level, facing);
                                    bossShotList[i].ResetButKeepState();
                                    bossShotList[i].enemyState = EnemyState.Normal;
                                    bossShotList[i].MaxVelocity = Vector2.Zero;
                                    pillarTimers[i].Reset();
                                }

                                // Swaps sides: left of tile column 51 goes to column 66, otherwise
                                // to column 36, both on row 92. The smoke was spawned at the old
                                // spot first.
                                if (position.X < 51 * Global.TileSizeX)
                                {
                                    position = new Vector2(66 * Global.TileSizeX, 92 * Global.TileSizeY);
                                }
                                else
                                {
                                    position = new Vector2(36 * Global.TileSizeX, 92 * Global.TileSizeY);
                                }
                            }
                        }

                        break;
                    }
                case State.Dying:
                    {
                        SwitchAnimation("boss2Dies");

                        dyingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (dyingTimer.Done)
                        {
                            bossState = State.Dying2;
                        }

                        flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (flashTimer.Done)
                        {
                            flashTimer.Reset();

                            SolidFlash();
                        }

                        // Picks a random point from 32 px left of the boss to its right edge,
                        // across its height. Only even x values spawn an explosion.
                        int randomX = Level.rand.Next((int)position.X - 32, (int)position.X + sourceRectangle.Width);
                        int randomY = Level.rand.Next((int)position.Y, (int)position.Y + sourceRectangle.Height);
                        if (randomX % 2 == 0)
                        {
                            Level.spawnEvent(new Vector2(randomX, randomY), EntityType.EXPLOSION);
                        }
                        
                        break;
                    }
                case State.Dying2:
                    {
                        dying2Timer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        if (dying2Timer.Done)
                        {
                            // When the timer ends, ice dudes and all boss shots are removed and
                            // the ACH_BOSS2 Steam achievement is set.
                            bossState = State.Dead;
                            Level.removeAllInstancesOf(EntityType.ICE_DUDE);
                            Level.removeAllInstancesOf(EntityType.BOSS2_SHOT);
                            ScreenManagerGroup.ScreenManager.audioManager.StopAllSounds();
                            ScreenManagerGroup.ScreenManager.steamSingleton.setAchievement(Steamworks.Achievement.ACH_BOSS2);
                        }
                        else
                        {
                            // Each frame until then darkens every level event and the background
                            // by 1 per channel; the int Color constructor clamps, so channels stop
                            // at 0. transparencyValue falls from 255 to 0 over 255 frames and
                            // grays the level tint and the player.
                            for (int i = 0; i < Level.Events.Count; i++)
                            {
                                Level.Events[i].Color = new Color(Level.Events[i].Color.R - 1, Level.Events[i].Color.G - 1, Level.Events[i].Color.B - 1, 255);
                            }

                            if (transparencyValue > 0)
                            {
                                transparencyValue--;
                            }

                            Level.TurnColor(new Color(transparencyValue, transparencyValue, transparencyValue, 255));
                            Level.Player.Color = new Color(transparencyValue, transparencyValue, transparencyValue, 255);
                            Level.backgroundColor = new Color(Level.backgroundColor.R - 1, Level.backgroundColor.G - 1, Level.backgroundColor.B - 1);
                        }

                        break;
                    }
                case State.Dead:
                    {
                        // The victory loop starts on the first Dead frame only.
                        if (!playedOnce)
                        {
                            playedOnce = true;
                            ScreenManagerGroup.ScreenManager.audioManager.StopAllSounds();
                            ScreenManagerGroup.ScreenManager.audioManager.PlaySoundIfNotPlaying("9 - Boss Defeated (Loop)");
                        }

                        // Repeats every frame. The first Dead frame that finds the boss impassable
                        // shows the blue tiles, and the boss is then made passable. The final
                        // Position is 800 px left of tile column 50 and 1 px below row 1; with
                        // 16-px tiles, that is (0, 17).
                        position = new Vector2(50 * Global.TileSizeX, 1 * Global.TileSizeY);
                        color = Color.Transparent;
                        if (CollisionType == CollisionType.Impassable)
                        {
                            Level.SetBlueTilesVisible(true);
                        }

                        CollisionType = CollisionType.Passable;

                        if (CollisionType == CollisionType.Impassable)
                        {
                            Level.SetBlueTilesVisible(true);
                        }

                        CollisionType = CollisionType.Passable;
                        color = Color.Gray;
                        acceleration = new Vector2(0, Global.maxVelocityY);
                        Position = new Vector2(position.X - 800, position.Y + 1);
                        // Brightens every event by 1 per channel each frame, alpha included, while
                        // transparencyValue climbs back to 255. The background still loses 1 per
                        // channel each frame.
                        for (int i = 0; i < Level.Events.Count; i++)
                        {
                            Level.Events[i].Color = new Color(Level.Events[i].Color.R + 1, Level.Events[i].Color.G + 1, Level.Events[i].Color.B + 1, Level.Events[i].Color.A + 1);
                        }

                        if (transparencyValue < 255)
                        {
                            transparencyValue++;
                        }

                        Level.TurnColor(new Color(transparencyValue, transparencyValue, transparencyValue, 255));
                        Level.Player.Color = new Color(transparencyValue, transparencyValue, transparencyValue, 255);
                        Level.backgroundColor = new Color(Level.backgroundColor.R - 1, Level.backgroundColor.G - 1, Level.backgroundColor.B - 1);

                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Not called by Update. Every 3000 ms it may move the boss 500 px left of and 128 px above
        /// the player, then turns the boss to face the player. The move needs which == 1, which can
        /// happen only when the player is past x = 3264, since the other branch draws from 2
        /// upward.
        /// </summary>
        public void UpdateTeleportTimer(GameTime gameTime)
        {
            teleportTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            if (teleportTimer.Done)
            {
                teleportTimer.Reset();

                int which; 
                if (Level.Player.Position.X > 3264) which = Global.random.Next(1, 3);
                else                                 which = Global.random.Next(2, 4);

                if (which == 1)
                {
                    position = new Vector2(Level.Player.Position.X - 500, Level.Player.Position.Y - (128));
                }

                if (Level.Player.Position.X < position.X)
                {
                    facing = Facing.left;
                }
                else
                {
                    facing = Facing.right;
                }
            }
        }
    }
}

/*
 * Runs a stationary boss fight as a state machine that Update advances once per frame. The
 * constructor spawns four drillable rock teeth, a chin, an eye and an eye backdrop as separate
 * level events, and Update pins them to the body each frame. The fight cycles like this: Waiting
 * until a tooth leaves Level.Events, then Taking_Damage while the chin rises and the teeth
 * shatter, then Dropping_Rocks with pebble warnings before stalactites, then Presenting_Eye until
 * the eye is hurt, then Retreating 64 px upward with fresh teeth. Each eye hit costs one of three
 * lives; at zero, two timed death phases fade the level out, and Dead fades it back in.
 * UpdateTimers holds a separate set of timer-only transitions on the same bossState.
 */
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Steamworks;
namespace CurseOfTheCrescentIsleDX.Gameplay {


	public class Boss1 :Event{

        #region Instance Properties
        public enum EyeState { Open = 1, Closed = 2 };
        /// <summary>
        /// Mouth_Open_Bite and Spewing_Rocks have no branch in Update; only UpdateTimers moves them
        /// on.
        /// </summary>
        public enum State { Waiting = 0, Dropping_Rocks = 1, Taking_Damage = 2, Mouth_Open_Bite = 3, Spewing_Rocks = 4, Presenting_Eye = 5, Retreating = 6, Retreated = 7, Dead = 8, Dying = 9, Dying2 = 10 };
        /// <summary>
        /// Phase timers in milliseconds. Each is advanced by the state that uses it. dyingTimer and
        /// dying2Timer are never reset, and nothing here re-enters Dying or Dying2.
        /// </summary>
        private TimerCustom droppingRocksTimer = new TimerCustom(25000);
		private TimerCustom takingDamageTimer = new TimerCustom (8000);
		private TimerCustom mouthOpenBiteTimer = new TimerCustom (10000);
		private	TimerCustom spewingRocksTimer = new TimerCustom (5000);
		/// <summary>
		/// spikeDropTimer and pebbleTimer advance together during Dropping_Rocks and are reset
		/// together, so pebbles fall 500 ms into each 3000 ms stalactite cycle.
		/// </summary>
		private TimerCustom spikeDropTimer = new TimerCustom(3000);
        private TimerCustom pebbleTimer = new TimerCustom(500);
        private TimerCustom dyingTimer = new TimerCustom(20000);
        /// <summary>
        /// During Dying, eye, backdrop and body flash once per 160 ms for the whole 20000 ms of
        /// dyingTimer.
        /// </summary>
        private TimerCustom flashTimer = new TimerCustom(160);
        private TimerCustom dying2Timer = new TimerCustom(4000);
		/// <summary>
		/// Always four slots, indexed 0 to 3. A slot becomes null when its rock shatters or the
		/// boss dies, and Retreating replaces the list with four new rocks, so the i &lt; 4 loops
		/// stay in range.
		/// </summary>
		public List<Event> teeth;
		/// <summary>
		/// The boss loses a life only when this event's enemyState is EyeHurt during
		/// Presenting_Eye; the flag is cleared here after each hit.
		/// </summary>
		public Event eye;
		/// <summary>
		/// Spawned 80 px below the teeth. It rises during Taking_Damage, and its height decides
		/// when the teeth shatter.
		/// </summary>
		public Event chin;
        /// <summary>
        /// A second eye event that copies the eye's position every frame and is removed together
        /// with it.
        /// </summary>
        public Event eyeBackground;
        private State bossState;
		private bool playing;
		private int randomYMin;
		private int randomYMax;
        /// <summary>
        /// Starts at 3 and drops by one per eye hit, so the third hit starts Dying.
        /// </summary>
        private int life = 3;
        public int Life { get { return life; } set { life = value; } }
        /// <summary>
        /// Tile columns picked when the pebbles fall and reused for the stalactites, so each
        /// stalactite lands where a pebble warned.
        /// </summary>
        private int randomX1;
        private int randomX2;
        private int randomX3;
        private int randomX4;
        private int randomX5;
        /// <summary>
        /// Keeps pebbles to one batch per 3000 ms cycle, however many frames pebbleTimer reports
        /// done.
        /// </summary>
        private bool pebblesDone = false;
        private Vector2 eyeOffset = new Vector2(48, 112);
        /// <summary>
        /// Alpha for the level tint and the player. It counts down by one per frame in Dying2 and
        /// climbs back to 255 in Dead.
        /// </summary>
        private int transparencyValue = 255;

		/// <summary>
		/// Y target for the next climb, set 64 px above wherever the boss stood when it was
		/// assigned.
		/// </summary>
		private Vector2 retreatPosition;

        #endregion
        #region Constructor

        /// <summary>
        /// Builds the body and spawns its parts as separate level events. The collision rectangle
        /// is 56 by 176 px, since (int)(1.75 * 32f) = 56.
        /// </summary>
        public Boss1(Vector2 position, Vector2 direction, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool active, bool looped, bool holdLastFrame, bool visible, int currentFrameIndex, float speed, Animation currentAnimation, CollisionType collisionType, Level level)
            : base(position, color, texture, rotation, Vector2.Zero, scale, spriteEffects, layer, currentAnimation, new Rectangle(0,0,(int)(1.75*32f),176), Vector2.Zero, collisionType, true, active, visible, Vector2.Zero, Vector2.Zero, new Vector2(Global.dragX, Global.dragY), new Vector2(Global.maxVelocityX, Global.maxVelocityY))
        {
            this.layer = .0000001f;

            this.type = EntityType.BOSS1;
            // With no physics movement and maxVelocity.X at 0, plus the pinning in Update, the
            // body only ever changes Y.
            movable = false;
            pickupAble = false;
            maxVelocity.X = 0;

            // The first retreat target is 64 px above the spawn point.
            retreatPosition = this.position + new Vector2(0, -64);

            teeth = new List<Event>();
            // Four rocks sit in tile columns 0 to 3 along the bottom edge of the current frame;
            // drilling away any one of them ends Waiting.
            teeth.Add(level.spawnEvent(new Vector2(0 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
            teeth.Add(level.spawnEvent(new Vector2(1 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
            teeth.Add(level.spawnEvent(new Vector2(2 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
            teeth.Add(level.spawnEvent(new Vector2(3 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));

            chin = level.spawnEvent(new Vector2(0 * Global.TileSizeX, this.position.Y + CurrentAnimation.SourceRectangle.Height + 80), EntityType.BOSS1_CHIN);
            chin.Facing = Facing.left;
            chin.pickupAble = false;
            chin.Movable = false;    

            // The eye starts on its closing animation, held on the last frame, so it stays shut
            // until Presenting_Eye opens it.
            eye = level.spawnEvent(this.position + eyeOffset, EntityType.BOSS1_EYE);
			eye.SwitchAnimation ("Boss1EyeClosing");
            eye.CurrentAnimation.HoldLastFrame = true;
            eye.CurrentAnimation.Looped = false;
            eye.Facing = Facing.left;
			eye.pickupAble = false;

            // Placed 2 px left of the eye and fixed on one animation. Unlike the eye it is
            // passable, and its layer is set relative to the eye's.
            eyeBackground = level.spawnEvent(this.position + eyeOffset + new Vector2(-2,0), EntityType.BOSS1_EYE);
            eyeBackground.SwitchAnimation("Boss1Eye5");
            eyeBackground.CurrentAnimation.HoldLastFrame = true;
            eyeBackground.CurrentAnimation.Looped = false;
            eyeBackground.Facing = Facing.left;
            eyeBackground.pickupAble = false;
            eyeBackground.CollisionType = CollisionType.Passable;
            eyeBackground.Layer = eye.Layer + .000001f;
            bossState = State.Waiting;

            level.Events.Add(this);
        }
        #endregion
        #region Logic

        #region Update
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // base.Update may shift the body, so X is forced back to 0 each frame; the Dead
            // branch's X - 800 is therefore measured from 0 every time.
            position.X = 0;
            desiredPosition.X = 0;
            facing = Facing.left;
            spriteEffects = SpriteEffects.None;
            // This block is skipped once Dead has removed and nulled eye and chin. eyeBackground
            // is touched only in here because it is removed alongside eye.
            if (eye != null && chin != null)
            {
                // Setting both DesiredPosition and Position keeps the eye locked to the body,
                // including while it climbs in Retreating.
                eye.DesiredPosition = position + eyeOffset;
                eye.Position = position + eyeOffset;
                eye.Facing = Facing.left;
                eye.pickupAble = false;

                eyeBackground.DesiredPosition = eye.DesiredPosition;
                eyeBackground.Position = eye.Position;

                chin.Facing = Facing.left;
                chin.SpriteEffectsRef = SpriteEffects.None;
                // Only the chin's X is pinned; its Y stays free so Taking_Damage can lift it.
                chin.Position = new Vector2(0, chin.Position.Y);
                chin.DesiredPosition = new Vector2(0, chin.DesiredPosition.Y);
            }

            
            for (int i = 0; i < 4; i++)
            {
                if (teeth[i] != null)
                {
                    // Teeth are steered only through DesiredPosition, spaced 16 px apart from X =
                    // 0 along the body's bottom edge.
                    teeth[i].DesiredPosition = new Vector2(position.X + i * 16, position.Y + CurrentAnimation.SourceRectangle.Height);
                }
            }

            // The state checks make this fire only once after life reaches zero. It interrupts
            // whatever phase is running.
            if (life <= 0 && bossState != State.Dying && bossState != State.Dead &&bossState != State.Dying &&bossState != State.Dying2)
            {
				ScreenManager.audioManager.StopAllSounds ();
				ScreenManager.audioManager.PlaySound ("8 - Boss Defeated");
				bossState = State.Dying;


            }

            switch (bossState)
            {
                #region Waiting
                case State.Waiting:
                    if (playing)
                    {
                        playing = false;
                    }
                    eye.Color = Color.White;
                    // A tooth counts as destroyed when it is no longer in Level.Events by
                    // reference, even though its slot here is still non-null. The first one found
                    // ends Waiting and returns, skipping the rest of this frame.
                    for (int i = 0; i < 4; i++)
                    {
                        if (teeth[i] != null)
                        {
                            bool inList = false;
                            for (int j = 0; j < Level.Events.Count; j++)
                            {
                                if (Level.Events[j] != null && teeth[i] == Level.Events[j])
                                {
                                    inList = true;
                                }
                            }
                            if (!inList)
                            {
                                bossState = State.Taking_Damage;
                                return;
                            }
                        }
                    }
                    break;
                #endregion

                #region Taking_Damage
                case State.Taking_Damage:
                    if (playing)
                    {
                        playing = false;
                    }
                    // Once the chin is within one tile of the body's bottom edge, every remaining
                    // tooth shatters at once. Starting 80 px below that edge and rising 1 px per
                    // frame, the chin needs 80 - TileSizeY frames to get there.
                    if (chin.Position.Y <= position.Y + CurrentAnimation.SourceRectangle.Height + Global.TileSizeY)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (teeth[i] != null)
                            {
                                // Each tooth gets three spawnRocks calls, is removed from the
                                // level, and has its slot nulled so later loops skip it.
                                spawnRocks(teeth[i].Position);
                                spawnRocks(teeth[i].Position);
                                spawnRocks(teeth[i].Position);
                                Level.removeEvent(teeth[i]);
                                teeth[i] = null;


								ScreenManager.audioManager.PlaySound ("RockBreak 2", .3f);
                            }
                        }
						

						bossState = State.Dropping_Rocks;
                        Level.shake(64, 6, 6, true);
                    }
                    else if (chin.Position.Y > position.Y + CurrentAnimation.SourceRectangle.Height)
                    {
                        chin.DesiredPosition = new Vector2(chin.Position.X, chin.Position.Y - 1);
                    }
                    randomYMin = (int)position.Y - 50;
                    randomYMax = (int)position.Y + 50;
                    break;
                #endregion

                #region Dropping_Rocks
                case State.Dropping_Rocks:
                    color = Color.White;
                    eye.Color = Color.White;
                    Level.shake(droppingRocksTimer.MaxMilliseconds, 3, 3, false);


                    droppingRocksTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    // When the 25000 ms phase ends, spikeDropTimer and the pebbles are reset so the
                    // next rock phase starts a full 3000 ms cycle with its pebble warning.
                    if (droppingRocksTimer.Done)
                    {
                        droppingRocksTimer.Reset();
                        bossState = State.Presenting_Eye;
                        spikeDropTimer.Reset();
                        pebbleTimer.Reset();
                        pebblesDone = false;
                        break;
                    }
                    // The cycle timers advance only while the 25000 ms phase continues. A
                    // stalactite drop breaks out before the pebble check can run in the same
                    // frame.
                    spikeDropTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    pebbleTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    if (spikeDropTimer.Done)
                    {
                        spikeDropTimer.Reset();
                        pebbleTimer.Reset();
                        pebblesDone = false;

                        // Stalactites fall at the columns of the last pebble batch, in the same
                        // tile rows 13, 17, 17, 20 and 20.
                        Level.spawnEvent(new Vector2(randomX1 * Global.TileSizeX, 13 * Global.TileSizeY), EntityType.STALACTITE);
                        Level.spawnEvent(new Vector2(randomX2 * Global.TileSizeX, 17 * Global.TileSizeY), EntityType.STALACTITE);
                        Level.spawnEvent(new Vector2(randomX3 * Global.TileSizeX, 17 * Global.TileSizeY), EntityType.STALACTITE);
                        Level.spawnEvent(new Vector2(randomX4 * Global.TileSizeX, 20 * Global.TileSizeY), EntityType.STALACTITE);
                        Level.spawnEvent(new Vector2(randomX5 * Global.TileSizeX, 20 * Global.TileSizeY), EntityType.STALACTITE);
                        break;
                    }

                    // Random.Next excludes its upper bound, so randomX1 is 5 to 17, randomX2 is 19
                    // to 24 and randomX3 is 26 to 28, while randomX4 is always 33 and randomX5
                    // always 35.
                    if (pebbleTimer.Done && !pebblesDone)
                    {
                        randomX1 = Level.rand.Next(5, 18);
                        Level.spawnEvent(new Vector2(randomX1 * Global.TileSizeX, 13 * Global.TileSizeY), EntityType.PEBBLE);
                        randomX2 = Level.rand.Next(19, 25);
                        Level.spawnEvent(new Vector2(randomX2 * Global.TileSizeX, 17 * Global.TileSizeY), EntityType.PEBBLE);
                        randomX3 = Level.rand.Next(26, 29);
                        Level.spawnEvent(new Vector2(randomX3 * Global.TileSizeX, 17 * Global.TileSizeY), EntityType.PEBBLE);
                        randomX4 = Level.rand.Next(33, 34);
                        Level.spawnEvent(new Vector2(randomX4 * Global.TileSizeX, 20 * Global.TileSizeY), EntityType.PEBBLE);
                        randomX5 = Level.rand.Next(35, 36);
                        Level.spawnEvent(new Vector2(randomX5 * Global.TileSizeX, 20 * Global.TileSizeY), EntityType.PEBBLE);

                        pebblesDone = true;
                    }
                    break;
                #endregion

                #region Presenting_Eye
                case State.Presenting_Eye:
                    // The opening animation is requested until the eye shows Boss1Eye6. Once
                    // opening reaches its last frame, the eye swaps to Boss1Eye6 and then flashes
                    // every frame while it stays open.
                    if (eye.CurrentAnimation.Name != "Boss1Eye6")
                    {
                        eye.SwitchAnimation("Boss1EyeOpening");
                        eye.CurrentAnimation.HoldLastFrame = true;
                    }
                    else
                    {
                        eye.SolidFlash();
                    }
                    if (eye.CurrentAnimation.CurrentFrameIndex == (eye.CurrentAnimation.FrameCount - 1))
                    {
                        eye.SwitchAnimation("Boss1Eye6");
                    }
                    if (playing)
                    {
                        playing = false;
                    }
                    Level.shake();
                    // Clearing enemyState back to Normal stops the same hit from costing a second
                    // life on the next frame.
                    if (eye.enemyState == EnemyState.EyeHurt)
                    {
                        eye.Color = Color.White;
                        life--;
                        eye.SwitchAnimation("Boss1EyeClosing");
                        eye.enemyState = EnemyState.Normal;
                        bossState = State.Retreating;
                        break;
                    }
                    break;
                #endregion

                #region Retreating

                case State.Retreating:
                    eye.Color = Color.White;
                    // Climbs 1 px per frame. Example: from Y 200 with target 136, new teeth spawn
                    // at Y 184, and Waiting resumes at 136 with the next target set to 72.
                    if (position.Y > retreatPosition.Y)
                    {
                        {
                            Position = new Vector2(position.X, position.Y -1);
                            
                            // New teeth appear 16 px into the 64 px climb, and only on an exact
                            // match with that Y. The old teeth were all nulled in Taking_Damage,
                            // so replacing the list drops nothing live.
                            if (position.Y - 48 == retreatPosition.Y)
                            {
                                teeth = new List<Event>();
                                teeth.Add(Level.spawnEvent(new Vector2(0 * Global.TileSizeX, position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
                                teeth.Add(Level.spawnEvent(new Vector2(1 * Global.TileSizeX, position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
                                teeth.Add(Level.spawnEvent(new Vector2(2 * Global.TileSizeX, position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
                                teeth.Add(Level.spawnEvent(new Vector2(3 * Global.TileSizeX, position.Y + CurrentAnimation.SourceRectangle.Height), EntityType.DRILLABLE_ROCK));
                            }
                        }
                    }
                    else if (position.Y == retreatPosition.Y)
                    {
                        retreatPosition = position + new Vector2(0, -64);
                        bossState = State.Waiting;
                    }
                    break;

                #endregion

                #region Dying

                case State.Dying:
                    // The flashes and explosions below still run on the frame that switches to
                    // Dying2.
                    dyingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    if (dyingTimer.Done)
                    {
                        bossState = State.Dying2;
                    }

                    flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    if (flashTimer.Done)
                    {
                        flashTimer.Reset();
                        eye.SolidFlash();
                        eyeBackground.SolidFlash();

                        SolidFlash();
                    }
                    // Picks a random point from 32 px left of the body to its right edge, across
                    // its full height; the upper bounds are excluded. Only even x values spawn an
                    // explosion, which thins the explosions out.
                    int x = Level.rand.Next((int)position.X - 32, (int)position.X + sourceRectangle.Width);
                    int y = Level.rand.Next((int)position.Y, (int)position.Y + sourceRectangle.Height);
                    if (x % 2 == 0)
                    {
                        Level.spawnEvent(new Vector2(x, y), EntityType.EXPLOSION);
                    }

                    break;

                #endregion

                case State.Dying2:
                    // This is a 4000 ms fade-out. Each frame every level event loses 1 from each
                    // channel and from alpha, the tint and player alpha drop by one, and the
                    // background brightens by one. The XNA Color int constructor clamps each value
                    // to 0–255.
                    dying2Timer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    if (dying2Timer.Done)
                    {
                        // The break skips this frame's fade step once the drills are cleared and
                        // the achievement is set.
                        bossState = State.Dead;

                        Level.removeAllInstancesOf(EntityType.DRILL);
                        ScreenManager.steamSingleton.setAchievement(Achievement.ACH_BOSS1);
                        break;
                    }

                    for (int i = 0; i < Level.Events.Count; i++)
                    {
                        Level.Events[i].Color = new Color(Level.Events[i].Color.R - 1, Level.Events[i].Color.G - 1, Level.Events[i].Color.B - 1, Level.Events[i].Color.A - 1);
                    }
                    if (transparencyValue > 0)
                    {
                        transparencyValue--;
                    }
                    Level.TurnColor(new Color(255, 255, 255, transparencyValue));

                    Level.Player.Color = new Color(255, 255, 255, transparencyValue);

                    Level.backgroundColor = new Color(Level.backgroundColor.R + 1, Level.backgroundColor.G + 1, Level.backgroundColor.B + 1);
                    break;

                case State.Dead:
					// Dead has no exit and runs every frame: it keeps the looping defeat track
					// playing and reverses the Dying2 fade one step at a time.
					ScreenManager.audioManager.StopSound("8 - Boss Defeated");
					ScreenManager.audioManager.PlaySoundIfNotPlaying("9 - Boss Defeated (Loop)");
                    
                    // Blue tiles are shown only on the first Dead frame, because collision turns
                    // Passable right after.
                    if (CollisionType == CollisionType.Impassable)
                    {
                        Level.SetBlueTilesVisible(true);
                    }
                    CollisionType = CollisionType.Passable;
                    color = Color.Gray;
                    acceleration = new Vector2(0, Global.maxVelocityY);
                    // With X reset to 0 at the top of Update, the body sits at X = -800 every
                    // frame while sinking 1 px per frame.
                    Position = new Vector2(position.X - 800, position.Y + 1);
                    // Parts are removed once and then nulled, which also stops the re-pinning at
                    // the top of Update.
                    if (chin != null)
                    {
                        chin.Color = Color.Gray;
                        chin.CollisionType = CollisionType.Passable;
                        Level.removeEvent(chin);
                        chin = null;
                    }
                    if (eye != null)
                    {
                        eye.Color = Color.Gray;
                        Level.removeEvent(eye);
                        eye = null;

                        Level.removeEvent(eyeBackground);
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        if (teeth[i] != null)
                        {
                            teeth[i] = null;
                        }
                    }

                    // This mirrors Dying2: channels and alpha climb by one, transparencyValue
                    // returns to 255, and the background darkens by one.
                    for (int i = 0; i < Level.Events.Count; i++)
                    {
                        Level.Events[i].Color = new Color(Level.Events[i].Color.R + 1, Level.Events[i].Color.G + 1, Level.Events[i].Color.B + 1, Level.Events[i].Color.A + 1);
                    }
                    if(transparencyValue < 255)
                    {
                        transparencyValue++;
                    }
                    Level.TurnColor(new Color(255, 255, 255, transparencyValue));

                    Level.Player.Color = new Color(255, 255, 255, transparencyValue);

                    Level.backgroundColor = new Color(Level.backgroundColor.R - 1, Level.backgroundColor.G - 1, Level.backgroundColor.B - 1);
                    break;
            }
        }

        /// <summary>
        /// Timer-only transitions: Spewing_Rocks goes to Mouth_Open_Bite after 5000 ms,
        /// Mouth_Open_Bite to Dropping_Rocks after 10000 ms, Taking_Damage to Dropping_Rocks after
        /// 8000 ms, and Dropping_Rocks to Presenting_Eye after 25000 ms.
        /// </summary>
        public void UpdateTimers(GameTime gameTime)
        {
            // TimeSpan.Milliseconds is only the millisecond part of the elapsed time, so it equals
            // the total only while a frame lasts under one second.
            int milliseconds = gameTime.ElapsedGameTime.Milliseconds;
            switch (bossState)
            {
                case State.Dropping_Rocks:
                    droppingRocksTimer.Update(milliseconds);
                    if (droppingRocksTimer.Done)
                    {
                        droppingRocksTimer.Reset();
                        // Unlike the Dropping_Rocks branch in Update, this leaves spikeDropTimer,
                        // pebbleTimer and pebblesDone unchanged.
                        bossState = State.Presenting_Eye;
                    }
                    break;
                case State.Mouth_Open_Bite:
                    mouthOpenBiteTimer.Update(milliseconds);
                    if (mouthOpenBiteTimer.Done)
                    {
                        mouthOpenBiteTimer.Reset();
                        bossState = State.Dropping_Rocks;
                    }
                    break;
                case State.Spewing_Rocks:
                    spewingRocksTimer.Update(milliseconds);
                    if (spewingRocksTimer.Done)
                    {
                        spewingRocksTimer.Reset();
                        bossState = State.Mouth_Open_Bite;
                    }
                    break;
                case State.Taking_Damage:
                    // takingDamageTimer advances only here; Update's Taking_Damage branch ends
                    // that state by chin height instead.
                    takingDamageTimer.Update(milliseconds);
                    if (takingDamageTimer.Done)
                    {
                        takingDamageTimer.Reset();
                        bossState = State.Dropping_Rocks;
                    }
                    break;

            }
        }
        #endregion Update

        #region Draw
        /// <summary>
        /// Draws the body only; teeth, chin and eyes are not drawn by this method.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
        #endregion Draw
        #endregion
    }
}

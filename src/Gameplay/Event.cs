/*
 * Gives level events such as enemies, carried pickups, projectiles, falling rocks and blocks their
 * reactions when they land on something or are struck from the left by a tile, a player or another
 * event, and picks each reaction by EntityType. A small state machine, shifted through
 * SwitchPickupGrabState, tracks whether an event is resting, picked up, grabbed, thrown or
 * rebounding. The collision handlers move a thrown pickup through a rebound to rest, count its
 * wall hits in hitCount and lower most types' top speed by 80 per hit. ResetButKeepState re-runs
 * Activate while keeping a chosen set of fields, so the handlers can reinitialise an event
 * mid-flight. Ledge probes turn walkers around, and helpers spawn smoke, flash, copy events and
 * order them by layer.
 */
#region Using Statements
using System;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Steamworks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace CurseOfTheCrescentIsleDX.Gameplay
{
        public partial class Event : PhysicsEntity, Resettable, System.IComparable
        {
                #region Constants

                private const float ONE_PIXEL_SCALED = 0.0625f;

                #endregion

                #region Properties

                private bool okayToSquish = true;
                /// <summary>
                /// The first index runs 0 to 16 and the second 0 to 15. Every entry starts at zero,
                /// and instantiateSquishArray writes the nonzero ones, all at first index 2 to 12
                /// and second index 0 to 4.
                /// </summary>
                protected byte[,] squishArray = new byte[17, 16];
                public EnemyState enemyState;
                /// <summary>
                /// The current pickup state. previousPickupGrabState and
                /// seriouslyLastPickupGrabState hold the two states before it, and
                /// SwitchPickupGrabState shifts all three down together.
                /// </summary>
                public PickupGrabState pickupGrabState;
                public PickupGrabState previousPickupGrabState;
                private PickupGrabState seriouslyLastPickupGrabState;
                private bool movingRight = true;
                private sbyte spawnVelocity;
                private CurseOfTheCrescentIsleDX.Gameplay.Effects.WarpLocation warpLocation;
                private bool startTile, endTile, okayToShake;
                /// <summary>
                /// Cleared when a player touches a DROPPING_BLOCK from the side. The same touch
                /// gives the block the global gravity, drag and speed limits.
                /// </summary>
                public bool wontDropInPits;
                private Vector2 homePosition;
                /// <summary>
                /// The two masher types reverse it by negating both components when they meet a
                /// player while moving that way, so (0, 120) becomes (0, -120).
                /// </summary>
                public Vector2 OriginalAcceleration;
                private string dialogue;
                private bool lastDirectionIsRight;
                private Vector2 targetScale;
                public Vector2 TargetScale
                {
                        get { return targetScale; }
                        set { targetScale = value; }
                }
                private float upLerp;
                private bool cantMove;
                public bool CantMove
                {
                        get { return cantMove; }
                }
                protected bool squishing;
                protected byte squishIndex, squishDecrementor;
                /// <summary>
                /// Counts wall hits while thrown or rebounding and is raised in hitLeft. hitBottom
                /// lets a thrown pickup bounce up again only while this is still 0, and settles it
                /// once it is not.
                /// </summary>
                private byte hitCount;
                private float cloudInt;
                /// <summary>
                /// Each notify method sets this to the player who handled the event. hitBottom
                /// clears it when a rebound ends or a resting event lands.
                /// </summary>
                public Player lastPickupThrower;
                public bool collidesWithEnemies, collidesWithLevel;
                private bool readyForRespawn;
                public bool ReadyForRespawn
                {
                        get { return readyForRespawn; }
                        set { readyForRespawn = value; }
                }
                private bool forceUpdate;
                public bool ForceUpdate
                {
                        get { return forceUpdate; }
                        set { forceUpdate = value; }
                }
                private Event shotEnemy;
                public Vector2 lastPosition;
                /// <summary>
                /// The entity that LerpAndSpinTo sends this event toward.
                /// </summary>
                private Entity aimTarget;
                /// <summary>
                /// One of the fields that ResetButKeepState carries across Activate.
                /// </summary>
                public bool pickupAble;

                public bool StartTile
                {
                        get { return startTile; }
                        set { startTile = value; }
                }
                public bool EndTile
                {
                        get { return endTile; }
                        set { endTile = value; }
                }
                public CurseOfTheCrescentIsleDX.Gameplay.Effects.WarpLocation WarpLocation
                {
                        get { return warpLocation; }
                        set { warpLocation = value; }
                }
                public string Dialogue
                {
                        get { return dialogue; }
                        set { dialogue = value; }
                }

                #endregion

                #region Initialization-related methods

                /// <summary>
                /// Hands every physical setting to the base, then builds this event's own timers
                /// and squish table. The collision handlers restart timers, so an Event needs these
                /// before they run.
                /// </summary>
                public Event(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale,
                        SpriteEffects spriteEffects, float layer, Animation currentAnimation, Rectangle hitbox, Vector2 hitboxOffset, CollisionType collisionType,
                        bool movable, bool active, bool visible, Vector2 velocity, Vector2 acceleration, Vector2 drag, Vector2 maxVelocity)
                        : base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation,
                        hitbox, hitboxOffset, collisionType, movable, active, visible, velocity, acceleration, drag, maxVelocity)
                {
                        this.facing = Facing.right;
                        instantiateTimers();
                        instantiateSquishArray();
                        this.homePosition = Vector2.Zero;
                }

                /// <summary>
                /// Ice dudes and smoke skip the base water test entirely, and every other type runs
                /// it.
                /// </summary>
                public override void testForWater1Collision()
                {
                        if (this.type != EntityType.ICE_DUDE && this.type != EntityType.SMOKE)
                                base.testForWater1Collision();
                }

                /// <summary>
                /// Writes only the nonzero entries, so every entry not named here keeps the zero
                /// that new byte[17, 16] gave it.
                /// </summary>
                private void instantiateSquishArray()
                {
                        squishArray[6, 0] = 1;
                        squishArray[7, 0] = 2;
                        squishArray[8, 0] = 1;
                        squishArray[6, 1] = 2;
                        squishArray[7, 1] = 3;
                        squishArray[8, 1] = 2;
                        squishArray[5, 2] = 2;
                        squishArray[6, 2] = 3;
                        squishArray[7, 2] = 3;
                        squishArray[8, 2] = 3;
                        squishArray[9, 2] = 2;
                        squishArray[2, 3] = 1;
                        squishArray[3, 3] = 2;
                        squishArray[4, 3] = 2;
                        squishArray[5, 3] = 3;
                        squishArray[6, 3] = 5;
                        squishArray[7, 3] = 5;
                        squishArray[8, 3] = 5;
                        squishArray[9, 3] = 3;
                        squishArray[10, 3] = 2;
                        squishArray[11, 3] = 2;
                        squishArray[12, 3] = 1;
                        squishArray[2, 4] = 2;
                        squishArray[3, 4] = 3;
                        squishArray[4, 4] = 3;
                        squishArray[5, 4] = 5;
                        squishArray[6, 4] = 7;
                        squishArray[7, 4] = 7;
                        squishArray[8, 4] = 7;
                        squishArray[9, 4] = 5;
                        squishArray[10, 4] = 3;
                        squishArray[11, 4] = 3;
                        squishArray[12, 4] = 2;
                }

                /// <summary>
                /// SoftReset runs first, and instantiateTimers then assigns a new Timers array. The
                /// timers in place after construction are therefore the ones built below.
                /// </summary>
                public Event(Texture2D texture) : base(texture)
                {
                        SoftReset();
                        this.facing = Facing.right;
                        instantiateTimers();
                        instantiateSquishArray();
                        this.homePosition = Vector2.Zero;
                }

                private void instantiateTimers()
                {
                        // Of the 32 slots, only indexes 0 to 21 get timers. Slots 22 to 31 stay
                        // null, so reading one of them on an Event yields null.
                        Timers = new TimerCustom[32];
                        Timers[0] = new TimerCustom(96);
                        Timers[1] = new TimerCustom(4000);
                        Timers[2] = new TimerCustom(500);
                        Timers[4] = new TimerCustom(20000);
                        Timers[5] = new TimerCustom(16);
                        Timers[6] = new TimerCustom(2000);
                        // Force-completed at once, so this timer begins in its finished state.
                        Timers[6].ForceComplete();
                        Timers[7] = new TimerCustom(500);
                        Timers[8] = new TimerCustom(500);
                        Timers[9] = new TimerCustom(2000);
                        Timers[10] = new TimerCustom(100);
                        Timers[11] = new TimerCustom(5000);
                        Timers[12] = new TimerCustom(4000);
                        Timers[13] = new TimerCustom(4000);
                        Timers[3] = new TimerCustom(2000);
                        Timers[16] = new TimerCustom(3000);
                        Timers[17] = new TimerCustom(900);
                        Timers[18] = new TimerCustom(500);
                        Timers[19] = new TimerCustom(0);
                        Timers[14] = new TimerCustom(5000);
                        Timers[15] = new TimerCustom(64);
                        Timers[20] = new TimerCustom(1000);
                        Timers[21] = new TimerCustom(70);
                }

                #endregion

                /// <summary>
                /// Runs when this event's bottom meets something. The base reaction comes first,
                /// then a reaction by this event's type, then one by what was hit (another event, a
                /// player, or anything else, which is stored as the surface it stands on), and last
                /// a restart of the forced-jump timer. Several cases return early and skip the
                /// later steps: STALACTITE_LEFT/RIGHT, BOSS4_LEG landing on a spike or a player,
                /// and a thrown pickup on its first bounce.
                /// </summary>
                public override void hitBottom(Entity entity)
                {
                        base.hitBottom(entity);
                        if (type == EntityType.STALACTITE)
                        {
                                // Each sound has an echo variant, chosen by the level's name, and
                                // the same choice repeats in every sound below.
                                if (LevelTransitionManager.isEcho(Level.Name))
                                        ScreenManager.audioManager.PlaySound("RockBreak 2 echo", 0.3f);
                                else
                                        ScreenManager.audioManager.PlaySound("RockBreak 2", 0.3f);
                                // Breaks into two halves 8 pixels apart, 2 pixels above its
                                // position, then removes itself. It does not return, so the shared
                                // handling below still runs for it.
                                Level.spawnEvent(this.position + new Vector2(0, -2), EntityType.STALACTITE_LEFT);
                                Level.spawnEvent(this.position + new Vector2(8, -2), EntityType.STALACTITE_RIGHT);
                                Level.removeEvent(this);
                        }
                        else if (type == EntityType.STALACTITE_LEFT || type == EntityType.STALACTITE_RIGHT)
                        {
                                // A half falls through everything with a random spin. Next(-10,
                                // 10) yields -10 to 9, so RotateAmount lies between -0.10 and
                                // 0.09. The origin at (0, 16) is its bottom-left corner.
                                CollisionType = CollisionType.Passable;
                                RotateAmount = Level.rand.Next(-10, 10)/100.0f;
                                this.origin = new Vector2(0, 16);
                                acceleration = new Vector2(0, Global.maxVelocityY);
                                return;
                        }
                        else if (type == EntityType.CARFEE)
                        {
                                // A hop: forceJump and its timer are set together, and the origin
                                // moves to (8, 16) before the squash is applied.
                                forceJump = true;
                                resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                this.origin = new Vector2(8, 16);
                                // A normal size of (1, 1) sums to 2 and squashes to (1.5, 0.5). A
                                // bigger one, say (2, 2), sums to 4 and squashes to (2.5, 1.0).
                                if (this.scale.X + this.scale.Y <= 2)
                                        scale = new Vector2(1.5f, 0.5f);
                                else
                                        scale = new Vector2(2.5f, 1.0f);
                                // Three puffs 4 pixels apart, 10 pixels below the position.
                                Level.spawnEvent(this.position + new Vector2(0, 10), EntityType.SMOKE);
                                Level.spawnEvent(this.position + new Vector2(-4, 10), EntityType.SMOKE);
                                Level.spawnEvent(this.position + new Vector2(+4, 10), EntityType.SMOKE);
                                // The hop sound plays only when this event is closer than 40 * 8 =
                                // 320 to the level's player.
                                if (this.isTotesCloserThan(Level.Player, 40 * 8))
                                        if (LevelTransitionManager.isEcho(Level.Name))
                                                ScreenManager.audioManager.PlaySound("JumpRemix 3 echo");
                                        else
                                                ScreenManager.audioManager.PlaySound("JumpRemix 3");
                        }
                        else if (type == EntityType.BOSS2_SHOT || type == EntityType.BOSS4_SHOT)
                        {
                                if (!(entity is Player))
                                {
                                        // A shot breaks on anything but a player. A BOSS2_SHOT
                                        // breaks only when boss2 exists and the shot is not in its
                                        // bossShotList, so with boss2 null it stays whole here. A
                                        // BOSS4_SHOT always breaks.
                                        if ((Level.boss2 != null && !Level.boss2.bossShotList.Contains(this)) || type==EntityType.BOSS4_SHOT)
                                        {
                                                Level.spawnEvent(this.position, EntityType.SMOKE);
                                                Level.spawnEvent(this.position + new Vector2(16, 0), EntityType.SMOKE);
                                                Level.removeEvent(this);
                                                ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                                        }
                                }
                        }
                        else if (type == EntityType.DROPPING_BLOCK)
                        {
                                Level.spawnEvent(this.position, EntityType.SMOKE);
                                Level.spawnEvent(this.position + new Vector2(16, 0), EntityType.SMOKE);
                                Level.removeEvent(this);
                                ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                        }
                        else if (type == EntityType.BOSS4_LEG)
                        {
                                // A leg that lands on the last-stage spike starts dying and
                                // returns, so none of the shared handling below runs for it.
                                if (entity.Type == EntityType.LAST_STAGE_SPIKE)
                                {
                                        enemyState = EnemyState.Dying;
                                        if (LevelTransitionManager.isEcho(Level.Name))
                                        {
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 0.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Shrinking 1 echo");
                                                ScreenManager.audioManager.PlaySound("Shrinking 1 echo", 0.5f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Shrinking 1 echo", 0.5f, 1.0f, 0.0f, false);
                                        }
                                        else
                                        {
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Shrinking 1");
                                                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, 1.0f, 0.0f, false);
                                        }
                                        return;
                                }
                                else if (!(entity is Player)){
                                        // Landing on anything else turns its acceleration upward
                                        // at half the global gravity, shakes the screen and lines
                                        // its bottom edge with smoke every 3 pixels. A source
                                        // width of 48 gives puffs at 0, 3, ..., 45, sixteen in
                                        // all. Landing on a player returns at once.
                                        acceleration.Y = -Global.accelerationY / 2;
                                        Level.shake(64, 0, 10, true);
                                        for (int i = 0; i < sourceRectangle.Width; i += 3)
                                        {
                                                Level.spawnEvent(this.position + new Vector2(i, sourceRectangle.Height), EntityType.SMOKE);
                                        }
                                        if (LevelTransitionManager.isEcho(Level.Name))
                                        {
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 0.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("SmokeSpawn 1 echo", 1.0f, 0.0f, 0.0f, false);
                                        }
                                        else
                                        {
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 1.0f, 0.0f, 0.0f, false);
                                        }
                                }
                                else
                                        return;
                        }

                        // Shared handling, sorted by what was hit, for every type that did not
                        // return above.
                        if (entity is Event)
                        {
                                Event e = (Event)entity;
                                HandleAnyKindCollision(e);
                                // Fire and the two hands hop when they land on a fire flipper.
                                if (type == EntityType.VERTICAL_FIRE || type == EntityType.LEFT_HAND || type == EntityType.RIGHT_HAND)
                                        if (e.type == EntityType.FIRE_FLIPPER)
                                        {
                                                resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                                forceJump = true;
                                        }

                                // A thrown pickup that lands on another event bounces up and turns
                                // round with no horizontal speed. A rebounding one bounces and
                                // keeps its speed, reversed.
                                if (pickupGrabState == PickupGrabState.Thrown)
                                {
                                        SwitchPickupGrabState(PickupGrabState.Rebounding);
                                        this.velocity.Y = -80;
                                        FlipFacing();
                                        velocity.X *= 0;
                                }
                                else if (pickupGrabState ==
                                             PickupGrabState.Rebounding)
                                {
                                        velocity.Y = -80;
                                        FlipFacing();
                                        velocity.X *= -1;
                                }
                                else if (pickupGrabState ==
                                PickupGrabState.NotGrabbedPickedUpThrownRebouding)
                                {
                                        // A resting pickup that lands on another event is launched
                                        // again as Thrown and passable. It goes left when the tile
                                        // one column to its left is missing or is an active
                                        // impassable tile, and right otherwise.
                                        Vector2 position = Level.convertPositionToTilePosition(this.position);

                                        Entity tile = Level.getTile

                                                ((int)(position.X - 1), (int)position.Y);

                                        Level.getTile((int)(position.X + 1), (int)position.Y);

                                        forceJump = true;

                                        if (tile == null || tile != null && tile.Active && tile.CollisionType == CollisionType.Impassable)
                                        {
                                                this.facing = Facing.left;
                                                SwitchPickupGrabState(PickupGrabState.Thrown);
                                                this.velocity.Y = -80;
                                                // Makes the sign of the speed match the new facing:
                                                // 50 becomes -50 here, while -50 is kept.
                                                if (velocity.X > 0)
                                                        velocity.X *= -1;
                                                CollisionType = CollisionType.Passable;
                                        }
                                        else
                                        {
                                                this.facing = Facing.right;

                                                SwitchPickupGrabState(PickupGrabState.Thrown);

                                                this.velocity.Y = -80;

                                                if (velocity.X < 0)
                                                        velocity.X *= -1;
                                                CollisionType = CollisionType.Passable;
                                        }

                                        forceJump = true;

                                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                }
                        }
                        else if (entity is Player)
                        {
                                Player player = (Player)entity;
                                // A thrown pickup ignores players it lands on.
                                if (pickupGrabState == PickupGrabState.Thrown)
                                        return;
                                if (type == EntityType.DRILLABLE_ROCK && player.carryingEnemy != null &&
                                        player.carryingEnemy.type == EntityType.DRILL)
                                {
                                        // The drill breaks the rock only if the rock's X scale is
                                        // not above the drill's. A rock at 1 under a drill at 2
                                        // breaks; a rock at 2 under a drill at 1 does not. A rock
                                        // scaled above 1 sends out a second burst of rocks and
                                        // sets the achievement.
                                        if (this.scale.X <= player.carryingEnemy.scale.X)
                                        {
                                                // Each rock broken advances the player's timer in
                                                // slot 30 by 16.
                                                player.Timers[30].CurrentMilliseconds += 16;
                                                Level.shake(64, 0, 5, true);
                                                spawnRocks(this.position);
                                                if (this.scale.X > 1)
                                                {
                                                        ScreenManager.steamSingleton.setAchievement(Achievement.ACH_A_BIGGER_DRILL); 
                                                        spawnRocks(this.position);
                                                }
                                                if (LevelTransitionManager.isEcho(Level.Name))
                                                {
                                                        ScreenManager.audioManager.PlaySound("RockBreak 2 echo", 0.3f);
                                                        ScreenManager.audioManager.PlaySound("Drilling 2 echo");
                                                }
                                                else
                                                {
                                                        ScreenManager.audioManager.PlaySound("RockBreak 2", 0.3f);
                                                        ScreenManager.audioManager.PlaySound("Drilling 2");
                                                }
                                                Level.removeEvent(this);
                                        }
                                }
                                else if ((type == EntityType.VERTICAL_FIRE ||
                                              type == EntityType.HORIZONTAL_FIRE||
                                              type == EntityType.BOSS2_SHOT||
                                              type == EntityType.BOSS4_SHOT) &&
                                             player.carryingEnemy != null &&
                                             player.carryingEnemy.type == EntityType.ICE_DUDE)
                                {
                                        // The freeze sound plays only on the change into Frozen,
                                        // but the freeze timer restarts on every touch, so fire
                                        // that keeps touching stays frozen.
                                        if (enemyState != EnemyState.Frozen)
                                                ScreenManager.audioManager.PlaySoundIfNotPlaying("Freeze 1");
                                        enemyState = EnemyState.Frozen;
                                        resetTimer(TimerNameType.FREEZE_TIMER_NAME);
                                }
                                else if (type == EntityType.SPIKY_MASHER_UP_DOWN && acceleration.Y > 0)
                                        OriginalAcceleration = new Vector2(OriginalAcceleration.X * -1,
                                                OriginalAcceleration.Y * -1);
                        }
                        else
                        {
                                // Anything that is neither an event nor a player becomes the
                                // surface this event stands on.
                                standOnTile = entity;
                                // A surface whose animation is named "1933" gets none of the type
                                // reactions below. The pickup handling after them still runs.
                                if (entity.CurrentAnimation.Name == "1933")
                                {
                                }
                                else if (type == EntityType.SPIT_ROCK || type == EntityType.HORIZONTAL_FIRE)
                                        Level.removeEvent(this);
                                else if (type == EntityType.SPIKY_MASHER_UP_DOWN && okayToShake && onScreen)
                                {
                                        // A landing masher shakes the screen only while
                                        // okayToShake holds and it is on screen. It then clears
                                        // the flag, so it shakes once.
                                        Level.shake(48, 0, 3, true);
                                        okayToShake = false;
                                        // A strip as wide as the hitbox and 2 pixels high, at step
                                        // 4, gives one row of puffs. A width of 32 gives eight, at
                                        // x offsets 0 to 28, each pushed sideways by -40 to 39 and
                                        // vertically by -5 to 4.
                                        spawnSmoke(new Vector2(this.position.X - 6, this.position.Y + 32), new Rectangle(0, 0, this.hitbox.Width, 2),
                                                4, -40, +40, -5, +5);
                                        if (LevelTransitionManager.isEcho(Level.Name))
                                        {
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 0.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("SmokeSpawn 1 echo", 1.0f, 0.0f, 0.0f, false);
                                        }
                                        else
                                        {
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0.0f, false);
                                                ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 1.0f, 0.0f, 0.0f, false);
                                        }
                                }
                                if (pickupGrabState == PickupGrabState.Thrown)
                                {
                                        // A first landing with no wall hit bounces once more and
                                        // returns, so the forced-jump timer is not restarted.
                                        // After a wall hit the pickup settles instead.
                                        if (hitCount == 0)
                                        {
                                                SwitchPickupGrabState(PickupGrabState.Rebounding);
                                                this.velocity.Y = -80;
                                                return;
                                        }
                                        else
                                        {
                                                // Re-activates while keeping its state, settles into
                                                // the resting state, then turns round at once if it
                                                // lands facing a ledge.
                                                ResetButKeepState();
                                                SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);
                                                this.checkForPitsNoSnapCheck();
                                        }
                                }
                                else if (pickupGrabState ==
                                             PickupGrabState.Rebounding)
                                {
                                        // The landing after a rebound ends the throw: the pickup
                                        // settles and forgets who threw it.
                                        ResetButKeepState();
                                        SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);
                                        this.lastPickupThrower = null;
                                        this.checkForPitsNoSnapCheck();
                                }
                                else
                                {
                                        // A landing that follows a throw writes the resting state
                                        // straight into previousPickupGrabState without going
                                        // through SwitchPickupGrabState. The oldest history entry
                                        // is left as it was.
                                        if (lastPickupThrower != null)
                                                this.previousPickupGrabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
                                        this.lastPickupThrower = null;
                                }
                        }

                        // Every path that did not return above ends here.
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                }

                /// <summary>
                /// Re-runs Activate for this event's type at its own position and facing, then
                /// writes back the cached scale, hitbox, origin, states, pickupAble and collision
                /// type. Anything not cached, such as maxVelocity, is left to Activate, which is
                /// why hitLeft saves maxVelocity.X itself.
                /// </summary>
                public void ResetButKeepState()
                {
                        Vector2 cache = this.scale;
                        Rectangle hitboxCache = this.hitbox;
                        EnemyState enemyCache = this.enemyState;
                        PickupGrabState pickupCache = this.pickupGrabState;
                        PickupGrabState lastPickupCache = this.previousPickupGrabState;
                        Vector2 originCache = this.origin;
                        bool pickupAbleCache = this.pickupAble;
                        CollisionType collisionTypeCache = this.CollisionType;

                        Activate(this.position, type, Level, this.facing);
                        
                        this.enemyState = enemyCache;
                        // SwitchPickupGrabState pushes the state Activate left into
                        // previousPickupGrabState. The cached previous state must therefore be
                        // written back after this call, not before.
                        SwitchPickupGrabState(pickupCache);
                        this.previousPickupGrabState = lastPickupCache;
                        this.scale = cache;
                        this.hitbox = hitboxCache;
                        this.origin = originCache;
                        this.pickupAble = pickupAbleCache;
                        this.CollisionType = collisionTypeCache;
                }

                /// <summary>
                /// Runs when something meets this event's left side. Reactions go by what hit it
                /// and by this event's type, then comes the base reaction, then a facing fix for
                /// walkers, and last the slowdown of a thrown or rebounding pickup. A thrown or
                /// rebounding event struck by another event returns early, before the base reaction
                /// and before hitCount is raised.
                /// </summary>
                public override void hitLeft(Entity entity)
                {
                        if (entity is Event)
                        {
                                Event e = (Event)entity;
                                // An event struck by a flying pickup sets rippleDirection to 1.
                                if (e.pickupGrabState == PickupGrabState.Thrown ||
                                    e.pickupGrabState == PickupGrabState.Rebounding)
                                        rippleDirection = 1;
                                HandleAnyKindCollision(e);
                                if (pickupGrabState == PickupGrabState.Thrown ||
                                    pickupGrabState == PickupGrabState.Rebounding)
                                {
                                        // Bounces up at -100 with no horizontal speed and faces
                                        // right.
                                        SwitchPickupGrabState(PickupGrabState.Rebounding);
                                        velocity.X *= 0;
                                        velocity.Y = -100;
                                        this.facing = Facing.right;
                                        return;
                                }
                        }
                        else if (entity is Player)
                        {
                                Player player = (Player)entity;
                                // A thrown pickup ignores players that touch it.
                                if (pickupGrabState == PickupGrabState.Thrown)
                                        return;

                                if (type == EntityType.DROPPING_BLOCK)
                                {
                                        // A player's touch switches the block from its own
                                        // settings to the global drag, speed limits and gravity,
                                        // and lets it drop into pits.
                                        wontDropInPits = false;
                                        drag.X = Global.dragX;
                                        drag.Y = Global.dragY;
                                        maxVelocity.X =
                                                Global.maxVelocityX;
                                        maxVelocity.Y =
                                                Global.maxVelocityY;
                                        acceleration.Y =
                                                Global.accelerationY;
                                }
                                else if (type == EntityType.SPIKY_MASHER_LEFT_RIGHT && acceleration.X < 0)
                                {
                                        OriginalAcceleration = new Vector2(OriginalAcceleration.X * -1,
                                                OriginalAcceleration.Y * -1);
                                }
                        }
                        else
                        {
                                if (type == EntityType.SPIT_ROCK || type == EntityType.HORIZONTAL_FIRE || type == EntityType.BOSS4_SHOT)
                                {
                                        if (type == EntityType.HORIZONTAL_FIRE || type == EntityType.BOSS4_SHOT)
                                        {
                                                int r = Level.rand.Next(2, 5);
                                                // Smoke marks the spot one tile right of the struck
                                                // entity: its tile position plus (1, 0), multiplied
                                                // by TileSizeX on both axes. With tile (5, 3) and a
                                                // tile size of 16 that is (96, 48), and the four
                                                // puffs land 4 pixels off it on each diagonal.
                                                Vector2 pos =
                                                        Level.convertPositionToTilePosition(entity.Position) + new Vector2(1,
                                                                0);
                                                pos *= Global.TileSizeX;
                                                    Level.spawnEvent(pos + new Vector2(-4, -4),
                                                            EntityType.SMOKE);
                                                    Level.spawnEvent(pos + new Vector2(4, -4),
                                                            EntityType.SMOKE);
                                                    Level.spawnEvent(pos + new Vector2(-4, 4),
                                                            EntityType.SMOKE);
                                                    Level.spawnEvent(pos + new Vector2(4, 4),
                                                            EntityType.SMOKE);
                                        }
                                        // Fire, spit rocks and boss-4 shots vanish when they
                                        // strike such a surface from the left.
                                        Level.removeEvent(this);
                                }
                                else if (type == EntityType.SPIKY_MASHER_LEFT_RIGHT && okayToShake && onScreen)
                                {
                                        // Like the landing masher, a side-hitting masher shakes
                                        // once while on screen. It leaves a column of smoke 2
                                        // pixels wide and as tall as its hitbox, one puff every 4
                                        // pixels.
                                        Level.shake(48, 3, 0, true);
                                        okayToShake = false;
                                        spawnSmoke(new Vector2(this.position.X - 6, this.position.Y - 6), new Rectangle(0, 0, 2, this.hitbox.Height),
                                                4, -5, +5, -40, +40);
                                }
                        }

                        // The base reaction comes after the type reactions above and before the
                        // facing fix below.
                        base.hitLeft(entity);

                        switch (type)
                        {
                                case EntityType.ICE_DUDE:
                                case EntityType.SHRINKER_GROWER:
                                case EntityType.MOBYM:
                                case EntityType.HOURGLASS:
                                case EntityType.DRILL:
                                case EntityType.GRAVITY_FLIPPER:
                                        // These walkers face right when struck on the left. One
                                        // already facing right is left as it is.
                                        if (facing == Facing.left)
                                                facing = Facing.right;
                                        break;
                                case EntityType.WOOD_MOBYM:
                                        if (facing == Facing.left)
                                                facing = Facing.right;
                                        break;
                        }

                        // A thrown or rebounding event that gets this far hit a tile or a player.
                        if (pickupGrabState == PickupGrabState.Thrown ||
                            pickupGrabState == PickupGrabState.Rebounding)
                        {
                                // maxVelocity.X is saved because ResetButKeepState does not
                                // restore it. Each hit then lowers it by 80, so a throw at 300
                                // drops to 220 and then to 140.
                                float cache = maxVelocity.X;
                                this.ResetButKeepState();
                                // Fire and the two hands keep their speed and spin and leave no
                                // smoke, though they still count the hit.
                                if (type != EntityType.VERTICAL_FIRE && type!=EntityType.RIGHT_HAND && type!=EntityType.LEFT_HAND)
                                {
                                        maxVelocity.X = cache - 80;
                                        // Reverses the spin and doubles its rate, so 0.1 becomes
                                        // -0.2.
                                        RotateAmount *= -2;
                                        rotation *= -1;
                                        // A 2-pixel strip at step 3. A hitbox 16 high gives puffs
                                        // at 0, 3, ..., 15, six in all, each pushed right by 0 to
                                        // 49. There is no vertical push, since Next(0, 0) returns
                                        // 0.
                                        spawnSmoke(new Vector2(this.position.X - 2, this.position.Y),
                                                new Rectangle(0, 0, 2, this.hitbox.Height),
                                                3, 0, 50, 0, 0); 
                                }
                                hitCount++;
                        }
                }

                #region Pickup, grab and throw

                /// <summary>
                /// The current state becomes the previous one, and the previous one the one
                /// before it.
                /// </summary>
                public void SwitchPickupGrabState(PickupGrabState state)
                {
                        // The oldest slot is written first; the other order would overwrite a
                        // state before it is copied down. Passing the current state still shifts,
                        // which fills the history with repeats.
                        seriouslyLastPickupGrabState = previousPickupGrabState;
                        previousPickupGrabState = pickupGrabState;
                        pickupGrabState = state;
                }

                /// <summary>
                /// Carried over the player's head: the player's hitbox covers it, so it is passable.
                /// </summary>
                public void notifyPickup(Player p)
                {
                        lastPickupThrower = p;
                        // Skipped when already PickedUp, so repeated calls do not fill the history
                        // with PickedUp.
                        if (pickupGrabState != PickupGrabState.PickedUp)
                                SwitchPickupGrabState(PickupGrabState.PickedUp);
                        CollisionType = CollisionType.Passable;
                }

                /// <summary>
                /// Ridden under the player's feet: the player's hitbox covers it, so it is passable.
                /// </summary>
                public void notifyGrabbed(Player p)
                {
                        lastPickupThrower = p;
                        // The same guard as in notifyPickup, for Grabbed.
                        if (pickupGrabState != PickupGrabState.Grabbed)
                                SwitchPickupGrabState(PickupGrabState.Grabbed);
                        CollisionType = CollisionType.Passable;
                }

                /// <summary>
                /// Thrown: passable until it is clear of the player, then solid (the Thrown case
                /// of Update), and as fast as a throw, 300, which each bounce lowers by 80.
                /// </summary>
                public void notifyThrown(Player p)
                {
                        lastPickupThrower = p;
                        // Unlike the two above, this always shifts, even for a pickup that is
                        // already thrown.
                        SwitchPickupGrabState(PickupGrabState.Thrown);
                        CollisionType = CollisionType.Passable;
                        maxVelocity.X = 300;
                }

                /// <summary>
                /// Let go of: solid again where it stands.
                /// </summary>
                public void notifyNotGrabbed(Player p)
                {
                        lastPickupThrower = p;
                        SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);
                        CollisionType = CollisionType.Impassable;
                }

                /// <summary>
                /// After freezing water, a carried or ridden ice dude stays with the player that
                /// holds it, whom the freeze may have lifted out of the new ice.
                /// </summary>
                private void handleCarryingIceCornerCase()
                {
                        // Only the first player found holding this event moves it. If no player
                        // holds it, nothing changes.
                        for (int i = 0; i < Level.Players.Count; i++)
                        {
                                Player holder = Level.Players[i];
                                Rectangle hB = holder.HitboxWorld();
                                if (holder.carryingEnemy == this)
                                {
                                        // Carried: placed its own hitbox height above the top of
                                        // the holder's hitbox.
                                        position = new Vector2(position.X, hB.Top - HitboxWorld().Height);
                                }
                                else if (holder.grabbingEnemy == this)
                                {
                                        // Grabbed: placed its own hitbox height above the bottom
                                        // of the holder's hitbox.
                                        position = new Vector2(position.X, hB.Bottom - HitboxWorld().Height);
                                }
                                else
                                {
                                        continue;
                                }
                                // desiredPosition is matched to the new position, and velocity is
                                // cleared along with it.
                                desiredPosition = position;
                                velocity = Vector2.Zero;
                                break;
                        }
                }

                /// <summary>
                /// Flies to the target while its spin eases off; the Lerping case of Update sets it
                /// into the target once the spin has stopped.
                /// </summary>
                public void LerpAndSpinTo(Entity target)
                {
                        aimTarget = target;
                        enemyState = EnemyState.Lerping;
                        SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);
                        CollisionType = CollisionType.Passable;
                        velocity = Vector2.Zero;
                        acceleration = Vector2.Zero;
                        RotateAmount = 0;
                        // Starts two full turns from rest, 4π radians, spinning about the origin
                        // (8, 8).
                        rotation = MathHelper.TwoPi * 2;
                        origin = new Vector2(8, 8);
                }

                #endregion

                #region Pits

                /// <summary>
                /// True when the tile under the walker's leading edge gives no footing: the same
                /// columns that the ice dude probes for water, so that it freezes water before it
                /// would turn at it.
                /// </summary>
                private bool isPitAhead()
                {
                        // Rectangle.Right and Bottom lie one pixel past the hitbox, so the probe
                        // is the pixel just ahead of and just below the leading edge.
                        Rectangle hB = HitboxWorld();
                        Vector2 tileAhead = Level.convertPositionToTilePosition(new Vector2(facing == Facing.right ? hB.Right : hB.Left, hB.Bottom));
                        Entity tile = Level.getTile((int)tileAhead.X, (int)tileAhead.Y);
                        // A missing tile, an inactive tile or one with CollisionType.None counts
                        // as a pit. A passable tile still counts as footing.
                        return tile == null || !tile.Active || tile.CollisionType == CollisionType.None;
                }

                private void turnAround()
                {
                        facing = facing == Facing.right ? Facing.left : Facing.right;
                }

                /// <summary>
                /// A walker on the ground turns around at a ledge, and is put back onto the tile it
                /// stands on so that it never hangs over the edge.
                /// </summary>
                public void checkForPits()
                {
                        // Acts only on a resting event that stands on something and has a pit
                        // ahead. A carried or airborne event is never turned here.
                        if (!isOnSomething || pickupGrabState != PickupGrabState.NotGrabbedPickedUpThrownRebouding || !isPitAhead())
                                return;
                        // Snaps to a tile edge, rounding away from the direction faced. With a
                        // tile size of 16 and X = 37, facing right gives 32 and facing left gives
                        // 48.
                        position.X = facing == Facing.right
                                ? (float)Math.Floor(position.X / Global.TileSizeX) * Global.TileSizeX
                                : (float)Math.Ceiling(position.X / Global.TileSizeX) * Global.TileSizeX;
                        desiredPosition = position;
                        velocity.X = 0;
                        turnAround();
                }

                /// <summary>
                /// Turns around at a ledge without moving: for one that has just been set down.
                /// </summary>
                public void checkForPitsNoSnapCheck()
                {
                        // No ground or state check here: the probe runs whether or not the event
                        // stands on anything.
                        if (isPitAhead())
                                turnAround();
                }

                #endregion

                /// <summary>
                /// Spawns smoke on a grid over the area, one puff every step pixels along each axis,
                /// each pushed by an acceleration drawn from the given ranges.
                /// </summary>
                public void spawnSmoke(Vector2 pos, Rectangle area, int step, int minAccX, int maxAccX, int minAccY, int maxAccY)
                {
                        // The number of puffs is ceil(width / step) × ceil(height / step). An area
                        // with zero width or height spawns none, and step must be positive, since
                        // with 0 the loops never advance.
                        for (int i = 0; i < area.Width; i += step)
                        {
                                for (int j = 0; j < area.Height; j += step)
                                {
                                        Event smoke = Level.spawnEvent(new Vector2(pos.X + i, pos.Y + j), EntityType.SMOKE);
                                        // Random.Next excludes its upper bound, so the max values
                                        // are never drawn, and equal bounds always give that
                                        // bound.
                                        smoke.acceleration = new Vector2(Level.rand.Next(minAccX, maxAccX), Level.rand.Next(minAccY, maxAccY));
                                }
                        }
                }

                /// <summary>
                /// Black and white in turn while the flash timer runs, ending on white.
                /// </summary>
                public void FlashBlack()
                {
                        // PercentDone × 4, truncated, picks a quarter: the first and third
                        // quarters are black, the second and fourth white. For example, 0.3 × 4 =
                        // 1.2 truncates to 1, which gives white.
                        color = (int)(Timers[(int)TimerNameType.FLASH_TIMER].PercentDone() * 4) % 2 == 0 ? Color.Black : Color.White;
                }

                /// <summary>
                /// A copy of this event as it is now, for collision callbacks to read.
                /// </summary>
                public Event Clone()
                {
                        // MemberwiseClone is shallow: value fields are copied, but reference
                        // fields such as Timers, squishArray and lastPickupThrower are shared with
                        // this event. Changing a timer on the copy changes it here too.
                        return (Event)MemberwiseClone();
                }

                /// <summary>
                /// Orders events by layer, so that sorting the level's events sorts their drawing.
                /// </summary>
                public int CompareTo(object obj)
                {
                        // Throws if obj is null or not an Event. Equal layers compare as 0, so
                        // their relative order is left to the sort.
                        return layer.CompareTo(((Event)obj).layer);
                }
        }
}

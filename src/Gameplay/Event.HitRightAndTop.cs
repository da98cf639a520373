/*
 * Decides how an Event reacts when something touches its right side (hitRight) or its top
 * (hitTop). HandleAnyKindCollision holds the shared event-against-event rules. Each handler
 * branches on what it touched: another Event, the Player, or any other entity. Thrown and
 * rebounding pickup states drive ripples, bounces and returns to the player. When the player is
 * involved, the item they hold (grabbingEnemy) picks the effect: breaking, freezing, stopping
 * time, or growing and shrinking. Each handler does its own work first and then calls the base
 * implementation, except on the branches that return early.
 */
using System;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Steamworks;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public partial class Event : PhysicsEntity, Resettable, IComparable
    {
        /// <summary>
        /// Reacts to contact on this event's right side in three stages: a reaction chosen by the
        /// kind of entity touched, then base.hitRight, then a turn-around for walkers and a rebound
        /// for a flying pickup. Two early returns skip base.hitRight entirely: a thrown or
        /// rebounding event meeting another event, and a thrown event touching the player.
        /// </summary>
        public override void hitRight(Entity entity)
        {
            if (entity is Event)
            {
                Event otherEnemy = (Event)entity;
                // A thrown or rebounding event striking this one makes it ripple leftwards, except
                // when this is BOSS1.
                if (otherEnemy.pickupGrabState == PickupGrabState.Thrown || otherEnemy.pickupGrabState == PickupGrabState.Rebounding)
                {
                    if (type != EntityType.BOSS1)
                        rippleDirection = -1;
                }

                // HandleAnyKindCollision can switch a pickupable event to ReturningToPlayer, so
                // the bounce below only runs for an event that is still thrown or rebounding
                // afterwards.
                HandleAnyKindCollision(otherEnemy);

                // The flying event bounces off: horizontal speed is zeroed, it pops upward at -100
                // and it faces left, away from what it hit. The return keeps the rebound stage at
                // the end of the method from also running.
                if (pickupGrabState == PickupGrabState.Thrown || pickupGrabState == PickupGrabState.Rebounding)
                {
                    SwitchPickupGrabState(PickupGrabState.Rebounding);
                    this.velocity.X *= 0;
                    this.velocity.Y = -100;
                    this.facing = Facing.left;

                    return;
                }
            }
            else if (entity is Player)
            {
                Player player = (Player)entity;

                // A thrown event passes the player without reacting, and base.hitRight is skipped
                // too.
                if (pickupGrabState == PickupGrabState.Thrown)
                {
                    return;
                }

                // When the player pushes a dropping block, it takes the global drag, speed-cap and
                // gravity values, and wontDropInPits is cleared, so it starts to move like an
                // ordinary falling body.
                if (type == EntityType.DROPPING_BLOCK)
                {
                    this.wontDropInPits = false;

                    drag.X = Global.dragX;
                    drag.Y = Global.dragY;

                    maxVelocity.X = Global.maxVelocityX;
                    maxVelocity.Y = Global.maxVelocityY;

                    acceleration.Y = Global.accelerationY;
                }
                else if (type == EntityType.SPIKY_MASHER_LEFT_RIGHT && this.acceleration.X > 0)
                {
                    this.OriginalAcceleration = new Vector2(this.OriginalAcceleration.X * -1, this.OriginalAcceleration.Y * -1);
                }
            }
            else if (type == EntityType.SPIT_ROCK || type == EntityType.HORIZONTAL_FIRE || type == EntityType.BOSS4_SHOT)
            {
                if (type == EntityType.HORIZONTAL_FIRE || type == EntityType.BOSS4_SHOT)
                {
                    // The hit entity's tile coordinates, moved one column left and multiplied by
                    // TileSizeX on both axes, give the pixel corner of the tile just left of it.
                    // For example, tile (10, 3) becomes (9, 3), which is (144, 48) with a tile
                    // size of 16.
                    int rand = Level.rand.Next(2, 5);
                    Vector2 position = Level.convertPositionToTilePosition(entity.Position) + new Vector2(-1, 0);
                    position *= Global.TileSizeX;

                    // Four smoke puffs, offset by ±4 on each axis, ring that point.
                    Level.spawnEvent(position + new Vector2(-4, -4), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(4, -4), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-4, 4), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(4, 4), EntityType.SMOKE);
                }

                Level.removeEvent(this);
            }
            else if (type == EntityType.SPIKY_MASHER_LEFT_RIGHT && okayToShake && onScreen)
            {
                Level.shake(48, 3, 0, true);
                okayToShake = false;
                spawnSmoke(new Vector2(position.X + hitbox.Width - 6.0f, position.Y - 6.0f), new Rectangle(0, 0, 2, hitbox.Height), 4, -5, 5, -40, 40);
            }

            // Type-specific handling above runs before the base collision response. The facing and
            // rebound stages below run after it.
            base.hitRight(entity);

            // These walking types turn back when blocked on the right. One already facing left
            // keeps its facing.
            switch (type)
            {
                case EntityType.GRAVITY_FLIPPER:
                case EntityType.DRILL:
                case EntityType.MOBYM:
                case EntityType.WOOD_MOBYM:
                case EntityType.HOURGLASS:
                case EntityType.ICE_DUDE:
                case EntityType.SHRINKER_GROWER:
                    if (facing == Facing.right)
                        facing = Facing.left;
                    break;
            }

            // The event is still thrown or rebounding here when it hit something other than an
            // event. maxVelocity.X is saved before ResetButKeepState and reapplied minus 80, so
            // each bounce lowers the cap from its pre-reset value, e.g. 300 becomes 220.
            if (pickupGrabState == PickupGrabState.Thrown || pickupGrabState == PickupGrabState.Rebounding)
            {
                float temp = maxVelocity.X;
                this.ResetButKeepState();
                if (type != EntityType.VERTICAL_FIRE && type != EntityType.RIGHT_HAND && type != EntityType.LEFT_HAND)
                {
                    maxVelocity.X = temp - 80;

                    // The spin reverses and doubles in speed (5 becomes -10), and the current
                    // angle is mirrored.
                    this.RotateAmount *= -2;
                    this.rotation *= -1;

                    spawnSmoke(new Vector2(position.X + hitbox.Width, position.Y), new Rectangle(0, 0, 2, hitbox.Height), 3, -50, 0, 0, 0);
                }

                // Every such rebound is counted, including for fire and hand types, which skip the
                // slowdown above.
                hitCount++;
            }
        }

        /// <summary>
        /// Reacts to contact on this event's top side: event contacts, player contacts keyed on the
        /// player's held item, then masher and flipper cases, and finally base.hitTop. The returns
        /// at the fire-flipper, thrown, dropping-block and drillable-rock branches skip
        /// base.hitTop.
        /// </summary>
        public override void hitTop(Entity entity)
        {
            if (entity is Event)
            {
                Event otherEnemy = (Event)entity;

                // A fire or hand resting on a FIRE_FLIPPER cancels its forced jump and halves its
                // vertical speed (-200 becomes -100). It then returns before any other handling.
                if (type == EntityType.VERTICAL_FIRE || type == EntityType.LEFT_HAND || type == EntityType.RIGHT_HAND)
                {
                    if (otherEnemy.type == EntityType.FIRE_FLIPPER)
                    {
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                        forceJump = false;
                        this.velocity.Y = this.velocity.Y / 2.0f;
                        return;
                    }
                }


                // The ripple direction comes from comparing X positions. The +8 on each side
                // cancels out, so an equal X gives 1.
                if (otherEnemy.pickupGrabState == PickupGrabState.Thrown || otherEnemy.pickupGrabState == PickupGrabState.Rebounding)
                {
                    if (position.X + 8.0f < otherEnemy.position.X + 8.0f)
                    {
                        rippleDirection = -1;
                    }
                    else
                    {
                        rippleDirection = 1;
                    }
                }

                // An event that someone threw is marked Thrown just long enough for
                // HandleAnyKindCollision to apply projectile effects to this event. Both of its
                // states are saved first so they can be put back afterwards.
                if (otherEnemy.lastPickupThrower != null)
                {
                    PickupGrabState tempMyPrvMe = otherEnemy.pickupGrabState;
                    PickupGrabState tempMyPrvMeOtherPickupState = otherEnemy.previousPickupGrabState;

                    otherEnemy.SwitchPickupGrabState(PickupGrabState.Thrown);

                    HandleAnyKindCollision(otherEnemy);

                    //Sets the other enemy's previous state back. Also the other enemy won't have it's pickup state changed
                    //if it just got hit.
                    if (otherEnemy.pickupGrabState != PickupGrabState.ReturningToPlayer)
                    {
                        otherEnemy.SwitchPickupGrabState(tempMyPrvMe);
                        otherEnemy.previousPickupGrabState = tempMyPrvMeOtherPickupState;
                    }
                }
            }
            else if (entity is Player)
            {
                Player player = (Player)entity;

                // A thrown event ignores the player, and base.hitTop is skipped.
                if (pickupGrabState == PickupGrabState.Thrown)
                {
                    return;
                }

                // The player landing on a squishable MOBYM starts its squish. This branch is not
                // part of the else-if chain below, so a MOBYM still goes on to the held-item
                // checks.
                if (type == EntityType.MOBYM && okayToSquish)
                {
                    squishing = true;

                    // The "echo" sound variants are chosen by level name. The same pattern repeats
                    // for every sound in this file.
                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("Expanding 2 echo");
                    else
                        ScreenManager.audioManager.PlaySound("Expanding 2");
                }

                // The same switch to global physics as in hitRight, but here the return also skips
                // base.hitTop.
                if (type == EntityType.DROPPING_BLOCK)
                {
                    this.wontDropInPits = false;

                    drag.X = Global.dragX;
                    drag.Y = Global.dragY;

                    maxVelocity.X = Global.maxVelocityX;
                    maxVelocity.Y = Global.maxVelocityY;

                    acceleration.Y = Global.accelerationY;
                    return;
                }
                else if (type == EntityType.DRILLABLE_ROCK && player.grabbingEnemy != null && player.grabbingEnemy.type == EntityType.DRILL)
                {
                    if (scale.X <= player.grabbingEnemy.scale.X)
                    {
                        player.Timers[30].CurrentMilliseconds += 16;
                        Level.shake(64, 0, 5, true);
                        spawnRocks(position);

                        //Rocks big, spawn more
                        if (scale.X > 1)
                        {
                            ScreenManager.steamSingleton.setAchievement(Achievement.ACH_A_BIGGER_DRILL);
                            spawnRocks(position);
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
                        
                        // The event is removed last, after spawnRocks and the sounds have used its
                        // position.
                        Level.removeEvent(this);
                    }
                }
                else if ((type == EntityType.VERTICAL_FIRE || type == EntityType.HORIZONTAL_FIRE || type == EntityType.BOSS2_SHOT || type == EntityType.BOSS4_SHOT) && player.grabbingEnemy != null
                         && player.grabbingEnemy.type == EntityType.ICE_DUDE)
                {
                    if (enemyState != EnemyState.Frozen)
                    {
                        ScreenManager.audioManager.PlaySoundIfNotPlaying("Freeze 1");
                    }

                    enemyState = EnemyState.Frozen;
                    resetTimer(TimerNameType.FREEZE_TIMER_NAME);
                }
                else if (player.grabbingEnemy != null && player.grabbingEnemy.type == EntityType.HOURGLASS)
                {
                    squishing = false;
                    // Holding an hourglass toggles time-stop each contact. Ending the squish and
                    // completing the squish timer first keeps a squish already in progress from running on
                    // through the toggle.
                    Timers[(int)TimerNameType.SQUISH_TIMER].ForceComplete();

                    // Each contact toggles the state: a stopped event resumes, and a running one
                    // stops with an animation and a sound.
                    if (enemyState == EnemyState.Time_Stopped)
                    {
                        enemyState = EnemyState.Normal;
                    }
                    else
                    {
                        Level.spawnEvent(position, EntityType.TIME_STOPPED_ANIMATION);
                        enemyState = EnemyState.Time_Stopped;

                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("TimeStop 2 echo");
                        else
                            ScreenManager.audioManager.PlaySound("TimeStop 2");
                    }
                }
                else if (type == EntityType.SPIKY_MASHER_UP_DOWN)
                {
                    if (this.acceleration.Y < 0)
                        this.OriginalAcceleration = new Vector2(this.OriginalAcceleration.X * -1, this.OriginalAcceleration.Y * -1);
                }
                else if (player.grabbingEnemy != null && player.grabbingEnemy.type == EntityType.SHRINKER_GROWER && player.PreviousVelocity.Y > 0)
                {
                    //Don't shrink drillable rock.
                    if (type == EntityType.DRILLABLE_ROCK)
                        return;

                    Level.shake(32, 3, 3, true);

                    // Growing from scale 1: four doubled smoke puffs cover the 32-pixel area
                    // above. The event shifts 8 pixels left, or by its full hitbox width if the
                    // tile to the right of its hitbox tile is impassable. It then rises by the old
                    // hitbox height plus 1.
                    if (scale.X == 1)
                    {
                        Event smoke1 = Level.spawnEvent(position + new Vector2(0, -24), EntityType.SMOKE);
                        Event smoke2 = Level.spawnEvent(position + new Vector2(16, -24), EntityType.SMOKE);
                        Event smoke3 = Level.spawnEvent(position + new Vector2(16, -8), EntityType.SMOKE);
                        Event smoke4 = Level.spawnEvent(position + new Vector2(0, -8), EntityType.SMOKE);

                        smoke1.scale = new Vector2(2, 2);
                        smoke2.scale = new Vector2(2, 2);
                        smoke3.scale = new Vector2(2, 2);
                        smoke4.scale = new Vector2(2, 2);

                        int modifier = -8;

                        // Worked example: a 16x16 event at (100, 200) with open space to its right
                        // moves to (92, 183) and gets a 32x32 hitbox, because the rise uses the
                        // height from before the hitbox doubles.
                        Vector2 enemyTilePosition = Level.convertPositionToTilePosition(this.HitboxWorld());

                        Entity colTile = Level.getTile((int)enemyTilePosition.X + 1, (int)enemyTilePosition.Y);

                        //If the growing entity will get stuck in a wall while growing, compensate.
                        if (colTile != null && colTile.CollisionType == CollisionType.Impassable)
                        {
                            modifier = -this.hitbox.Width;
                        }

                        this.scale = new Vector2(2, 2);
                        this.position = new Vector2(position.X + modifier, position.Y - this.hitbox.Height - 1);
                        // Here desiredPosition takes the final position directly. The growth path
                        // in HandleAnyKindCollision offsets it separately instead.
                        this.desiredPosition = position;

                        hitbox = new Rectangle(0, 0, hitbox.Width * 2, hitbox.Height * 2);

                        // The player is lifted 16 pixels so they end up on top of the grown event,
                        // and their desired position is matched to the new position.
                        player.Position = new Vector2(player.Position.X, player.Position.Y - 16);
                        player.DesiredPosition = player.Position;

                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("Expanding 2 echo");
                        else
                            ScreenManager.audioManager.PlaySound("Expanding 2");
                    }
                    else if (scale.X == 2)
                    {
                        int modifier = 0;

                        Vector2 enemyTilePosition = Level.convertPositionToTilePosition(this.HitboxWorld());

                        Entity colTile = Level.getTile((int)enemyTilePosition.X, (int)enemyTilePosition.Y + 2);
                        Entity colTile2 = Level.getTile((int)enemyTilePosition.X + 1, (int)enemyTilePosition.Y + 2);

                        if (colTile == null || colTile.CollisionType == CollisionType.Passable)
                        {
                            modifier = -this.hitbox.Width / 2;
                        }

                        this.scale = Vector2.One;
                        this.hitbox = new Rectangle(0, 0, hitbox.Width / 2, hitbox.Height / 2);

                        this.desiredPosition = new Vector2(desiredPosition.X + modifier, desiredPosition.Y);
                        this.position = new Vector2(position.X + modifier, position.Y);

                        // Smoke is placed on a 16-pixel grid from the new, already shifted
                        // position.
                        Level.spawnEvent(position + new Vector2(0, 0), EntityType.SMOKE);
                        Level.spawnEvent(position + new Vector2(16, 0), EntityType.SMOKE);
                        Level.spawnEvent(position + new Vector2(16, 16), EntityType.SMOKE);
                        Level.spawnEvent(position + new Vector2(0, 16), EntityType.SMOKE);

                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("Shrinking 1 echo");
                        else
                            ScreenManager.audioManager.PlaySound("Shrinking 1");
                    }
                }
            }
            else if (type == EntityType.SPIT_ROCK || type == EntityType.HORIZONTAL_FIRE)
            {
                Level.removeEvent(this);
            }
            else if (type == EntityType.SPIKY_MASHER_UP_DOWN)
            {
                if (okayToShake)
                {
                    if (Camera.scaledViewPort.Intersects(HitboxWorld()))
                    {
                        Level.shake(48, 0, 3, true);
                        okayToShake = false;
                        spawnSmoke(new Vector2(position.X - 6.0f, position.Y - 6.0f), new Rectangle(0, 0, hitbox.Width, 2), 4, -40, 40, -5, 5);

                        if (LevelTransitionManager.isEcho(Level.Name))
                        {
                            ScreenManager.audioManager.PlaySound("Landing 1 echo", 1f, 0, 0);
                            ScreenManager.audioManager.PlaySound("Landing 1 echo", 1f, -1f, 0);
                            ScreenManager.audioManager.PlaySound("Landing 1 echo", 1f, 1.0f, 0);
                            ScreenManager.audioManager.PlaySound("SmokeSpawn 1 echo", 1f, 0, 0);
                        }
                        else
                        {
                            ScreenManager.audioManager.PlaySound("Landing 1", 1f, 0, 0);
                            ScreenManager.audioManager.PlaySound("Landing 1", 1f, -1f, 0);
                            ScreenManager.audioManager.PlaySound("Landing 1", 1f, 1.0f, 0);
                            ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 1f, 0, 0);
                        }
                    }


                }
            }
            else if (type == EntityType.GRAVITY_FLIPPER)
            {
                standOnTile = entity;
            }

            base.hitTop(entity);
        }

        /// <summary>
        /// Applies shared event-against-event rules, with this event receiving the effect and p as
        /// the other event. The checks run in order: princess mode, which may return, then boss
        /// immunity, then a pair of horizontal fires. After those come this event's own thrown
        /// state and finally the effect of a thrown p, chosen by p's type. Both hitRight and hitTop
        /// call this, and hitTop may briefly mark p as Thrown beforehand.
        /// </summary>
        private void HandleAnyKindCollision(Event p)
        {
            // In princess mode, any collision where either side is thrown or rebounding ends here.
            // Only a flying non-fire event gets handleMario2StyleCollision, and nothing below
            // runs.
            if (Level.Player.isPrincess)
            {
                if (pickupGrabState == PickupGrabState.Thrown || p.pickupGrabState == PickupGrabState.Thrown ||
                    pickupGrabState == PickupGrabState.Rebounding || p.pickupGrabState == PickupGrabState.Rebounding)
                {
                    if (type != EntityType.HORIZONTAL_FIRE && type != EntityType.VERTICAL_FIRE && type != EntityType.FIRE_FLIPPER)
                    {
                        if (pickupGrabState == PickupGrabState.Thrown || pickupGrabState == PickupGrabState.Rebounding)
                        {
                            handleMario2StyleCollision(p);
                        }
                    }

                    return;
                }
            }

            // Bosses destroy stalactites that hit them and ignore all other events.
            if (type == EntityType.BOSS3 || type == EntityType.BOSS1)
            {
                if (p.type == EntityType.STALACTITE || p.type == EntityType.STALACTITE_LEFT || p.type == EntityType.STALACTITE_RIGHT)
                {
                    Level.removeEvent(p);
                }

                return;
            }

            if (type == EntityType.HORIZONTAL_FIRE && p.type == EntityType.HORIZONTAL_FIRE)
            {
                // Two horizontal fires meeting: the solid one ends its freeze timer early. If this one
                // is solid, p is left alone.
                if (CollisionType == CollisionType.Impassable)
                {
                    Timers[(int)TimerNameType.FREEZE_TIMER_NAME].ForceComplete();
                    return;
                }

                if (p.CollisionType == CollisionType.Impassable)
                {
                    p.Timers[(int)TimerNameType.FREEZE_TIMER_NAME].ForceComplete();
                }

                return;
            }

            //My pickup state changed as a result of being thrown by another event, or I'm kicking back
            if (pickupGrabState == PickupGrabState.Thrown ||
                pickupGrabState == PickupGrabState.Rebounding ||
                (previousPickupGrabState == PickupGrabState.Grabbed && lastPickupThrower != null))
            {
                // A pickupable event that hit something turns passable and heads back to the
                // player. If its previous state was Grabbed, that value is stored again after the
                // switch.
                if (pickupAble)
                {
                    PickupGrabState tempPrevMe = previousPickupGrabState;

                    CollisionType = CollisionType.Passable;

                    this.SwitchPickupGrabState(PickupGrabState.ReturningToPlayer);

                    if (tempPrevMe == PickupGrabState.Grabbed)
                        previousPickupGrabState = tempPrevMe;

                    // Both the angle and the spin direction are mirrored for the return trip.
                    rotation *= -1;
                    this.RotateAmount *= -1;
                }

                // Of the non-fire, non-hand types, only the mashers react here, shaking the screen
                // while okayToShake is set.
                if (Type != EntityType.VERTICAL_FIRE && type != EntityType.HORIZONTAL_FIRE && type != EntityType.FIRE_FLIPPER &&
                    type != EntityType.RIGHT_HAND && type != EntityType.LEFT_HAND)
                {
                    if (type == EntityType.SPIKY_MASHER_LEFT_RIGHT || type == EntityType.SPIKY_MASHER_UP_DOWN)
                    {
                        if (okayToShake)
                            Level.shake(32, 3, 3, true);
                    }
                }
            }

            //Only if they think they've been thrown.
            if (p.pickupGrabState == PickupGrabState.Thrown || p.pickupGrabState == PickupGrabState.Rebounding)
            {
                // This event flashes and plays the impact sounds, except for fire and hand types.
                if (type != EntityType.FIRE_FLIPPER && type != EntityType.VERTICAL_FIRE && type != EntityType.RIGHT_HAND && type != EntityType.LEFT_HAND)
                {
                    resetTimer(TimerNameType.FLASH_TIMER);

                    if (LevelTransitionManager.isEcho(Level.Name))
                    {
                        ScreenManager.audioManager.PlaySound("EnemiesCollidingNew 1 echo");
                        ScreenManager.audioManager.PlaySound("Landing 1 echo", 1f, 0, 0);
                        ScreenManager.audioManager.PlaySound("Landing 1 echo", 1f, -1f, 0);
                        ScreenManager.audioManager.PlaySound("Landing 1 echo", 1f, 1f, 0);
                    }
                    else
                    {
                        ScreenManager.audioManager.PlaySound("EnemiesCollidingNew 1");
                        ScreenManager.audioManager.PlaySound("Landing 1", 1f, 0, 0);
                        ScreenManager.audioManager.PlaySound("Landing 1", 1f, -1f, 0);
                        ScreenManager.audioManager.PlaySound("Landing 1", 1f, 1f, 0);
                    }
                }

                // A struck MOBYM restarts its stun and ripple timers and starts rippling.
                if (type == EntityType.MOBYM)
                {
                    resetTimer(TimerNameType.STUN_TIMER);
                    resetTimer(TimerNameType.RIPPLE_TIMER);

                    rippling = true;

                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("Expanding 2 echo", 1f, 1.0f, 0);
                    else
                        ScreenManager.audioManager.PlaySound("Expanding 2", 1f, 1.0f, 0);
                }

                // A pickupable projectile becomes passable and returns to the player after it
                // hits.
                if (p.pickupAble)
                {
                    p.CollisionType = CollisionType.Passable;

                    p.SwitchPickupGrabState(PickupGrabState.ReturningToPlayer);
                }

                // What the thrown p is decides the effect on this event. The cases mirror the
                // held-item effects in hitTop.
                switch (p.type)
                {
                    // A thrown gravity flipper has no extra effect here.
                    case EntityType.GRAVITY_FLIPPER:
                        break;
                    // A thrown drill breaks a drillable rock that is no larger than it, with a
                    // stronger shake than the stand-on path in hitTop. Boss eyes show damage, and
                    // anything else is stunned with its stun timer restarted.
                    case EntityType.DRILL:
                        if (type == EntityType.DRILLABLE_ROCK)
                        {
                            if (scale.X <= p.scale.X)
                            {
                                Level.shake(80, 0, 8, true);
                                spawnRocks(position);

                                //Rocks big, spawn more
                                if (scale.X > 1)
                                {
                                    ScreenManager.steamSingleton.setAchievement(Achievement.ACH_A_BIGGER_DRILL);
                                    spawnRocks(position);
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
                        else if (type == EntityType.BOSS1_EYE)
                        {
                            enemyState = EnemyState.EyeHurt;
                        }
                        else if (type == EntityType.BOSS3_EYE)
                        {
                            SwitchAnimation("Boss3Eye3");
                        }
                        else
                        {
                            enemyState = EnemyState.Stunned;
                            resetTimer(TimerNameType.STUN_TIMER);
                        }
                        break;
                    case EntityType.ICE_DUDE:
                        if (enemyState != EnemyState.Frozen)
                        {
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("Freeze 1");
                        }

                        enemyState = EnemyState.Frozen;
                        resetTimer(TimerNameType.FREEZE_TIMER_NAME);
                        break;
                    // These types stun the event without restarting its stun timer.
                    case EntityType.MOBYM:
                    case EntityType.WOOD_MOBYM:
                    case EntityType.SHELL_SPITTER:
                        enemyState = EnemyState.Stunned;
                        break;
                    // The same toggle as the held hourglass in hitTop: a stopped event resumes,
                    // and a running one stops.
                    case EntityType.HOURGLASS:
                        if (enemyState == EnemyState.Time_Stopped)
                        {
                            enemyState = EnemyState.Normal;
                        }
                        else
                        {
                            Level.spawnEvent(position, EntityType.TIME_STOPPED_ANIMATION);
                            enemyState = EnemyState.Time_Stopped;

                            if (LevelTransitionManager.isEcho(Level.Name))
                                ScreenManager.audioManager.PlaySound("TimeStop 2 echo");
                            else
                                ScreenManager.audioManager.PlaySound("TimeStop 2");
                        }
                        break;
                    // The return leaves the whole method, so a drillable rock gets no size change.
                    case EntityType.SHRINKER_GROWER:
                        {
                            //Don't shrink drillable rock.
                            if (type == EntityType.DRILLABLE_ROCK)
                                return;

                            if (scale.X == 1)
                            {
                                Event smoke1 = Level.spawnEvent(position + new Vector2(0, -24), EntityType.SMOKE);
                                Event smoke2 = Level.spawnEvent(position + new Vector2(16, -24), EntityType.SMOKE);
                                Event smoke3 = Level.spawnEvent(position + new Vector2(16, -8), EntityType.SMOKE);
                                Event smoke4 = Level.spawnEvent(position + new Vector2(0, -8), EntityType.SMOKE);


                                smoke1.scale = new Vector2(2, 2);
                                smoke2.scale = new Vector2(2, 2);
                                smoke3.scale = new Vector2(2, 2);
                                smoke4.scale = new Vector2(2, 2);

                                // This path starts with no leftward shift, unlike the -8 in
                                // hitTop. desiredPosition is moved by the same offsets as
                                // position.
                                int modifier = 0;

                                Vector2 enemyTilePosition = Level.convertPositionToTilePosition(this.HitboxWorld());

                                Entity colTile = Level.getTile((int)enemyTilePosition.X + 1, (int)enemyTilePosition.Y);

                                //If the growing entity will get stuck in a wall while growing, compensate.
                                if (colTile != null && colTile.CollisionType == CollisionType.Impassable)
                                {
                                    modifier = -this.hitbox.Width;
                                }

                                this.scale = new Vector2(2, 2);
                                this.desiredPosition = new Vector2(desiredPosition.X + modifier, desiredPosition.Y - this.hitbox.Height - 1);
                                this.position = new Vector2(position.X + modifier, position.Y - this.hitbox.Height - 1);
                                hitbox = new Rectangle(0, 0, hitbox.Width * 2, hitbox.Height * 2);

                                if (LevelTransitionManager.isEcho(Level.Name))
                                    ScreenManager.audioManager.PlaySound("Expanding 2 echo");
                                else
                                    ScreenManager.audioManager.PlaySound("Expanding 2");
                            }
                            else if (scale.X == 2)
                            {
                                // Shrinks the same way as in hitTop: a half-width leftward shift
                                // when the lower-left tile below is open, then the hitbox is
                                // halved.
                                int modifier = 0;

                                Vector2 enemyTilePosition = Level.convertPositionToTilePosition(this.HitboxWorld());

                                Entity colTile = Level.getTile((int)enemyTilePosition.X, (int)enemyTilePosition.Y + 2);
                                Entity colTile2 = Level.getTile((int)enemyTilePosition.X + 1, (int)enemyTilePosition.Y + 2);

                                if (colTile == null || colTile.CollisionType == CollisionType.Passable)
                                {
                                    modifier = -this.hitbox.Width / 2;
                                }

                                this.scale = Vector2.One;
                                this.hitbox = new Rectangle(0, 0, hitbox.Width / 2, hitbox.Height / 2);
                                this.desiredPosition = new Vector2(desiredPosition.X + modifier, desiredPosition.Y);
                                this.position = new Vector2(position.X + modifier, position.Y);
                                
                                Level.spawnEvent(position + new Vector2(0, 0), EntityType.SMOKE);
                                Level.spawnEvent(position + new Vector2(16, 0), EntityType.SMOKE);
                                Level.spawnEvent(position + new Vector2(16, 16), EntityType.SMOKE);
                                Level.spawnEvent(position + new Vector2(0, 16), EntityType.SMOKE);

                                if (LevelTransitionManager.isEcho(Level.Name))
                                    ScreenManager.audioManager.PlaySound("Shrinking 1 echo");
                                else
                                    ScreenManager.audioManager.PlaySound("Shrinking 1");
                            }
                            else
                            {
                                // Any other scale is doubled if its components sum to less than 2
                                // and halved otherwise. For example, (0.5, 0.5) becomes (1, 1) and
                                // (1.5, 1.5) becomes (0.75, 0.75). The hitbox and position are
                                // left unchanged.
                                if (scale.X + scale.Y < 2f)
                                    scale *= 2f;
                                else
                                    scale /= 2f;
                            }
                        }
                        break;
                }
            }
        }
    }
}

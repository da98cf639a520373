/*
 * Sets up an Event entity each time it is activated in a level. The base class's Activate runs
 * first. A shared baseline of movement flags, layer, hitbox and timer limits is then written, and
 * a switch on the requested entity type overrides parts of it with per-kind physics (drag,
 * velocity caps, acceleration), hitbox, draw settings, timers and sounds. Two closing switches
 * read the stored type field and turn on level collision and enemy collision for the kinds they
 * list. Some kinds draw values from the level's random generator, so two activations of the same
 * kind can get different speeds or timings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;



using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.Collision;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public partial class Event : PhysicsEntity, Resettable, IComparable
    {
        
        /// <summary>
        /// Takes the spawn position, the kind to configure, the owning level and a facing. Here the
        /// level is used only for its random generator, and the facing is passed only to the base
        /// class. Nothing is returned; all results are written into this entity's fields and
        /// timers.
        /// </summary>
        public override void Activate(Vector2 position, EntityType type, Level level, Facing facing)
        {
            // Runs before everything else here. The frame-sized hitbox cases read
            // CurrentAnimation, and the closing switches read this.type. This method does not
            // assign either value before those reads, so they must already hold the right values
            // when the switch starts.
            base.Activate(position, type, level, facing);
            // Baseline for every kind. The switch below overwrites only the fields each case
            // names, so anything a case leaves out keeps these values. movable stays true for
            // every kind except DRILLABLE_ROCK.
            movable = true;
            layer = Global.eventLayer;
            wontDropInPits = false;
            // isOnSomething starts true for every kind; no case in the switch changes it.
            isOnSomething = true;

            // homePosition is recorded only while it is still Vector2.Zero, so the first
            // activation's spawn point survives later activations. A spawn at exactly (0, 0)
            // cannot be told apart from an unset value and is recorded again each time. It copies
            // the position argument, not this.position, which the switch may shift afterwards.
            if (homePosition == Vector2.Zero)
                homePosition = position;

            // Starts at 0 for every kind; only BROKEN_ROCKS gives it a random value below.
            spawnVelocity = 0;

            // Default 16 by 16 box at the entity's origin. Many cases replace it, either with a
            // fixed size or with the size of the current animation frame.
            hitbox = new Rectangle(0, 0, 16, 16);


            this.cantMove = false;
            this.forceUpdate = false;


            // Default limits in milliseconds, indexed by TimerNameType into the Timers array.
            // SMOKE, GOD_PELLET, TIME_STOPPED_ANIMATION and COIN_DISAPPEARING_IMAGE overwrite the
            // disappear delays below. The petal kinds raise LEVEL1_TIMER_NAME from 0 to 1000.
            this.Timers[(int)TimerNameType.COIN_DROP_BEHIND_TIMER].MaxMilliseconds = 500;
            this.Timers[(int)TimerNameType.DISAPPEAR_DELAY2].MaxMilliseconds = 900;
            this.Timers[(int)TimerNameType.DISAPPEAR_DELAY3].MaxMilliseconds = 500;
            this.Timers[(int)TimerNameType.LEVEL1_TIMER_NAME].MaxMilliseconds = 0;

            // These two timers are forced to completion at activation instead of being left as a
            // previous use left them. RIGHT_HAND and LEFT_HAND later change the bounce timer's
            // limit, after this call has already run.
            Timers[(int)TimerNameType.HOVER_TIMER].ForceComplete();
            Timers[(int)TimerNameType.DELAY_COIN_BOUNCE_TIMER].ForceComplete();

            // Pickup is on by default and many cases below switch it off. COIN, the frame-sized
            // kinds and walkers such as the ICE_DUDE and CHAKRAM groups do not write it, so they
            // keep true.
            pickupAble = true;
            // Every kind starts in the Normal enemy state; no case changes it.
            enemyState = EnemyState.Normal;


            // Puts the entity into the not-grabbed pickup state before any type-specific setup.
            this.SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);
            this.SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);

            // This switch reads the type argument, while the closing switches read the this.type
            // field. Fields the baseline does not touch, such as drag, maxVelocity, acceleration,
            // color, scale, origin and UpdateVelocityRef, keep whatever the entity already held
            // when a case leaves them out.
            switch (type)
            {
                // The kinds from here through BANJOMIKE share one pattern: shift this.position by
                // a per-kind pixel count and size the hitbox to the current animation frame. For
                // example, a frame whose source rectangle is 24 wide and 48 tall gives a hitbox of
                // (0, 0, 24, 48). BUFFALO_DEMON takes the largest shift, 65 pixels toward smaller
                // Y.
                case EntityType.BUFFALO_DEMON:
                    {
                        this.position.Y -= 65;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.WARLOCK:
                    {
                        // WARLOCK is the only kind in this group also moved on X, 16 pixels toward
                        // smaller X as well as 16 toward smaller Y.
                        this.position.Y -= 16;
                        this.position.X -= 16;

                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.STEPH:
                    {
                        this.position.Y -= 3;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.GREENGIRL:
                    {
                        this.position.Y -= 7;

                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);

                        break;
                    }
                case EntityType.MATCHSTICK:
                    {
                        this.position.Y -= 6;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);

                        break;
                    }
                case EntityType.MYSTIC:
                    {
                        this.position.Y -= 6;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);

                        break;
                    }

                case EntityType.RED_ATTENDANT:
                    {
                        // Subtracting 0 leaves the position as it was, so RED_ATTENDANT only gets
                        // the frame-sized hitbox.
                        this.position.Y -= 0;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);

                        break;
                    }
                case EntityType.GREEN_GUY:
                    {
                        this.position.Y -= 4;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);

                        break;
                    }
                case EntityType.DUDE_ATTENDANT:
                    {
                        this.position.Y -= 7;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);

                        break;
                    }
                case EntityType.CYAN_LADY:
                    {
                        this.position.Y -= 10;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.KONRAD:
                    {
                        this.position.Y -= 5;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.LINCOLN:
                    {
                        // LINCOLN is the only kind in this group shifted toward larger Y, by 7
                        // pixels.
                        this.position.Y += 7;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width,
                            CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.VISHNU_VARAHA:
                    {
                        // VISHNU_VARAHA and VISHNU_NARASIMHA_4 take the next largest shifts after
                        // BUFFALO_DEMON, 24 and 29 pixels.
                        this.position.Y -= 24;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.VISHNU_NARASIMHA_4:
                    {
                        this.position.Y -= 29;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.ADAM:
                    {
                        this.position.Y -= 8;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.REDGIRL:
                    {
                        this.position.Y -= 3;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.PARISH:
                    {
                        this.position.Y -= 10;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                case EntityType.BANJOMIKE:
                    {
                        this.position.Y -= 7;
                        hitbox = new Rectangle(0, 0, CurrentAnimation.SourceRectangle.Width, CurrentAnimation.SourceRectangle.Height);
                        break;
                    }
                // FIRE_FLIPPER is solid and cannot be picked up, and it gets no physics tuning
                // here. At the end it is listed in the enemy-collision switch but not the
                // level-collision one.
                case EntityType.FIRE_FLIPPER:
                    {
                        hitbox = new Rectangle(0, 0, 16, 16);
                        CollisionType = CollisionType.Impassable;
                        pickupAble = false;
                        break;
                    }
                // Drawn at layer 0, passable and not pickable. It uses a 32 by 16 box drawn with
                // scale (1, 7) and an alpha of 25 out of 255. It accelerates by
                // Global.accelerationY with no horizontal acceleration, even though its horizontal
                // cap is three times the global one.
                case EntityType.RAIN:
                    {
                        layer = 0f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX * 3;
                        // Each drop draws its own vertical speed cap from level.rand between 200
                        // and 500, so drops activated together move at different speeds.
                        maxVelocity.Y = level.rand.Next(200, 500);
                        acceleration.Y = Global.accelerationY;
                        acceleration.X = 0;

                        hitbox = new Rectangle(0, 0, 32, 16);
                        hitboxOffset = new Vector2(0, 0);

                        scale = new Vector2(1, 7);

                        color = new Color(255, 255, 255, 25);


                        break;
                    }
                // Each cloud gets a random horizontal cap between 10 and 50, no vertical movement,
                // UpdateVelocityRef (-40, 0) and alpha 150. The level checks further down run
                // after these lines and replace some of them; they read the member Level.Name, not
                // the level argument.
                case EntityType.CLOUD:
                    {
                        layer = 0f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = level.rand.Next(10, 50);
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        acceleration.X = 0;

                        hitbox = new Rectangle(0, 0, 32, 16);
                        hitboxOffset = new Vector2(0, 0);

                        this.UpdateVelocityRef = new Vector2(-40, 0);
                        color = new Color(255, 255, 255, 150);

                        // On Level1OutsideShaking, clouds move vertically instead. The horizontal
                        // cap becomes 0, the vertical cap 135, and acceleration.Y the negative of
                        // Global.accelerationY, the opposite sign from the kinds that fall.
                        if (Level.Name == LevelNameEnum.Level1OutsideShaking)
                        {
                            maxVelocity.Y = 135;
                            maxVelocity.X = 0;
                            acceleration.Y = -Global.accelerationY;
                        }
                        else if(Level.Name == LevelNameEnum.Level1Update1)
                        {
                            // On Level1Update1 the horizontal cap becomes a random 1 to 5, much
                            // slower than the 10 to 50 drawn above.
                            maxVelocity.X = level.rand.Next(1, 5);
                        }


                        break;
                    }
                // Uses the same drift setup as CLOUD, but with a fixed horizontal cap of 30, alpha
                // 50 and a zero-size hitbox.
                case EntityType.BIG_SHADOW:
                    {
                        layer = 0f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 30;
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        acceleration.X = 0;

                        hitbox = new Rectangle(0, 0, 0, 0);
                        hitboxOffset = new Vector2(0, 0);

                        this.UpdateVelocityRef = new Vector2(-40, 0);
                        color = new Color(255, 255, 255, 50);
                        break;
                    }
                // Passable, non-pickable body that accelerates by Global.accelerationY up to the
                // global caps and pivots on the centre (8, 8) of its 16 by 16 box. It still gets
                // both collision flags from the closing switches.
                case EntityType.DYING_DOPPELGANGER:
                    {
                        layer = 0f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        origin = new Vector2(8, 8);
                        break;
                    }

                // GHOST_MAN and GHOST_WOMAN are configured identically: no acceleration,
                // UpdateVelocityRef (5, -40), alpha 150, and an appearance sound played on every
                // call. The echo variant of the sound is chosen when LevelTransitionManager.isEcho
                // reports true for the current level name.
                case EntityType.GHOST_MAN:
                    {
                        layer = 0f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = 0;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 32, 16);
                        hitboxOffset = new Vector2(0, 0);

                        UpdateVelocityRef = new Vector2(5, -40);
                        color = new Color(255, 255, 255, 150);
                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("GhostAppearance 2 echo");
                        else
                            ScreenManager.audioManager.PlaySound("GhostAppearance 2");
                        break;
                    }
                // Same settings and sound choice as GHOST_MAN.
                case EntityType.GHOST_WOMAN:
                    {
                        layer = 0f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = 0;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 32, 16);
                        hitboxOffset = new Vector2(0, 0);

                        UpdateVelocityRef = new Vector2(5, -40);
                        color = new Color(255, 255, 255, 150);
                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("GhostAppearance 2 echo");
                        else
                            ScreenManager.audioManager.PlaySound("GhostAppearance 2");
                        break;
                    }
                // Solid masher limited to horizontal motion. Vertical drag, cap and acceleration
                // are all 0, the horizontal cap is 120, and horizontal acceleration is three times
                // Global.accelerationY. It is drawn at scale (2, 2) with a 32 by 32 hitbox.
                case EntityType.SPIKY_MASHER_LEFT_RIGHT:
                    {
                        pickupAble = false;
                        CollisionType = CollisionType.Impassable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = 0f;
                        maxVelocity.X = 120f;
                        maxVelocity.Y = 0f;
                        acceleration.Y = 0;
                        acceleration.X = Global.accelerationY * 3;
                        hitbox = new Rectangle(0, 0, 32, 32);
                        hitboxOffset = new Vector2(0, 0);

                        scale = new Vector2(2, 2);
                        break;
                    }
                // Vertical counterpart of the masher above: every horizontal value is 0, and it
                // uses the global vertical drag, cap and acceleration.
                case EntityType.SPIKY_MASHER_UP_DOWN:
                    {
                        pickupAble = false;
                        CollisionType = CollisionType.Impassable;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 32, 32);
                        hitboxOffset = new Vector2(0, 0);

                        scale = new Vector2(2, 2);
                        break;
                    }
                // Solid walker with a horizontal cap of 40 and UpdateVelocityRef (50, 0). It
                // starts with forceJump set and a 135 ms FORCED_JUMP_TIMER_NAME limit, and that
                // timer is reset. Origin (8, 16) is the bottom centre of its 16 by 16 box.
                // acceleration.X is not written here.
                case EntityType.CARFEE:
                    {
                        pickupAble = false;
                        CollisionType = CollisionType.Impassable;
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 40;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        this.UpdateVelocityRef = new Vector2(50, 0);
                        this.Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME].MaxMilliseconds = 135;
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                        forceJump = true;
                        origin = new Vector2(8, 16);
                        break;
                    }
                // SMOKE and GOD_PELLET share one setup: passable, layer 0, and turning by
                // RotateAmount 0.17 around the centre (8, 8). The only difference is the
                // DISAPPEAR_DELAY2 limit, chosen from the this.type field: 600 ms for GOD_PELLET
                // and 900 ms otherwise. Neither writes acceleration.
                case EntityType.SMOKE:
                case EntityType.GOD_PELLET:
                    {
                        pickupAble = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX;
                        maxVelocity.Y = Global.maxVelocityY;
                        layer = 0f;
                        CollisionType = CollisionType.Passable;
                        this.RotateAmount = 0.17f;
                        origin = new Vector2(8, 8);
                        if (this.type == EntityType.GOD_PELLET)
                            Timers[(int)TimerNameType.DISAPPEAR_DELAY2].MaxMilliseconds = 600;
                        else
                            Timers[(int)TimerNameType.DISAPPEAR_DELAY2].MaxMilliseconds = 900;

                        break;
                    }
                // Both speed caps are 0, so an explosion cannot move however its velocity is
                // driven.
                case EntityType.EXPLOSION:
                    {
                        pickupAble = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        layer = 0f;
                        CollisionType = CollisionType.Passable;
                        break;
                    }
                // Moves horizontally only, at half the global horizontal cap, with
                // UpdateVelocityRef (50, 0). On each call it plays the fireball sound three times
                // with 0.3 as the second argument; the second and third calls pass 1 and -1 as the
                // next argument. The echo sound is used when the level name counts as an echo
                // level.
                case EntityType.BOSS4_SHOT:
                    {
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = 0f;
                        maxVelocity.X = Global.maxVelocityX / 2;
                        maxVelocity.Y = 0f;
                        acceleration.Y = 0;
                        pickupAble = false;
                        this.UpdateVelocityRef = new Vector2(50, 0);
                        layer = 0f;

                        if (LevelTransitionManager.isEcho(Level.Name))
                        {
                            ScreenManager.audioManager.PlaySound("Fireball 1 echo", 0.3f);
                            ScreenManager.audioManager.PlaySound("Fireball 1 echo", 0.3f, 1, 0, false);
                            ScreenManager.audioManager.PlaySound("Fireball 1 echo", 0.3f, -1, 0, false);
                        }
                        else
                        {
                            ScreenManager.audioManager.PlaySound("Fireball 1", 0.3f);
                            ScreenManager.audioManager.PlaySound("Fireball 1", 0.3f, 1, 0, false);
                            ScreenManager.audioManager.PlaySound("Fireball 1", 0.3f, -1, 0, false);
                        }


                        break;
                    }
                // Same motion settings as BOSS4_SHOT, without the sounds. Neither kind writes
                // CollisionType.
                case EntityType.HORIZONTAL_FIRE:
                    {
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = 0f;
                        maxVelocity.X = Global.maxVelocityX / 2;
                        maxVelocity.Y = 0f;
                        acceleration.Y = 0;
                        pickupAble = false;
                        this.UpdateVelocityRef = new Vector2(50, 0);
                        layer = 0f;
                        break;
                    }
                // The four shooter kinds are fixed solid blocks: both speed caps are 0 and they
                // cannot be picked up. They appear in neither closing collision switch.
                case EntityType.SHOOTS_RIGHT:
                case EntityType.SHOOTS_LEFT:
                case EntityType.SHOOTS_RIGHT_BLUE:
                case EntityType.SHOOTS_LEFT_BLUE:
                    {
                        pickupAble = false;
                        CollisionType = CollisionType.Impassable;
                        maxVelocity.X = 0f;
                        maxVelocity.Y = 0f;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);

                        break;
                    }
                // Same as the shooters, and the only case that sets movable to false.
                case EntityType.DRILLABLE_ROCK:
                    {
                        pickupAble = false;
                        CollisionType = CollisionType.Impassable;
                        maxVelocity.X = 0f;
                        maxVelocity.Y = 0f;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        movable = false;

                        break;
                    }
                // Solid walker that stays out of pits (wontDropInPits true), with a horizontal cap
                // of 40, the global vertical drag, cap and acceleration, and UpdateVelocityRef
                // (40, 0). This matches the ICE_DUDE group further down exactly.
                case EntityType.GRAVITY_FLIPPER:
                    {
                        CollisionType = CollisionType.Impassable;
                        wontDropInPits = true;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 40;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        this.UpdateVelocityRef = new Vector2(40, 0);
                        break;
                    }
                // Same as the ICE_DUDE group, except that wontDropInPits keeps the baseline false
                // and SPIT_TIMER is given 3500 ms through updateTimer.
                case EntityType.SHELL_SPITTER:
                    {
                        CollisionType = CollisionType.Impassable;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 40;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        this.UpdateVelocityRef = new Vector2(40, 0);
                        updateTimer(TimerNameType.SPIT_TIMER, 3500);
                        break;
                    }
                // These six kinds get the same walker values as GRAVITY_FLIPPER, including
                // wontDropInPits true and UpdateVelocityRef (40, 0).
                case EntityType.ICE_DUDE:
                case EntityType.SHRINKER_GROWER:
                case EntityType.DRILL:
                case EntityType.MOBYM:
                case EntityType.HOURGLASS:
                case EntityType.WOOD_MOBYM:
                    {
                        CollisionType = CollisionType.Impassable;
                        wontDropInPits = true;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 40;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        this.UpdateVelocityRef = new Vector2(40, 0);
                        break;
                    }
                // Same values as the group above but without UpdateVelocityRef, so these kinds
                // keep whatever value that field already held.
                case EntityType.CHAKRAM:
                case EntityType.LOTUS:
                case EntityType.SHELL:
                case EntityType.MACE:
                    {
                        CollisionType = CollisionType.Impassable;
                        wontDropInPits = true;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 40;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        break;
                    }
                // Each broken rock draws from level.rand a horizontal cap between half and twice
                // Global.maxVelocityX, a forced-jump length, and a spawnVelocity. It spins by -0.1
                // around (6, 6) and is passable.
                case EntityType.BROKEN_ROCKS:
                    {
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = level.rand.Next(Global.maxVelocityX / 2, Global.maxVelocityX * 2);
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY;
                        CollisionType = CollisionType.Passable;
                        // The random value lies between 100 and 300, which fits in ushort (0 to
                        // 65535), so the cast keeps it unchanged.
                        this.Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME].MaxMilliseconds = (ushort)level.rand.Next(100, 300);
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                        forceJump = true;
                        origin = new Vector2(6, 6);
                        RotateAmount = -0.1f;
                        // The cast to sbyte allows -128 to 127. The drawn range of -100 to 100
                        // fits, but a wider range would wrap in C#'s default unchecked context;
                        // for example, 130 would become -126.
                        spawnVelocity = (sbyte)level.rand.Next(-100, 100);
                        break;
                    }
                // Accelerates at half the global vertical rate with no horizontal movement. It
                // keeps the baseline pickupAble of true.
                case EntityType.STALACTITE:
                    {
                        CollisionType = CollisionType.Impassable;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY / 2;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        break;
                    }
                // Moves vertically only, with half the vertical cap and a fifth of the vertical
                // acceleration. It has alpha 200 and layer 0.8, and starts with forceJump set on a
                // 1000 ms forced-jump timer. RIGHT_HAND and LEFT_HAND use the same motion and
                // timer values.
                case EntityType.VERTICAL_FIRE:
                    {
                        wontDropInPits = false;
                        drag.X = 0f;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0f;
                        maxVelocity.Y = Global.maxVelocityY/2;
                        acceleration.Y = Global.accelerationY/5;
                        color = new Color(255, 255, 255, 200); 
                        layer = 0.8f;
                        this.Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME].MaxMilliseconds = 1000;
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                        forceJump = true;
                        pickupAble = false;
                        break;
                    }

                // Both stalactite directions get a 100 ms forced jump, half the horizontal cap,
                // half the vertical acceleration and UpdateVelocityRef (50, 0). The plain
                // STALACTITE has a horizontal cap of 0.
                case EntityType.STALACTITE_RIGHT:
                case EntityType.STALACTITE_LEFT:
                    {
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX / 2;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY / 2;
                        CollisionType = CollisionType.Impassable;
                        this.Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME].MaxMilliseconds = 100;
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                        forceJump = true;

                        this.UpdateVelocityRef = new Vector2(50, 0);

                        break;
                    }

                // Coins only enlarge the hitbox to 32 by 32 and otherwise keep the whole baseline,
                // including pickupAble true.
                case EntityType.COIN:
                    {
                        hitbox = new Rectangle(0, 0, 32, 32);
                        break;
                    }

                // EARTH replaces this.position with a fixed point. With origin (16, 16) the target
                // is (160 - 16, 90 - 16 - 64) = (144, 10), which is stored in desiredPosition and
                // copied into position. It is drawn just above the player layer.
                case EntityType.EARTH:
                    {
                        origin = new Vector2(16, 16);
                        scale = new Vector2(1, 1);
                        layer = Global.playerLayer + 0.01f;

                        hitbox = new Rectangle(0, 0, 32, 32);

                        desiredPosition = new Vector2(160 - origin.X
                            , 90 - origin.Y - 64);

                        this.position = desiredPosition;
                        break;
                    }

                // Passable, non-pickable marker with no horizontal movement and acceleration.Y of
                // -60, the opposite sign from the falling kinds. DISAPPEAR_DELAY3 is raised to
                // 1800 ms, and DISAPPEAR_DELAY2 stays at 900.
                case EntityType.TIME_STOPPED_ANIMATION:
                    {
                        origin = new Vector2(8, 8);
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = -60;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);

                        scale = new Vector2(1, 1);

                        this.Timers[(int)TimerNameType.DISAPPEAR_DELAY2].MaxMilliseconds = 900;
                        this.Timers[(int)TimerNameType.DISAPPEAR_DELAY3].MaxMilliseconds = 1800;

                        break;
                    }

                // Placed the same way as EARTH but with x of -32, giving desiredPosition (-32, 10)
                // for origin (16, 16). Its layer and hitbox match EARTH, and it leaves scale
                // unwritten.
                case EntityType.MOON:
                    {
                        origin = new Vector2(16, 16);

                        desiredPosition = new Vector2(-32, 90 - origin.Y - 64);

                        this.position = desiredPosition;

                        layer = Global.playerLayer + 0.01f;

                        hitbox = new Rectangle(0, 0, 32, 32);
                        break;
                    }
                // Petals start with a zero scale and get 1000 ms on LEVEL1_TIMER_NAME instead of
                // the baseline 0. They are static, with all drag, caps and accelerations at 0, and
                // sit just above the tile layer.
                case EntityType.PINK_PETALS:
                case EntityType.TAN_PETALS:
                    {
                        scale = Vector2.Zero;
                        this.Timers[(int)TimerNameType.LEVEL1_TIMER_NAME].MaxMilliseconds = 1000;
                        layer = Global.tileLayer + 0.01f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = 0;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        break;
                    }

                // Static passable image centred on (16, 16). Its DISAPPEAR_DELAY2 of 2700 ms is
                // the longest disappear limit set in this method. Each call plays the coin pickup
                // sound, using the echo variant on echo levels.
                case EntityType.COIN_DISAPPEARING_IMAGE:
                    {
                        layer = 0.1f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = 0;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 32, 32);
                        hitboxOffset = new Vector2(0, 0);

                        Timers[(int)TimerNameType.DISAPPEAR_DELAY2].MaxMilliseconds = 2700;
                        origin = new Vector2(16, 16);

                        if(LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("CoinPickup 1 echo");
                        else
                            ScreenManager.audioManager.PlaySound("CoinPickup 1");
                        break;
                    }

                // Fixed solid pieces with a 16 by 30 hitbox and no motion. BOSS1_EYE gets both
                // collision flags at the end, while BOSS3_EYE is only in the enemy list.
                case EntityType.BOSS3_EYE:
                case EntityType.BOSS1_EYE:
                    {
                        pickupAble = false;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = 0;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        CollisionType = CollisionType.Impassable;
                        pickupAble = false;
                        hitbox = new Rectangle(0, 0, 16, 30);
                        break;
                    }
                // Solid 62 by 32 piece whose speed caps are 0 while it still receives the global
                // vertical acceleration.
                case EntityType.BOSS1_CHIN:
                    {
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        acceleration.Y = Global.accelerationY;
                        CollisionType = CollisionType.Impassable;
                        pickupAble = false;
                        hitbox = new Rectangle(0, 0, 62, 32);
                        break;
                    }
                // SwitchAnimation runs before the other settings, so this kind draws that
                // animation rather than the one the base activation left. The colour (255, 125,
                // 125) tints it. It is static and passable with a 16 by 16 box.
                case EntityType.GRAVITY_FLIPPER_IMAGE:
                    {
                        this.SwitchAnimation("645");

                        layer = 0.1f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = 0;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        color = new Color(255, 125, 125);

                        break;
                    }

                // Same static tinted setup as GRAVITY_FLIPPER_IMAGE, with a different animation
                // key.
                case EntityType.BOSS4_SHOT_IMAGE:
                    {
                        this.SwitchAnimation("2065");

                        layer = 0.1f;
                        pickupAble = false;
                        CollisionType = CollisionType.Passable;
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = 0;
                        maxVelocity.X = 0;
                        maxVelocity.Y = 0;
                        acceleration.Y = 0;
                        acceleration.X = 0;
                        hitbox = new Rectangle(0, 0, 16, 16);
                        hitboxOffset = new Vector2(0, 0);
                        color = new Color(255, 125, 125);

                        break;
                    }
                // The whole acceleration vector is replaced, so horizontal acceleration becomes 0
                // and vertical becomes half of Global.accelerationY. The shot uses the global
                // caps, UpdateVelocityRef (50, 0) and a 32 by 16 box.
                case EntityType.BOSS2_SHOT:
                    {
                        pickupAble = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX;
                        maxVelocity.Y = Global.maxVelocityY;
                        wontDropInPits = false;
                        acceleration = new Vector2(0, Global.accelerationY / 2);
                        UpdateVelocityRef = new Vector2(50, 0);
                        hitbox = new Rectangle(0, 0, 32, 16);
                        break;
                    }

                // All twelve numbered kinds change only the draw layer, to the passable-tile
                // layer. Everything else stays as the baseline and the base activation left it.
                case EntityType.VISHNU_KURMA_1:
                case EntityType.VISHNU_KURMA_2:
                case EntityType.VISHNU_KURMA_3:
                case EntityType.VISHNU_KURMA_4:
                case EntityType.VISHNU_KURMA_5:
                case EntityType.VISHNU_KURMA_6:
                case EntityType.VISHNU_KURMA_7:
                case EntityType.VISHNU_KURMA_8:
                case EntityType.VISHNU_KURMA_9:
                case EntityType.VISHNU_KURMA_10:
                case EntityType.VISHNU_KURMA_11:
                case EntityType.VISHNU_KURMA_12:
                    {
                        layer = Global.passableTileLayer;
                        break;
                    }
                // Moves only vertically, with twice the global vertical drag and acceleration and
                // a horizontal cap of 0.
                case EntityType.PEBBLE:
                    {
                        wontDropInPits = false;
                        drag.X = 0;
                        drag.Y = Global.dragY * 2;
                        maxVelocity.X = 0;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY * 2;
                        CollisionType = CollisionType.Passable;
                        break;
                    }

                // Has a 3 by 3 hitbox offset by (3, 2) and a horizontal cap of 1.5 times the
                // global one. It is the only case that writes velocity directly: velocity.Y of
                // -100 starts it moving toward smaller Y, while its vertical acceleration is half
                // the global value.
                case EntityType.SPIT_ROCK:
                    {
                        CollisionType = CollisionType.Impassable;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX * 1.5f;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = Global.accelerationY / 2;
                        hitbox = new Rectangle(0, 0, 3, 3);
                        hitboxOffset = new Vector2(3, 2);

                        velocity.Y = -100f;

                        this.UpdateVelocityRef = new Vector2(50, 0);

                        break;
                    }

                // The hitbox is sized to the current animation frame. It has half the horizontal
                // cap, no vertical acceleration, layer 0.8 and UpdateVelocityRef (5, 0).
                case EntityType.BOSS4_LEG:
                    {
                        wontDropInPits = false;
                        drag.X = Global.dragX;
                        drag.Y = Global.dragY;
                        maxVelocity.X = Global.maxVelocityX / 2;
                        maxVelocity.Y = Global.maxVelocityY;
                        acceleration.Y = 0;
                        color = Color.White;
                        layer = 0.8f;
                        hitbox = new Rectangle(0, 0, this.CurrentAnimation.SourceRectangle.Width, this.CurrentAnimation.SourceRectangle.Height);
                        UpdateVelocityRef = new Vector2(5, 0);
                        break;
                    }
                // Both hands copy VERTICAL_FIRE's motion and 1000 ms forced jump and size their
                // hitbox to the current frame. They also set DELAY_COIN_BOUNCE_TIMER's limit to
                // 1000 ms, after the baseline ForceComplete on that timer has already run.
                case EntityType.RIGHT_HAND:
                case EntityType.LEFT_HAND:
                    {
                        wontDropInPits = false;
                        drag.X = 0f;
                        drag.Y = Global.dragY;
                        maxVelocity.X = 0f;
                        maxVelocity.Y = Global.maxVelocityY / 2;
                        acceleration.Y = Global.accelerationY / 5;
                        color = Color.White;
                        layer = 0.8f;
                        this.Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME].MaxMilliseconds = 1000;
                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                        forceJump = true;
                        pickupAble = false;
                        hitbox = new Rectangle(0, 0, this.CurrentAnimation.SourceRectangle.Width, this.CurrentAnimation.SourceRectangle.Height);
                        Timers[(int)TimerNameType.DELAY_COIN_BOUNCE_TIMER].MaxMilliseconds = 1000;
                        break;
                    }
            }

            // Sets level collision for the listed kinds. This method only ever sets the flag to
            // true, so kinds not listed keep whatever value it already held. BOSS4 and
            // DROPPING_BLOCK have no case in the first switch and get only the baseline plus these
            // flags.
            switch (this.type)
            {
                case EntityType.BOSS4:
                case EntityType.ICE_DUDE:
                case EntityType.CARFEE:
                case EntityType.SHRINKER_GROWER:
                case EntityType.SPIKY_MASHER_UP_DOWN:
                case EntityType.SPIKY_MASHER_LEFT_RIGHT:
                case EntityType.MOBYM:
                case EntityType.HOURGLASS:
                case EntityType.SHELL_SPITTER:
                case EntityType.DROPPING_BLOCK:
                case EntityType.DRILLABLE_ROCK:
                case EntityType.CHAKRAM:
                case EntityType.LOTUS:
                case EntityType.SHELL:
                case EntityType.MACE:
                case EntityType.DRILL:
                case EntityType.GRAVITY_FLIPPER:
                case EntityType.STALACTITE:
                case EntityType.BROKEN_ROCKS:
                case EntityType.DYING_DOPPELGANGER:
                case EntityType.WOOD_MOBYM:
                case EntityType.BOSS4_SHOT:
                case EntityType.BOSS4_LEG:
                case EntityType.HORIZONTAL_FIRE:
                case EntityType.BOSS2_SHOT:
                case EntityType.STALACTITE_RIGHT:
                case EntityType.STALACTITE_LEFT:
                case EntityType.BOSS1_EYE:
                case EntityType.BOSS1_CHIN:
                case EntityType.SPIT_ROCK:
                    {
                        collidesWithLevel = true;
                        break;
                    }
            }

            // Sets enemy collision the same way, also only to true. The list differs from the
            // level one. BOSS4_SHOT, BOSS4_LEG and SPIT_ROCK collide with the level only.
            // FIRE_FLIPPER, LAST_STAGE_SPIKE, both hands, VERTICAL_FIRE, BOSS1, BOSS2, BOSS3 and
            // BOSS3_EYE collide with enemies only.
            switch (this.type)
            {
                case EntityType.BOSS4:
                case EntityType.ICE_DUDE:
                case EntityType.CARFEE:
                case EntityType.SHRINKER_GROWER:
                case EntityType.SPIKY_MASHER_UP_DOWN:
                case EntityType.SPIKY_MASHER_LEFT_RIGHT:
                case EntityType.FIRE_FLIPPER:
                case EntityType.MOBYM:
                case EntityType.HOURGLASS:
                case EntityType.SHELL_SPITTER:
                case EntityType.DROPPING_BLOCK:
                case EntityType.DRILLABLE_ROCK:
                case EntityType.CHAKRAM:
                case EntityType.LOTUS:
                case EntityType.SHELL:
                case EntityType.MACE:
                case EntityType.DRILL:
                case EntityType.GRAVITY_FLIPPER:
                case EntityType.LAST_STAGE_SPIKE:
                case EntityType.STALACTITE:
                case EntityType.BROKEN_ROCKS:
                case EntityType.DYING_DOPPELGANGER:
                case EntityType.WOOD_MOBYM:
                case EntityType.RIGHT_HAND:
                case EntityType.LEFT_HAND:
                case EntityType.VERTICAL_FIRE:
                case EntityType.HORIZONTAL_FIRE:
                case EntityType.BOSS2:
                case EntityType.BOSS3_EYE:
                case EntityType.BOSS3:
                case EntityType.BOSS2_SHOT:
                case EntityType.BOSS1:
                case EntityType.STALACTITE_RIGHT:
                case EntityType.STALACTITE_LEFT:
                case EntityType.BOSS1_EYE:
                case EntityType.BOSS1_CHIN:
                    {
                        collidesWithEnemies = true;
                        break;
                    }
            }
        }
    }
}

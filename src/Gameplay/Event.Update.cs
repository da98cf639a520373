/*
 * Advances one game object by one frame. It first decides whether the object counts as on screen,
 * then handles respawning at its home position. Next it applies effects driven by enemyState
 * (stun, freeze, gliding into a socket) and by pickupGrabState (held, thrown, returning), then
 * runs a large per-type behaviour switch, and last hands off to the PhysicsEntity base update.
 * Many branches only set velocity, acceleration or desiredPosition and count on base.Update
 * running at the end of the same call to act on them. Per-object state that lasts across frames
 * lives mostly in the Timers array indexed by TimerNameType; each timer is advanced by elapsed
 * milliseconds and reset when done.
 */
using System;
using System.Linq;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public partial class Event : PhysicsEntity, Resettable, IComparable
    {
        /// <summary>
        /// Runs the whole per-frame pipeline for this object. Branches that remove the object from
        /// Level, or that must not move it this frame, return early, so base.Update is skipped for
        /// them. Everything else falls through the state, grab and type switches in that order, so
        /// a later switch can overwrite spriteEffects, rotation or acceleration set by an earlier
        /// one. For example, the GRAVITY_FLIPPER case rebuilds spriteEffects after the Normal-state
        /// facing switch has set them.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A NullReferenceException thrown anywhere in this frame's update is caught at the
            // bottom and written to the console. That ends this object's update for the frame
            // wherever the exception happened. Exceptions of any other type are not caught here.
            try
            {
                // lastPosition is recorded before any early return, so even a BLANK object or one
                // that returns during respawn ends the frame with lastPosition equal to its
                // current position.
                lastPosition = position;
                // BLANK objects do nothing else: no visibility test, no respawn and no physics.
                if (type == EntityType.BLANK)
                {
                    return;
                }

                // The world hitbox is taken once, from the position at the start of the frame.
                // Later uses in this method, such as the BOSS4_SHOT afterimage spawn and the
                // surface-tile probe, see this snapshot even when an earlier branch has moved the
                // object this frame.
                Rectangle worldHitbox = HitboxWorld();

                // These types, and any object with forceUpdate set, are always treated as on
                // screen, so they keep running their behaviour when the camera is elsewhere.
                if (forceUpdate || type == EntityType.CARFEE || type == EntityType.HORIZONTAL_FIRE || type == EntityType.STALACTITE || type == EntityType.STALACTITE_LEFT || type == EntityType.STALACTITE_RIGHT || type == EntityType.VERTICAL_FIRE || type == EntityType.FIRE_FLIPPER || type == EntityType.BOSS1 || type == EntityType.BOSS1_CHIN || type == EntityType.BOSS1_EYE || type == EntityType.BOSS2 || type == EntityType.BOSS2_SHOT || type == EntityType.BOSS3 || type == EntityType.BOSS3_EYE || type == EntityType.BOSS4 || type == EntityType.BOSS4_LEG || type == EntityType.BOSS4_SHOT || type == EntityType.BOSS4_SHOT_IMAGE || type == EntityType.LAST_STAGE_SPIKE || type == EntityType.BIG_SHADOW)
                {
                    onScreen = true;
                }
                else if (pickupGrabState == PickupGrabState.Grabbed || pickupGrabState == PickupGrabState.PickedUp || pickupGrabState == PickupGrabState.Thrown)
                {
                    // An object that is being held or is in flight after a throw stays active even
                    // when it leaves the camera.
                    onScreen = true;
                }
                else
                {
                    // Spiky mashers count as on screen whenever they are within 256 units of the
                    // player vertically, whatever the horizontal distance. For example, a masher
                    // at Y 1000 with the player at Y 800 gives a difference of 200, so it stays
                    // active.
                    if ((type == EntityType.SPIKY_MASHER_LEFT_RIGHT || type == EntityType.SPIKY_MASHER_UP_DOWN) && (Math.Abs(position.Y - Level.Player.Position.Y) < 256))
                    {
                        onScreen = true;
                    }
                    else
                    {
                        // Anything above the top of the world (negative Y) counts as on screen.
                        // Otherwise the test is whether the hitbox overlaps the scaled camera
                        // viewport.
                        onScreen = (position.Y < 0 || Camera.scaledViewPort.Intersects(worldHitbox));
                    }
                }

                // A pending respawn is only attempted once the home spot is fully out of view
                // horizontally. For example, with home X 100 and hitbox width 16, a viewport whose
                // Left is 120 passes, because 120 > 116. While the home spot is still visible,
                // this block is skipped and the object carries on with the normal update below.
                if (readyForRespawn)
                {
                    if (Camera.scaledViewPort.Left > (this.homePosition.X + this.hitbox.Width) || Camera.scaledViewPort.Right < this.homePosition.X)
                    {
                        bool homeTileFree = true;
                        // The home spot is probed with a fixed 16x16 rectangle at the home
                        // position, whatever the object's own hitbox size.
                        Rectangle rect = new Rectangle((int)this.homePosition.X, (int)this.homePosition.Y, 16, 16);
                        // Every non-null event that collides with enemies and whose world hitbox
                        // overlaps the home probe blocks the respawn. One overlap is enough, and
                        // the scan does not stop early.
                        for (int i = 0; i < Level.Events.Count; i++)
                        {
                            if (Level.Events[i] != null && Level.Events[i].collidesWithEnemies)
                            {
                                Rectangle otherHitbox = Level.Events[i].HitboxWorld();
                                if (otherHitbox.Intersects(rect))
                                {
                                    homeTileFree = false;
                                }
                            }
                        }
                        if (homeTileFree)
                        {
                            this.readyForRespawn = false;
                            // Respawning reuses the stored home position, type and facing, and
                            // runs through the same Activate path as a fresh spawn.
                            this.Activate(this.homePosition, this.type, this.Level, this.facing);
                        }
                        // Once the home spot is off screen the frame ends here, whether the
                        // respawn happened or was blocked. A blocked object tries again on a later
                        // frame.
                        return;
                    }
                }
                // The behaviour below runs only when the object is on screen, or is not
                // impassable, or has a recorded thrower. An off-screen impassable object that
                // nobody threw skips everything, including base.Update, so it stays frozen in
                // place.
                if (onScreen || CollisionType != CollisionType.Impassable || lastPickupThrower != null)
                {
                    // In these four secret levels, the twelve VISHNU_KURMA types are forced to
                    // face left every frame, before the type switch further down runs.
                    if (Level.Name == LevelNameEnum.Level1TowerTopSecret || Level.Name == LevelNameEnum.Level1TowerTopSecret2 || Level.Name == LevelNameEnum.Level2Secret || Level.Name == LevelNameEnum.Level3Secret)
                    {
                        if (type == EntityType.VISHNU_KURMA_1 || type == EntityType.VISHNU_KURMA_2 || type == EntityType.VISHNU_KURMA_3 || type == EntityType.VISHNU_KURMA_4 || type == EntityType.VISHNU_KURMA_5 || type == EntityType.VISHNU_KURMA_6 || type == EntityType.VISHNU_KURMA_7 || type == EntityType.VISHNU_KURMA_8 || type == EntityType.VISHNU_KURMA_9 || type == EntityType.VISHNU_KURMA_10 || type == EntityType.VISHNU_KURMA_11 || type == EntityType.VISHNU_KURMA_12)
                        {
                            //the bosses usually go left
                            facing = Facing.left;
                        }
                    }
                    //kinda stupid and I'm not even sure how it can work since the player only draws above himself, not above the dialogue balloon
                    if (dialogue != null && !String.IsNullOrEmpty(dialogue))
                    {
                        // An object with dialogue is drawn 0.001 above the player's layer. This is
                        // recomputed every frame, so it follows changes to the player's layer.
                        layer = (Level.Player.Layer + .001f);
                    }
                    // enemyState effects run before the grab-state and type switches, so a stunned
                    // or frozen object still reaches its type case later in the frame.
                    switch (enemyState)
                    {
                        case EnemyState.Stunned:
                            // Stun clears acceleration, velocity and the velocity cap together, so
                            // the object cannot move at all while stunned. The vertical flip is
                            // OR-ed in so that a horizontal flip already set is kept.
                            acceleration = Vector2.Zero;
                            velocity = Vector2.Zero;
                            maxVelocity = Vector2.Zero;
                            spriteEffects |= SpriteEffects.FlipVertically;
                            // When the stun timer finishes, it is reset before ResetButKeepState
                            // runs. The state returns to Normal last, and the Normal case on the
                            // next frame rewrites spriteEffects from facing, which drops the stun
                            // flip.
                            updateTimer(TimerNameType.STUN_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            if (isTimerDone(TimerNameType.STUN_TIMER))
                            {
                                resetTimer(TimerNameType.STUN_TIMER);
                                ResetButKeepState();
                                enemyState = EnemyState.Normal;
                            }
                            break;
                        case EnemyState.Normal:
                            // The Normal case restarts the animation that Time_Stopped and Frozen
                            // stop. The facing switch below assigns spriteEffects outright, so it
                            // clears any vertical flip left over from a stun or pick-up. The two
                            // afterimage types are excluded because they keep the effects copied
                            // to them when they are spawned.
                            CurrentAnimation.Start();
                            //too lazy to give them separate positive and negative velocities for left and right
                            if (type != EntityType.GRAVITY_FLIPPER_IMAGE && type != EntityType.BOSS4_SHOT_IMAGE)
                            {
                                switch (facing)
                                {
                                    case Facing.right:
                                        spriteEffects = SpriteEffects.FlipHorizontally;
                                        break;
                                    case Facing.left:
                                        spriteEffects = SpriteEffects.None;
                                        break;
                                    case Facing.up:
                                        spriteEffects = SpriteEffects.None;
                                        break;
                                    case Facing.down:
                                        spriteEffects = SpriteEffects.FlipVertically;
                                        break;

                                }
                            }
                            break;
                        case EnemyState.Time_Stopped:
                            // Time-stop only halts the animation and restores the tint. Velocity
                            // is left alone in this case.
                            CurrentAnimation.Stop();
                            color = Color.White;
                            break;
                        case EnemyState.Frozen:
                            CurrentAnimation.Stop();
                            // BOSS4 keeps its velocity cap and stays movable while frozen, so it
                            // only loses its animation and takes the freeze tint. Every other type
                            // is pinned in place.
                            if (Type != EntityType.BOSS4)
                            {
                                maxVelocity = Vector2.Zero;
                                movable = false;
                            }
                            updateTimer(TimerNameType.FREEZE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                            // The freeze timer is read here. For the last 20% of the
                            // freeze the object flashes as a warning, and before that it is tinted
                            // light blue.
                            if (Timers[(int)TimerNameType.FREEZE_TIMER_NAME].PercentDone() > .8f)
                            {
                                // For example, a 5000 ms freeze flashes from 4000 ms on, and is
                                // tinted light blue before that.
                                Flash();
                            }
                            else
                            {
                                color = (Color.LightBlue);
                            }
                            if (isTimerDone(TimerNameType.FREEZE_TIMER_NAME))
                            {
                                resetTimer(TimerNameType.FREEZE_TIMER_NAME);
                                // When a frozen BOSS2_SHOT thaws, it either leaves two smoke puffs
                                // 16 units apart and is removed, or, if boss2 still lists it among
                                // its shots, has its freeze timer forced complete. Forcing the
                                // timer complete brings this same check back on the next frame, so
                                // the shot stays frozen until the boss drops it from the list.
                                if (type == EntityType.BOSS2_SHOT)
                                {
                                    //it disappears unless while frozen the boss shoots another one of these. And then its state gets reset, so it goes back into the boss's shots array.
                                    if (!Level.boss2.bossShotList.Contains(this))
                                    {
                                        Level.spawnEvent(position, EntityType.SMOKE);
                                        Level.spawnEvent(position + new Vector2(16, 0), EntityType.SMOKE);
                                        ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                                        Level.removeEvent(this);
                                    }
                                    else
                                    {
                                        Timers[(int)TimerNameType.FREEZE_TIMER_NAME].ForceComplete();
                                    }
                                }
                                else
                                {
                                    ResetButKeepState();
                                    enemyState = EnemyState.Normal;
                                }
                            }
                            break;
                        case EnemyState.Lerping:
                            // The item glides 1.5% of the remaining distance toward its target
                            // each frame. For example, from 100 units away it moves 1.5 units on
                            // the first frame. desiredPosition is kept equal to position so that
                            // base.Update does not pull the item back.
                            position = Vector2.Lerp(position, aimTarget.Position, .0150f);
                            desiredPosition = position;
                            // Rotation decays by 3% per frame, and arrival is decided by the
                            // rotation settling below 0.01 radians, not by distance. From 1 radian
                            // that takes about 151 frames, since 0.97 raised to the 151st power is
                            // about 0.01.
                            rotation = MathHelper.Lerp(rotation, 0, .03f);
                            if (Math.Abs(rotation) < .01f)
                            {
                                // Each of the four items matches only its own stone socket. On a
                                // match, the socket is reactivated as the SET_ variant of itself,
                                // this item is removed, and a landing sound plays, using the echo
                                // variant in levels that LevelTransitionManager marks as echoing.
                                if (Type == EntityType.CHAKRAM && aimTarget.Type == EntityType.STONE_CHAKRAM)
                                {
                                    aimTarget.Activate(aimTarget.Position, EntityType.SET_CHAKRAM, aimTarget.Level, aimTarget.Facing);
                                    Level.removeEvent(this);
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1 echo");
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1");
                                    }
                                }
                                else if (Type == EntityType.LOTUS && aimTarget.Type == EntityType.STONE_LOTUS)
                                {
                                    aimTarget.Activate(aimTarget.Position, EntityType.SET_LOTUS, aimTarget.Level, aimTarget.Facing);
                                    Level.removeEvent(this);
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1 echo");
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1");
                                    }
                                }
                                else if (Type == EntityType.SHELL && aimTarget.Type == EntityType.STONE_SHELL)
                                {
                                    aimTarget.Activate(aimTarget.Position, EntityType.SET_SHELL, aimTarget.Level, aimTarget.Facing);
                                    Level.removeEvent(this);
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1 echo");
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1");
                                    }
                                }
                                else if (Type == EntityType.MACE && aimTarget.Type == EntityType.STONE_MACE)
                                {
                                    aimTarget.Activate(aimTarget.Position, EntityType.SET_MACE, aimTarget.Level, aimTarget.Facing);
                                    Level.removeEvent(this);
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1 echo");
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("Landing 1");
                                    }
                                }
                                // The target is updated from here on every frame once the rotation
                                // has settled, whether or not a socket match happened.
                                aimTarget.Update(gameTime);
                            }
                            break;
                    }
                    // The grab-state handling runs after the enemyState switch, so it can override
                    // rotation and spriteEffects set there.
                    switch (pickupGrabState)
                    {
                        case PickupGrabState.NotGrabbedPickedUpThrownRebouding:
                            // In the idle grab state, rotation and pivot are cleared every frame.
                            // The exceptions are objects that are currently gliding into a socket
                            // and types that drive their own rotation or pivot, such as petals,
                            // RAIN, BOSS4 and DYING_DOPPELGANGER.
                            if (type != EntityType.TAN_PETALS && type != EntityType.PINK_PETALS && enemyState != EnemyState.Lerping && type != EntityType.RAIN && type != EntityType.CARFEE && type != EntityType.BOSS4 && type != EntityType.DYING_DOPPELGANGER)
                            {
                                RotateAmount = 0;
                                Origin = Vector2.Zero;
                                rotation = 0;
                            }
                            break;
                        case PickupGrabState.Grabbed:
                            // A grabbed object loses rotation, ripple and squish. Forcing the
                            // squish timer complete, rather than resetting it, makes a running
                            // squish end at once.
                            RotateAmount = 0;
                            Origin = Vector2.Zero;
                            rotation = 0;
                            rippling = false;
                            squishing = false;
                            // The squish timer is forced complete here, which cuts short any effect it
                            // was timing while the object is held.
                            Timers[(int)TimerNameType.SQUISH_TIMER].ForceComplete();
                            break;
                        case PickupGrabState.PickedUp:
                            // A picked-up object is drawn flipped vertically, OR-ed onto its
                            // current effects. The Normal case of the enemyState switch runs
                            // before this and resets the effects each frame, so the flip is
                            // re-added every frame.
                            spriteEffects |= SpriteEffects.FlipVertically;
                            RotateAmount = 0;
                            Origin = Vector2.Zero;
                            rotation = 0;
                            rippling = false;
                            squishing = false;
                            Timers[(int)TimerNameType.SQUISH_TIMER].ForceComplete();
                            break;
                        case PickupGrabState.Thrown:
                            if (facing == Facing.right)
                            {
                                // While thrown, the object gains 500 units of horizontal velocity
                                // every frame in the direction it faces.
                                velocity.X += 500;
                            }
                            else
                            {
                                velocity.X -= 500;
                            }
                            origin = scale == Vector2.One ? new Vector2(8, 8) : new Vector2(8, 8); //this caused snakey bug I think
                            
                            // A thrown object that is still passable becomes impassable only once
                            // its hitbox no longer overlaps the player's. This way it does not
                            // collide with the player at the moment of release.
                            if(CollisionType == CollisionType.Passable && !worldHitbox.Intersects(Level.Player.HitboxWorld()))
                            {
                                CollisionType = CollisionType.Impassable;
                            }
                            rippling = false;
                            squishing = false;
                            // The squish timer is reset here rather than forced complete, and
                            // isOnSomething is cleared so that the flight starts airborne.
                            resetTimer(TimerNameType.SQUISH_TIMER);
                            isOnSomething = false;
                            break;
                        case PickupGrabState.Rebounding:
                            if (facing == Facing.right)
                            {
                                // While rebounding, the object drifts 40 units per frame in the
                                // direction it faces, a much smaller push than the 500 given while
                                // thrown.
                                velocity.X += 40;
                            }
                            else
                            {
                                velocity.X -= 40;
                            }
                            RotateAmount = 0;
                            Origin = Vector2.Zero;
                            rotation = 0;
                            rippling = false;
                            squishing = false;
                            resetTimer(TimerNameType.SQUISH_TIMER);
                            isOnSomething = false;
                            break;
                        case PickupGrabState.ReturningToPlayer:
                            if (lastPickupThrower != null)
                            {
                                // If the thrower is busy (picking something up, carrying, grabbing
                                // or climbing), the object is released with notifyNotGrabbed. It
                                // then returns, so base.Update is skipped for this frame.
                                if (lastPickupThrower.pickingUp() || lastPickupThrower.carryingEnemy != null || lastPickupThrower.grabbingEnemy != null || lastPickupThrower.Climbing)
                                {
                                    notifyNotGrabbed(lastPickupThrower);
                                    return;
                                }
                                else
                                {
                                    Rectangle playerhb = lastPickupThrower.HitboxWorld();
                                    // The return target depends on how the object was last held.
                                    // An object that was grabbed goes to the bottom-left of the
                                    // thrower's hitbox; any other goes to just above the thrower's
                                    // head, at the hitbox top minus the object's own height.
                                    if (seriouslyLastPickupGrabState == PickupGrabState.Grabbed)
                                    {
                                        // The glide factor is 0.02 plus upLerp, and upLerp grows
                                        // by 0.003 every frame, so the return speeds up. It closes
                                        // 2% of the gap on the first frame and 32% after 100
                                        // frames, and the factor passes 1 after about 327 frames.
                                        position = Vector2.Lerp(position, new Vector2(playerhb.X, playerhb.Bottom), .02f + upLerp);
                                        desiredPosition = position;
                                        // The catch distance is 24 times the integer part of
                                        // scale.X. For example, a scale of 1.5 gives 24 and a
                                        // scale of 2 gives 48, while a scale below 1 truncates to
                                        // 0.
                                        if (isTotesCloserThan(lastPickupThrower, 24 * (int)scale.X))
                                        {
                                            CollisionType = (CollisionType.Impassable);
                                            // On arrival the object becomes impassable again, is
                                            // handed back to the thrower's grab-underneath
                                            // handling, and the glide speed-up is cleared for the
                                            // next return.
                                            lastPickupThrower.grabEnemyUnderneath(this);
                                            upLerp = 0;
                                        }
                                    }
                                    else
                                    {
                                        position = Vector2.Lerp(position, new Vector2(playerhb.X, playerhb.Top - hitbox.Height), .02f + upLerp);
                                        desiredPosition = position;
                                        // Above the head the catch distance is 20 times the
                                        // integer part of scale.X, a little tighter than the 24
                                        // used below the thrower.
                                        if (isTotesCloserThan(lastPickupThrower, 20 * (int)scale.X))
                                        {
                                            CollisionType = (CollisionType.Impassable);
                                            lastPickupThrower.catchEnemy(this);
                                            upLerp = 0;
                                        }
                                    }
                                    upLerp += .003f;
                                    rippling = false;
                                    squishing = false;
                                    Timers[(int)TimerNameType.SQUISH_TIMER].ForceComplete();
                                }
                            }
                            else
                            {
                                // With no thrower to return to, the object is reactivated in place
                                // with its current type and facing.
                                Activate(position, type, Level, facing);
                            }
                            break;
                    }
                    // The per-type behaviour mostly adds to velocity or sets desiredPosition.
                    // Cases that remove the object return at once so that base.Update does not run
                    // on it.
                    switch (type)
                    {
                        case EntityType.REDGIRL:
                        case EntityType.PARISH:
                        case EntityType.ADAM:
                        case EntityType.MATCHSTICK:
                        case EntityType.MYSTIC:
                        case EntityType.GREENGIRL:
                        case EntityType.STEPH:
                        case EntityType.BANJOMIKE:
                        case EntityType.CYAN_LADY:
                        case EntityType.VISHNU_VARAHA:
                        case EntityType.RED_ATTENDANT:
                        case EntityType.GREEN_GUY:
                        case EntityType.DUDE_ATTENDANT:
                        case EntityType.WARLOCK:
                        case EntityType.VISHNU_NARASIMHA_4:
                        case EntityType.KONRAD:
                        case EntityType.LINCOLN:
                        case EntityType.BUFFALO_DEMON:
                            // These characters turn to face the player by comparing hitbox
                            // centres. When the two centres are equal, the character faces right.
                            Rectangle playerhitbox = Level.Player.HitboxWorld();
                            if (playerhitbox.Center.X < worldHitbox.Center.X)
                            {
                                facing = Facing.left;
                            }
                            else
                            {
                                facing = Facing.right;
                            }
                            break;
                        case EntityType.MOON:
                            // The moon pivots on its 16,16 centre and moves only when CIRCLE_TIMER
                            // completes, so its speed is set by the timer length as well as by the
                            // step size below.
                            origin = new Vector2(16, 16);
                            updateTimer(TimerNameType.CIRCLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            if (isTimerDone(TimerNameType.CIRCLE_TIMER))
                            {
                                resetTimer(TimerNameType.CIRCLE_TIMER);
                                int faster = 0;
                                int slow = 2;
                                int slower = 6;
                                //I probably could've done this better if I had used a quadratic function but whatever, this is add simple mafs.
                                if (movingRight)
                                {
                                    if (position.X < 160)//20 tiles, 320 screen/2
                                    {
                                        // The step size is eased between 2 and 6 with
                                        // MathHelper.SmoothStep, which clamps its amount to 0..1.
                                        // For example, moving right at X 80 gives SmoothStep(2, 6,
                                        // 0.5) = 4, and at X 240 gives SmoothStep(6, 2, 0.75),
                                        // which is about 2.6 and truncates to 2. The same sizes
                                        // are negated when moving left.
                                        faster = (int)MathHelper.SmoothStep(slow, slower, (position.X) / 160);
                                    }
                                    else
                                    {
                                        faster = (int)MathHelper.SmoothStep(slower, slow, (position.X) / 320);
                                    }
                                }
                                else
                                {
                                    if (position.X < 160)//20 tiles, 320 screen/2
                                    {
                                        faster = (int)-MathHelper.SmoothStep(slow, slower, (position.X) / 160);
                                    }
                                    else
                                    {
                                        faster = (int)-MathHelper.SmoothStep(slower, slow, (position.X) / 320);
                                    }
                                }
                                position = new Vector2(position.X + faster, position.Y);
                                desiredPosition = position;
                                // The moon turns back once it reaches 20 tiles, resetting its
                                // scale to 1, and turns right again once it passes 2 tiles left of
                                // the origin.
                                if (position.X >= 20 * Global.TileSizeX)
                                {
                                    movingRight = false;
                                    scale = Vector2.One;
                                }
                                else if (position.X <= -1 * (2 * Global.TileSizeX))
                                {
                                    movingRight = true;
                                }
                                // Scale is tied to the step size. Moving right it is faster / 9 *
                                // 2, so a step of 4 gives about 0.89. Moving left it is (9 -
                                // |step|) scaled by ONE_PIXEL_SCALED / 2, so a slower step gives a
                                // larger moon.
                                float newScaleFactor = scale.X;
                                if (movingRight)
                                {
                                    newScaleFactor = (float)faster / 9 * 2;
                                }
                                else
                                {
                                    float slowness = 9 - Math.Abs(faster);
                                    newScaleFactor = slowness * ONE_PIXEL_SCALED / 2;
                                }
                                scale = new Vector2(newScaleFactor, newScaleFactor);
                                // The hitbox is rebuilt from a 32x32 base at the new scale and
                                // truncated to whole units.
                                hitbox = new Rectangle(0, 0, (int)(32 * Scale.X), (int)(32 * Scale.Y));
                                if (movingRight)
                                {
                                    // The moon takes a different draw layer for each direction of
                                    // travel.
                                    layer = .200005f;
                                }
                                else
                                {
                                    layer = .22f;
                                }
                            }
                            break;
                        case EntityType.TAN_PETALS:
                        case EntityType.PINK_PETALS:
                            // Petals spin around the centre of their source rectangle, which is
                            // why the idle grab state does not clear their pivot.
                            origin = new Vector2(SourceRectangle.Width / 2, SourceRectangle.Height / 2);
                            break;
                        case EntityType.TIME_STOPPED_ANIMATION:
                            // This effect sets its target scale to 3 and fades all four colour
                            // channels, alpha included, by 3 per frame. From 255, each channel
                            // reaches 0 after 85 frames.
                            targetScale = new Vector2(3.0f, 3.0f);
                            updateTimer(TimerNameType.LIFE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            color = new Color(color.R - 3, color.G - 3, color.B - 3, color.A - 3);

                            if (isTimerDone(TimerNameType.LIFE_TIMER))
                            {
                                resetTimer(TimerNameType.LIFE_TIMER);
                                // Once its life timer ends, the effect is removed and the method
                                // returns, so nothing else touches the removed object this frame.
                                Level.removeEvent(this);
                                return;
                            }
                            else
                            {
                                Position = DesiredPosition;
                            }
                            break;
                        case EntityType.BOSS2_SHOT:
                            if (facing == Facing.left)
                            {
                                // The shot is pushed by UpdateVelocityRef.X in the direction it
                                // faces. A shot facing up or down gets no horizontal push.
                                velocity.X -= UpdateVelocityRef.X;
                            }
                            else if (facing == Facing.right)
                            {
                                velocity.X += UpdateVelocityRef.X;
                            }
                            break;
                        case EntityType.EXPLOSION:
                            // The explosion lives only as long as its life timer and is then
                            // removed. Until then, its pending desiredPosition is committed to
                            // Position here each frame.
                            updateTimer(TimerNameType.LIFE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            if (isTimerDone(TimerNameType.LIFE_TIMER))
                            {
                                resetTimer(TimerNameType.LIFE_TIMER);
                                Level.removeEvent(this);
                                return;
                            }
                            else
                            {
                                Position = DesiredPosition;
                            }
                            break;
                        case EntityType.COIN_DISAPPEARING_IMAGE:
                            origin = new Vector2(16, 16);
                            // The animation frame is chosen from the life timer's percent done as
                            // a whole number from 0 to 100. It is read before the timer is
                            // advanced, so it trails the timer by one frame.
                            CurrentAnimation.Update((int)(Timers[(int)TimerNameType.LIFE_TIMER].PercentDone() * 100), this);
                            updateTimer(TimerNameType.LIFE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            color = new Color(color.R - 2, color.G - 2, color.B - 2, color.A - 2);
                            if (isTimerDone(TimerNameType.LIFE_TIMER))
                            {
                                resetTimer(TimerNameType.LIFE_TIMER);
                                Level.removeEvent(this);
                                return;
                            }
                            else
                            {
                                // The coin shrinks in ten steps. The percent done is cut to a
                                // tenth, for example 35% gives 3, and the scale becomes 1 minus
                                // that many ONE_PIXEL_SCALED units. The draw layer also drops by
                                // 0.001 every frame.
                                int division = (int)(Timers[(int)TimerNameType.LIFE_TIMER].PercentDone() * 100 / 10);
                                float sized = division * ONE_PIXEL_SCALED;
                                scale = new Vector2(1 - sized, 1 - sized);
                                layer -= .001f;
                            }
                            break;
                        case EntityType.GRAVITY_FLIPPER_IMAGE:
                        case EntityType.BOSS4_SHOT_IMAGE:
                            // These afterimages fade by 3 per channel per frame and are removed
                            // when their life timer ends.
                            updateTimer(TimerNameType.LIFE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            color = new Color(color.R - 3, color.G - 3, color.B - 3, color.A - 3);
                            if (isTimerDone(TimerNameType.LIFE_TIMER))
                            {
                                resetTimer(TimerNameType.LIFE_TIMER);
                                Level.removeEvent(this);
                                return;
                            }
                            else
                            {
                                // The afterimage's layer rises from the player's layer by the
                                // fraction of its life used, so it draws higher as it ages.
                                layer = (Timers[(int)TimerNameType.LIFE_TIMER].PercentDone() + Global.playerLayer);
                            }
                            break;
                        case EntityType.BIG_SHADOW:
                            // The shadow is pushed by UpdateVelocityRef.X each frame and wraps to
                            // the level's right edge once it is a full sprite width past the left
                            // edge.
                            velocity.X += UpdateVelocityRef.X;
                            if (position.X < -SourceRectangle.Width)
                            {
                                //GOTTA REPEAT THIS IN CASE WHEN THE POSITION GOES NEGATIVE, it might be beyond -SourceRectangle.Width by then, this fixes it
                                position.X = Level.Width * Global.TileSizeX;
                                desiredPosition = position;
                            }
                            // position is taken from desiredPosition here, so a wrap sets both
                            // values and a normal frame commits the pending move.
                            position = desiredPosition;
                            break;
                        case EntityType.BOSS4_LEG:
                            if (enemyState == EnemyState.Dying)
                            {
                                // While dying, the leg flashes until its death timer ends. It then
                                // bursts into four smoke puffs sized to its sprite and is removed.
                                updateTimer(TimerNameType.DEATH_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                                if (isTimerDone(TimerNameType.DEATH_TIMER_NAME))
                                {
                                    spawnSmoke(position, new Rectangle(0, 0, SourceRectangle.Width, SourceRectangle.Height), 4, -50, 50, -100, 100);
                                    Level.removeEvent(this);
                                    return;
                                }
                                else
                                {
                                    SolidFlash();
                                }
                            }
                            else
                            {
                                if (acceleration.Y < 0)
                                {
                                    // The leg rises with negative vertical acceleration and is
                                    // capped at 66 times TileSizeX. On reaching the cap it stops
                                    // moving vertically and its wait timer is reset.
                                    if (position.Y < 66 * Global.TileSizeX) //66ish became the code
                                    {
                                        position.Y = 66 * Global.TileSizeX;
                                        desiredPosition = position;
                                        resetTimer(TimerNameType.WAIT_TIMER_NAME);
                                        acceleration.Y = 0;
                                        velocity.Y = 0;
                                    }
                                }
                                else if (Timers[(int)TimerNameType.WAIT_TIMER_NAME].CurrentMilliseconds > 0)
                                {
                                    velocity.X = 0;
                                    updateTimer(TimerNameType.WAIT_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                                    if (isTimerDone(TimerNameType.WAIT_TIMER_NAME))
                                    {
                                        acceleration.Y = Global.accelerationY;
                                    }
                                }
                                else if (isCloserThan(Level.Player, 8))
                                {
                                    updateTimer(TimerNameType.WAIT_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                                }
                                else if (Level.Player.Position.X > position.X)
                                {
                                    velocity.X += UpdateVelocityRef.X;
                                }
                                else
                                {
                                    velocity.X -= UpdateVelocityRef.X;
                                }
                                Position = desiredPosition;
                            }
                            break;
                        case EntityType.VERTICAL_FIRE:
                            if (forceJump)
                            {
                                // A forced jump advances its timer by a fixed 16 ms per frame, not
                                // by elapsed time, so its length is counted in frames. Each frame
                                // of the jump subtracts 20 from vertical velocity.
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= 20;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            Position = DesiredPosition;
                            // The fire sprite is upright while rising and flipped while falling.
                            if (velocity.Y < 0)
                            {
                                spriteEffects = SpriteEffects.None;
                            }
                            else
                            {
                                spriteEffects = SpriteEffects.FlipVertically;
                            }
                            break;
                        case EntityType.STALACTITE_LEFT:
                            // The stalactite drifts horizontally and can take a forced jump of
                            // Global.jumpSpeed per frame. Its pending move is committed here only
                            // while it is passable.
                            velocity.X -= UpdateVelocityRef.X;
                            facing = Facing.left;
                            if (forceJump)
                            {
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= Global.jumpSpeed;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            if (CollisionType == CollisionType.Passable)
                            {
                                Position = DesiredPosition;
                            }
                            break;
                        case EntityType.STALACTITE_RIGHT:
                            // This mirrors STALACTITE_LEFT with the horizontal push reversed.
                            velocity.X += UpdateVelocityRef.X;
                            facing = Facing.left;
                            if (forceJump)
                            {
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= Global.jumpSpeed;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            if (CollisionType == CollisionType.Passable)
                            {
                                Position = DesiredPosition;
                            }
                            break;
                        case EntityType.SPIT_ROCK:
                            if (facing == Facing.right)
                            {
                                // The spit rock keeps accelerating in the facing direction it was
                                // given by the spitter that spawned it.
                                velocity.X += UpdateVelocityRef.X;
                            }
                            else
                            {
                                velocity.X -= UpdateVelocityRef.X;
                            }
                            break;
                        case EntityType.PEBBLE:
                            // A pebble simply commits its pending desiredPosition each frame.
                            Position = DesiredPosition;
                            break;
                        case EntityType.SPIKY_MASHER_LEFT_RIGHT:
                            // okayToShake is raised only when the masher's horizontal acceleration
                            // is about to change sign and the masher is inside the camera view.
                            // For example, with OriginalAcceleration.X of 1, an acceleration.X of
                            // -300 and the player under normal gravity, -300 is not equal to 300,
                            // so the masher shakes and is then set to 300.
                            if (((Level.Player.Acceleration.Y >= 0 && acceleration.X != Math.Abs(acceleration.X) * OriginalAcceleration.X) || (Level.Player.Acceleration.Y <= 0 && acceleration.X != Math.Abs(acceleration.X) * -1 * OriginalAcceleration.X)) && Camera.scaledViewPort.Intersects(this.HitboxWorld()))
                            {
                                okayToShake = true;
                            }
                            // The masher's horizontal direction follows the player's gravity. It
                            // uses the sign of OriginalAcceleration.X while the player's vertical
                            // acceleration is zero or positive, and the opposite sign when it is
                            // negative.
                            if (Level.Player.Acceleration.Y >= 0)
                            {
                                acceleration.X = Math.Abs(acceleration.X) * OriginalAcceleration.X;
                            }
                            else
                            {
                                acceleration.X = Math.Abs(acceleration.X) * -1 * OriginalAcceleration.X;
                            }
                            break;
                        case EntityType.SPIKY_MASHER_UP_DOWN:
                            // The vertical masher applies the same shake test and
                            // gravity-following rule to its vertical acceleration.
                            if (((Level.Player.Acceleration.Y >= 0 && acceleration.Y != Math.Abs(acceleration.Y) * OriginalAcceleration.Y) || (Level.Player.Acceleration.Y <= 0 && acceleration.Y != Math.Abs(acceleration.Y) * -1 * OriginalAcceleration.Y)) && Camera.scaledViewPort.Intersects(this.HitboxWorld()))
                            {
                                okayToShake = true;
                            }
                            if (Level.Player.Acceleration.Y >= 0)
                            {
                                acceleration.Y = Math.Abs(acceleration.Y) * OriginalAcceleration.Y;
                            }
                            else
                            {
                                acceleration.Y = Math.Abs(acceleration.Y) * -1 * OriginalAcceleration.Y;
                            }
                            // The vertical masher is drawn flipped while it is accelerating
                            // downward.
                            spriteEffects = acceleration.Y > 0 ? SpriteEffects.FlipVertically : SpriteEffects.None;
                            break;
                        case EntityType.CARFEE:
                            // CARFEE acts only within 200 units of the player. Beyond that it
                            // returns at once and skips base.Update, so it hangs in place until
                            // the player comes near.
                            if (isCloserThan(Level.Player, 200))
                            {
                                // CARFEE re-aims at the player only while standing on something,
                                // so a jump keeps the direction it had at take-off.
                                if (isOnSomething)
                                {
                                    if (Level.Player.Position.X < position.X)
                                    {
                                        facing = Facing.left;
                                    }
                                    else
                                    {
                                        facing = Facing.right;
                                    }
                                }
                                if (facing == Facing.left)
                                {
                                    velocity.X -= UpdateVelocityRef.X;
                                }
                                else
                                {
                                    velocity.X += UpdateVelocityRef.X;
                                }
                                if (forceJump)
                                {
                                    updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                    isOnSomething = false;
                                    // The forced jump here subtracts 280 from vertical velocity
                                    // per 16 ms step.
                                    velocity.Y -= 280;
                                    if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                    {
                                        resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                        forceJump = false;
                                    }
                                }
                                //I bet there's a better way to calculate or set this
                                if (scale.X + scale.Y <= 2)
                                {
                                    if (scale.X > 1)
                                    {
                                        scale.X -= .07f;
                                    }
                                    if (scale.Y < 1)
                                    {
                                        scale.Y += .03f;
                                    }
                                }
                                else
                                {
                                    if (scale.X > 2)
                                    {
                                        scale.X -= .07f;
                                    }
                                    if (scale.Y < 2)
                                    {
                                        scale.Y += .03f;
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }
                            break;
                        case EntityType.SMOKE:
                        case EntityType.GOD_PELLET:
                            // Smoke and god pellets fade by 3 per channel per frame and are
                            // removed when their life timer ends. Until then, their pending move
                            // is committed each frame.
                            updateTimer(TimerNameType.LIFE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            color = new Color(color.R - 3, color.G - 3, color.B - 3, color.A - 3);
                            if (isTimerDone(TimerNameType.LIFE_TIMER))
                            {
                                resetTimer(TimerNameType.LIFE_TIMER);
                                Level.removeEvent(this);
                                return;
                            }
                            else
                            {
                                Position = DesiredPosition;
                            }
                            break;
                        case EntityType.RAIN:
                            // Rain that falls below the last row wraps back to Y 1. Rain that
                            // leaves the level sideways gets a random X from 3 tiles in up to, but
                            // not including, 2 tiles short of the right edge.
                            if (position.Y > (Level.Height - 1) * Global.TileSizeX)
                            {
                                position.Y = 1;
                                desiredPosition = position;
                            }
                            else if (position.X < 0 || position.X > Level.Width * Global.TileSizeX)
                            {
                                position.X = Level.rand.Next(3 * Global.TileSizeX, (Level.Width - 2) * Global.TileSizeX);
                                desiredPosition = position;
                            }
                            position = desiredPosition;
                            updateTimer(TimerNameType.RAIN_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                            // Each time RAIN_TIMER completes, the rain alternates between upright
                            // and slanted. With lastDirectionIsRight set, the cycle runs +45
                            // degrees with acceleration -300, then upright with 0, then -45
                            // degrees with +300, then upright again.
                            if (isTimerDone(TimerNameType.RAIN_TIMER))
                            {
                                resetTimer(TimerNameType.RAIN_TIMER);
                                if (rotation == 0)
                                {
                                    if (lastDirectionIsRight)
                                    {
                                        rotation = MathHelper.ToRadians(45);
                                        acceleration.X = -300;
                                        lastDirectionIsRight = false;
                                    }
                                    else
                                    {
                                        rotation = MathHelper.ToRadians(-45);
                                        acceleration.X = 300;
                                        lastDirectionIsRight = true;
                                    }
                                }
                                else
                                {
                                    rotation = 0;
                                    acceleration.X = 0;
                                }
                            }
                            break;
                        case EntityType.GHOST_MAN:
                        case EntityType.GHOST_WOMAN:
                            int xamount = 0;
                            // Ghosts sway sideways by cos(Y / 5) * 3, truncated to a whole number
                            // from -3 to 3, and rise 1 unit per frame. They fade by 2 per channel
                            // per frame.
                            xamount = (int)(Math.Cos(position.Y / 5.0) * 3.0);
                            position = new Vector2(position.X + xamount, position.Y - 1);
                            // A ghost is removed once it is more than a screen height above the
                            // player.
                            if ((position.Y < Level.Player.Position.Y - Global.ScreenHeight))
                            {
                                Level.removeEvent(this);
                            }
                            desiredPosition = position;
                            color = new Color(color.R - 2, color.G - 2, color.B - 2, color.A - 2);
                            break;
                        case EntityType.CLOUD:
                            // When the level has any RAIN, clouds take 1.5 times the first rain's
                            // horizontal acceleration as both acceleration and velocity, are
                            // doubled in size and given a translucent tint. For example, rain at
                            // -300 moves clouds at -450. Without rain, clouds drift with
                            // UpdateVelocityRef.X.
                            Event blowDirection = Level.getFirstInstanceOf(EntityType.RAIN);
                            if (blowDirection != null)
                            {
                                acceleration.X = blowDirection.Acceleration.X * 1.5f;
                                velocity.X = acceleration.X;
                                scale = new Vector2(2, 2);
                                color = new Color(100, 150, 200, 50);
                            }
                            else
                            {
                                velocity.X += UpdateVelocityRef.X;
                            }
                            if (position.X < -SourceRectangle.Width)
                            {
                                //GOTTA REPEAT THIS IN CASE WHEN THE POSITION GOES NEGATIVE, it might be beyond -SourceRectangle.Width by then, this fixes it
                                position.X = Level.Width * Global.TileSizeX;
                                desiredPosition = position;
                            }
                            else if (position.Y < 0)
                            {
                                // A cloud above the top of the level wraps to the last row.
                                position.Y = (Level.Height - 1) * Global.TileSizeY;
                                desiredPosition = position;
                            }
                            position = desiredPosition;
                            if (Level.Name == LevelNameEnum.Level1TowerTop)
                            {
                                // On Level1TowerTop, clouds are hidden while their X lies between
                                // 3 and 15 tiles and shown everywhere else.
                                if (position.X >= 3 * Global.TileSizeX && position.X <= 15 * Global.TileSizeX)
                                {
                                    Visible = false;
                                }
                                else
                                {
                                    Visible = true;
                                }
                            }
                            break;
                        case EntityType.HORIZONTAL_FIRE:
                        case EntityType.BOSS4_SHOT:
                            // Horizontal fire and BOSS4 shots are pushed by UpdateVelocityRef.X in
                            // the direction they face. A shot facing up or down gets no horizontal
                            // push.
                            if (facing == Facing.left)
                            {
                                velocity.X -= UpdateVelocityRef.X;
                            }
                            else if (facing == Facing.right)
                            {
                                velocity.X += UpdateVelocityRef.X;
                            }
                            if (type == EntityType.BOSS4_SHOT)
                            {
                                updateTimer(TimerNameType.BOSS4_SHOT_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                                // Each time BOSS4_SHOT_TIMER completes, the shot leaves an
                                // afterimage at its hitbox's top-left that copies its current
                                // sprite effects.
                                if (isTimerDone(TimerNameType.BOSS4_SHOT_TIMER))
                                {
                                    Event shotImage = Level.spawnEvent(new Vector2(worldHitbox.X, worldHitbox.Y), EntityType.BOSS4_SHOT_IMAGE);
                                    shotImage.SpriteEffectsRef = SpriteEffectsRef;
                                    resetTimer(TimerNameType.BOSS4_SHOT_TIMER);
                                }
                                // A frozen BOSS4 shot below 77 tiles minus 43 units climbs 1 unit
                                // per frame until it is above that line.
                                if (enemyState == EnemyState.Frozen && position.Y > Global.TileSizeY * 77 - 43)
                                {
                                    position = new Vector2(position.X, position.Y - 1);
                                    desiredPosition = position;
                                }
                            }
                            break;
                        case EntityType.SHOOTS_LEFT:
                        case EntityType.SHOOTS_LEFT_BLUE:
                            updateTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                            // The shooter fires only when its timer is done and its previous
                            // fireball is gone or inactive. The timer is not reset until it fires,
                            // so a blocked shot goes off on the first frame the old fireball is
                            // inactive.
                            if (isTimerDone(TimerNameType.SHOOT_FIRE_TIMER_NAME) && (shotEnemy == null || !shotEnemy.active))
                            {
                                resetTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME);
                                shotEnemy = Level.spawnEvent(position, EntityType.HORIZONTAL_FIRE);
                                shotEnemy.facing = Facing.left;
                                // The fire sound plays at half volume, and only within 320 units
                                // of the player.
                                if (isCloserThan(Level.Player, 320))
                                {
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("Fireball 1 echo", 0.5f);
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("Fireball 1", 0.5f);
                                    }
                                }
                            }
                            break;
                        case EntityType.SHOOTS_RIGHT:
                        case EntityType.SHOOTS_RIGHT_BLUE:
                            updateTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                            // This mirrors SHOOTS_LEFT with the fireball facing right.
                            if (isTimerDone(TimerNameType.SHOOT_FIRE_TIMER_NAME) && (shotEnemy == null || !shotEnemy.active))
                            {
                                resetTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME);
                                shotEnemy = Level.spawnEvent(position, EntityType.HORIZONTAL_FIRE);
                                shotEnemy.facing = Facing.right;
                                if (isCloserThan(Level.Player, 320))
                                {
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("Fireball 1 echo", 0.5f);
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("Fireball 1", 0.5f);
                                    }
                                }
                            }
                            break;
                        case EntityType.LEFT_HAND:
                            if (forceJump)
                            {
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= 20;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            // The hand's X is locked to its home column before the pending move is
                            // committed, so only vertical motion, such as a forced jump, gets
                            // through.
                            desiredPosition = new Vector2(homePosition.X, desiredPosition.Y);
                            Position = DesiredPosition;
                            updateTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                            // Each time its shoot timer completes, the left hand fires a
                            // BOSS4_SHOT to the right, and the hand itself always faces left.
                            if (isTimerDone(TimerNameType.SHOOT_FIRE_TIMER_NAME))
                            {
                                resetTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME);
                                Event leftHandShot = Level.spawnEvent(position, EntityType.BOSS4_SHOT);
                                leftHandShot.facing = Facing.right;
                            }
                            facing = Facing.left;
                            break;
                        case EntityType.RIGHT_HAND:
                            if (forceJump)
                            {
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= 20;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            // This mirrors LEFT_HAND: the right hand fires its shots to the left
                            // and faces right.
                            desiredPosition = new Vector2(homePosition.X, desiredPosition.Y);
                            Position = DesiredPosition;
                            updateTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                            if (isTimerDone(TimerNameType.SHOOT_FIRE_TIMER_NAME))
                            {
                                resetTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME);
                                Event rightHandShot = Level.spawnEvent(position, EntityType.BOSS4_SHOT);
                                rightHandShot.facing = Facing.left;
                            }
                            facing = Facing.right;
                            break;
                        case EntityType.GRAVITY_FLIPPER:
                            // The flipper walks only in the Normal state and when pickupGrabState
                            // is zero, so it does not walk while stunned, frozen or held.
                            if (enemyState == EnemyState.Normal && pickupGrabState == 0)
                            {
                                if (facing == Facing.right)
                                {
                                    velocity.X += UpdateVelocityRef.X;
                                }
                                else
                                {
                                    velocity.X -= UpdateVelocityRef.X;
                                }
                            }
                            // Vertical flip follows the flipper's own gravity. The horizontal flip
                            // for facing right is then OR-ed on top, since these lines replace
                            // whatever the Normal-state switch set.
                            if (acceleration.Y < 0)
                            {
                                spriteEffects = SpriteEffects.FlipVertically;
                            }
                            else if (acceleration.Y >= 0)
                            {
                                spriteEffects = SpriteEffects.None;
                            }
                            if (facing == Facing.right)
                            {
                                spriteEffects = (spriteEffects | SpriteEffects.FlipHorizontally);
                            }
                            else
                            {
                                spriteEffects = (SpriteEffects.None | spriteEffects);
                            }
                            break;
                        case EntityType.SHELL_SPITTER:
                            if (enemyState == EnemyState.Normal && pickupGrabState == 0 && onScreen)
                            {
                                updateTimer(TimerNameType.SPIT_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                                // The spit timer is read here. The spitter flashes after
                                // 60% and also swells after 80%, as a warning, then snaps back to
                                // normal size when it spits.
                                if (Timers[(int)TimerNameType.SPIT_TIMER].PercentDone() > .8f)
                                {
                                    // In the last 20% of the wait, the pivot moves to the bottom
                                    // centre (8, 16) and the target scale becomes 1.3, so the
                                    // swelling is handled by the shared scale step further down.
                                    origin = new Vector2(8, 16);
                                    targetScale = new Vector2(1.3f, 1.3f);
                                    SolidFlash();
                                }
                                else if (Timers[(int)TimerNameType.SPIT_TIMER].PercentDone() > .6f)
                                {
                                    SolidFlash();
                                }
                                if (isTimerDone(TimerNameType.SPIT_TIMER))
                                {
                                    // Spitting puts scale and tint straight back to normal. The
                                    // rock is spawned 8 units right and 8 units down from the
                                    // spitter and takes its facing.
                                    targetScale = Vector2.One;
                                    scale = Vector2.One;
                                    color = Color.White;
                                    resetTimer(TimerNameType.SPIT_TIMER);
                                    Event e = Level.spawnEvent(new Vector2(position.X + 8, position.Y + 8), EntityType.SPIT_ROCK);
                                    e.facing = facing;
                                    if (LevelTransitionManager.isEcho(Level.Name))
                                    {
                                        ScreenManager.audioManager.PlaySound("EnemySpittingNew 1 echo", 0.5f, 0, 0, false);
                                    }
                                    else
                                    {
                                        ScreenManager.audioManager.PlaySound("EnemySpittingNew 1", 0.5f, 0, 0, false);
                                    }
                                }
                            }
                            break;
                        case EntityType.SHRINKER_GROWER:
                        case EntityType.MOBYM:
                        case EntityType.HOURGLASS:
                        case EntityType.DRILL:
                        case EntityType.WOOD_MOBYM:
                            // The scale timer is read here. The object is greyed out
                            // during the first half of a scale effect.
                            if (Timers[(int)TimerNameType.SCALE_TIMER].CurrentMilliseconds > 0 && Timers[(int)TimerNameType.SCALE_TIMER].PercentDone() < 0.5f)
                            {
                                color = new Color(200, 200, 200, 200);
                            }
                            // These walkers move only in the Normal state when pickupGrabState is
                            // zero, and they can take a forced jump of Global.jumpSpeed per step.
                            if (enemyState == EnemyState.Normal && pickupGrabState == 0)
                            {
                                if (facing == Facing.right)
                                {
                                    velocity.X += UpdateVelocityRef.X;
                                }
                                else
                                {
                                    velocity.X -= UpdateVelocityRef.X;
                                }
                            }
                            if (forceJump)
                            {
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= Global.jumpSpeed;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            break;
                        case EntityType.BROKEN_ROCKS:
                        case EntityType.DYING_DOPPELGANGER:
                            // Debris keeps gaining spawnVelocity horizontally every frame and is
                            // removed once it falls more than 200 units below the player.
                            velocity.X += spawnVelocity;
                            if (forceJump)
                            {
                                updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                                isOnSomething = false;
                                velocity.Y -= Global.jumpSpeed;
                                if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                                {
                                    resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                    forceJump = false;
                                }
                            }
                            Position = DesiredPosition;
                            if (position.Y > Level.Player.Position.Y + 200)
                            {
                                Level.removeEvent(this);
                            }
                            break;
                        case EntityType.CHAKRAM:
                        case EntityType.LOTUS:
                        case EntityType.SHELL:
                        case EntityType.MACE:
                            // These items just commit their pending move. Their glide into a
                            // socket is handled in the Lerping state above.
                            position = desiredPosition;
                            break;
                        case EntityType.ICE_DUDE:
                            // An Ice Dude walking on the ceiling, with negative vertical
                            // acceleration, reverses its gravity and drops when the player comes
                            // within 128 units.
                            if ((acceleration.Y < 0 && isCloserThan(Level.Player, 8 * 16)))
                            {
                                acceleration.Y *= -1;
                                isOnSomething = false;
                            }
                            if (acceleration.Y > 0)
                            {
                                // The Ice Dude walks only while its gravity points down, it is
                                // standing on something, it is in the Normal state and
                                // pickupGrabState is zero.
                                if (enemyState == EnemyState.Normal && pickupGrabState == 0 && isOnSomething)
                                {
                                    if (facing == Facing.right)
                                    {
                                        velocity.X += UpdateVelocityRef.X;
                                    }
                                    else
                                    {
                                        velocity.X -= UpdateVelocityRef.X;
                                    }
                                }
                                // The probe offset starts at zero, which probes the tile at the
                                // Ice Dude's left edge.
                                Vector2 iceDudeExtraRightCheckLength = Vector2.Zero;

                                //checks if he's moving to the right so he can check another pixel to the right. if this weren't here, the position is exactly aligned and the tile it checked wouldn't be the one he's facing
                                if (velocity.X > 0)
                                {
                                    iceDudeExtraRightCheckLength = new Vector2(hitbox.Width, 0);
                                }
                                //checks if he's holding anybody going right or left so he can check another pixel and also be sure the tile is the right tile
                                for (int i = 0; i < Level.Players.Count; i++)
                                {
                                    // A carried or grabbed Ice Dude probes past the side the
                                    // carrier is moving toward: hitbox width plus 2 when moving
                                    // right, otherwise 2 units to the left. The first matching
                                    // player decides.
                                    if (Level.Players[i].carryingEnemy != null && Level.Players[i].carryingEnemy == this)
                                    {
                                        if (Level.Players[i].Velocity.X > 0)
                                        {
                                            iceDudeExtraRightCheckLength = new Vector2(hitbox.Width + 2, 0);
                                        }
                                        else
                                        {
                                            iceDudeExtraRightCheckLength = new Vector2(-2, 0);
                                        }
                                        break;
                                    }
                                    else if (Level.Players[i].grabbingEnemy != null && Level.Players[i].grabbingEnemy == this)
                                    {
                                        if (Level.Players[i].Velocity.X > 0)
                                        {
                                            iceDudeExtraRightCheckLength = new Vector2(hitbox.Width + 2, 0);
                                        }
                                        else
                                        {
                                            iceDudeExtraRightCheckLength = new Vector2(-2, 0);
                                        }
                                        break;
                                    }
                                }

                                //The only reason ICE_DUDE actually does the normal collision check in the grid is to make the checks below easier
                                //and the fact that Update is called before GridUpdate
                                Vector2 positionWithAdjustment = Level.convertPositionToTilePosition((position + iceDudeExtraRightCheckLength));
                                // Three water checks are made: the tile below the probe, the tile
                                // at the probe, and the tile in the probe's row at the unadjusted
                                // X divided by 16. Only the first one that is water is frozen this
                                // frame.
                                Entity tileBelow = Level.getTile((int)positionWithAdjustment.X, (int)positionWithAdjustment.Y + 1);
                                Entity tileIsOn = Level.getTile((int)positionWithAdjustment.X, (int)positionWithAdjustment.Y);
                                Entity windowTileAbove = Level.getTile((int)(position.X / 16), (int)positionWithAdjustment.Y);                              

                                //using the TileType instead of BehaviorClassType because it needs to freeze the way it moves down the tower
                                if (tileBelow != null && Global.isWaterTile(tileBelow.Type))
                                {
                                    if (onScreen && tileBelow.CollisionType == CollisionType.Passable)
                                    {
                                        // The freeze sound plays only when the Ice Dude is on
                                        // screen and the tile was still passable, so re-freezing
                                        // an already solid tile makes no sound.
                                        ScreenManager.audioManager.PlaySoundIfNotPlaying("Freeze 1");
                                    }
                                    tileBelow.CollisionType = CollisionType.Impassable;
                                    Level.cascadeFreezing(tileBelow);
                                    Level.checkForFreezingEnemyCollision();
                                    handleCarryingIceCornerCase();
                                }
                                else if (tileIsOn != null && Global.isWaterTile(tileIsOn.Type))
                                {
                                    if (onScreen && tileIsOn.CollisionType == CollisionType.Passable)
                                    {
                                        // This is the same freeze sequence for the tile the probe
                                        // sits on, used only when the tile below is not water.
                                        ScreenManager.audioManager.PlaySoundIfNotPlaying("Freeze 1");
                                    }
                                    tileIsOn.CollisionType = CollisionType.Impassable;
                                    Level.cascadeFreezing(tileIsOn);
                                    Level.checkForFreezingEnemyCollision();
                                    handleCarryingIceCornerCase();
                                }
                                else if (windowTileAbove != null && Global.isWaterTile(windowTileAbove.Type))
                                {
                                    if (onScreen && windowTileAbove.CollisionType == CollisionType.Passable)
                                    {
                                        // This is the same freeze sequence for the third tile,
                                        // used only when neither earlier tile is water.
                                        ScreenManager.audioManager.PlaySoundIfNotPlaying("Freeze 1");
                                    }
                                    windowTileAbove.CollisionType = CollisionType.Impassable;
                                    Level.cascadeFreezing(windowTileAbove);
                                    Level.checkForFreezingEnemyCollision();
                                    handleCarryingIceCornerCase();
                                }                             
                            }
                            break;
                    }
                    if (wontDropInPits)
                    {
                        // Objects marked wontDropInPits check for pits every frame after their
                        // type behaviour has set their motion.
                        checkForPits();
                    }
                    if (!isTimerDone(TimerNameType.FLASH_TIMER))
                    {
                        // While the flash timer is still running, the object flashes black and the
                        // timer is advanced. A timer that is already done leaves the object
                        // untouched.
                        FlashBlack();
                        updateTimer(TimerNameType.FLASH_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                    }
                    // This is the timer for the growth after death. When it has a
                    // length, the scale creeps toward its target at 0.7% per frame.
                    if (Timers[(int)TimerNameType.BIGGER_AFTER_DEATH_NAME].MaxMilliseconds != 0)
                    {
                        // The death growth takes priority over the generic scale effect below,
                        // which only runs when this timer has no length.
                        updateTimer(TimerNameType.BIGGER_AFTER_DEATH_NAME, gameTime.ElapsedGameTime.Milliseconds);
                        scale = Vector2.Lerp(scale, targetScale, .007f);
                    }
                    else if (targetScale != Vector2.One)
                    {
                        // A pending target scale runs through SCALE_TIMER around the sprite's
                        // centre. In the first half the scale closes 14% of the gap per frame.
                        // When the timer ends, scale, pivot and tint are all reset.
                        origin = new Vector2(SourceRectangle.Width / 2, SourceRectangle.Height / 2);
                        updateTimer(TimerNameType.SCALE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                        if (isTimerDone(TimerNameType.SCALE_TIMER))
                        {
                            resetTimer(TimerNameType.SCALE_TIMER);
                            scale = Vector2.One;
                            targetScale = Vector2.One;
                            origin = Vector2.Zero;
                            color = Color.White;
                        }
                        else if (Timers[(int)TimerNameType.SCALE_TIMER].PercentDone() < .5f)
                        {
                            scale = Vector2.Lerp(scale, targetScale, .14f);
                        }
                        else
                        {
                            // In the second half the scale is placed 90% of the way to the target
                            // in one step. For example, with scale 1 and target 2 this gives 2 +
                            // (1 - 2) * 0.1 = 1.9.
                            scale = Vector2.Lerp(targetScale, scale, .1f);
                        }
                    }
                    if (rippling)
                    {
                        // The ripple works on one entry per source-rectangle column, and
                        // rippleArray is indexed up to that width.
                        int width = SourceRectangle.Width;
                        updateTimer(TimerNameType.RIPPLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                        if (isTimerDone(TimerNameType.RIPPLE_TIMER))
                        {
                            // When the ripple timer ends, every column offset and both counters
                            // are cleared so that the next ripple starts flat.
                            resetTimer(TimerNameType.RIPPLE_TIMER);
                            rippling = false;
                            for (int i = 0; i < width; i++)
                            {
                                rippleArray[i] = 0;
                            }
                            rippleIndex = 0;
                            rippleDecrementor = 0;
                        }
                        else
                        {
                            // Each frame the wave front rippleIndex grows by one until it spans
                            // the sprite width, and the budget rippleDecrementor is set to it.
                            // Columns are raised in order while budget remains, and columns past
                            // the budget are lowered, with each lowering pushing the budget
                            // further below zero.
                            if (rippleIndex < width)
                            {
                                rippleIndex++;
                                rippleDecrementor = rippleIndex;
                            }
                            for (int i = 0; i < width; i++)
                            {
                                if (rippleArray[i] <= width && rippleDecrementor > 0)
                                {
                                    rippleArray[i]++;
                                    rippleDecrementor--;
                                }
                                else if (rippleArray[i] >= rippleArray[i % width] && rippleArray[i] > 0)
                                {
                                    rippleArray[i]--;
                                    rippleDecrementor--;
                                }
                            }
                            // The ripple also ends early once lowerings drive the budget to -130
                            // or below, whichever comes first of this or the ripple timer.
                            if (rippleDecrementor <= -130)
                            {
                                rippling = false;
                                for (int i = 0; i < width; i++)
                                {
                                    rippleArray[i] = 0;
                                }
                                rippleIndex = 0;
                                rippleDecrementor = 0;
                            }
                        }
                    }
                    else if (squishing)
                    {
                        // The squish is a timed pulse. squishIndex follows 1, 2, 3, 4, then 3, 2,
                        // 1, 0 as the timer passes each tenth, with the peak of 4 held from 40% to
                        // 60%. The tint darkens to 200 at the peak and lightens again on the way
                        // out.
                        updateTimer(TimerNameType.SQUISH_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                        if (isTimerDone(TimerNameType.SQUISH_TIMER))
                        {
                            resetTimer(TimerNameType.SQUISH_TIMER);
                            squishing = false;
                            squishIndex = 0;
                            squishDecrementor = 0;
                            color = Color.White;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .9f)
                        {
                            // Past 90%, the index returns to 0 and the tint is almost back to
                            // white. Any squish ending restores full white.
                            color = new Color(255, 245, 245, 245);
                            squishIndex = 0;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .8f)
                        {
                            // The band from 80% to 90% sets only the index and keeps the tint from
                            // the 70% band.
                            squishIndex = 1;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .7f)
                        {
                            color = new Color(255, 235, 235, 235);
                            squishIndex = 2;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .6f)
                        {
                            color = new Color(255, 210, 210, 210);
                            squishIndex = 3;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .4f)
                        {
                            color = new Color(255, 200, 200, 200);
                            squishIndex = 4;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .3f)
                        {
                            color = new Color(255, 210, 210, 210);
                            squishIndex = 3;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .2f)
                        {
                            color = new Color(255, 235, 235, 235);
                            squishIndex = 2;
                        }
                        else if (Timers[(int)TimerNameType.SQUISH_TIMER].PercentDone() > .1f)
                        {
                            // Before 10%, nothing is set, so the object keeps whatever index and
                            // tint it had when the squish began.
                            color = new Color(255, 245, 245, 245);
                            squishIndex = 1;
                        }
                    }
                    if (type == EntityType.MOBYM)
                    {
                        // A MOBYM with any player standing on it may not be squished. With no one
                        // on it, squishing is allowed again.
                        int numberOfPlayersStandingOn = 0;
                        for (int i = 0; i < Level.Players.Count; i++)
                        {
                            if (Level.Players[i].standOnEnemy == this)
                            {
                                numberOfPlayersStandingOn++;
                            }
                        }
                        if (numberOfPlayersStandingOn > 0)
                        {
                            okayToSquish = false;
                        }
                        else
                        {
                            okayToSquish = true;
                        }
                    }
                    // Grounded, on-screen objects read the tile just inside their feet, 5 units
                    // above the hitbox bottom at its horizontal centre. The excluded types skip
                    // this check.
                    if (onScreen && isOnSomething && type != EntityType.BOSS3_EYE && type != EntityType.SPIKY_MASHER_LEFT_RIGHT && type != EntityType.DRILLABLE_ROCK && type != EntityType.SMOKE && type != EntityType.GHOST_MAN && type != EntityType.GHOST_WOMAN)
                    {
                        Rectangle hb = worldHitbox;
                        Vector2 surfacePoint = new Vector2(hb.Center.X, hb.Bottom - 5);
                        var surfaceTilePosition = Level.convertPositionToTilePosition(surfacePoint);
                        Entity surfaceTile = Level.getTile((int)surfaceTilePosition.X, (int)surfaceTilePosition.Y);
                        if (surfaceTile != null)
                        {
                            switch (surfaceTile.Type)
                            {
                                case EntityType.WATER2:
                                case EntityType.WATER3:
                                    // Still water sets only waterRippling and leaves horizontal
                                    // acceleration alone.
                                    waterRippling = true;
                                    break;
                                case EntityType.FLOWING_RIGHT1:
                                case EntityType.FLOWING_RIGHT2:
                                    // Flowing tiles push the object at 550 units toward the
                                    // direction of the flow and set waterRippling.
                                    acceleration.X = 550;
                                    waterRippling = true;
                                    break;
                                case EntityType.FLOWING_LEFT1:
                                case EntityType.FLOWING_LEFT2:
                                    acceleration.X = -550;
                                    waterRippling = true;
                                    break;
                                case EntityType.FLOWING_DOWN1:
                                case EntityType.FLOWING_DOWN2:
                                    // A downward flow or any other surface clears horizontal
                                    // acceleration. waterRippling is left as it was.
                                    acceleration.X = 0;
                                    break;
                                default:
                                    acceleration.X = 0;
                                    break;
                            }
                            //FREEZING SURFACE TYPE 1933
                            if (surfaceTile.CurrentAnimation.Name == "1933")
                            {
                                // When the surface tile's animation has the name checked here, the
                                // object is placed one tile height above that tile's position, so
                                // it rides on top of it.
                                position = new Vector2(position.X, surfaceTile.Position.Y - Global.TileSizeY);
                                desiredPosition = position;
                            }
                        }
                    }
                    else if (type != EntityType.RAIN && type != EntityType.SPIKY_MASHER_LEFT_RIGHT && type != EntityType.SMOKE)
                    {
                        // An airborne or off-screen object loses its horizontal acceleration and
                        // stops rippling. RAIN, the horizontal masher and SMOKE are excluded,
                        // because the first two set their own horizontal acceleration in the type
                        // switch.
                        acceleration.X = 0;
                        waterRippling = false;
                    }

                    // The base update runs after every per-type adjustment, so the velocity,
                    // acceleration and desiredPosition set earlier in this frame are what it works
                    // with.
                    base.Update(gameTime);

                    if (cantMove)
                    {
                        // An object that can't move has its horizontal movement discarded after
                        // the base update: its desired X is pulled back to its current X, and it
                        // is turned to face right.
                        totalMovementVector.X = 0;
                        facing = Facing.right;
                        desiredPosition.X = position.X;
                    }
                }
            }
            catch (NullReferenceException e) 
            {
                // The exception text is written to the console and the update simply ends, so the
                // object carries on next frame with whatever state it had reached.
                Console.Write(e.ToString());
            }
        }
    }
}

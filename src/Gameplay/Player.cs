/*
 * Drives one player character in a tile platformer: it reads bound keyboard and gamepad input,
 * walks, runs, jumps and climbs vines, picks up, rides, carries and throws level events, talks to
 * characters with typewriter dialogue, takes damage and starts stage warps. The physics base calls
 * the hitLeft, hitRight, hitTop and hitBottom callbacks, which set the shared standOnEnemy,
 * carryingEnemy and grabbingEnemy references and the ground flags. HandleInput turns presses into
 * velocity and state changes. Update then places held enemies, applies gravity, rain and water,
 * advances timers and picks the animation. Three characters share the logic: isQueen and
 * isPrincess choose the animation set, hitbox and draw offsets, and the king is the default.
 * Activate sets speeds, health, hitbox and layer before play, and once a stage switch starts,
 * Update runs only the transition until its timer ends and then hands the stored warp to the
 * level.
 */
using System;
using System.Collections.Generic;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.Steamworks;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
/// <summary>
/// A player relates to level events in three exclusive ways: standing on one, carrying one
/// overhead, or grabbing one underneath to ride it. Most of the class keeps those references, the
/// hitbox and RenderOffset consistent as the player moves between them.
/// </summary>
public class Player : PhysicsEntity, Resettable
    {
        #region Fields
        /// <summary>
        /// Animation names come in three parallel sets, one per character, and every animation
        /// switch picks from them with the same isQueen, then isPrincess, then king order. A new
        /// pose needs an entry in all three sets.
        /// </summary>
        private const string KING_STANDING = "KingStanding";
        private const string KING_STANDING_CARRYING = "KingStandingCarrying";
        private const string KING_WALK = "KingWalk";
        private const string KING_RUN = "KingRun";
        private const string KING_JUMP = "KingJump";
        private const string KING_FALL = "KingFall";
        private const string KING_CARRY = "KingCarry";
        private const string KING_CARRY_JUMP = "KingCarryJump";
        private const string KING_CARRY_FALL = "KingCarryFall";
        private const string KING_RIDE = "KingRide";
        private const string KING_RIDE_JUMP = "KingRideJump";
        private const string KING_GRAB_FALL = "KingGrabFall";
        private const string KING_CLIMB1 = "KingClimb1";
        private const string KING_CLIMB2 = "KingClimb2";
        private const string KING_PICKUP = "KingPickup";

        private const string QUEEN_STANDING = "QueenStanding";
        private const string QUEEN_STANDING_CARRYING = "QueenStandingCarrying";
        private const string QUEEN_WALK = "QueenWalk";
        private const string QUEEN_RUN = "QueenRun";
        private const string QUEEN_JUMP = "QueenJump";
        private const string QUEEN_FALL = "QueenFall";
        private const string QUEEN_CARRY = "QueenCarry";
        private const string QUEEN_CARRY_JUMP = "QueenCarryJump";
        private const string QUEEN_CARRY_FALL = "QueenCarryFall";
        private const string QUEEN_RIDE = "QueenRide";
        private const string QUEEN_RIDE_JUMP = "QueenRideJump";
        private const string QUEEN_GRAB_FALL = "QueenGrabFall";
        private const string QUEEN_CLIMB1 = "QueenClimb1";
        private const string QUEEN_CLIMB2 = "QueenClimb2";
        private const string QUEEN_PICKUP = "QueenPickup";

        private const string PRINCESS_STANDING = "PrincessStanding";
        private const string PRINCESS_STANDING_CARRYING = "PrincessStandingCarrying";
        private const string PRINCESS_WALK = "PrincessWalk";
        private const string PRINCESS_RUN = "PrincessRun";
        private const string PRINCESS_JUMP = "PrincessJump";
        private const string PRINCESS_FALL = "PrincessFall";
        private const string PRINCESS_CARRY = "PrincessCarry";
        private const string PRINCESS_CARRY_JUMP = "PrincessCarryJump";
        private const string PRINCESS_CARRY_FALL = "PrincessCarryFall";
        private const string PRINCESS_RIDE = "PrincessRide";
        private const string PRINCESS_RIDE_JUMP = "PrincessRideJump";
        private const string PRINCESS_GRAB_FALL = "PrincessGrabFall";
        private const string PRINCESS_CLIMB1 = "PrincessClimb1";
        private const string PRINCESS_CLIMB2 = "PrincessClimb2";
        private const string PRINCESS_PICKUP = "PrincessPickup";

        /// <summary>
        /// walkSpeed is not fixed: HandleInput eases it toward Global.runSpeed while the pickup
        /// button is held and snaps it back to Global.walkSpeed when released, so every per-frame
        /// velocity step depends on the running state.
        /// </summary>
        private int walkSpeed, jumpSpeed;
        private bool moving;
        private int playerIndex;
        private bool talking;
        /// <summary>
        /// canJump is set when landing on a floor, on an enemy or on a ceiling under flipped
        /// gravity. HandleInput clears it as soon as the jump input is released, so the player
        /// cannot jump again in mid-air.
        /// </summary>
        private bool canJump;
        /// <summary>
        /// The methods here keep at most one of carryingEnemy and grabbingEnemy non-null, and
        /// Update drops standOnEnemy when it points at the enemy being held. These are public
        /// fields, so outside code can also change them.
        /// </summary>
        public Event standOnEnemy, carryingEnemy, grabbingEnemy;
        private Event talkingTo;
        private WarpLocation lastKnownPosition;
        private Vector2 lastTilePosition;
        /// <summary>
        /// canWarp becomes true the first time the player's tile changes after Activate or
        /// SoftReset, which lets other code tell that the player has moved away from the spot where
        /// they appeared.
        /// </summary>
        private bool canWarp, isRunning, runningFullSpeed;
        private int health;
        /// <summary>
        /// warpAvailable is cleared in every Update, so the destination is copied into
        /// tempWarpAvailable the moment a stage switch begins. That copy is what Level.setStage
        /// receives when the transition timer ends.
        /// </summary>
        private WarpLocation warpAvailable, tempWarpAvailable;
        private AnimatedSprite dialogueBox, heart;
        private SpriteFont font;
        /// <summary>
        /// dialogueIndex selects the current page of dialogueArray, and letterPosition counts how
        /// many characters of that page are shown. Draw prints the first letterPosition characters,
        /// which gives the typewriter effect.
        /// </summary>
        private int dialogueIndex;
        private List<String> dialogueArray;
        private int letterPosition;
        /// <summary>
        /// onIce is refreshed on each tile landing. While it is set, releasing the direction keys
        /// does not halve horizontal speed, so the player slides.
        /// </summary>
        private bool climbing, onIce, switchingStage;
        public bool isQueen, isPrincess;
        private ControllerBinding controllerBinding;
        private PlayerSelection playerSelection;
        /// <summary>
        /// tookDamage records whether the player was hurt since the last reset. The stage-switch
        /// code also sets it after granting the no-damage achievement, so that achievement is
        /// requested only once per switch.
        /// </summary>
        private bool tookDamage;
        private bool growing;
        /// <summary>
        /// lockedInput is set on every frame of a stage transition and cleared when the new stage
        /// is set or the player is activated. While it is set, HandleInput returns at once.
        /// </summary>
        private bool lockedInput;

        #endregion


        #region Properties
        /// <summary>
        /// pan is static, so every player instance shares one stereo position for statue voices,
        /// while the growing direction flag is per instance.
        /// </summary>
        private static float pan;
        public bool Talking
        {
            get { return talking; }
            set { talking = value; }
        }

        public Event TalkingTo
        {
            get { return talkingTo; }
            set { talkingTo = value; }
        }

        public WarpLocation LastKnownPosition
        {
            get { return lastKnownPosition; }
            set { lastKnownPosition = value; }
        }

        public Vector2 LastTilePosition
        {
            get { return lastTilePosition; }
            set { lastTilePosition = value; }
        }

        public bool RunningFullSpeed
        {
            get { return runningFullSpeed; }
            set { runningFullSpeed = value; }
        }

        public bool CanWarp
        {
            get { return canWarp; }
            set { canWarp = value; }
        }

        public WarpLocation WarpAvailable
        {
            get { return warpAvailable; }
            set { warpAvailable = value; }
        }

        public AnimatedSprite Heart
        {
            get { return heart; }
        }

        public bool Climbing
        {
        get { return climbing; }
    }

        public bool SwitchingStage
        {
            get { return switchingStage; }
        }
        #endregion


        #region Constructor
        public Player(Vector2 position, Color color, Texture2D texture, float rotation,
            Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer, Animation currentAnimation,
            Rectangle hitbox, Vector2 hitboxOffset, CollisionType collisionType, bool movable, bool active, bool visible,
            Vector2 velocity, Vector2 acceleration, Vector2 drag, Vector2 maxVelocity, CollisionHandler localCollisionHandler, SpriteFont font, int playerIndex, PlayerSelection playerSelection) :
            base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation,
            hitbox, hitboxOffset, collisionType, movable, active, visible, velocity, acceleration, drag,
            maxVelocity)
        {
            this.playerSelection = playerSelection;
            // The timer table is indexed by TimerNameType values cast to int. Only the listed
            // slots are created, each with its period in milliseconds, and slot 6 starts already
            // complete.
            Timers = new TimerCustom[32];
            Timers[0] = new TimerCustom(96);
            Timers[1] = new TimerCustom(4000);
            Timers[2] = new TimerCustom(500);
            Timers[4] = new TimerCustom(20000);
            Timers[5] = new TimerCustom(16);
            Timers[6] = new TimerCustom(2000);
            Timers[6].ForceComplete();
            Timers[22] = new TimerCustom(100);
            Timers[0].MaxMilliseconds = 96;
            Timers[23] = new TimerCustom(400);
            Timers[3] = new TimerCustom(80);
            Timers[24] = new TimerCustom(128);
            Timers[25] = new TimerCustom(3000);
            Timers[26] = new TimerCustom(80);
            Timers[27] = new TimerCustom(3500);
            Timers[28] = new TimerCustom(70);
            Timers[29] = new TimerCustom(250);
            Timers[30] = new TimerCustom(500);
            Timers[31] = new TimerCustom(64);
            Timers[16] = new TimerCustom(128);
            // playerIndex is stored as given and later also places this player's hearts on screen
            // in Draw.
            this.playerIndex = playerIndex;
            type = EntityType.NORMAL;
            // Called before isQueen or isPrincess can be set, so this first hitbox is the king's
            // 16x23 box. Activate calls it again once the character flags are known.
            resetBoundingRectangle();
            this.font = font;
            // The dialogue box is tinted semi-transparent blue (alpha 200 of 255) and drawn on a
            // lower layer value than the heart sprite.
            dialogueBox = new AnimatedSprite(new Vector2(0, 0), new Color(0, 0, 150, 200), texture, 0, Vector2.Zero,
           Vector2.One, spriteEffects, .01f, Animation.getAnimation("DialogueBox"));
            heart = new AnimatedSprite(new Vector2(0, 0), Color.White, texture, 0, Vector2.Zero,
           Vector2.One, spriteEffects, .011f, Animation.getAnimation("281"));

            // Indices 1, 3 and 4 share the first player's key and button bindings, and index 2
            // uses the second player's. Any other index leaves controllerBinding null.
            switch (playerIndex)
            {
                case 1:
                case 3:
                case 4:
                    controllerBinding = new ControllerBinding(Global.jumpKeyPlayer1, Global.jumpButtonPlayer1, Global.pickupKeyPlayer1, Global.pickupButtonPlayer1, Global.throwKeyPlayer1, Global.throwButtonPlayer1,
                        Global.upKeyPlayer1, Global.upButtonPlayer1, Global.upButton2Player1, Global.downKeyPlayer1, Global.downButtonPlayer1, Global.downButton2Player1,
                        Global.leftKeyPlayer1, Global.leftButtonPlayer1, Global.leftButton2Player1, Global.rightKeyPlayer1, Global.rightButtonPlayer1, Global.rightButton2Player1);
                    break;
                case 2:
                    controllerBinding = new ControllerBinding(Global.jumpKeyPlayer2, Global.jumpButtonPlayer2, Global.pickupKeyPlayer2, Global.pickupButtonPlayer2, Global.throwKeyPlayer2, Global.throwButtonPlayer2,
                        Global.upKeyPlayer2, Global.upButtonPlayer2, Global.upButton2Player2, Global.downKeyPlayer2, Global.downButtonPlayer2, Global.downButton2Player2,
                        Global.leftKeyPlayer2, Global.leftButtonPlayer2, Global.leftButton2Player2, Global.rightKeyPlayer2, Global.rightButtonPlayer2, Global.rightButton2Player2);
                    break;
            }
        }
        #endregion

        #region Base Methods
        /// <summary>
        /// This is called when the entity should be reset for a new game, 
        /// level, etc.
        /// </summary>
        public override void Activate(Vector2 position, EntityType type,
            Level level, Facing facing)
        {
            //set starting animation
            base.Activate(position, type, level, facing);

            // The base call may leave type as EMPTY. In that case the requested type is adopted,
            // so ProcessType below sees a real type.
            if (this.type == EntityType.EMPTY)
                this.type = type;

            //set this type's standing animation
            if(isQueen)
                SwitchAnimation(QUEEN_STANDING);
            else if(isPrincess)
                SwitchAnimation(PRINCESS_STANDING);
            else
                SwitchAnimation(KING_STANDING);

            // After base.Activate, movable is forced on and the hitbox is rebuilt for the current
            // character.
            movable = true;

            resetBoundingRectangle();
            // The queen and princess get a layer value a tiny step above Global.playerLayer, so
            // two players drawn together don't share exactly the same depth.
            if(isQueen)
                layer = Global.playerLayer + 0.00000001f;
            else if(isPrincess)
                layer = Global.playerLayer + 0.00000001f;
            else
                layer = Global.playerLayer;
            // Health is set to 1 here and raised to 3 by ProcessType for NORMAL players. Any other
            // type keeps 1.
            canWarp = false;
            health = 1;

            // Forcing the invincibility timer complete means a freshly activated player is neither
            // flashing nor immune.
            Timers[(int)TimerNameType.HIT_INVINCIBLE_TIMER].ForceComplete();

            // Runs after health is set, so its NORMAL case overrides that value with 3 along with
            // the speed, drag, velocity cap and gravity settings.
            ProcessType(type);
            standOnEnemy = null;
            carryingEnemy = null;
            grabbingEnemy = null;

            onIce = false;

            lockedInput = false;
            switchingStage = false;

            // Levels whose name contains "Secret" start the player facing left, and all others
            // facing right.
            if(Level.Name.ToString().Contains("Secret"))
                this.facing = Facing.left;
            else
                this.facing = Facing.right;
        }

        /// <summary>
        /// Handle the player's movement based off which type of player they are
        /// </summary>
        /// <param name="type"></param>
        private void ProcessType(EntityType type)
        {
            // Only NORMAL is handled. For other types, walkSpeed, jumpSpeed, drag, velocity caps
            // and gravity stay at whatever base.Activate or earlier code left them.
            switch (type)
            {
                case EntityType.NORMAL:
                    //handle the different movement speeds and such
                            walkSpeed = Global.walkSpeed;
                            jumpSpeed = Global.jumpSpeed;
                            drag.X = Global.dragX;
                            drag.Y = Global.dragY;
                            maxVelocity.X = Global.maxVelocityX;
                            maxVelocity.Y = Global.maxVelocityY;
                            acceleration.Y = Global.accelerationY;
                            health = 3;

                    break;
            }
        }

        /// <summary>
        /// If we are not invincible, take damage
        /// </summary>
        /// <param name="entity"></param>
        protected void ProcessDamage(Entity entity)
        {
            // Damage is applied only when the invincibility timer has run out and no stage switch
            // is under way. After each hit the timer restarts, and Update flashes the sprite until
            // it finishes.
            if (isTimerDone(TimerNameType.HIT_INVINCIBLE_TIMER) && !switchingStage)
            {
                // A player who is airborne and moving downward is never hurt here, so dropping
                // onto a hazard from above does no damage.
                if (!isOnSomething && velocity.Y > 0)
                {
                    return;
                }
                else if (carryingEnemy != null && carryingEnemy.Type == EntityType.GRAVITY_FLIPPER && !isTimerDone(TimerNameType.SHOOT_FIRE_TIMER_NAME))
                {
                    return;
                }
                else if (entity is Event)
                {
                    Event damagingEvent = (Event)entity;
                    // Disabled enemies (frozen, stunned, time-stopped or hurt) and the listed
                    // object and projectile types never hurt the player through this path.
                    if (damagingEvent.enemyState == EnemyState.Frozen ||
                        damagingEvent.enemyState == EnemyState.Stunned ||
                        damagingEvent.enemyState == EnemyState.Time_Stopped ||
                        damagingEvent.enemyState == EnemyState.EyeHurt ||
                        damagingEvent.Type == EntityType.DRILLABLE_ROCK ||
                        damagingEvent.Type == EntityType.DROPPING_BLOCK ||
                        damagingEvent.Type == EntityType.CHAKRAM ||
                        damagingEvent.Type == EntityType.LOTUS ||
                        damagingEvent.Type == EntityType.SHELL ||
                        damagingEvent.Type == EntityType.MACE ||
                        damagingEvent.Type == EntityType.SHOOTS_LEFT ||
                        damagingEvent.Type == EntityType.SHOOTS_LEFT_BLUE ||
                        damagingEvent.Type == EntityType.SHOOTS_RIGHT ||
                        damagingEvent.Type == EntityType.SHOOTS_RIGHT_BLUE)
                    {
                        return;
                    }

                    // While riding, the player's box covers the ridden enemy too. Moving the top
                    // up 16 px and trimming 16 px of height moves the bottom up by 32 px. For
                    // example, a box from Y 100 to 146 becomes 84 to 114, so hits on the ridden
                    // enemy's lower part are ignored.
                    if (grabbingEnemy != null)
                    {
                        Rectangle playerGrabbingEnemyHB = HitboxWorld();
                        playerGrabbingEnemyHB.Y -= 16;
                        playerGrabbingEnemyHB.Height -= 16;
                        Rectangle potentialEventHB = entity.HitboxWorld();
                        if (!potentialEventHB.Intersects(playerGrabbingEnemyHB))
                        {
                            return;
                        }
                    }
                    else if (carryingEnemy != null)
                    {
                        // While carrying, lowering the top by 16 px and trimming 16 px of height
                        // keeps the bottom fixed and drops the carried enemy's strip, so for
                        // example 100 to 146 becomes 116 to 146. The box is also widened by one
                        // pixel on each side.
                        Rectangle playerCarryingEnemyHB = HitboxWorld();
                        playerCarryingEnemyHB.Y += 16;
                        playerCarryingEnemyHB.Height -= 16;
                        playerCarryingEnemyHB.X -= 1;
                        playerCarryingEnemyHB.Width += 2;
                        Rectangle potentialEventHB = entity.HitboxWorld();
                        if (!potentialEventHB.Intersects(playerCarryingEnemyHB))
                        {
                            return;
                        }
                    }
                }

                // Each accepted hit costs exactly one point of health and plays the echo variant
                // of the sound in levels that LevelTransitionManager.isEcho reports.
                tookDamage = true;

                if (LevelTransitionManager.isEcho(Level.Name))
                    ScreenManager.audioManager.PlaySound("DamageNew 1 echo");
                else
                    ScreenManager.audioManager.PlaySound("DamageNew 1");
                health--;
                resetTimer(TimerNameType.HIT_INVINCIBLE_TIMER);
            }
        }

        /// <summary>
        /// Check for collision with doors first if its there
        /// </summary>
        /// <param name="entity"></param>
        public override void hitLeft(Entity entity)
        {
            // Checked first so that touching the end tile starts a stage switch, whatever else
            // this collision does.
            HandleAnyCollision(entity);

            if (entity is Event)
            {
                // A thrown event that hits the player's side is caught, except fire, shooter and
                // hand types. catchEnemy still refuses it when it isn't pickupAble, when hands are
                // full, or when the throw-safety timer is still running.
                if ((entity as Event).pickupGrabState == PickupGrabState.Thrown &&
                     (entity as Event).Type != EntityType.VERTICAL_FIRE &&
                     (entity as Event).Type != EntityType.SHOOTS_LEFT &&
                             (entity as Event).Type != EntityType.SHOOTS_LEFT_BLUE &&
                             (entity as Event).Type != EntityType.SHOOTS_RIGHT &&
                             (entity as Event).Type != EntityType.SHOOTS_RIGHT_BLUE &&
                    (entity as Event).Type != EntityType.LEFT_HAND && 
                     (entity as Event).Type != EntityType.RIGHT_HAND)
                    catchEnemy(entity as Event);

                // A thrown or rebounding event is caught only when its top is above the player's
                // top and nothing is carried. Once caught, no side collision is applied.
                if (((entity as Event).pickupGrabState == PickupGrabState.Rebounding || (entity as Event).pickupGrabState == PickupGrabState.Thrown) &&
                     (entity as Event).Type != EntityType.VERTICAL_FIRE &&
                     (entity as Event).Type != EntityType.SHOOTS_LEFT &&
                             (entity as Event).Type != EntityType.SHOOTS_LEFT_BLUE &&
                             (entity as Event).Type != EntityType.SHOOTS_RIGHT &&
                             (entity as Event).Type != EntityType.SHOOTS_RIGHT_BLUE &&
                    (entity as Event).Type != EntityType.LEFT_HAND &&
                    (entity as Event).Type != EntityType.RIGHT_HAND)
                {

                    Rectangle hB = HitboxWorld();
                    if (hB.Top > entity.HitboxWorld().Top &&  //Make sure the enemy is above us
                     carryingEnemy == null)
                    {
                        catchEnemy(entity as Event);
                        return;
                    }
                }
                else
                {
                    ProcessDamage(entity);
                    if((entity as Event).enemyState != EnemyState.Frozen)
                    {
                        // Unfrozen horizontal fire and boss shots are destroyed on contact. Four
                        // smoke puffs spawn at the corners of an 8 px square from the event's
                        // position, and the method returns without the base side collision.
                        if((entity as Event).Type == EntityType.HORIZONTAL_FIRE || (entity as Event).Type == EntityType.BOSS4_SHOT)
                        {
                            Level.spawnEvent(entity.Position, EntityType.SMOKE);
                            Level.spawnEvent(entity.Position + new Vector2(8, 0), EntityType.SMOKE);
                            Level.spawnEvent(entity.Position + new Vector2(8, 8), EntityType.SMOKE);
                            Level.spawnEvent(entity.Position + new Vector2(0, 8), EntityType.SMOKE);
                            Level.removeEvent((entity as Event));
                            return;
                        }
                    }
                }
            }

            // Events always get the base side response. Solid tiles stop the player only while
            // moving left, so a wall on the left doesn't stop a player moving away from it.
            if (entity is Event)
                base.hitLeft(entity);
            else if (velocity.X < 0)
                base.hitLeft(entity);
        }

        public override void hitTop(Entity entity)
        {
            HandleAnyCollision(entity);

            if (entity is Event)
            {
                // When the carried enemy itself registers as touching the player's top, it is told
                // again that it is picked up, and nothing else is done.
                if ((entity as Event) == carryingEnemy)
                {
                    (entity as Event).notifyPickup(this);
                    return;
                }
                else
                {
                    //inflict damage from events such as carfees above you

                    if ((entity as Event).Type == EntityType.CARFEE ||
                        (entity as Event).Type == EntityType.VERTICAL_FIRE ||
                        (entity as Event).Type == EntityType.BOSS4_LEG ||
                        (entity as Event).Type == EntityType.STALACTITE ||
                        (entity as Event).Type == EntityType.STALACTITE_LEFT ||
                        (entity as Event).Type == EntityType.STALACTITE_RIGHT ||
                        (entity as Event).Type == EntityType.SPIKY_MASHER_LEFT_RIGHT ||
                        (entity as Event).Type == EntityType.SPIKY_MASHER_UP_DOWN)
                        ProcessDamage(entity);
                }

                // A thrown event landing on the player's head is offered to catchEnemy. The next
                // check repeats the catch attempt under its own conditions.
                if ((entity as Event).pickupGrabState == PickupGrabState.Thrown)
                    catchEnemy(entity as Event);

                if ((entity as Event).pickupGrabState == PickupGrabState.Rebounding || (entity as Event).pickupGrabState == PickupGrabState.Thrown)
                {
                    Rectangle hB = HitboxWorld();
                    if (hB.Top > entity.HitboxWorld().Top && //Make sure the enemy is above us
                     carryingEnemy == null)
                    {
                        catchEnemy(entity as Event);
                        return;
                    }
                }

                // A gravity flipper hit while rising with empty hands is caught at once, and
                // standOnEnemy is cleared so the player doesn't stay attached to something below.
                if (carryingEnemy == null && grabbingEnemy == null &&
                    (entity as Event).Type == EntityType.GRAVITY_FLIPPER && velocity.Y < 0)
                {
                    catchEnemy(entity as Event);
                    standOnEnemy = null;
                    return;
                }

                // While carrying a gravity flipper, gravity points upward and the ceiling behaves
                // as the floor. Setting velocity.Y to +jumpSpeed and forcing a jump pushes the
                // player back away from it, the flipped-gravity version of a jump.
                if (carryingEnemy != null && carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    velocity.Y = 0;
                    resetTimer(TimerNameType.JUMP_TIMER_NAME);
                    velocity.Y += jumpSpeed;
                    forceJump = true;
                }
            }
            else
            { //Player carrying a thrown object
                // The carried chakram, lotus, shell or mace is lost when the player's head touches
                // the matching stone tile. LoseCarryingEvent animates it onto that tile.
                if (carryingEnemy != null && carryingEnemy.Type == EntityType.CHAKRAM)
                {
                    if (entity.Type == EntityType.STONE_CHAKRAM)
                    {
                        LoseCarryingEvent(entity);
                    }
                }
                else if (carryingEnemy != null && carryingEnemy.Type == EntityType.LOTUS)
                {
                    if (entity.Type == EntityType.STONE_LOTUS)
                    {
                        LoseCarryingEvent(entity);
                    }
                }
                else if (carryingEnemy != null && carryingEnemy.Type == EntityType.SHELL)
                {
                    if (entity.Type == EntityType.STONE_SHELL)
                    {
                        LoseCarryingEvent(entity);
                    }
                }
                else if (carryingEnemy != null && carryingEnemy.Type == EntityType.MACE)
                {
                    if (entity.Type == EntityType.STONE_MACE)
                    {
                        LoseCarryingEvent(entity);
                    }
                }
                else if (entity.Type == EntityType.LAST_STAGE_SPIKE || entity.Type == EntityType.DAMAGE_SPIKE2 || entity.Type == EntityType.DAMAGE_SPIKE3 || entity.Type == EntityType.STALACTITE)
                {
                    if (carryingEnemy == null)
                        ProcessDamage(entity);
                }
            }
            // Gravity of zero or less makes the ceiling a floor, so the player can jump from it
            // and comes to rest vertically. With normal gravity, hitting the ceiling forces the
            // jump timer complete, which ends the rising impulse.
            if (acceleration.Y <= 0)
            {
                //Player should be able to jump
                canJump = true;
                isOnSomething = true;
                velocity.Y = 0;
            }
            else
            {
                //Player is moving UP
                Timers[(int)TimerNameType.JUMP_TIMER_NAME].ForceComplete();
            }
        }

        /// <summary>
        /// This undoes what catchEnemy did to the player. The position drops by the carried enemy's
        /// height, the draw offset clears and the hitbox goes back to the character's size, while
        /// the enemy spins onto the stone tile.
        /// </summary>
        private void LoseCarryingEvent(Entity entity)
        {
            position = new Vector2(position.X, position.Y + carryingEnemy.HitboxWorld().Height);
            RenderOffset = new Vector2(0, 0);
            carryingEnemy.LerpAndSpinTo(entity);
            carryingEnemy = null;
            resetBoundingRectangle();
            // The stone tile's hitbox is set to 14x14 at its origin after the carried enemy is
            // sent to it.
            entity.hitbox = new Rectangle(0, 0, 14, 14);
            if (LevelTransitionManager.isEcho(Level.Name))
                ScreenManager.audioManager.PlaySound("Expanding 1 echo");
            else
                ScreenManager.audioManager.PlaySound("Expanding 1");
        }

        public override void hitBottom(Entity entity)
        {
            HandleAnyCollision(entity);

            // Landing again on the enemy already stood on keeps the player grounded and matches
            // its horizontal speed, so the player rides along.
            if(entity == standOnEnemy)
            {
                isOnSomething = true;
                velocity.X = standOnEnemy.Velocity.X;
            }

            if(velocity.Y >= 0)//make sure we are moving down not up
            {
                Rectangle hB = HitboxWorld();

                // A hard landing (falling faster than 250 while the current frame has run over 300
                // ms) spawns five smoke puffs 6 px apart, starting 10 px left of the hitbox. Each
                // puff gets a random horizontal push of -10 + i times 3 to 6, and the landing
                // sound is played once per puff.
                if (velocity.Y > 250 && CurrentAnimation.FrameList[CurrentAnimation.CurrentFrameIndex].CurrentMilliseconds > 300)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Event smoke = Level.spawnEvent(new Vector2(hB.X - 10 + (i * 6), hB.Bottom - 4), EntityType.SMOKE);
                        smoke.Acceleration = new Vector2(-10 + (i * Level.rand.Next(3, 7)), Level.rand.Next(4, 8));
                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("Landing 3 echo");
                        else
                            ScreenManager.audioManager.PlaySound("Landing 3");
                    }
                }

                // The base landing response runs only while moving down, so touching something
                // from below on the way up doesn't land the player on it.
                base.hitBottom(entity);
            }
            //landing on an enemy while riding another one bounces the player off
            if ((entity is Event) && grabbingEnemy != null)
            {
                Event currentEvt = (Event)entity;
                if (grabbingEnemy.Type == EntityType.ICE_DUDE && currentEvt.enemyState != EnemyState.Frozen)
                {
                    currentEvt.enemyState = EnemyState.Frozen;
                }
                velocity.Y = 0;
                resetTimer(TimerNameType.JUMP_TIMER_NAME);
                velocity.Y -= jumpSpeed;
                forceJump = true;
            }
            else if ((entity is Event) && standOnEnemy == null && carryingEnemy != (entity as Event))
            {
                if (carryingEnemy != null && carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    return;
                }
                standOnEnemy = entity as Event;
                velocity.X = standOnEnemy.Velocity.X;

                // The enemy's vertical scale decides how long a pickup takes: 500 ms at normal
                // size and 1000 ms for any other scale.
                if(standOnEnemy.Scale.Y == 1)
                    Timers[(int)TimerNameType.PICKUP_TIMER_NAME].MaxMilliseconds = 500;
                else
                    Timers[(int)TimerNameType.PICKUP_TIMER_NAME].MaxMilliseconds = 1000;

                // Standing on unfrozen horizontal fire hurts, detaches the player and destroys the
                // fire with four smoke puffs. Vertical fire, carfees and spiky mashers only hurt
                // and detach.
                if (standOnEnemy.enemyState != EnemyState.Frozen && standOnEnemy.Type == EntityType.HORIZONTAL_FIRE)
                {
                    ProcessDamage(entity);
                    standOnEnemy = null;
                    Level.spawnEvent(entity.Position, EntityType.SMOKE);
                    Level.spawnEvent(entity.Position + new Vector2(8, 0), EntityType.SMOKE);
                    Level.spawnEvent(entity.Position + new Vector2(8, 8), EntityType.SMOKE);
                    Level.spawnEvent(entity.Position + new Vector2(0, 8), EntityType.SMOKE);
                    Level.removeEvent(entity as Event);
                }
                else if (standOnEnemy.Type == EntityType.VERTICAL_FIRE || standOnEnemy.Type == EntityType.CARFEE ||
                    standOnEnemy.Type == EntityType.SPIKY_MASHER_UP_DOWN || standOnEnemy.Type == EntityType.SPIKY_MASHER_LEFT_RIGHT)
                {
                    ProcessDamage(entity);
                    standOnEnemy = null;
                }
            }
            else if ((entity is Event) && (entity as Event).pickupGrabState == PickupGrabState.Thrown)
            {
                return;
            }

            // Every landing that reaches this point restores the ability to jump and restarts the
            // forced jump timer.
            resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
            canJump = true;
            // Only tiles, not events, set standOnTile, end a forced jump and decide onIce, based
            // on the tile's current animation name.
            if(!(entity is Event))
            {
                standOnTile = entity;
                forceJump = false;

                if(entity.CurrentAnimation.Name == "1933")
                {
                    onIce = true;
                } else
                {
                    onIce = false;
                }

                // Spike and stalactite tiles underfoot hurt a player standing on them. A player
                // riding a drill is not hurt: the level shakes and the player bounces up with a
                // forced jump.
                if (entity.Type == EntityType.LAST_STAGE_SPIKE || entity.Type == EntityType.DAMAGE_SPIKE2 || entity.Type == EntityType.DAMAGE_SPIKE3 || entity.Type == EntityType.STALACTITE)
                {
                    if (grabbingEnemy != null)
                    {
                        if (grabbingEnemy.Type == EntityType.DRILL)
                        {
                            Level.shake(64, 0, 3, true);
                            velocity.Y = 0;
                            resetTimer(TimerNameType.JUMP_TIMER_NAME);
                            velocity.Y -= jumpSpeed;
                            forceJump = true;
                        }
                    }
                    else
                    {
                        ProcessDamage(entity);
                    }
                }

            }
        }

        /// <summary>
        /// Check for collision with doors first if its there
        /// </summary>
        /// <param name="entity"></param>
        public override void hitRight(Entity entity)
        {
            HandleAnyCollision(entity);

            if (entity is Event)
            {
                // Mirror of hitLeft for the right side. The only extra rule is that the
                // above-the-player catch also requires the event to be pickupAble.
                if ((entity as Event).pickupGrabState == PickupGrabState.Thrown &&
                     (entity as Event).Type != EntityType.VERTICAL_FIRE &&
                     (entity as Event).Type != EntityType.SHOOTS_LEFT &&
                             (entity as Event).Type != EntityType.SHOOTS_LEFT_BLUE &&
                             (entity as Event).Type != EntityType.SHOOTS_RIGHT &&
                             (entity as Event).Type != EntityType.SHOOTS_RIGHT_BLUE &&
                    (entity as Event).Type != EntityType.LEFT_HAND &&
                     (entity as Event).Type != EntityType.RIGHT_HAND)
                    catchEnemy(entity as Event);

                if (((entity as Event).pickupGrabState == PickupGrabState.Rebounding || (entity as Event).pickupGrabState == PickupGrabState.Thrown) &&
                    (entity as Event).Type != EntityType.VERTICAL_FIRE &&
                    (entity as Event).Type != EntityType.SHOOTS_LEFT &&
                            (entity as Event).Type != EntityType.SHOOTS_LEFT_BLUE &&
                            (entity as Event).Type != EntityType.SHOOTS_RIGHT &&
                            (entity as Event).Type != EntityType.SHOOTS_RIGHT_BLUE &&
                    (entity as Event).Type != EntityType.LEFT_HAND &&
                    (entity as Event).Type != EntityType.RIGHT_HAND)
                {
                    Rectangle hB = HitboxWorld();
                    if (hB.Top > entity.HitboxWorld().Top && //Make sure the enemy is above us
            carryingEnemy == null && (entity as Event).pickupAble)
                    {
                        catchEnemy(entity as Event);
                        return;
                    }
                }
                else
                {
                    ProcessDamage(entity);

                    if ((entity as Event).enemyState != EnemyState.Frozen)
                    {
                        if ((entity as Event).Type == EntityType.HORIZONTAL_FIRE || (entity as Event).Type == EntityType.BOSS4_SHOT)
                        {
                            Level.spawnEvent(entity.Position, EntityType.SMOKE);
                            Level.spawnEvent(entity.Position + new Vector2(8, 0), EntityType.SMOKE);
                            Level.spawnEvent(entity.Position + new Vector2(8, 8), EntityType.SMOKE);
                            Level.spawnEvent(entity.Position + new Vector2(0, 8), EntityType.SMOKE);
                            Level.removeEvent(entity as Event);
                            return;
                        }
                    }
                }
            }

            // As in hitLeft, tiles block only while the player moves into them, here to the right.
            if (entity is Event)
                base.hitRight(entity);
            else if (velocity.X > 0)
                base.hitRight(entity);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The end tile finishes a stage only when a warp is on offer. Sounds stop, the transition
        /// cue plays, the target is copied and all motion is zeroed so the player stays put during
        /// the transition.
        /// </summary>
        private void HandleAnyCollision(Entity entity)
        {
            if (entity.Type == EntityType.END_TILE && warpAvailable != null)
            {
                ScreenManager.audioManager.StopAllSounds();
                Level.TurnOffLevelSounds = true;
                ScreenManager.audioManager.PlaySound("Sitar_Transition");
                switchingStage = true;
                tempWarpAvailable = new WarpLocation(warpAvailable.LevelName, warpAvailable.Tileposition);
                velocity = Vector2.Zero;
                PreviousVelocity = Vector2.Zero;
                desiredPosition = position;
                moving = false;
                remainderVelocity = Vector2.Zero;
            }
        }

        /// <summary>
        /// Returns the per-life state to defaults: nothing held or stood on, no dialogue, warp or
        /// climbing, health back to 3, and a fresh 32-entry ripple array.
        /// </summary>
        public override void SoftReset()
        {
            base.SoftReset();
            moving = false;
            talking = false;
            canJump = false;
            standOnEnemy = null;
            carryingEnemy = null;
            grabbingEnemy = null;
            talkingTo = null;
            lastKnownPosition = null;
            lastTilePosition = Vector2.Zero;
            canWarp = false;
            isRunning = false;
            runningFullSpeed = false;
            health = 3;
            warpAvailable = null;
            climbing = false;
            letterPosition = 0;
            tookDamage = false;
            rippleArray = new sbyte[32];
        }

        public override void Update(GameTime gameTime)
        {
            // A held enemy can also register as the one stood on, so that link is dropped first.
            // Otherwise the standOnEnemy code below would drag the player along with its own
            // cargo.
            if (carryingEnemy != null && standOnEnemy != null && carryingEnemy == standOnEnemy)
                standOnEnemy = null;
            else if (standOnEnemy != null && grabbingEnemy != null && standOnEnemy == grabbingEnemy)
                standOnEnemy = null;

            onScreen = Camera.scaledViewPort.Intersects(HitboxWorld());

            // While a stage switch runs, this block replaces the whole update, so no physics,
            // dialogue or animation work happens.
            if (switchingStage)
            {
                // When the switch timer completes, input is unlocked, the stored warp is sent to
                // the level and motion is zeroed. switchingStage itself is not cleared here;
                // Activate clears it.
                if (isTimerDone(TimerNameType.SWITCHING_STAGE_TIMER))
                {
                    resetTimer(TimerNameType.SWITCHING_STAGE_TIMER);
                    lockedInput = false;
                    Level.setStage(tempWarpAvailable);
                    velocity = Vector2.Zero;
                    PreviousVelocity = Vector2.Zero;
                    desiredPosition = position;
                    if (Level.Players.Count > 1)
                        ScreenManager.steamSingleton.setAchievement(Achievement.ACH_IT_TAKES_TWO);
                    return;
                }

                // Each frame of the switch drives the level's off-stage transition, with a
                // tile-shrink fade in "Secret" levels and tiles blacking out one at a time
                // elsewhere.
                if (Level.Name.ToString().Contains("Secret"))
                    Level.TransitionOffStage(gameTime, LevelTransitionType.FadeToBlackTileShrink);
                else
                    Level.TransitionOffStage(gameTime, LevelTransitionType.GoBlackOneTileAtATime);
                lockInput();
                Level.switchDoorAnimations();
                // Reaching a stage switch without damage grants the no-damage achievement. Setting
                // tookDamage afterwards keeps it from being requested on every following frame of
                // the transition.
                if (!tookDamage)
                {
                    tookDamage = true;
                    ScreenManager.steamSingleton.setAchievement(Achievement.ACH_CANT_TOUCH_THIS);
                }
                updateTimer(TimerNameType.SWITCHING_STAGE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                return;
            }

            heart.Update(gameTime);
            // The dialogue box is positioned 43 px left of and 80 px above the player's position.
            dialogueBox.Position = position + new Vector2(-43, -80);
            dialogueBox.Update(gameTime);
            base.Update(gameTime);

            // Sprites face left when unflipped, so facing right means a horizontal flip.
            // HitboxWorld gives the same box either way, so the flip never moves the collision
            // box.
            switch (facing)
            {
                case Facing.right:
                    spriteEffects = SpriteEffects.FlipHorizontally;
                    break;
                case Facing.left:
                    spriteEffects = SpriteEffects.None;
                    break;
            }

            // These two timers advance only while unfinished, so once done they stay done until
            // something resets them.
            if (!isTimerDone(TimerNameType.THROW_SAFETY_TIMER))
                updateTimer(TimerNameType.THROW_SAFETY_TIMER, gameTime.ElapsedGameTime.Milliseconds);
            if (!isTimerDone(TimerNameType.SHOOT_FIRE_TIMER_NAME))
                updateTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);

            //falling below the level through an open warp switches the stage
            if (warpAvailable != null && HitboxWorld().Bottom > Level.Height * Global.TileSizeY)
            {
                ScreenManager.audioManager.StopAllSounds();
                Level.TurnOffLevelSounds = true;
                ScreenManager.audioManager.PlaySound("Sitar_Transition");
                switchingStage = true;
                tempWarpAvailable = new WarpLocation(warpAvailable.LevelName, warpAvailable.Tileposition);
                velocity = Vector2.Zero;
                PreviousVelocity = Vector2.Zero;
                desiredPosition = position;
                moving = false;
                remainderVelocity = Vector2.Zero;
                return;
            }

            // Without a warp, a hitbox whose top has passed the level's bottom edge (height in
            // tiles times Global.TileSizeY) sets health to 0.
            if (HitboxWorld().Top > Level.Height * Global.TileSizeY)
                health = 0;
            // Cleared after the fall checks, so any later use in this frame sees null unless
            // something sets it again.
            warpAvailable = null;

            if (talking)
            {
                // Each time the talking timer completes, one more character is revealed.
                // HandleInput sets its period to 16 ms while throw is held and 80 ms otherwise.
                updateTimer(TimerNameType.TALKING_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                if (isTimerDone(TimerNameType.TALKING_TIMER))
                {
                    resetTimer(TimerNameType.TALKING_TIMER);
                    if (letterPosition < dialogueArray[dialogueIndex].Length)
                    {
                        letterPosition++;
                        // The voice sample depends on who is being talked to: one group of types
                        // gets a male voice and another a female voice, each with pitch and volume
                        // taken from the revealed letter.
                        if (talkingTo.Type == EntityType.ADAM || talkingTo.Type == EntityType.BANJOMIKE || talkingTo.Type == EntityType.PARISH ||
                            talkingTo.Type == EntityType.MATCHSTICK || talkingTo.Type == EntityType.MYSTIC || talkingTo.Type == EntityType.GREEN_GUY ||
                            talkingTo.Type == EntityType.DUDE_ATTENDANT || talkingTo.Type == EntityType.WARLOCK || talkingTo.Type == EntityType.BUFFALO_DEMON)
                        {
                            if (LevelTransitionManager.isEcho(Level.Name))
                                ScreenManager.audioManager.PlaySound("MaleVoice 3 echo", getVolume(), getPitch(), 0f, false);
                            else
                                ScreenManager.audioManager.PlaySound("MaleVoice 3", getVolume(), getPitch(), 0f, false);
                        }
                        else if (talkingTo.Type == EntityType.REDGIRL || talkingTo.Type == EntityType.STEPH || talkingTo.Type == EntityType.GREENGIRL ||
                            talkingTo.Type == EntityType.RED_ATTENDANT || talkingTo.Type == EntityType.CYAN_LADY || talkingTo.Type == EntityType.KONRAD ||
                            talkingTo.Type == EntityType.LINCOLN)
                        {
                            if (LevelTransitionManager.isEcho(Level.Name))
                                ScreenManager.audioManager.PlaySound("FemaleVoice 2 echo", getVolume(), getPitch(), 0f, false);
                            else
                                ScreenManager.audioManager.PlaySound("FemaleVoice 2", getVolume(), getPitch(), 0f, false);
                        }
                        else if (talkingTo.Type.ToString() == "128" && Level.Name.ToString().Contains("Populated"))
                        {
                            ScreenManager.steamSingleton.setAchievement(Achievement.ACH_STATUE_TALK);
                            if (LevelTransitionManager.isEcho(Level.Name))
                            {
                                if (isQueen || isPrincess)
                                    ScreenManager.audioManager.PlaySound("FemaleVoice 2 echo", getVolume(), getPitch(), 0f, false);
                                else
                                    ScreenManager.audioManager.PlaySound("MaleVoice 2 echo", getVolume(), getPitch(), getPan(), false);
                            }
                            else if (isQueen || isPrincess)
                                ScreenManager.audioManager.PlaySound("FemaleVoice 2", getVolume(), getPitch(), 0f, false);
                            else
                                ScreenManager.audioManager.PlaySound("MaleVoice 2", getVolume(), getPitch(), getPan(), false);
                        }
                        else if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("MaleVoice 2 echo", getVolume(), getPitch(), getPan(), false);
                        else
                            ScreenManager.audioManager.PlaySound("MaleVoice 2", getVolume(), getPitch(), getPan(), false);
                    }
                }
            }

            if (carryingEnemy != null)
            {
                // The carried enemy is snapped above the player every frame, shown flipped
                // vertically on layer 0 and left with zero velocity, so its own physics cannot
                // pull it away.
                syncCarryingEnemyPosition();
                carryingEnemy.DesiredPosition = carryingEnemy.Position;
                carryingEnemy.Facing = facing;
                carryingEnemy.SpriteEffectsRef = spriteEffects | SpriteEffects.FlipVertically;
                carryingEnemy.Layer = 0;
                carryingEnemy.Velocity = velocity;
                carryingEnemy.IsOnSomething = isOnSomething;
                carryingEnemy.Velocity = Vector2.Zero;
                // Carrying a gravity flipper reverses gravity. Every time the flipper timer
                // completes, a vertically flipped after-image is left at the hitbox corner.
                if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    acceleration.Y = Global.accelerationY * -1;
                    updateTimer(TimerNameType.GRAVITY_FLIPPER_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                    if (isTimerDone(TimerNameType.GRAVITY_FLIPPER_TIMER))
                    {
                        Event afterImage = Level.spawnEvent(new Vector2(HitboxWorld().X, HitboxWorld().Y), EntityType.GRAVITY_FLIPPER_IMAGE);
                        afterImage.SpriteEffectsRef = SpriteEffectsRef | SpriteEffects.FlipVertically;
                        afterImage.Scale = carryingEnemy.Scale;
                        resetTimer(TimerNameType.GRAVITY_FLIPPER_TIMER);
                    }
                }
                carryingEnemy.WaterRippling = waterRippling;
            }
            else if (grabbingEnemy != null)
            {
                // offsetX centres the ridden enemy under the player: the player's hitbox centre
                // minus half the enemy's scaled hitbox centre. For example, 8 - (int)(8 * 1 / 2) =
                // 4 px.
                int offsetX = hitbox.Center.X + (int)(grabbingEnemy.hitbox.Center.X * grabbingEnemy.Scale.X / 2) * -1;
                // The enemy's bottom is aligned with the bottom of the player's enlarged hitbox,
                // so the player stands on top of it.
                grabbingEnemy.Position = new Vector2(HitboxWorld().X + offsetX, HitboxWorld().Bottom - grabbingEnemy.HitboxWorld().Height);
                grabbingEnemy.DesiredPosition = grabbingEnemy.Position;
                if (standOnTile != null)
                    grabbingEnemy.standOnTile = standOnTile;

                // The player's draw offset depends on facing, on whether the enemy is scaled above
                // 1 and on the character. The queen and princess are drawn 4 px lower, and
                // normal-size enemies are drawn 4 px to the left.
                if (facing == Facing.left)
                {
                    if (grabbingEnemy.Scale.X > 1)
                    {
                        if (isQueen || isPrincess)
                            RenderOffset = new Vector2(12, 4);
                        else
                            RenderOffset = new Vector2(12, 0);
                    }
                    else
                    {
                        if (isQueen || isPrincess)
                            RenderOffset = new Vector2(4, 4);
                        else
                            RenderOffset = new Vector2(4, 0);
                        grabbingEnemy.RenderOffset = new Vector2(-4, 0);
                    }
                }
                else if (grabbingEnemy.Scale.X > 1)
                {
                    if (isQueen || isPrincess)
                        RenderOffset = new Vector2(8, 4);
                    else
                        RenderOffset = new Vector2(8, 0);
                }
                else
                {
                    if (isQueen || isPrincess)
                        RenderOffset = new Vector2(-2, 4);
                    else
                        RenderOffset = new Vector2(-2, 0);
                    grabbingEnemy.RenderOffset = new Vector2(-4, 0);
                }

                grabbingEnemy.SpriteEffectsRef = spriteEffects;
                grabbingEnemy.Facing = facing;
                grabbingEnemy.Layer = 0;
                // Riding a gravity flipper keeps normal gravity, unlike carrying one. Its
                // after-images are spawned 20 px lower and not flipped vertically.
                if (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    acceleration.Y = Global.accelerationY;
                    updateTimer(TimerNameType.GRAVITY_FLIPPER_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                    if (isTimerDone(TimerNameType.GRAVITY_FLIPPER_TIMER))
                    {
                        Event afterImage = Level.spawnEvent(new Vector2(HitboxWorld().X, HitboxWorld().Y + 20), EntityType.GRAVITY_FLIPPER_IMAGE);
                        afterImage.SpriteEffectsRef = SpriteEffectsRef;
                        afterImage.Scale = grabbingEnemy.Scale;
                        resetTimer(TimerNameType.GRAVITY_FLIPPER_TIMER);
                    }
                }
                grabbingEnemy.WaterRippling = waterRippling;
            }
            else if (climbing)
            {
                // Climbing switches gravity off, so the player stays on the vine and only
                // HandleInput's one-pixel steps move them.
                acceleration.Y = 0;
            }
            else
            {
                acceleration.Y = Global.accelerationY;
            }

            if (standOnEnemy != null)
            {
                // Standing on an enemy moves the player by the enemy's horizontal movement this
                // frame, keeps jumping allowed and reports the contact to the enemy through its
                // hitTop.
                position = new Vector2(position.X + standOnEnemy.totalMovementVector.X, position.Y);
                desiredPosition = position;
                canJump = true;
                standOnEnemy.hitTop(this);
            }

            // Full speed means over 80% of Global.maxVelocityXRunning. For example, with a cap of
            // 100, a speed of 85 counts and 80 does not.
            runningFullSpeed = Math.Abs(Velocity.X) / Global.maxVelocityXRunning > 0.8f;

            // While invincible, Flash toggles visibility and red tint each frame, so the sprite
            // flickers. Afterwards the colour and visibility are restored.
            if (!isTimerDone(TimerNameType.HIT_INVINCIBLE_TIMER))
            {
                updateTimer(TimerNameType.HIT_INVINCIBLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                Flash();
            }
            else
            {
                color = Color.White;
                Visible = true;
            }

            //choose the animation
            if (climbing)
            {
                // Climbing moves one pixel per frame, so these tests swap poses every 5 px. For
                // example, Y 100 shows the first pose, 105 the second, and 101 to 104 keep the
                // current one.
                if (position.Y % 10 == 0)
                    SwitchAnimation(isQueen ? QUEEN_CLIMB1 : isPrincess ? PRINCESS_CLIMB1 : KING_CLIMB1);
                else if (position.Y % 5 == 0)
                    SwitchAnimation(isQueen ? QUEEN_CLIMB2 : isPrincess ? PRINCESS_CLIMB2 : KING_CLIMB2);
                RenderOffset = new Vector2(-2, 6);
            }
            else if (pickingUp())
            {
                if (isQueen)
                {
                    SwitchAnimation(QUEEN_PICKUP);
                    RenderOffset = new Vector2(0, 7);
                }
                else if (isPrincess)
                    SwitchAnimation(PRINCESS_PICKUP);
                else
                    SwitchAnimation(KING_PICKUP);

                // The pickup timer runs for 500 or 1000 ms as set on landing. When it completes it
                // is reset and either lifts the enemy stood on or turns a ridden enemy into a
                // carried one.
                updateTimer(TimerNameType.PICKUP_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                if (isTimerDone(TimerNameType.PICKUP_TIMER_NAME))
                {
                    resetTimer(TimerNameType.PICKUP_TIMER_NAME);
                    if (grabbingEnemy == null)
                        pickupEnemy();
                    else
                        switchToCarrying();
                }
            }
            else if (velocity.X == 0 && (isOnSomething || standOnEnemy != null) && !moving)
            {
                if (grabbingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_RIDE : isPrincess ? PRINCESS_RIDE : KING_RIDE);
                else if (carryingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_STANDING_CARRYING : isPrincess ? PRINCESS_STANDING_CARRYING : KING_STANDING_CARRYING);
                else
                    SwitchAnimation(isQueen ? QUEEN_STANDING : isPrincess ? PRINCESS_STANDING : KING_STANDING);
            }
            else if (velocity.X != 0 && (isOnSomething || standOnEnemy != null) && moving)
            {
                if (carryingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_CARRY : isPrincess ? PRINCESS_CARRY : KING_CARRY);
                else if (grabbingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_RIDE : isPrincess ? PRINCESS_RIDE : KING_RIDE);
                else
                    SwitchAnimation(isQueen ? QUEEN_WALK : isPrincess ? PRINCESS_WALK : KING_WALK);
            }
            else if (velocity.X != 0 && (isOnSomething || standOnEnemy != null) && !moving)
            {
                if (carryingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_STANDING_CARRYING : isPrincess ? PRINCESS_STANDING_CARRYING : KING_STANDING_CARRYING);
                else if (grabbingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_RIDE : isPrincess ? PRINCESS_RIDE : KING_RIDE);
                else
                    SwitchAnimation(isQueen ? QUEEN_STANDING : isPrincess ? PRINCESS_STANDING : KING_STANDING);
            }
            else if (velocity.Y < 0 && !isOnSomething)
            {
                if (carryingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_CARRY_JUMP : isPrincess ? PRINCESS_CARRY_JUMP : KING_CARRY_JUMP);
                else if (grabbingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_RIDE_JUMP : isPrincess ? PRINCESS_RIDE_JUMP : KING_RIDE_JUMP);
                else
                    SwitchAnimation(isQueen ? QUEEN_JUMP : isPrincess ? PRINCESS_JUMP : KING_JUMP);
            }
            else if (velocity.Y > 0 && !isOnSomething)
            {
                if (carryingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_CARRY_FALL : isPrincess ? PRINCESS_CARRY_FALL : KING_CARRY_FALL);
                else if (grabbingEnemy != null)
                    SwitchAnimation(isQueen ? QUEEN_GRAB_FALL : isPrincess ? PRINCESS_GRAB_FALL : KING_GRAB_FALL);
                else
                    SwitchAnimation(isQueen ? QUEEN_FALL : isPrincess ? PRINCESS_FALL : KING_FALL);
            }

            //stop standing on an enemy we no longer touch
            if (standOnEnemy != null)
            {
                Rectangle hB = HitboxWorld();
                // The feet box is the hitbox extended 2 px downward. Once it no longer touches the
                // enemy, the player stops standing on it.
                Rectangle feetHB = new Rectangle(hB.X, hB.Y, hB.Width, hB.Height + 2);
                if (!feetHB.Intersects(standOnEnemy.HitboxWorld()))
                    standOnEnemy = null;
            }

            //stop climbing at the top of the vine
            if (climbing)
            {
                Rectangle hB = HitboxWorld();
                // Climbing ends once no tile exists 6 px above the hitbox top, the top of the
                // vine.
                Vector2 tilePosition = Level.convertPositionToTilePosition(new Vector2(hB.Center.X, hB.Top - 6));
                Entity tileAbove = Level.getTile((int)tilePosition.X, (int)tilePosition.Y);
                if (tileAbove == null)
                {
                    climbing = false;
                    RenderOffset = Vector2.Zero;
                }
            }

            // Rain pushes the player with 1.5 times the rain's horizontal acceleration. In that
            // case the water and current checks are skipped and waterRippling keeps its last
            // value.
            Event rain = Level.getFirstInstanceOf(EntityType.RAIN);
            if (rain != null && !switchingStage)
            {
                acceleration.X = rain.Acceleration.X * 1.5f;
            }
            else if (isOnSomething && acceleration.Y > 0)
            {
                Rectangle hB = HitboxWorld();
                waterRippling = false;
                // The tile just above the feet decides water effects. Deep water ripples (any other
                // footing ends it) and currents push at ±550. Impassable tiles are ignored.
                Vector2 tilePosition = Level.convertPositionToTilePosition(new Vector2(hB.Center.X, hB.Bottom - 5));
                Entity tileUnderFeet = Level.getTile((int)tilePosition.X, (int)tilePosition.Y);
                if (tileUnderFeet != null && tileUnderFeet.CollisionType != CollisionType.Impassable)
                {
                    switch (tileUnderFeet.Type)
                    {
                        case EntityType.WATER2:
                        case EntityType.WATER3:
                            waterRippling = true;
                            break;
                        case EntityType.FLOWING_RIGHT1:
                        case EntityType.FLOWING_RIGHT2:
                            acceleration.X = 550;
                            break;
                        case EntityType.FLOWING_LEFT1:
                        case EntityType.FLOWING_LEFT2:
                            acceleration.X = -550;
                            break;
                        case EntityType.FLOWING_DOWN1:
                        case EntityType.FLOWING_DOWN2:
                            acceleration.X = 0;
                            break;
                        default:
                            acceleration.X = 0;
                            break;
                    }
                }
            }
            else
            {
                acceleration.X = 0;
                waterRippling = false;
            }

            if (waterRippling)
            {
                // Staying in deep water lets the underwater timer complete and deal one point of
                // damage through ProcessDamage(null). Any frame out of the water resets the timer,
                // so the time in water must be continuous.
                updateTimer(TimerNameType.UNDERWATER_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                if (isTimerDone(TimerNameType.UNDERWATER_TIMER_NAME))
                {
                    resetTimer(TimerNameType.UNDERWATER_TIMER_NAME);
                    ProcessDamage(null);
                    ScreenManager.steamSingleton.setAchievement(Achievement.ACH_UNDERWATER_DAMAGE);
                    return;
                }
            }
            else
            {
                resetTimer(TimerNameType.UNDERWATER_TIMER_NAME);
            }
        }

        public bool pickingUp()
        {
            // A pickup is in progress while the pickup timer holds any elapsed time. The first updateTimer
            // of 16 ms on a pickup press starts it, and resetting the timer ends it.
            return Timers[(int)TimerNameType.PICKUP_TIMER_NAME].CurrentMilliseconds > 0;
        }

        private void syncCarryingEnemyPosition()
        {
            // offsetX is used only for oversized carried enemies and shifts them 5 px toward the
            // facing side, left or right.
            int offsetX = facing == Facing.left ? -5 : 5;
            Rectangle hB = HitboxWorld();
            // Placement is relative to the top of the player's combined hitbox, which already
            // includes the carried enemy's height after catchEnemy or pickupEnemy. The enemy sits
            // 2 px above it, 5 px for the princess, and the player's horizontal draw offset is
            // adjusted for the character and the enemy's size.
            bool normalSize = carryingEnemy.Scale == Vector2.One;

            if (isQueen)
            {
                if (facing == Facing.right)
                {
                    renderOffset.X = normalSize ? 0 : 8;
                    carryingEnemy.Position = normalSize ? new Vector2(hB.X + 2, hB.Top - 2) : new Vector2(hB.X + offsetX, hB.Top - 2);
                }
                else
                {
                    renderOffset.X = normalSize ? 0 : 5;
                    carryingEnemy.Position = normalSize ? new Vector2(hB.X - 2, hB.Top - 2) : new Vector2(hB.X + offsetX, hB.Top - 2);
                }
            }
            else if (isPrincess)
            {
                if (facing == Facing.left)
                    renderOffset.X = normalSize ? 2 : 5;
                else
                    renderOffset.X = normalSize ? -2 : 5;
                carryingEnemy.Position = normalSize ? new Vector2(hB.X, hB.Top - 5) : new Vector2(hB.X - 2, hB.Top - 5);
            }
            else
            {
                renderOffset.X = normalSize ? 0 : 5;
                carryingEnemy.Position = normalSize ? new Vector2(hB.X, hB.Top - 2) : new Vector2(hB.X - 2, hB.Top - 3);
            }
        }

        /// <summary>
        /// Letters of the dialogue are voiced, everything else is silent
        /// </summary>
        private float getVolume()
        {
            // Only upper-case letters make a sound, because volume is 1 for 'A' to 'Z' and 0
            // otherwise. Update calls this after advancing letterPosition, so it looks at the next
            // unshown character, and the end of a page is silent.
            float volume = 0;
            if (dialogueArray[dialogueIndex].Length > letterPosition)
            {
                char letter = dialogueArray[dialogueIndex][letterPosition];
                volume = (letter >= 'A' && letter <= 'Z') ? 1 : 0;
            }
            return volume;
        }

        private float getPan()
        {
            // The pan sweeps in 0.1 steps between about -1 and 1. For example, 0.85 rising becomes
            // 0.95, the next call finds it above 0.9, turns around and returns 0.85.
            if (pan > 0.9)
                growing = false;
            else if (pan < -0.9)
                growing = true;

            if (growing)
                pan += 0.1f;
            else
                pan -= 0.1f;
            return pan;
        }

        private float getPitch()
        {
            float pitch = 0;
            if (dialogueArray[dialogueIndex].Length > letterPosition)
            {
                // Letters fall into three groups: some lower the voice pitch by 0.3, others raise
                // it by 0.3, and the rest, including punctuation and spaces, use the neutral
                // pitch.
                switch (dialogueArray[dialogueIndex][letterPosition])
                {
                    case 'F':
                    case 'H':
                    case 'J':
                    case 'K':
                    case 'O':
                    case 'R':
                    case 'U':
                        pitch = -0.3f;
                        break;
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'G':
                    case 'P':
                    case 'T':
                    case 'V':
                    case 'X':
                    case 'Z':
                        pitch = 0.3f;
                        break;
                    default:
                        pitch = 0;
                        break;
                }
            }
            return pitch;
        }

        private void Flash()
        {
            // Called each frame while invincible, so visibility and the red tint swap every frame.
            Visible = !Visible;
            if (color == Color.White)
                color = Color.Red;
            else
                color = Color.White;
        }

        public override void Draw(SpriteBatch drawer)
        {
            base.Draw(drawer);

            // One heart is drawn per health point, stacked 20 px downward from 16 px below the
            // view's top. Hearts sit at view X + 300 - 18 × playerIndex, so player 1's column is
            // at +282 and player 2's at +264.
            for (int i = 0; i < health; i++)
            {
                drawer.Draw(texture, new Vector2(Camera.viewPort.X - playerIndex * 18 + 300, Camera.viewPort.Y + 16 + i * 20),
                    heart.SourceRectangle, heart.Color, heart.Rotation, heart.Origin, heart.Scale, heart.SpriteEffectsRef, heart.Layer);
            }

            // The text is the current page cut to the revealed letters, drawn 5 px inside the
            // dialogue box.
            if (talking && dialogueArray != null)
            {
                dialogueBox.Draw(drawer);
                drawer.DrawString(font, dialogueArray[dialogueIndex].Substring(0, letterPosition), dialogueBox.Position + new Vector2(5, 5),
                    Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            // In debug mode, the player's hitbox and any carried enemy's hitbox are outlined in
            // red.
            if (Global.debug)
            {
                drawer.Draw(texture, HitboxWorld(), Frame.getRectangle("143"), Color.Red, 0, Vector2.Zero, spriteEffects, layer);
                if (carryingEnemy != null)
                    drawer.Draw(texture, carryingEnemy.HitboxWorld(), Frame.getRectangle("143"), Color.Red, 0, Vector2.Zero, spriteEffects, layer);
            }
        }

        public void HandleInput(InputState input, PlayerIndex playerIndex)
        {
            if (lockedInput)
                return;

            if (talking)
            {
                // While talking, the player is held still in the standing pose, and no movement,
                // jump or pickup input is read.
                Velocity = Vector2.Zero;
                SwitchAnimation(isQueen ? QUEEN_STANDING : isPrincess ? PRINCESS_STANDING : KING_STANDING);

                // The dialogue is rebuilt from talkingTo.Dialogue on every frame, so the
                // replacements below never stack up on already-changed text.
                string dialogue = talkingTo.Dialogue;
                if (playerSelection == PlayerSelection.Queen)
                {
                    // Order matters. Queen references become YOU before KING becomes QUEEN, so
                    // "THE KING AND THE QUEEN ARE" turns into "THE QUEEN AND YOU ARE". The last
                    // two replacements set the "DISFIGURE THE QUEEN" phrase to KING and extend the
                    // begging line.
                    dialogue = dialogue.Replace(" THE QUEEN ", " YOU ");
                    dialogue = dialogue.Replace(" QUEEN ", " YOU ");
                    dialogue = dialogue.Replace(" KING ", " QUEEN ");
                    dialogue = dialogue.Replace("QUEEN.", " YOU.");
                    dialogue = dialogue.Replace("KING.", " QUEEN.");
                    dialogue = dialogue.Replace("DISFIGURE THE QUEEN", "DISFIGURE THE KING");
                    dialogue = dialogue.Replace(" I BEG OF YOU.", " I BEG OF YOU, MY BELOVED.");
                }
                else if (playerSelection == PlayerSelection.KingAndQueen)
                {
                    // With both characters playing, the queen hears herself as YOU, and the king
                    // is addressed as "KING AND QUEEN" for both players.
                    if (isQueen)
                    {
                        if (dialogue.Contains("THE QUEEN"))
                            dialogue = dialogue.Replace(" THE QUEEN ", " YOU ");
                        else
                            dialogue = dialogue.Replace(" QUEEN ", " YOU ");
                    }
                    dialogue = dialogue.Replace(" KING ", " KING AND QUEEN ");
                    dialogue = dialogue.Replace("KING.", "KING AND QUEEN.");
                }

                // The text is split into pages that fit the dialogue box's source rectangle, with
                // a 2 px margin at scale 1.
                dialogueArray = Global.fitTextToTextbox(font, dialogueBox.SourceRectangle, new Vector2(2, 2), Vector2.One, dialogue);

                //holding throw speeds up the text
                if (input.IsButtonDown(controllerBinding.getThrowButton(), playerIndex) || input.IsKeyDown(controllerBinding.getThrowKey(), playerIndex))
                    Timers[(int)TimerNameType.TALKING_TIMER].MaxMilliseconds = 16;
                else
                    Timers[(int)TimerNameType.TALKING_TIMER].MaxMilliseconds = 80;

                // A fresh throw press acts only on a fully revealed page: it either moves to the
                // next page or, on the last page, ends the conversation. A partly shown page can
                // only be sped up by holding the button.
                if (input.IsNewButtonPress(controllerBinding.getThrowButton(), playerIndex) || input.IsNewKeyPress(controllerBinding.getThrowKey(), playerIndex))
                {
                    // For the warlock, the first page's press stops all sounds, and later presses
                    // start the game music if it isn't already playing.
                    if (talkingTo.Type == EntityType.WARLOCK)
                    {
                        if (dialogueIndex == 0)
                            ScreenManager.audioManager.StopAllSounds();
                        else
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("2 - Game Start", 0.5f, 0f, 0f);
                    }

                    if (dialogueIndex + 1 >= dialogueArray.Count && letterPosition >= dialogueArray[dialogueIndex].Length)
                    {
                        // Finishing the warlock's speech shows the blue tiles, plays his dying
                        // animation held on its last frame and clears his dialogue so he can't be
                        // talked to again. The buffalo demon is cleared the same way and removed
                        // from the level.
                        if (talkingTo.Type == EntityType.WARLOCK)
                        {
                            Level.SetBlueTilesVisible(true);
                            talkingTo.SwitchAnimation("WarlockDyingFlesh");
                            talkingTo.CurrentAnimation.HoldLastFrame = true;
                            talkingTo.CurrentAnimation.Looped = false;
                            talkingTo.Dialogue = null;
                        }
                        else if (talkingTo.Type == EntityType.BUFFALO_DEMON)
                        {
                            talkingTo.CurrentAnimation.HoldLastFrame = true;
                            talkingTo.CurrentAnimation.Looped = false;
                            talkingTo.Dialogue = null;
                            Level.removeEvent(talkingTo);
                        }
                        // Ending a conversation clears the page and letter counters, so the next
                        // one starts from the beginning.
                        talking = false;
                        talkingTo = null;
                        dialogueIndex = 0;
                        letterPosition = 0;
                    }
                    else if (letterPosition >= dialogueArray[dialogueIndex].Length)
                    {
                        letterPosition = 0;
                        dialogueIndex++;
                    }
                }
            }
            else if (!pickingUp())
            {
                //pick up, grab, throw and release
                if ((isOnSomething || standOnEnemy != null) &&
                    (input.IsNewButtonPress(controllerBinding.getPickupButton(), playerIndex) || input.IsNewKeyPress(controllerBinding.getPickupKey(), playerIndex)))
                {
                    // On the ground, pickup does one of three things. It starts a timed lift of a
                    // pickupAble enemy stood on, since a 16 ms tick makes pickingUp true. It turns
                    // a carried enemy into a ridden one when Global.canGrab allows. Or it starts
                    // the timed switch from riding to carrying.
                    if (carryingEnemy == null && standOnEnemy != null && standOnEnemy.pickupAble)
                        updateTimer(TimerNameType.PICKUP_TIMER_NAME, 16);
                    else if (carryingEnemy != null && Global.canGrab)
                        grabEnemy();
                    else if (grabbingEnemy != null)
                        updateTimer(TimerNameType.PICKUP_TIMER_NAME, 16);
                }
                else if (input.IsNewButtonPress(controllerBinding.getPickupButton(), playerIndex) || input.IsNewKeyPress(controllerBinding.getPickupKey(), playerIndex))
                {
                    // In the air, these changes happen at once with no pickup animation.
                    if (carryingEnemy != null && Global.canGrab)
                        grabEnemy();
                    else if (grabbingEnemy != null)
                        switchToCarrying();
                }
                else if (carryingEnemy != null &&
                    (input.IsNewButtonPress(controllerBinding.getThrowButton(), playerIndex) || input.IsNewKeyPress(controllerBinding.getThrowKey(), playerIndex)))
                {
                    ThrowEnemy();
                }
                else if (grabbingEnemy != null &&
                    (input.IsNewButtonPress(controllerBinding.getThrowButton(), playerIndex) || input.IsNewKeyPress(controllerBinding.getThrowKey(), playerIndex)))
                {
                    ReleaseEnemy();
                }

                //running
                if ((isOnSomething || isRunning) &&
                    (input.IsButtonDown(controllerBinding.getPickupButton(), playerIndex) || input.IsKeyDown(controllerBinding.getPickupKey(), playerIndex)))
                {
                    isRunning = true;
                    walkSpeed = (int)MathHelper.SmoothStep(walkSpeed, Global.runSpeed, 0.1f);
                    drag.X = Global.dragXRunning;
                }
                else
                {
                    isRunning = false;
                    walkSpeed = Global.walkSpeed;
                    drag.X = Global.dragX;
                }

                // canWarp becomes true after any change of tile, and the stored tile is updated
                // each frame.
                if (lastTilePosition != Level.convertPositionToTilePosition(position))
                    canWarp = true;
                lastTilePosition = Level.convertPositionToTilePosition(position);

                //jumping
                if ((canJump || climbing) &&
                    (input.IsButtonDown(controllerBinding.getJumpButton(), playerIndex) || input.IsKeyDown(controllerBinding.getJumpKey(), playerIndex) || forceJump))
                {
                    if (climbing)
                    {
                        climbing = false;
                        RenderOffset = Vector2.Zero;
                    }

                    // The jump sound plays only on the first frame of a jump, while the jump timer
                    // is still at zero. Each frame the button is held adds 16 ms to that timer.
                    if (millisecondsComplete(TimerNameType.JUMP_TIMER_NAME) == 0)
                    {
                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("JumpRemix 4 echo");
                        else
                            ScreenManager.audioManager.PlaySound("JumpRemix 4");
                    }
                    updateTimer(TimerNameType.JUMP_TIMER_NAME, 16);

                    // A forced jump, from a bounce or ceiling rebound, adds the jump impulse each
                    // frame until its own timer completes, against whichever way gravity points.
                    // Above Global.maxVelocityX horizontal speed, it always adds the upward
                    // running jump speed instead.
                    if (forceJump)
                    {
                        updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                        isOnSomething = false;
                        if (Math.Abs(velocity.X) <= Global.maxVelocityX)
                        {
                            if (acceleration.Y >= 0)
                                velocity.Y -= jumpSpeed;
                            else
                                velocity.Y += jumpSpeed;
                        }
                        else
                        {
                            velocity.Y -= Global.runningJumpSpeed;
                        }

                        if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                        {
                            resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                            forceJump = false;
                        }
                    }
                    else if (!isTimerDone(TimerNameType.JUMP_TIMER_NAME) && (velocity.Y <= 0 || velocity.Y >= 0 || standOnEnemy != null))
                    {
                        isOnSomething = false;
                        if (standOnEnemy != null)
                        {
                            standOnEnemy = null;
                            position = new Vector2(position.X, position.Y - 3);
                            velocity = new Vector2(velocity.X, 0);
                        }

                        if (acceleration.Y >= 0)
                            velocity.Y -= jumpSpeed;
                        else if (acceleration.Y < 0)
                            velocity.Y += jumpSpeed;
                    }
                }
                else
                {
                    // Releasing jump, or being unable to jump, resets the jump timer and removes
                    // the ability to jump until the next landing.
                    canJump = false;
                    resetTimer(TimerNameType.JUMP_TIMER_NAME);
                }

                //entering a door
                if (isOnSomething && warpAvailable != null && !Level.hideDoor && carryingEnemy == null && grabbingEnemy == null &&
                    (input.IsButtonDown(controllerBinding.getUpButton2(), playerIndex) || input.IsButtonDown(controllerBinding.getUpButton(), playerIndex) || input.IsKeyDown(controllerBinding.getUpKey(), playerIndex)))
                {
                    ScreenManager.audioManager.StopAllSounds();
                    Level.TurnOffLevelSounds = true;
                    ScreenManager.audioManager.PlaySound("Sitar_Transition");
                    switchingStage = true;
                    tempWarpAvailable = new WarpLocation(warpAvailable.LevelName, warpAvailable.Tileposition);
                    velocity = Vector2.Zero;
                    PreviousVelocity = Vector2.Zero;
                    desiredPosition = position;
                    moving = false;
                    remainderVelocity = Vector2.Zero;
                    return;
                }

                //climbing and walking
                if (climbing)
                {
                    // On a vine, up and down move the player one pixel per frame and the climb
                    // sound plays at its timer's rhythm.
                    if (input.IsButtonDown(controllerBinding.getUpButton(), playerIndex) || input.IsButtonDown(controllerBinding.getUpButton2(), playerIndex) || input.IsKeyDown(controllerBinding.getUpKey(), playerIndex))
                    {
                        position = new Vector2(position.X, position.Y - 1);
                        desiredPosition = new Vector2(position.X, position.Y - 1);
                        HandleClimbSound();
                    }
                    else if (input.IsButtonDown(controllerBinding.getDownButton(), playerIndex) || input.IsButtonDown(controllerBinding.getDownButton2(), playerIndex) || input.IsKeyDown(controllerBinding.getDownKey(), playerIndex))
                    {
                        HandleClimbSound();
                        position = new Vector2(position.X, position.Y + 1);
                        desiredPosition = new Vector2(position.X, position.Y + 1);
                    }
                }
                else if (input.LeftThumbstickX(playerIndex) < -0.4 || input.IsButtonDown(controllerBinding.getLeftButton2(), playerIndex) || input.IsKeyDown(controllerBinding.getLeftKey(), playerIndex))
                {
                    // Reversing from rightward motion spawns a skid puff 20 px right of the
                    // hitbox, at the feet under normal gravity or at the head when gravity is
                    // flipped, pushed rightward at random.
                    if (velocity.X > 0)
                    {
                        //skid smoke when turning around
                        Rectangle hB = HitboxWorld();
                        Event smoke;
                        if (acceleration.Y > 0)
                            smoke = Level.spawnEvent(new Vector2(hB.X + 20, hB.Bottom - Level.rand.Next(3, 7)), EntityType.SMOKE);
                        else
                            smoke = Level.spawnEvent(new Vector2(hB.X + 20, hB.Top - Level.rand.Next(1, 5)), EntityType.SMOKE);
                        smoke.Acceleration = new Vector2(Level.rand.Next(40, 70), Level.rand.Next(4, 8));

                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("SmokeSpawn 1 echo", 0.2f, 1f, 0f, false);
                        else
                            ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 0.2f, 1f, 0f, false);
                    }

                    // Each frame adds walkSpeed to the horizontal speed. Drag and the velocity cap
                    // from ProcessType limit it elsewhere.
                    velocity.X -= walkSpeed;
                    if (standOnEnemy != null)
                    {
                        // On an enemy, the player is snapped to stand on its top and stepped along
                        // directly: 2 px on an enemy whose horizontal speed cap is zero and 1 px
                        // otherwise.
                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                        int step = standOnEnemy.MaxVelocity.X == 0 ? 2 : 1;
                        position = new Vector2(position.X - step, position.Y);
                        desiredPosition = position;
                    }
                    facing = Facing.left;
                    moving = true;
                }
                else if (input.LeftThumbstickX(playerIndex) > 0.4 || input.IsButtonDown(controllerBinding.getRightButton2(), playerIndex) || input.IsKeyDown(controllerBinding.getRightKey(), playerIndex))
                {
                    // Mirror of the left-turn skid: the puff appears 10 px left of the hitbox and
                    // is pushed leftward.
                    if (velocity.X < 0)
                    {
                        //skid smoke when turning around
                        Rectangle hB = HitboxWorld();
                        Event smoke;
                        if (acceleration.Y > 0)
                            smoke = Level.spawnEvent(new Vector2(hB.X - 10, hB.Bottom - Level.rand.Next(3, 7)), EntityType.SMOKE);
                        else
                            smoke = Level.spawnEvent(new Vector2(hB.X - 10, hB.Top - Level.rand.Next(1, 4)), EntityType.SMOKE);
                        smoke.Acceleration = new Vector2(Level.rand.Next(-70, -40), Level.rand.Next(4, 8));

                        if (LevelTransitionManager.isEcho(Level.Name))
                            ScreenManager.audioManager.PlaySound("SmokeSpawn 1 echo", 0.2f, 1f, 0f, false);
                        else
                            ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 0.2f, 1f, 0f, false);
                    }

                    velocity.X += walkSpeed;
                    if (standOnEnemy != null)
                    {
                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                        int step = standOnEnemy.MaxVelocity.X == 0 ? 2 : 1;
                        position = new Vector2(position.X + step, position.Y);
                        desiredPosition = position;
                    }
                    facing = Facing.right;
                    moving = true;
                }
                else
                {
                    // With no direction held, horizontal speed is halved every frame on normal
                    // ground, which stops the player quickly, but kept on ice. On an enemy the
                    // player is held to its top instead.
                    if (standOnEnemy != null)
                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                    else if (!onIce)
                        velocity.X /= 2;
                    moving = false;
                }

                //talking and starting to climb
                if (carryingEnemy == null && grabbingEnemy == null &&
                    (input.IsButtonDown(controllerBinding.getUpButton(), playerIndex) || input.IsButtonDown(controllerBinding.getUpButton2(), playerIndex) || input.IsKeyDown(controllerBinding.getUpKey(), playerIndex)))
                {
                    // Up with empty hands starts a conversation with an overlapping event that has
                    // dialogue, but only on the ground and only while no player in the level is
                    // already talking.
                    Event nearbyEvent = Level.getEventAtPosition(HitboxWorld());
                    bool someoneTalking = false;
                    for (int i = 0; i < Level.Players.Count; i++)
                    {
                        if (Level.Players[i].talking)
                        {
                            someoneTalking = true;
                            break;
                        }
                    }

                    if (nearbyEvent != null && nearbyEvent.Dialogue != null && isOnSomething && !someoneTalking)
                    {
                        talking = true;
                        talkingTo = nearbyEvent;
                    }

                    // Climbing starts when the tile at the hitbox centre is a middle or bottom
                    // vine tile. The player faces right, stops moving and is shifted so its centre
                    // lines up with the vine's centre.
                    Vector2 tilePosition = Level.convertPositionToTilePosition(new Vector2(HitboxWorld().Center.X, HitboxWorld().Center.Y));
                    Entity vine = Level.getTile((int)tilePosition.X, (int)tilePosition.Y);
                    if (vine != null && (vine.Type == EntityType.VINE_MIDDLE || vine.Type == EntityType.VINE_BOTTOM))
                    {
                        if (!climbing)
                            SwitchAnimation(isQueen ? QUEEN_CLIMB1 : isPrincess ? PRINCESS_CLIMB1 : KING_CLIMB1);
                        climbing = true;
                        facing = Facing.right;
                        velocity = Vector2.Zero;

                        //center the player on the vine
                        int vineCenter = (int)vine.Position.X + vine.CurrentAnimation.SourceRectangle.Width / 2;
                        int playerCenter = HitboxWorld().X + HitboxWorld().Width / 2;
                        int shift = vineCenter - playerCenter;
                        desiredPosition = new Vector2(desiredPosition.X + shift, desiredPosition.Y);
                        Position = new Vector2(Position.X + shift, Position.Y);
                        vine.VineWiggling = true;
                    }
                }
            }

            // Held enemies are placed again after this frame's input has moved the player, so they
            // stay exactly in step.
            if (carryingEnemy != null)
            {
                syncCarryingEnemyPosition();
                carryingEnemy.DesiredPosition = carryingEnemy.Position;
            }
            else if (grabbingEnemy != null)
            {
                int offsetX = hitbox.Center.X + (int)(grabbingEnemy.hitbox.Center.X * grabbingEnemy.Scale.X / 2) * -1;
                grabbingEnemy.Position = new Vector2(HitboxWorld().X + offsetX, HitboxWorld().Bottom - grabbingEnemy.HitboxWorld().Height);
                grabbingEnemy.DesiredPosition = grabbingEnemy.Position;
            }
        }

        private void HandleClimbSound()
        {
            // Climb sounds are paced by a timer that advances 16 ms for each frame spent moving on
            // the vine.
            updateTimer(TimerNameType.CLIMB_TIMER_NAME, 16);
            if (isTimerDone(TimerNameType.CLIMB_TIMER_NAME))
            {
                resetTimer(TimerNameType.CLIMB_TIMER_NAME);
                ScreenManager.audioManager.PlaySound("climb 2", 0.5f);
            }
        }

        /// <summary>
        /// The hitbox is not rebuilt here because riding already made it include the enemy's
        /// height. Only the draw offset changes, down by that height.
        /// </summary>
        private void switchToCarrying()
        {
            carryingEnemy = grabbingEnemy;
            grabbingEnemy = null;
            carryingEnemy.notifyPickup(this);
            RenderOffset = new Vector2(0, carryingEnemy.HitboxWorld().Height);
            isOnSomething = false;

            // Switching to carrying a gravity flipper resets the immunity timer checked in
            // ProcessDamage.
            if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
            {
                if (LevelTransitionManager.isEcho(Level.Name))
                    ScreenManager.audioManager.PlaySound("GravityFlip 1 echo");
                else
                    ScreenManager.audioManager.PlaySound("GravityFlip 1");
                resetTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME);
            }
        }

        public void ReleaseEnemy()
        {
            if (grabbingEnemy != null)
            {
                // Letting go in the air, or off a gravity flipper falling faster than 260, makes
                // the player jump off and leaves the enemy airborne. On the ground, the player
                // instead ends up standing on the released enemy.
                if (!isOnSomething || (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER && velocity.Y > 260))
                {
                    velocity.Y = 0;
                    resetTimer(TimerNameType.JUMP_TIMER_NAME);
                    velocity.Y -= jumpSpeed;
                    forceJump = true;
                    grabbingEnemy.IsOnSomething = false;
                    ScreenManager.steamSingleton.setAchievement(Achievement.ACH_I_CAN_FLY);
                }
                else
                {
                    standOnEnemy = grabbingEnemy;
                    grabbingEnemy.checkForPitsNoSnapCheck();
                }

                // The enemy is told it is released and nudged 4 px left, and the player's hitbox
                // and draw offset return to the character's defaults.
                grabbingEnemy.notifyNotGrabbed(this);
                grabbingEnemy.Position += new Vector2(-4, 0);
                grabbingEnemy.DesiredPosition = grabbingEnemy.Position;
                grabbingEnemy = null;
                RenderOffset = Vector2.Zero;
                resetBoundingRectangle();
            }
        }

        public void catchEnemy(Event enemy)
        {
            // Catching needs a pickupAble enemy, empty hands and a completed throw-safety timer,
            // so a player cannot catch the enemy they just threw.
            if (enemy.pickupAble && carryingEnemy == null && grabbingEnemy == null && isTimerDone(TimerNameType.THROW_SAFETY_TIMER))
            {
                carryingEnemy = enemy;
                grabbingEnemy = null;
                carryingEnemy.notifyPickup(this);
                // The player is raised by the enemy's height and the hitbox grows to cover both.
                // For example, a 16x23 player catching a 16x14 enemy moves up 14 px and gets a
                // 16x37 box. The draw offset moves the sprite down by the same 14 px.
                position = new Vector2(position.X, position.Y - carryingEnemy.HitboxWorld().Height);
                desiredPosition = position;
                hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width, hitbox.Height + carryingEnemy.HitboxWorld().Height);
                RenderOffset = new Vector2(0, carryingEnemy.HitboxWorld().Height);

                if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("GravityFlip 1 echo");
                    else
                        ScreenManager.audioManager.PlaySound("GravityFlip 1");
                }
            }
        }

        public void pickupEnemy()
        {
            // A pickup succeeds only when the enemy stood on is pickupAble and in the
            // NotGrabbedPickedUpThrownRebouding state. Oversized enemies make the combined box 4
            // px narrower than the enemy.
            if (standOnEnemy != null && standOnEnemy.pickupAble && standOnEnemy.pickupGrabState == PickupGrabState.NotGrabbedPickedUpThrownRebouding)
            {
                carryingEnemy = standOnEnemy;
                standOnEnemy = null;
                grabbingEnemy = null;
                carryingEnemy.notifyPickup(this);
                position = new Vector2(position.X, position.Y - carryingEnemy.HitboxWorld().Height);
                RenderOffset = new Vector2(0, carryingEnemy.HitboxWorld().Height);

                if (carryingEnemy.Scale.X == 1)
                    hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width, hitbox.Height + carryingEnemy.HitboxWorld().Height);
                else
                    hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width - 4, hitbox.Height + carryingEnemy.HitboxWorld().Height);
                isOnSomething = false;

                if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("GravityFlip 1 echo");
                    else
                        ScreenManager.audioManager.PlaySound("GravityFlip 1");
                    resetTimer(TimerNameType.SHOOT_FIRE_TIMER_NAME);
                    isOnSomething = false;
                }
                else if (LevelTransitionManager.isEcho(Level.Name))
                {
                    ScreenManager.audioManager.PlaySound("Pickup 2 echo", 0.8f, 0f, 0f, false);
                }
                else
                {
                    ScreenManager.audioManager.PlaySound("Pickup 2", 0.8f, 0f, 0f, false);
                }
            }
            else if (standOnEnemy != null && standOnEnemy.pickupAble && standOnEnemy.pickupGrabState == PickupGrabState.PickedUp)
            {
                standOnEnemy = null;
                resetTimer(TimerNameType.PICKUP_TIMER_NAME);
                resetBoundingRectangle();
            }
            else
            {
                resetTimer(TimerNameType.PICKUP_TIMER_NAME);
                resetBoundingRectangle();
            }
        }

        /// <summary>
        /// The player is lifted onto the enemy and the hitbox is stretched to include it. The
        /// queen's box is 2 px shorter, and oversized enemies make it 4 px narrower.
        /// </summary>
        public void grabEnemyUnderneath(Event enemy)
        {
            grabbingEnemy = enemy;
            carryingEnemy = null;
            standOnEnemy = null;
            grabbingEnemy.notifyGrabbed(this);
            position = new Vector2(position.X, position.Y - enemy.HitboxWorld().Height);

            if (!isQueen)
            {
                if (enemy.Scale.X == 1)
                    hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width, hitbox.Height + enemy.HitboxWorld().Height);
                else
                    hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width - 4, hitbox.Height + enemy.HitboxWorld().Height);
            }
            else if (enemy.Scale.X == 1)
            {
                hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width, hitbox.Height - 2 + enemy.HitboxWorld().Height);
            }
            else
            {
                hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width - 4, hitbox.Height - 2 + enemy.HitboxWorld().Height);
            }
            isOnSomething = false;

            if (isQueen || isPrincess)
                RenderOffset = new Vector2(0, 6);
            else
                RenderOffset = new Vector2(0, 0);

            if (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER)
            {
                if (LevelTransitionManager.isEcho(Level.Name))
                    ScreenManager.audioManager.PlaySound("GravityFlip 1 echo");
                else
                    ScreenManager.audioManager.PlaySound("GravityFlip 1");
            }
        }

        /// <summary>
        /// Only a carried enemy can become a ridden one. The hitbox stays as it is since carrying
        /// already includes the enemy's height, and only the draw offset changes.
        /// </summary>
        public void grabEnemy()
        {
            if (carryingEnemy != null && grabbingEnemy == null)
            {
                grabbingEnemy = carryingEnemy;
                carryingEnemy = null;

                grabbingEnemy.notifyGrabbed(this);

                if (isQueen || isPrincess)
                    RenderOffset = new Vector2(0, 4);
                else
                    RenderOffset = new Vector2(0, 0);

                if (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("GravityFlip 1 echo");
                    else
                        ScreenManager.audioManager.PlaySound("GravityFlip 1");
                }

            }
        }

        public void ThrowEnemy()
        {
            bool canThrow = false;

            if (carryingEnemy != null)
            {
                //checks the tiles beside the player to tell if there is room to throw the enemy
                Vector2 tilePosition = Level.convertPositionToTilePosition(HitboxWorld());
                // Room to throw is judged from the tiles beside and diagonally below the player on
                // the facing side. A missing, inactive, passable or platform tile counts as open.
                Entity tileLeft = Level.getTile((int)tilePosition.X - 1, (int)tilePosition.Y);
                Entity tileRight = Level.getTile((int)tilePosition.X + 1, (int)tilePosition.Y);
                Entity tileBelowLeft = Level.getTile((int)tilePosition.X - 1, (int)tilePosition.Y + 1);
                Entity tileBelowRight = Level.getTile((int)tilePosition.X + 1, (int)tilePosition.Y + 1);

                // Above the top of the level, a throw is always allowed.
                if (tilePosition.Y < 0)
                {
                    canThrow = true;
                }
                else if (facing == Facing.right &&
                    (tileRight == null || !tileRight.Active || tileRight.CollisionType == CollisionType.Passable || tileRight.CollisionType == CollisionType.Platform) &&
                    (tileBelowRight == null || !tileBelowRight.Active || tileBelowRight.CollisionType == CollisionType.Passable || tileBelowRight.CollisionType == CollisionType.Platform))
                {
                    canThrow = true;
                }
                else if (facing == Facing.left &&
                    (tileLeft == null || !tileLeft.Active || tileLeft.CollisionType == CollisionType.Passable || tileLeft.CollisionType == CollisionType.Platform) &&
                    (tileBelowLeft == null || !tileBelowLeft.Active || tileBelowLeft.CollisionType == CollisionType.Passable || tileBelowLeft.CollisionType == CollisionType.Platform))
                {
                    canThrow = true;
                }
                else if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    canThrow = true;
                }

                if (canThrow)
                {
                    // Throwing restarts the throw-safety timer so the collision callbacks don't
                    // immediately catch the same enemy again.
                    resetTimer(TimerNameType.THROW_SAFETY_TIMER);
                    carryingEnemy.notifyThrown(this);
                    // A gravity flipper keeps its current position. Other enemies start from the
                    // player's position.
                    if (carryingEnemy.Type != EntityType.GRAVITY_FLIPPER)
                        carryingEnemy.Position = position;
                    resetBoundingRectangle();

                    // The player drops back down by the enemy's height, undoing the raise from
                    // catching or picking it up.
                    if (isPrincess || isQueen)
                        position = new Vector2(position.X, position.Y + carryingEnemy.HitboxWorld().Height);
                    else
                        position = new Vector2(position.X, position.Y + carryingEnemy.HitboxWorld().Height);
                    desiredPosition = position;
                    carryingEnemy.Facing = facing;
                    // The thrown enemy moves at 35 toward the facing side and spins 10 degrees per
                    // step in the matching direction.
                    if (facing == Facing.right)
                    {
                        carryingEnemy.Velocity = new Vector2(35, 0);
                        carryingEnemy.RotateAmount = MathHelper.ToRadians(10.0f);
                    }
                    else
                    {
                        carryingEnemy.Velocity = new Vector2(-35, 0);
                        carryingEnemy.RotateAmount = MathHelper.ToRadians(-10.0f);
                    }
                    RenderOffset = new Vector2(0, 0);
                    carryingEnemy = null;

                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("ThrowingNew 2 echo");
                    else
                        ScreenManager.audioManager.PlaySound("ThrowingNew 2");
                }
            }
        }

        /// <summary>
        /// Restores the character's own box: 16x27 for the queen and 16x23 otherwise, offset (8, 9)
        /// from the position. It also clears RenderOffset, so call it only when nothing is held.
        /// </summary>
        public void resetBoundingRectangle()
        {
            if (isQueen)
            {
                hitbox = new Rectangle(0, 0, 16, 27);
                hitboxOffset = new Vector2(8, 9);
            }
            else if(isPrincess)
            {
                hitbox = new Rectangle(0, 0, 16, 23);
                hitboxOffset = new Vector2(8, 9);
            }
            else
            {
                hitbox = new Rectangle(0, 0, 16, 23);
                hitboxOffset = new Vector2(8, 9);
            }
            RenderOffset = new Vector2(0, 0);

        }

        #endregion

        #region Properties
        public int Health
        {
            get { return health; }
            set { health = value; }
        }

        public override Vector2 Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;

            }
        }

        /// <summary>
        /// The heart pickup is removed even at full health, health is capped at 3 and the sound
        /// always plays.
        /// </summary>
        internal void AddHealth(Event target)
        {
            Level.removeEvent(target);
            if (health < 3)
                health += 1;
            if (LevelTransitionManager.isEcho(Level.Name))
                ScreenManager.audioManager.PlaySound("Heart 1 echo");
            else
                ScreenManager.audioManager.PlaySound("Heart 1");
        }

        /// <summary>
        /// Unlike ProcessDamage, this doesn't check invincibility and removes the damaging event
        /// first. During a stage switch no health is lost, but the invincibility timer is still
        /// restarted.
        /// </summary>
        internal void LoseHealth(Event target)
        {
            Level.removeEvent(target);
            if (!switchingStage)
            {
                health -= 1;
                tookDamage = true;
                if (LevelTransitionManager.isEcho(Level.Name))
                    ScreenManager.audioManager.PlaySound("DamageNew 1 echo");
                else
                    ScreenManager.audioManager.PlaySound("DamageNew 1");
            }
            resetTimer(TimerNameType.HIT_INVINCIBLE_TIMER);
        }

        public int PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }

        internal void lockInput()
        {
            lockedInput = true;
        }

        public override void testForWater1Collision()
        {
            // Holding an ice dude, carried or ridden, never makes a splash.
            if((carryingEnemy != null && carryingEnemy.Type == EntityType.ICE_DUDE) ||
               (grabbingEnemy != null && grabbingEnemy.Type == EntityType.ICE_DUDE)) //if we are carrying an ice guy, do nothing
                return;
            // A splash is checked only when the player is airborne, falling at 50 or more, or
            // carrying a gravity flipper under reversed gravity. It looks at the tile 4 px above
            // the bottom of the hitbox.
            if (!isOnSomething || velocity.Y >= 50 || (carryingEnemy != null && 
                    (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER && acceleration.Y < 0)))
            {
                Vector2 tilePosition = Level.convertPositionToTilePosition(new Vector2(HitboxWorld().Center.X, HitboxWorld().Bottom - 4));
                Entity eventNextLocationRight = Level.getTile((int)tilePosition.X, (int)tilePosition.Y);
                // Only a first-kind water tile still showing animation "141" splashes. It then
                // switches to a non-looping splash drawn 32 px higher and stays on its last frame,
                // so the same tile cannot splash again from here.
                if (eventNextLocationRight != null && eventNextLocationRight.Type == EntityType.WATER1 && eventNextLocationRight.CurrentAnimation.Name.Equals("141"))
                {
                    eventNextLocationRight.SwitchAnimation("WaterSplashing");
                    eventNextLocationRight.RenderOffset = new Vector2(0, -32);
                    eventNextLocationRight.CurrentAnimation.Looped = false;
                    eventNextLocationRight.CurrentAnimation.HoldLastFrame = true;
                    if (LevelTransitionManager.isEcho(Level.Name))
                        ScreenManager.audioManager.PlaySound("WaterSplash 4 echo");
                    else
                        ScreenManager.audioManager.PlaySound("WaterSplash 4");
                }
            }
        }

        public override Rectangle DesiredHitboxWorld()
        {
            // All three branches compute the same box: the rounded desired position plus the
            // hitbox offset. Math.Round rounds halves to even, so a desired X of 10.5 gives 10 and
            // then 18 with an offset of 8.
            if (spriteEffects == SpriteEffects.None)
            {
                int x = (int)(Math.Round(desiredPosition.X, 0)) + (int)hitboxOffset.X;
                int y = (int)(Math.Round(desiredPosition.Y, 0)) + (int)hitboxOffset.Y;

                return new Rectangle(x, y, hitbox.Width, hitbox.Height);
            }
            else if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                int x = (int)(Math.Round(desiredPosition.X, 0)) + (int)hitboxOffset.X;
                int y = (int)(Math.Round(desiredPosition.Y, 0)) + (int)hitboxOffset.Y;

                return new Rectangle(x, y, hitbox.Width, hitbox.Height);
            }
            else
            {
                int x = (int)(Math.Round(desiredPosition.X, 0)) + (int)hitboxOffset.X;
                int y = (int)(Math.Round(desiredPosition.Y, 0)) + (int)hitboxOffset.Y;

                return new Rectangle(x, y, hitbox.Width, hitbox.Height);
            }
        }

        public override Rectangle HitboxWorld()
        {
            // Convert.ToInt32 rounds the position-plus-offset sum to the nearest integer, with
            // halves to even. For example, 10.5 + 8 = 18.5 gives 18 and 11.5 + 8 = 19.5 gives 20.
            // With whole-number offsets this matches the last branch, which rounds first and then
            // adds.
            if (spriteEffects == SpriteEffects.None)
            {
                int x = Convert.ToInt32(Position.X + hitboxOffset.X);
                int y = Convert.ToInt32(Position.Y + hitboxOffset.Y);

                return new Rectangle(x, y, hitbox.Width, hitbox.Height);
            }
            else if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                int x = Convert.ToInt32(Position.X + hitboxOffset.X);
                int y = Convert.ToInt32(Position.Y + hitboxOffset.Y);

                return new Rectangle(x, y, hitbox.Width, hitbox.Height);
            }
            else
            {
                int x = (int)(Math.Round(Position.X, 0)) + (int)hitboxOffset.X;
                int y = (int)(Math.Round(Position.Y, 0)) + (int)hitboxOffset.Y;

                return new Rectangle(x, y, hitbox.Width, hitbox.Height);
            }
        }
        #endregion
    }

}

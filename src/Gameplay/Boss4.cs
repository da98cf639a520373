/*
 * Runs a staged boss fight as a state machine. Update advances bossState once per frame, while the
 * hitTop, hitLeft, hitRight and hitBottom overrides switch it into damage or falling states when a
 * drill, an ice dude, an hourglass or a level tile touches the boss. The fight goes from a
 * dialogue spoken by a separate BUFFALO_DEMON event, through an armless stage, a leg stage and a
 * huge-head stage, to a dying sequence that fades the whole level to dark. Progress through the
 * huge-head stage is kept in lastPhase, which the hit handlers and Update both read and write.
 * Several stages place the boss, spawn helpers and edit level tiles at hard-coded tile
 * coordinates, so the level layout has to match those numbers.
 */
using System;
using System.Linq;
using CurseOfTheCrescentIsleDX.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
namespace CurseOfTheCrescentIsleDX.Gameplay
{
    /// <summary>
    /// Boss event whose behaviour lives in the bossState chain in Update. The collision overrides
    /// only change bossState, lastPhase, spriteEffects and the hitter's maxVelocity, and Update
    /// then acts on those values on the following frames.
    /// </summary>
    public class Boss4 : Event
    {
        /// <summary>
        /// The numbers are not in fight order: ArmLessTakingDamage is 199 and LegLessTakingDamage
        /// is 99. The shown code only compares states for equality, so the values give no ordering.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Stays here while a BUFFALO_DEMON event exists in the level, and leaves on the first
            /// frame that none is found.
            /// </summary>
            Talking = 0,
            WaitingForSmokeToFinish = 1,
            ShieldDisappearing = 2,
            /// <summary>
            /// The boss waits for a drill to hit it, and a new drill is spawned whenever none
            /// exists.
            /// </summary>
            ArmLessAttacking = 4,
            ArmLessTakingDamage = 199,
            SwitchingToLegLessAttacking = 5,
            LegLessAttacking1 = 6,
            LegLessAttacking2 = 7,
            LegLessTakingDamage = 99,
            /// <summary>
            /// Final stage, which is hit three times in all. lastPhase picks which helper spawns: a
            /// drill at 3, an ice dude at 2, and an hourglass below that.
            /// </summary>
            HugeHeadSpewing = 8,
            HugeHeadTakingDamage = 9,
            /// <summary>
            /// Entered from any state when an ICE_DUDE touches the boss. It ends when hitBottom
            /// reports a contact that is neither a Player nor an Event.
            /// </summary>
            FallingToShatter = 10,
            Shattering = 11,
            Dying = 12,
            Dying2 = 13,
            /// <summary>
            /// Update has no branch for this state, so once it is reached the boss does nothing
            /// more.
            /// </summary>
            Dead = 14
        }
            /// <summary>
            /// Current stage. Update checks it once per frame in a single if/else chain, so at most
            /// one stage's logic runs each frame.
            /// </summary>
            public State bossState;
            /// <summary>
            /// Hits left in the huge-head stage. It starts at 3, drill and hourglass hits lower it
            /// by one, and the end of Shattering sets it to 1. Reaching 0 leads to Dying.
            /// </summary>
            private int lastPhase;
            /// <summary>
            /// Delay between the figures appearing and the shield stage starting (3000 ms).
            /// </summary>
            private TimerCustom smokeWaitTimer;
            /// <summary>
            /// Length of the shield stage (4000 ms), during which pellets are fired on every frame.
            /// </summary>
            private TimerCustom shieldDisappearingTimer;
            /// <summary>
            /// Gap between shots in the huge-head stage. Its limit is rewritten every frame from
            /// lastPhase and shotCount.
            /// </summary>
            private TimerCustom spewTimer;
            /// <summary>
            /// Only its CurrentMilliseconds being 0 is checked. That marks the first frame of
            /// HugeHeadSpewing, when the boss is moved into place.
            /// </summary>
            private TimerCustom finalCountdown;
            /// <summary>
            /// Created with 750 ms but never updated or read in the shown code.
            /// </summary>
            private TimerCustom upAndDownTimer;
            /// <summary>
            /// Where the talking BUFFALO_DEMON stood. Vector2.Zero doubles as "not yet recorded".
            /// </summary>
            private Vector2 talkerPosition;

            /// <summary>
            /// Interval (7200 ms) between attempts to spawn the phase helper (drill, ice dude or
            /// hourglass) during HugeHeadSpewing.
            /// </summary>
            private TimerCustom drillTimer;

            /// <summary>
            /// Length of the Dying stage (15000 ms) before Dying2 starts.
            /// </summary>
            private TimerCustom dyingTimer;

            /// <summary>
            /// 160 ms tick shared by the three damage states and by Dying, which also resets it
            /// after each tick.
            /// </summary>
            private TimerCustom flashTimer;

            /// <summary>
            /// Length of the fade-to-dark stage (4000 ms) before Dead.
            /// </summary>
            private TimerCustom dying2Timer;

           /// <summary>
           /// How long each damage state lasts (3000 ms). It is reset on exit so the next damage
           /// state gets the full time again.
           /// </summary>
           private TimerCustom damageFlashTimer;

           /// <summary>
           /// Length of Shattering (5000 ms) before the boss returns to the huge-head stage.
           /// </summary>
           private TimerCustom shatteringTimer;

           /// <summary>
           /// Interval (250 ms) between rock and ghost spawns while shattering.
           /// </summary>
           private TimerCustom lilSpawnTimer;


        /// <summary>
        /// Kept from the armless stage. The hands are later removed by type, not through these
        /// references.
        /// </summary>
        private Event rightHand, leftHand;
        /// <summary>
        /// Brightness used in Dying2. It falls by one per frame from 255 and stops at 0, and it
        /// tints the level and the player, so it darkens rather than changes alpha.
        /// </summary>
        private int transparencyValue;
        /// <summary>
        /// Shots fired in the huge-head stage. Whenever it is a multiple of 3 (including 0 at the
        /// start), the next gap is stretched to 3000 ms.
        /// </summary>
        private int shotCount;
        private GameModeType gameModeType;

        /// <summary>
        /// Frames since construction, used only to sort Level.Events every fourth frame.
        /// </summary>
        private int frameCount;

        /// <summary>
        /// The four figures spawned when the dialogue ends. Their positions are where pellets come
        /// from during ShieldDisappearing, so that stage depends on Talking having assigned them.
        /// </summary>
        private Event vishnuVaraha, vishnuNarasimha, vishnuKurma, vishnuMatsya;

        /// <summary>
        /// Passes a fixed 60 by 512 rectangle and zero vectors to the base, and takes drag and
        /// maximum velocity from Global. The boss is made immovable and starts in Talking with
        /// lastPhase at 3.
        /// </summary>
        public Boss4(Vector2 position, Vector2 direction, Color color, Texture2D texture,
            float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool active,
            bool looped, bool holdLastFrame, bool visible, int currentFrameIndex, float speed,
            Animation currentAnimation, CollisionType collisionType, Level level, GameModeType gameModeType)
            : base(position, color, texture, rotation, Vector2.Zero, scale, spriteEffects, layer, currentAnimation,
                   new Rectangle(0, 0, 60, 512), Vector2.Zero, collisionType, true, active, visible, Vector2.Zero, Vector2.Zero,
                   new Vector2(Global.dragX, Global.dragY),
                   new Vector2(Global.maxVelocityX, Global.maxVelocityY))
        {
            this.gameModeType = gameModeType;
            this.lastPhase = 3;

            // A near-zero layer, overriding the layer argument given to the constructor.
            this.layer = 0.0000001f;

            type = EntityType.BOSS4;
            movable = false;
            pickupAble = false;

            transparencyValue = 255;

            bossState = State.Talking;
            smokeWaitTimer = new TimerCustom(3000);
            shieldDisappearingTimer = new TimerCustom(4000);
            spewTimer = new TimerCustom(600);
            finalCountdown = new TimerCustom(15000);
            upAndDownTimer = new TimerCustom(750);
            drillTimer = new TimerCustom(7200);
            dyingTimer = new TimerCustom(15000);
            flashTimer = new TimerCustom(160);
            dying2Timer = new TimerCustom(4000);

            damageFlashTimer = new TimerCustom(3000);

            shatteringTimer = new TimerCustom(5000);

            lilSpawnTimer = new TimerCustom(250);

            // Starts passable. ArmLessAttacking and the end of each huge-head damage period make
            // it impassable, and Shattering and Dying make it passable again.
            CollisionType = CollisionType.Passable;

            // The boss adds itself to the level's event list, so the level holds it from
            // construction onwards.
            level.Events.Add(this);

            movable = false;


            frameCount = 0;

            collidesWithEnemies = true;
        }
        /// <summary>
        /// A hit from above. A player only counts if they are holding a drill as grabbingEnemy. Any
        /// other Event plays the impact sounds and is then judged by its type.
        /// </summary>
        public override void hitTop(Entity entity)
        {
            base.hitTop(entity);

            if (entity is Player)
            {
                Player p = (Player)entity;

                if (p.grabbingEnemy != null)
                {
                    if (p.grabbingEnemy.Type == EntityType.DRILL)
                    {
                        // Echo levels use the "echo" variants of the same six sounds: a landing
                        // sound centred and panned to each side, then a shrinking sound.
                        if (LevelTransitionManager.isEcho(Level.Name))
                        {
                            ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 0, 0, false);
                            ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, -1.0f, 0, false);
                            ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 1.0f, 0, false);
                            ScreenManager.audioManager.PlaySound("Shrinking 1 echo");
                            ScreenManager.audioManager.PlaySound("Shrinking 1 echo", 0.5f, -1, 0, false);
                            ScreenManager.audioManager.PlaySound("Shrinking 1 echo", 0.5f, 1, 0, false);
                        }
                        else
                        {
                            ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0, 0, false);
                            ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0, false);
                            ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0, false);
                            ScreenManager.audioManager.PlaySound("Shrinking 1");
                            ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, -1, 0, false);
                            ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, 1, 0, false);
                        }

                        // What a drill hit does depends on the stage. In the armless stage it only
                        // changes state. In the leg stage it also clears every drill with smoke.
                        // In the huge-head stage it also uses up one of lastPhase's hits.
                        if (bossState == State.ArmLessAttacking)
                        {
                            bossState = State.ArmLessTakingDamage;
                        }
                        else if (bossState == State.LegLessAttacking1 || bossState == State.LegLessAttacking2)
                        {
                            Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                            bossState = State.LegLessTakingDamage;
                        }
                        else if (bossState == State.HugeHeadSpewing)
                        {
                            bossState = State.HugeHeadTakingDamage;
                            Event hitter = p.grabbingEnemy;
                            // Zeroing the held drill's maxVelocity stops it where it struck.
                            hitter.maxVelocity = Vector2.Zero;
                            // On this player path, reaching 0 leaves the state at
                            // HugeHeadTakingDamage. The damage branch in Update then sends the
                            // boss to Dying once damageFlashTimer finishes, so the death comes
                            // about 3000 ms later than on the thrown-drill path.
                            lastPhase--;
                            // Clears any vertical flip so the head is drawn upright during the
                            // damage period.
                            spriteEffects = SpriteEffects.None;
                            if (lastPhase == 0)
                            {
                                bossState = State.HugeHeadTakingDamage;
                            }
                        }
                    }
                }
            }
            else if (entity is Event)
            {
                // Every Event contact plays the impact sounds, whatever its type.
                if (LevelTransitionManager.isEcho(Level.Name))
                {
                    ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 0, 0, false);
                    ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, -1.0f, 0, false);
                    ScreenManager.audioManager.PlaySound("Landing 1 echo", 1.0f, 1.0f, 0, false);
                    ScreenManager.audioManager.PlaySound("Shrinking 1 echo");
                    ScreenManager.audioManager.PlaySound("Shrinking 1 echo", 0.5f, -1, 0, false);
                    ScreenManager.audioManager.PlaySound("Shrinking 1 echo", 0.5f, 1, 0, false);
                }
                else
                {
                    ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0, 0, false);
                    ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0, false);
                    ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0, false);
                    ScreenManager.audioManager.PlaySound("Shrinking 1");
                    ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, -1, 0, false);
                    ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, 1, 0, false);
                }

                Event ev = (Event)entity;

                if (ev.Type == EntityType.DRILL)
                {
                    if (bossState == State.ArmLessAttacking)
                    {
                        bossState = State.ArmLessTakingDamage;
                    }
                    else if (bossState == State.LegLessAttacking1 || bossState == State.LegLessAttacking2)
                    {
                        Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                        bossState = State.LegLessTakingDamage;
                    }
                    else if (bossState == State.HugeHeadSpewing)
                    {
                        bossState = State.HugeHeadTakingDamage;
                        ev.maxVelocity = Vector2.Zero;
                        lastPhase--;
                        spriteEffects = SpriteEffects.None;
                        // A thrown drill that takes the last hit goes straight to Dying, stopping
                        // all sounds and starting the defeat music here instead of waiting for the
                        // damage timer.
                        if (lastPhase == 0)
                        {
                            ScreenManager.audioManager.StopAllSounds();
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                            bossState = State.Dying;
                        }
                    }
                }
                else if (ev.Type == EntityType.ICE_DUDE)
                {
                    // An ice dude hit has no stage check, so it starts the fall from any state and
                    // does not change lastPhase. The shatter stage later sets lastPhase to 1
                    // itself.
                    bossState = State.FallingToShatter;
                }
                else if (ev.Type == EntityType.HOURGLASS)
                {
                    // The hourglass branch has no stage check, so each top contact by an hourglass
                    // lowers lastPhase and restarts the damage state. For example, two contacts
                    // while lastPhase is 1 take it to 0 and then to -1, and only the first one
                    // matches the == 0 test.
                    bossState = State.HugeHeadTakingDamage;
                    ev.maxVelocity = Vector2.Zero;
                    lastPhase--;
                    spriteEffects = SpriteEffects.None;
                    if (lastPhase == 0)
                    {
                        ScreenManager.audioManager.StopAllSounds();
                        ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                        bossState = State.Dying;
                    }
                }
            }
        }
        /// <summary>
        /// Side hit from the left. It works like hitTop's Event branch, but always uses the
        /// non-echo sounds and ignores players.
        /// </summary>
        public override void hitLeft(Entity entity)
        {
            base.hitLeft(entity);

            if (entity is Event)
            {
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0, 0, false);
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0, false);
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0, false);
                ScreenManager.audioManager.PlaySound("Shrinking 1");
                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, -1, 0, false);
                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, 1, 0, false);

                Event ev = (Event)entity;

                if (ev.Type == EntityType.DRILL)
                {
                    if (bossState == State.ArmLessAttacking)
                    {
                        bossState = State.ArmLessTakingDamage;
                    }
                    else if (bossState == State.LegLessAttacking1 || bossState == State.LegLessAttacking2)
                    {
                        Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                        bossState = State.LegLessTakingDamage;
                    }
                    else if (bossState == State.HugeHeadSpewing)
                    {
                        bossState = State.HugeHeadTakingDamage;
                        ev.maxVelocity = Vector2.Zero;
                        lastPhase--;
                        spriteEffects = SpriteEffects.None;
                        if (lastPhase == 0)
                        {
                            ScreenManager.audioManager.StopAllSounds();
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                            bossState = State.Dying;
                        }
                    }
                }
                else if (ev.Type == EntityType.ICE_DUDE)
                {
                    bossState = State.FallingToShatter;
                    // Only this side enables collidesWithLevel on an ice dude hit. The fall in
                    // FallingToShatter ends when hitBottom receives a non-event contact.
                    collidesWithLevel = true;
                }
                else if (ev.Type == EntityType.HOURGLASS)
                {
                    bossState = State.HugeHeadTakingDamage;
                    ev.maxVelocity = Vector2.Zero;
                    lastPhase--;
                    spriteEffects = SpriteEffects.None;
                    if (lastPhase == 0)
                    {
                        ScreenManager.audioManager.StopAllSounds();
                        ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                        bossState = State.Dying;
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of hitLeft for contacts on the right side, without turning on collidesWithLevel.
        /// </summary>
        public override void hitRight(Entity entity)
        {
            base.hitRight(entity);

            if (entity is Event)
            {
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0, 0, false);
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0, false);
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0, false);
                ScreenManager.audioManager.PlaySound("Shrinking 1");
                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, -1, 0, false);
                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, 1, 0, false);

                Event ev = (Event)entity;

                if (ev.Type == EntityType.DRILL)
                {
                    if (bossState == State.ArmLessAttacking)
                    {
                        bossState = State.ArmLessTakingDamage;
                    }
                    else if (bossState == State.LegLessAttacking1 || bossState == State.LegLessAttacking2)
                    {
                        Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                        bossState = State.LegLessTakingDamage;
                    }
                    else if (bossState == State.HugeHeadSpewing)
                    {
                        bossState = State.HugeHeadTakingDamage;
                        ev.maxVelocity = Vector2.Zero;
                        lastPhase--;
                        spriteEffects = SpriteEffects.None;
                        if (lastPhase == 0)
                        {
                            ScreenManager.audioManager.StopAllSounds();
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                            bossState = State.Dying;
                        }
                    }
                }
                else if (ev.Type == EntityType.ICE_DUDE)
                {
                    bossState = State.FallingToShatter;
                }
                else if (ev.Type == EntityType.HOURGLASS)
                {
                    bossState = State.HugeHeadTakingDamage;
                    ev.maxVelocity = Vector2.Zero;
                    lastPhase--;
                    spriteEffects = SpriteEffects.None;
                    if (lastPhase == 0)
                    {
                        ScreenManager.audioManager.StopAllSounds();
                        ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                        bossState = State.Dying;
                    }
                }
            }
        }
        /// <summary>
        /// A hit from below. Players are ignored, events are handled much like the other sides, and
        /// any other entity counts as ground.
        /// </summary>
        public override void hitBottom(Entity entity)
        {
            base.hitBottom(entity);

            if (entity is Player)
            {
                // Players touching the underside neither damage nor push the boss.
                return;
            }
            else if (entity is Event)
            {
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 0, 0, false);
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, -1.0f, 0, false);
                ScreenManager.audioManager.PlaySound("Landing 1", 1.0f, 1.0f, 0, false);
                ScreenManager.audioManager.PlaySound("Shrinking 1");
                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, -1, 0, false);
                ScreenManager.audioManager.PlaySound("Shrinking 1", 0.5f, 1, 0, false);

                Event ev = (Event)entity;

                if (ev.Type == EntityType.DRILL)
                {
                    if (bossState == State.ArmLessAttacking)
                    {
                        bossState = State.ArmLessTakingDamage;
                    }
                    else if (bossState == State.LegLessAttacking1 || bossState == State.LegLessAttacking2)
                    {
                        Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                        bossState = State.LegLessTakingDamage;
                    }
                    else if (bossState == State.HugeHeadSpewing)
                    {
                        bossState = State.HugeHeadTakingDamage;
                        ev.maxVelocity = Vector2.Zero;
                        lastPhase--;
                        spriteEffects = SpriteEffects.None;
                        if (lastPhase == 0)
                        {
                            ScreenManager.audioManager.StopAllSounds();
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                            bossState = State.Dying;
                        }
                    }
                }
                else if (ev.Type == EntityType.ICE_DUDE)
                {
                    bossState = State.FallingToShatter;
                }
                else if (ev.Type == EntityType.HOURGLASS)
                {
                    // From below, an hourglass only switches to the damage state. It does not
                    // lower lastPhase or stop the hourglass.
                    bossState = State.HugeHeadTakingDamage;
                }
            }
            else
            {
                // A contact that is neither a Player nor an Event counts as the floor. While
                // falling, that landing starts the shatter stage.
                if (bossState == State.FallingToShatter)
                {
                    bossState = State.Shattering;
                    return;
                }

                // Otherwise the boss is lifted one pixel out of the floor, and desiredPosition is
                // set to the same point so the two stay equal.
                position = new Vector2(position.X, position.Y - 1);

                desiredPosition = position;
            }
        }

        /// <summary>
        /// Per-frame driver. It runs shared upkeep (event sorting, facing, stun recovery), then
        /// exactly one stage branch picked by bossState.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            frameCount++;

            // Sorts the level's event list on frames 4, 8, 12 and so on, not on every frame.
            if (frameCount % 4 == 0)
            {
                Level.Events.Sort();
            }

            // Both of these references are assigned in the same step when the dialogue ends, so a
            // non-null vishnuVaraha means vishnuNarasimha has been assigned too.
            if (vishnuVaraha != null)
            {
                vishnuVaraha.Facing = Facing.right;

                vishnuNarasimha.Facing = Facing.right;
            }

            // Every player is checked in turn, so the last player standing outside the boss's
            // width decides the facing. A player between position.X and position.X plus the width
            // leaves the facing as it was.
            for (int i = 0; i < Level.Players.Count; i++)
            {
                if (Level.Players[i].Position.X < position.X) 
                {
                    facing = Facing.left;
                }
                else if (Level.Players[i].Position.X > position.X + sourceRectangle.Width)
                {
                    facing = Facing.right;
                }
            }

            // A stun is cancelled on the very frame it is seen, and the boss turns toward
            // Level.Player only.
            if (enemyState == EnemyState.Stunned)
            {
                enemyState = EnemyState.Normal;
                if (Level.Player.Position.X < position.X)
                {
                    facing = Facing.left;
                }
                else
                {
                    facing = Facing.right;
                }
            }

            if (bossState == State.Talking)
            {
                // The dialogue belongs to the BUFFALO_DEMON event. This stage just waits for that
                // event to disappear and sets its text.
                Event buffaloDemon = Level.getFirstInstanceOf(EntityType.BUFFALO_DEMON);

                if (buffaloDemon == null)
                {
                    bossState = State.WaitingForSmokeToFinish;
                    // talkerPosition was saved while the speaker existed, because buffaloDemon is null
                    // here.
                    position = talkerPosition;
                    
                    if (LevelTransitionManager.isEcho(Level.Name))
                    {
                        ScreenManager.audioManager.PlaySound("SmokeSpawn 1 echo", 0.2f, 1f);
                    }
                    else
                    {
                        ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 0.2f, 1);
                    }
                    // Four smoke puffs, 16 pixels apart, cover each figure's spawn point. The
                    // figures sit 64 and 108 pixels to either side of the old speaker position.
                    Level.spawnEvent(position + new Vector2(-64, -32), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-48, -32), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-64, -16), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-48, -16), EntityType.SMOKE);
                    vishnuVaraha = Level.spawnEvent(position + new Vector2(-64, -32), EntityType.VISHNU_VARAHA);
                    // Each figure gets a grey tint with alpha 150.
                    vishnuVaraha.Color = new Color(150, 150, 150, 150);

                    Level.spawnEvent(position + new Vector2(-108, 0), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-96, 0), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-108, -16), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(-96, -16), EntityType.SMOKE);

                    vishnuNarasimha = Level.spawnEvent(position + new Vector2(-108, 0), EntityType.VISHNU_NARASIMHA_4);
                    vishnuNarasimha.Color = new Color(150, 150, 150, 150);

                    Level.spawnEvent(position + new Vector2(64, -32), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(48, -32), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(64, -16), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(48, -16), EntityType.SMOKE);

                    vishnuKurma = Level.spawnEvent(position + new Vector2(64, -56), EntityType.VISHNU_KURMA);
                    vishnuKurma.Color = new Color(150, 150, 150, 150);

                    vishnuKurma.Facing = Facing.right;

                    Level.spawnEvent(position + new Vector2(108, 0), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(96, 0), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(108, -16), EntityType.SMOKE);
                    Level.spawnEvent(position + new Vector2(96, -16), EntityType.SMOKE);

                    vishnuMatsya = Level.spawnEvent(position + new Vector2(108, -24), EntityType.VISHNU_MATSYA);
                    vishnuMatsya.Color = new Color(150, 150, 150, 150);

                    vishnuMatsya.Facing = Facing.right;
                }
                else
                {
                    // The text is set only once, because talkerPosition then stops being zero. If
                    // the speaker stood exactly at the origin, this would repeat every frame.
                    if (talkerPosition == Vector2.Zero)
                    {
                        if (gameModeType == GameModeType.BossRushMode)
                        {
                            buffaloDemon.Dialogue = "BOSS RUSH MODE ENDS HERE! HA HA HA HA HA!";
                        }
                        else if (gameModeType == GameModeType.SpeedRunMode)
                        {
                            buffaloDemon.Dialogue = "AIN'T NOBODY GOT TIME FOR TALKIN. THIS IS A SPEED RUN!";
                        }
                        else
                        {
                            buffaloDemon.Dialogue = "WHAT FOOLISH MORTAL COMES TO BATTLE WITHOUT A WEAPON? NO MATTER. AS LONG AS I WIELD THIS SHIELD I AM INVINCIBLE. PREPARE TO FOLLOW THE WARLOCK INTO THE ABYSS. ";
                        }
                        talkerPosition = buffaloDemon.Position;
                    }
                }
            }
            else if (bossState == State.WaitingForSmokeToFinish)
            {
                smokeWaitTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                // The fight proper starts 3000 ms after the figures appear.
                if (smokeWaitTimer.Done)
                {
                    bossState = State.ShieldDisappearing;
                }
            }
            else if (bossState == State.ShieldDisappearing)
            {
                // While the shield timer runs, every frame fires four pellets, one from each
                // figure, in random colours with fixed accelerations, and flashes the boss.
                SwitchAnimation("ShieldDisappearing");
                shieldDisappearingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (shieldDisappearingTimer.Done)
                {
                    // When the shield ends, smoke is scattered across the boss's source rectangle
                    // in an 8-pixel grid, each puff pushed in a random direction. For example, a
                    // 64 by 64 rectangle gives 8 by 8, which is 64 puffs.
                    for (int i = 0; i < sourceRectangle.Width; i += 8)
                    {
                        for (int j = 0; j < sourceRectangle.Height; j += 8)
                        {
                            Event smoke = Level.spawnEvent(position + new Vector2(i, j), EntityType.SMOKE);
                            smoke.acceleration = new Vector2(Level.rand.Next(-1000, 1000), Level.rand.Next(-1000, 1000));
                        }
                    }

                    ScreenManager.audioManager.PlaySound("SmokeSpawn 1");

                    Level.removeAllInstancesOf(EntityType.VISHNU_KURMA);
                    Level.removeAllInstancesOf(EntityType.VISHNU_MATSYA);
                    Level.removeAllInstancesOf(EntityType.VISHNU_NARASIMHA_4);
                    Level.removeAllInstancesOf(EntityType.VISHNU_VARAHA);

                    SwitchAnimation("BuffaloArmless");

                    // The armless body is moved to tile (38, 72), and the two hands are spawned at
                    // their own fixed tiles.
                    position = new Vector2(38 * Global.TileSizeX, 72 * Global.TileSizeY);

                    rightHand = Level.spawnEvent(new Vector2(32 * Global.TileSizeX, 71 * Global.TileSizeY), EntityType.RIGHT_HAND);
                    leftHand = Level.spawnEvent(new Vector2(16 * Global.TileSizeX, 66 * Global.TileSizeY), EntityType.LEFT_HAND);
                    bossState = State.ArmLessAttacking;
                }
                else
                {
                    // The figures' positions are read here. They were assigned when Talking ended,
                    // and that must happen before this stage.
                    Event matsyaPellet = Level.spawnEvent(vishnuMatsya.Position + new Vector2(-10, 10), EntityType.GOD_PELLET);
                    matsyaPellet.acceleration = new Vector2(-1200, 100);
                    matsyaPellet.Color = RandomColor();

                    Event kurmaPellet = Level.spawnEvent(vishnuKurma.Position + new Vector2(-10, 2), EntityType.GOD_PELLET);
                    kurmaPellet.acceleration = new Vector2(-400, 400);
                    kurmaPellet.Color = RandomColor();

                    Event narasimhaPellet = Level.spawnEvent(vishnuNarasimha.Position + new Vector2(28, 26), EntityType.GOD_PELLET);
                    narasimhaPellet.acceleration = new Vector2(1500, 100);
                    narasimhaPellet.Color = RandomColor();

                    Event varahaPellet = Level.spawnEvent(vishnuVaraha.Position + new Vector2(12, 25), EntityType.GOD_PELLET);
                    varahaPellet.acceleration = new Vector2(300, 200);
                    varahaPellet.Color = RandomColor();

                    if (LevelTransitionManager.isEcho(Level.Name))
                    {
                        ScreenManager.audioManager.PlaySound("Expanding 2 echo", 0.3f, 0.5f);
                    }
                    else
                    {
                        ScreenManager.audioManager.PlaySound("Expanding 2", 0.3f, 0.5f);
                    }

                    SolidFlash();
                }
            }
            else if (bossState == State.ArmLessAttacking)
            {
                Event drill = Level.getFirstInstanceOf(EntityType.DRILL);
                
                // A drill is respawned at tile (30, 63) whenever none exists. It comes with a 4 by
                // 4 grid of smoke puffs 4 pixels apart (16 puffs).
                if (drill == null)
                {
                    for (int i = 0; i < 16; i += 4)
                    {
                        for (int j = 0; j < 16; j += 4)
                        {
                            Level.spawnEvent(new Vector2(30 * Global.TileSizeX, 63 * Global.TileSizeY) + new Vector2(i, j), EntityType.SMOKE);
                        }
                    }
                    Level.spawnEvent(new Vector2(30 * Global.TileSizeX, 63 * Global.TileSizeY), EntityType.DRILL);
                    ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                }

                // Made impassable on every frame of this stage, so drills and players collide with
                // the boss.
                CollisionType = CollisionType.Impassable;
            }
            else if (bossState == State.ArmLessTakingDamage)
            {
                // On each flashTimer completion during the 3000 ms damage period the boss flashes.
                // The timer is not reset in this branch.
                flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (flashTimer.Done)
                {
                    SolidFlash();
                }

                damageFlashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (damageFlashTimer.Done)
                {
                    // A smoke burst over the whole body marks the end of the armless stage.
                    // damageFlashTimer is reset so the later damage states get their full 3000 ms.
                    spawnSmoke(position, new Rectangle(0, 0, sourceRectangle.Width, sourceRectangle.Height), 5, -100, 100, -250, 250);
                    damageFlashTimer.Reset();
                    bossState = State.SwitchingToLegLessAttacking;
                    // Restores the plain white tint after the flashing.
                    color = Color.White;
                    ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                }
            }
            else if (bossState == State.SwitchingToLegLessAttacking)
            {
                // This state lasts a single frame and rebuilds the arena. Any leftover drill is
                // first taken from a player who is grabbing or carrying it, then removed, so no
                // player is left holding a deleted event.
                Event leftoverDrill = Level.getFirstInstanceOf(EntityType.DRILL);
                if (leftoverDrill != null)
                {
                    for (int i = 0; i < Level.Players.Count; i++)
                    {
                        Player pl = Level.Players[i];
                        if (pl != null)
                        {
                            if (pl.grabbingEnemy != null && pl.grabbingEnemy.Type == EntityType.DRILL)
                            {
                                pl.ReleaseEnemy();
                                pl.grabbingEnemy = null;
                            }
                            else if (pl.carryingEnemy != null && pl.carryingEnemy.Type == EntityType.DRILL)
                            {
                                pl.ThrowEnemy();
                                pl.carryingEnemy = null;
                            }
                        }
                    }
                    Level.removeEvent(leftoverDrill);
                }
                // If that cell is empty, an impassable LAST_STAGE_SPIKE tile using animation "650"
                // is placed at column 37, row 76. The tile is cleared again once both legs are
                // gone.
                Entity spikeTile = Level.getTile(36,76);
                if (spikeTile == null)
                {
                    spikeTile = new Entity(new Vector2(37 * Global.TileSizeX, 76 * Global.TileSizeY),
                        Color.White, texture, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f,
                        Animation.getAnimation("650"), new Rectangle(0, 0, 16, 16), Vector2.Zero,
                        CollisionType.Impassable, false, true, true);
                    spikeTile.Type = EntityType.LAST_STAGE_SPIKE;
                    Level.setTile(37, 76, spikeTile);
                }

                // Eleven ledge tiles are hidden and made passable. Each of these cells must hold a
                // tile, because the calls below would throw on null.
                Entity rightLowLedge1 = Level.getTile(49, 74);
                Entity rightLowLedge2 = Level.getTile(50, 74);
                Entity rightLowLedge3 = Level.getTile(51, 74);
                Entity rightMiddleLedge1 = Level.getTile(47, 71);
                Entity rightMiddleLedge2 = Level.getTile(48, 71);
                Entity rightHighLedge1 = Level.getTile(42, 68);
                Entity rightHighLedge2 = Level.getTile(43, 68);
                Entity leftHighLedge1 = Level.getTile(25, 68);
                Entity leftHighLedge2 = Level.getTile(26, 68);
                Entity leftMiddleLedge1 = Level.getTile(20, 71);
                Entity leftMiddleLedge2 = Level.getTile(21, 71);

                rightLowLedge1.Visible = false; rightLowLedge1.CollisionType = CollisionType.Passable;
                rightLowLedge2.Visible = false; rightLowLedge2.CollisionType = CollisionType.Passable;
                rightLowLedge3.Visible = false; rightLowLedge3.CollisionType = CollisionType.Passable;
                rightMiddleLedge1.Visible = false; rightMiddleLedge1.CollisionType = CollisionType.Passable;
                rightMiddleLedge2.Visible = false; rightMiddleLedge2.CollisionType = CollisionType.Passable;
                rightHighLedge1.Visible = false; rightHighLedge1.CollisionType = CollisionType.Passable;
                rightHighLedge2.Visible = false; rightHighLedge2.CollisionType = CollisionType.Passable;
                leftHighLedge1.Visible = false; leftHighLedge1.CollisionType = CollisionType.Passable;
                leftHighLedge2.Visible = false; leftHighLedge2.CollisionType = CollisionType.Passable;
                leftMiddleLedge1.Visible = false; leftMiddleLedge1.CollisionType = CollisionType.Passable;
                leftMiddleLedge2.Visible = false; leftMiddleLedge2.CollisionType = CollisionType.Passable;

                Level.removeAllInstancesOf(EntityType.LEFT_HAND);
                Level.removeAllInstancesOf(EntityType.RIGHT_HAND);

                // A single leg opens the leg stage. LegLessAttacking1 adds two more once it is
                // gone.
                Level.spawnEvent(new Vector2(31 * Global.TileSizeX, 66 * Global.TileSizeY), EntityType.BOSS4_LEG);

                SwitchAnimation("BuffaloHeadOpeningClosing");

                // The head moves to tile (55, 71), and its hitbox is widened to the full source
                // rectangle.
                position = new Vector2(55 * Global.TileSizeX, 71 * Global.TileSizeY);
                desiredPosition = position;

                hitbox = new Rectangle(0, 0, sourceRectangle.Width, sourceRectangle.Height);
                bossState = State.LegLessAttacking1;
                
                // Old shots are cleared so nothing from the armless stage carries over.
                Level.removeAllInstancesOf(EntityType.BOSS4_SHOT);
            }
            else if (bossState == State.LegLessAttacking1)
            {
                SwitchAnimation("BuffaloHeadOpeningClosing");

                Event leg = Level.getFirstInstanceOf(EntityType.BOSS4_LEG);

                // getFirstInstanceOf returning null means no leg is left. The next wave spawns two
                // legs, at tile columns 31 and 45.
                if (leg == null)
                {
                    Level.spawnEvent(new Vector2(31 * Global.TileSizeX, 66 * Global.TileSizeY), EntityType.BOSS4_LEG);
                    Level.spawnEvent(new Vector2(45 * Global.TileSizeX, 66 * Global.TileSizeY), EntityType.BOSS4_LEG);
                    bossState = State.LegLessAttacking2;
                }
            }
            else if (bossState == State.LegLessAttacking2)
            {
                SwitchAnimation("BuffaloHeadOpeningClosing");

                Event leg = Level.getFirstInstanceOf(EntityType.BOSS4_LEG);
                // With both legs of the second wave gone, the spike tile is removed, and a drill
                // at tile (36, 76) is kept available (respawned whenever none exists) for the hit
                // that ends this stage.
                if (leg == null)
                {

                    Level.setTile(37, 76, null);

                    Event drill = Level.getFirstInstanceOf(EntityType.DRILL);
                    if (drill == null)
                    {
                        spawnSmoke(Level.convertTilePositionToPosition(new Vector2(36, 76)), new Rectangle(0, 0, 16, 16), 5, 2, 2, 2, 2);
                        Level.spawnEvent(Level.convertTilePositionToPosition(new Vector2(36, 76)), EntityType.DRILL);
                        ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                    }
                }
            }
            else if (bossState == State.LegLessTakingDamage)
            {
                // Same timing as the armless damage state, but the smoke burst uses the spread
                // values in the other order.
                flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (flashTimer.Done)
                {
                    SolidFlash();
                }

                damageFlashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (damageFlashTimer.Done)
                {
                    spawnSmoke(position, new Rectangle(0, 0, sourceRectangle.Width, sourceRectangle.Height), 5, -250, 250, -100, 100);
                    damageFlashTimer.Reset();
                    bossState = State.HugeHeadSpewing;
                    color = Color.White;
                    ScreenManager.audioManager.PlaySound("SmokeSpawn 1");
                }
            }
            else if (bossState == State.HugeHeadSpewing)
            {
                // Clears any vertical flip on entry so the skull is drawn upright.
                if (spriteEffects == SpriteEffects.FlipVertically)
                {
                    spriteEffects = SpriteEffects.None;
                }
                SwitchAnimation("BuffaloHeadSkullOpeningClosing");

                // CurrentMilliseconds is 0 only before finalCountdown is first updated, so the
                // move to tile (39, 69) happens on the first spewing frame only. Later returns
                // from damage keep the position set in the damage branch.
                if (finalCountdown.CurrentMilliseconds == 0)
                {
                    desiredPosition = new Vector2(39 * Global.TileSizeX, 69 * Global.TileSizeY);
                    position = desiredPosition;
                }
                finalCountdown.Update(gameTime.ElapsedGameTime.Milliseconds);

                Event hourglass = Level.getFirstInstanceOf(EntityType.HOURGLASS);
                if (hourglass != null)
                {
                    // Makes any hourglass in play update on every frame.
                    hourglass.ForceUpdate = true; 
                }

                // Both timers advance even while frozen, because the frozen check comes after
                // them. A freeze only delays the shot itself.
                spewTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                drillTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (drillTimer.Done)
                {
                    drillTimer.Reset();
                    // Every 7200 ms the helper for the current phase is spawned 26 pixels right of
                    // the boss and below it: a drill at lastPhase 3, an ice dude at 2, an
                    // hourglass otherwise. Each spawns only if none of its kind exists.
                    if (lastPhase == 3)
                    {
                        if (Level.getFirstInstanceOf(EntityType.DRILL) == null)
                        {
                            Level.spawnEvent(position + new Vector2(26, 90), EntityType.DRILL);
                        }
                    }
                    else if (lastPhase == 2)
                    {
                        if (Level.getFirstInstanceOf(EntityType.ICE_DUDE) == null)
                        {
                            Level.spawnEvent(position + new Vector2(26, 80), EntityType.ICE_DUDE);
                        }
                    }
                    else
                    {
                        if (Level.getFirstInstanceOf(EntityType.HOURGLASS) == null)
                        {
                            Level.spawnEvent(position + new Vector2(26, 80), EntityType.HOURGLASS);
                        }
                    }
                }

                // The normal gap is 900 ms in the first phase and 1000 ms after. Every third shot
                // count overrides it with 3000 ms. Since shotCount starts at 0, the very first
                // shot also waits 3000 ms.
                if (lastPhase == 3)
                {
                    spewTimer.MaxMilliseconds = 900;
                }
                else if (lastPhase == 2)
                {
                    spewTimer.MaxMilliseconds = 1000;
                }
                else
                {
                    spewTimer.MaxMilliseconds = 1000;
                }

                if (shotCount % 3 == 0)
                {
                    spewTimer.MaxMilliseconds = 3000;
                }

                // A frozen boss skips firing but keeps its timers running.
                if (enemyState == EnemyState.Frozen) return;

                if (spewTimer.Done)
                {
                    spewTimer.Reset();
                    shotCount++;

                    Event shot = Level.spawnEvent(position + new Vector2(26, 50), EntityType.BOSS4_SHOT);
                    shot.drag.Y = Global.dragY;
                    shot.maxVelocity.Y = Global.maxVelocityY;

                    // Horizontal speed is the distance to the player plus a quarter of the width,
                    // capped at 160, plus a random 10 to 39. For example, player X 400, boss X
                    // 300, width 64: |400 - 300 + 16| = 116, plus 25 gives 141.
                    int randSpeed = (int)Math.Abs(Level.Player.Position.X - position.X + sourceRectangle.Width / 2 / 2);
                    randSpeed = Math.Min(randSpeed, 160);
                    randSpeed += Level.rand.Next(10, 40);

                    // The shot flies toward Level.Player, judged against the boss's horizontal
                    // centre.
                    if (Level.Player.Position.X < position.X + sourceRectangle.Width / 2)
                    {
                        shot.Facing = Facing.left;
                    }
                    else
                    {
                        shot.Facing = Facing.right;
                    }

                    shot.maxVelocity.X = randSpeed;
                    // The same example's 141 gives a vertical acceleration of 250 - 141 = 109, so
                    // faster shots get less vertical acceleration. Above 250 this value would turn
                    // negative, but the cap keeps the speed at 199 or less.
                    shot.acceleration.Y = 250 - randSpeed;
                }
            }
            else if (bossState == State.HugeHeadTakingDamage)    
            {
                // Flashes for 3000 ms like the other damage states, then cleans up whichever
                // helper caused the hit.
                flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (flashTimer.Done)
                {
                    SolidFlash();
                }

                damageFlashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (damageFlashTimer.Done)
                {
                    // The first helper found decides what happens, checked in the order drill, ice
                    // dude, hourglass. A drill moves the boss to tile (39, 65), an ice dude moves
                    // it to tile (3, 71), and an hourglass leaves it in place. The helper is then
                    // removed with smoke.
                    if (Level.getFirstInstanceOf(EntityType.DRILL) != null)
                    {
                        desiredPosition = new Vector2(39 * Global.TileSizeX, 65 * Global.TileSizeY);
                        position = desiredPosition;
                        Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                    }
                    else if (Level.getFirstInstanceOf(EntityType.ICE_DUDE) != null)
                    {
                        desiredPosition = new Vector2(3 * Global.TileSizeX, 71 * Global.TileSizeY);
                        position = desiredPosition;
                        Level.removeAllInstancesOfWithSmoke(EntityType.ICE_DUDE);
                    }
                    else if (Level.getFirstInstanceOf(EntityType.HOURGLASS) != null)
                    {
                        Level.removeAllInstancesOfWithSmoke(EntityType.HOURGLASS);
                    }

                    damageFlashTimer.Reset();
                    bossState = State.HugeHeadSpewing;
                    color = Color.White;
                    CollisionType = CollisionType.Impassable;
                    // Catches lastPhase reaching 0 through a held drill. A thrown helper that
                    // takes the last hit has already switched to Dying in the hit handler.
                    if (lastPhase == 0)
                    {
                        ScreenManager.audioManager.StopAllSounds();
                        ScreenManager.audioManager.PlaySoundIfNotPlaying("8 - Boss Defeated");
                        bossState = State.Dying;
                    }
                }
            }
            else if (bossState == State.FallingToShatter)
            {
                // Gravity is switched on with only vertical movement allowed. Shots and their
                // images are cleared while the boss falls.
                acceleration.Y = Global.accelerationY;
                MaxVelocity = new Vector2(0, Global.maxVelocityY);
                Level.removeAllInstancesOf(EntityType.BOSS4_SHOT);
                Level.removeAllInstancesOf(EntityType.BOSS4_SHOT_IMAGE);
            }
            else if (bossState == State.Shattering)
            {
                // Passable while shattering, so nothing hits the boss again during this stage.
                CollisionType = CollisionType.Passable;
                shatteringTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (shatteringTimer.Done)
                {
                    shatteringTimer.Reset();
                    bossState = State.HugeHeadTakingDamage;
                    // The shatter counts as the ice-dude hit. lastPhase is set straight to 1 so
                    // the next spewing period spawns hourglasses, and the damage branch first
                    // clears the ice dude.
                    lastPhase = 1;
                }
                else
                {
                    // While the 5000 ms run, the boss is held still and the level shakes. Every
                    // 250 ms a light-blue rock and a GHOST_MAN appear at a random point inside the
                    // body, which is about 20 pairs over the whole stage.
                    acceleration.Y = 0;
                    MaxVelocity = new Vector2(0, 0);
                    Level.shake(3000, 3, 3, false);
                    lilSpawnTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    if (lilSpawnTimer.Done)
                    {
                        lilSpawnTimer.Reset();

                        Vector2 spawnSpot = new Vector2(Level.rand.Next((int)position.X, (int)position.X + sourceRectangle.Width), 
                            Level.rand.Next((int)position.Y, (int)position.Y + sourceRectangle.Height));

                        Event rocks = Level.spawnEvent(spawnSpot, EntityType.BROKEN_ROCKS);
                        rocks.Color = Color.LightBlue;
                        Level.spawnEvent(spawnSpot, EntityType.GHOST_MAN);
                    }
                }
            }
            else if (bossState == State.Dying)
            {
                // Passable and facing right for the whole 15000 ms death stage.
                facing = Facing.right;
                CollisionType = CollisionType.Passable;
                dyingTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (dyingTimer.Done)
                {
                    bossState = State.Dying2;
                }

                flashTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                // Each 160 ms tick flashes the boss, centres its origin, shrinks one scale axis by
                // 0.01 in turn, and adds 0.03 to the rotation. For example, (1, 1) becomes (0.99,
                // 1), then (0.99, 0.99).
                if (flashTimer.Done)
                {
                    flashTimer.Reset();
                    SolidFlash();

                    origin = new Vector2(sourceRectangle.Width / 2, sourceRectangle.Height / 2);
                    // Shrinking stops once either axis is no longer positive. If the timer ticks
                    // about 93 times in 15000 ms, each axis ends near 0.53.
                    if (scale.X > 0 && scale.Y > 0)
                    {
                        if (scale.X == scale.Y)
                        {
                            scale = new Vector2(scale.X - 0.01f, scale.Y);
                        }
                        else
                        {
                            scale = new Vector2(scale.X, scale.Y - 0.01f);
                        }
                    }
                    RotateAmount += 0.03f;
                }

                // A random point from 32 pixels left of the boss to its right edge. An explosion
                // spawns only when its X is even, so on roughly half of the frames.
                int randX = Level.rand.Next((int)position.X - 32, (int)position.X + sourceRectangle.Width);
                int randY = Level.rand.Next((int)position.Y, (int)position.Y + sourceRectangle.Height);

                if (randX % 2 == 0)
                {
                    Level.spawnEvent(new Vector2(randX, randY), EntityType.EXPLOSION);
                }
            }
            else if (bossState == State.Dying2)
            {
                // Starts the looping defeat track once and faces right through the fade.
                ScreenManager.audioManager.PlaySoundIfNotPlaying("9 - Boss Defeated (Loop)");
                facing = Facing.right;
                dying2Timer.Update(gameTime.ElapsedGameTime.Milliseconds);
                if (dying2Timer.Done)
                {
                    // When the 4000 ms fade ends, every remaining helper and shot is cleared with
                    // smoke, and the boss goes to Dead.
                    Level.removeAllInstancesOfWithSmoke(EntityType.ICE_DUDE);
                    Level.removeAllInstancesOfWithSmoke(EntityType.BOSS4_SHOT);
                    Level.removeAllInstancesOfWithSmoke(EntityType.HOURGLASS);
                    Level.removeAllInstancesOfWithSmoke(EntityType.DRILL);
                    bossState = State.Dead;
                }
                else
                {
                    // Each frame, every event's colour channels drop by one with full alpha.
                    // Color's int constructor clamps values below 0, so channels that reach black
                    // stay at 0.
                    for (int i = 0; i < Level.Events.Count; i++)
                    {
                        Level.Events[i].Color = new Color(Level.Events[i].Color.R - 1,Level.Events[i].Color.G - 1,Level.Events[i].Color.B- 1, 255);
                    }

                    if (transparencyValue > 0)
                    {
                        transparencyValue--;
                    }
                    // The level tint and the player share the falling brightness, and the
                    // background darkens by one per channel per frame. At 60 updates per second,
                    // 4000 ms is about 240 frames, so the brightness ends near 15.
                    Level.TurnColor(new Color(transparencyValue, transparencyValue, transparencyValue, 255));
                    Level.Player.Color = new Color(transparencyValue, transparencyValue, transparencyValue, 255);
                    Level.backgroundColor = new Color(Level.backgroundColor.R - 1, Level.backgroundColor.G - 1, Level.backgroundColor.B - 1);
                }
            }
        }
        /// <summary>
        /// Random opaque colour for pellets. Next(255) gives 0 to 254 per channel, so full 255
        /// never occurs.
        /// </summary>
        public Color RandomColor()
        {
            return new Color(Level.rand.Next(255), Level.rand.Next(255), Level.rand.Next(255));
        }
    }
}

/*
 * Gives a game entity frame-by-frame motion: each Update backs up the position, derives velocity
 * per axis from acceleration, drag and a speed cap, and turns it into whole-pixel steps added to
 * desiredPosition. Fractional movement is carried over between frames in remainderVelocity, so
 * slow speeds still advance evenly. After moving, it checks the tile under the entity for a water
 * splash, and vertical fire entities also drive nearby fire tiles' inflate and deflate state.
 * Collision callbacks stop or halve velocity, and Draw renders a row-shifted rippling image, or a
 * shaded reflection plus the normal sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using static CurseOfTheCrescentIsleDX.Common.Global;
using static CurseOfTheCrescentIsleDX.ScreenManagerGroup.ScreenManager;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.Physics
{
    public class PhysicsEntity : Entity, Resettable
    {      

        //The physics

        //velocity
        protected Vector2 velocity;

        //acceleration
        public Vector2 acceleration;

        //drag
        public Vector2 drag;

        //maxVelocity
        public Vector2 maxVelocity;

        //Determine if the player is on something
        protected bool isOnSomething;
        
        //previous velocity
        private Vector2 previousVelocity;

        //Velocity used for updating things (ex: orb hit velocity display)
        private Vector2 UpdateVelocity;

        //determine if someone is rippling
        protected bool waterRippling;

        //Whether the entity is on the screen.
        public bool onScreen;


        //Get drag
        public Vector2 Drag
        {
            get { return drag; }
            set { drag = value; }
        }
        public Vector2 UpdateVelocityRef
        {
            set { UpdateVelocity = value; }
            get { return UpdateVelocity; }
        }

        //Ripple stuff
        private Color reflectionColor = new Color(100, 100, 100, 100);

        //The ripple array in which certain parameters take effect.
        protected SByte[] rippleArray = new SByte[16];

        //ripple boolean
        protected bool rippling;
        //ripple index
        protected short rippleIndex;
        //ripple decrementor
        protected short rippleDecrementor;
        //ripple direction. 0 for down, 1 for up, 2 for left, 3 for right.
        protected short rippleDirection;

        //The tile being stood on
        public Entity standOnTile;

        //The remainder velocity for updating.
        public Vector2 remainderVelocity = Vector2.Zero;

        //The total movement vector.
        public Vector2 totalMovementVector = Vector2.Zero;

        //Respond to water rippling.
        public bool WaterRippling
        {
            get { return waterRippling; }
            set { waterRippling = value; }
        }
        
        //Respond to being on something or not.
        public bool IsOnSomething
        {
            set { isOnSomething = value; }
            get { return isOnSomething; }
        }

        //Get maxVelocity
        public Vector2 MaxVelocity
        {
            set { maxVelocity = value; }
            get { return maxVelocity; }
        }

        //Get acceleration
        public Vector2 Acceleration
        {
            set { acceleration = value; }
            get { return acceleration; }
        }
        

        //Constructor with parameters
        public PhysicsEntity(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer, Animation currentAnimation, Rectangle hitbox, Vector2 hitboxOffset, CollisionType collisionType, bool movable, bool active, bool visible, Vector2 velocity, Vector2 acceleration, Vector2 drag, Vector2 maxVelocity)
            : base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation, hitbox, hitboxOffset, collisionType, movable, active, visible)
        {
            // Only the physics values are taken from the arguments; the ripple and remainder
            // fields keep their declared defaults.
            this.velocity = velocity;
            this.acceleration = acceleration;
            this.drag = drag;
            this.maxVelocity = maxVelocity;
            this.waterRippling = false;
            
            //The resettable timer initialization
            this.Timers = new TimerCustom[7];
            // Slot 6 of the seven timers gets a 2000 timer that starts out already complete.
            this.Timers[6] = new TimerCustom(2000);
            this.Timers[6].ForceComplete();
        }

        //Constructor with parameters
        public PhysicsEntity(Texture2D texture)
            : base(texture)
        {
            // Zeroes velocity, acceleration, drag and the cap, so this entity stays still until
            // they are set.
            this.SoftReset();
        }
        

        //Hit top
        public override void hitTop(Entity entity)
        {
            base.hitTop(entity);
            // Stopping vertical speed on a top hit means the entity does not keep pushing into the
            // ceiling.
            velocity.Y = 0; //Velocity becomes 0
        }

        //Hit bottom.
        public override void hitBottom(Entity entity)
        {
            base.hitBottom(entity);
            // Landing marks the entity as standing, which Update's water check reads on later
            // frames.
            isOnSomething = true;
            velocity.Y = 0; //Velocity becomes 0
        }

        

        //Base activate stuff for entities in general
        public override void Activate(Vector2 position, EntityType type, Level level, Facing facing)
        {
            base.Activate(position, type, level, facing);

        }

        //Hit right
        public override void hitRight(Entity entity)
        {
            base.hitRight(entity);
            // Side hits halve horizontal speed rather than zeroing it, so the entity slows over
            // repeated contacts.
            velocity.X /= 2f; //Velocity divided by two.
        }

        //Hit left
        public override void hitLeft(Entity entity)
        {
            base.hitLeft(entity);
            velocity.X /= 2f; //Velocity gets divided by two
        }

        //Get and set velocity
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        
        

        //Soft reset (for the enemies)
        public override void SoftReset()
        {
            base.SoftReset();
            this.velocity = Vector2.Zero;
            this.acceleration = Vector2.Zero;
            this.drag = Vector2.Zero;
            this.maxVelocity = Vector2.Zero;
            this.WaterRippling = false;
            UpdateVelocity = Vector2.Zero;
            this.IsOnSomething = false;
            this.previousVelocity = Vector2.Zero;
            this.onScreen = false;
            remainderVelocity = Vector2.Zero;
            totalMovementVector = Vector2.Zero;
            //The rippling stuff
            rippling = false;
            rippleIndex = 0;
            rippleDecrementor = 0;
            rippleDirection = 0;
            // The loop bound matches the 16-entry rippleArray.
            for (int i = 0; i < 16; i++)
            {
                rippleArray[i] = 0;
            }
            this.standOnTile = null;
        }
        
        //Update physics
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // desiredPosition starts from the current position each frame; updatePhysics only adds
            // to it and leaves position itself unchanged.
            desiredPosition = position; //Backup location
            previousVelocity = velocity; //Preserve previous velocity
            
            this.updatePhysics(gameTime);
            // Runs after movement, so the check uses this frame's updated velocity.
            this.testForWater1Collision();
            if (type == EntityType.VERTICAL_FIRE)
            {
                this.testForSpitterCollision();
            }
        }

        //Test for spitter collision only
        public virtual void testForSpitterCollision()
        {
            Vector2 coords;
            // The sampled point follows the direction of travel: the hitbox's bottom-centre when
            // moving down, otherwise its top-centre, including when velocity.Y is zero.
            if (this.velocity.Y > 0)
            {
                coords = Level.convertPositionToTilePosition(new Vector2(this.HitboxWorld().Center.X, this.HitboxWorld().Bottom));
            }
            else
            {
                coords = Level.convertPositionToTilePosition(new Vector2(this.HitboxWorld().Center.X, this.HitboxWorld().Top));
            }
            Entity tile = Level.getTile((int)coords.X, (int)coords.Y);
            if (tile != null)
            {
                if (tile.Type == EntityType.FIRE_VERT_NECK || tile.Type == EntityType.FIRE_HEAD)
                {
                    // Layer 0 is set on any fire tile touched, whichever way this entity is
                    // moving.
                    tile.Layer = 0.0f;
                    if (this.velocity.Y > 0)
                    {
                        // Moving down starts the tile inflating; moving up or standing still
                        // instead restarts deflation from index 15.
                        tile.inflating = true;
                    }
                    else
                    {
                        tile.inflateIndex = 15;
                        tile.inflating = false;
                        tile.deflating = true;
                    }
                    // The sound plays only for a head tile while rising, on frames where
                    // position.Y is a multiple of 8, and only when the player is within 200 units
                    // horizontally.
                    if (tile.Type == EntityType.FIRE_HEAD && this.velocity.Y < 0 && this.position.Y % 8f == 0 && Math.Abs(this.Level.Player.position.X - this.position.X) < 200f)
                    {
                        // The echo variant of the sound is chosen from the level name; both are
                        // played at half volume.
                        if (LevelTransitionManager.isEcho(this.Level.Name))
                        {
                            audioManager.PlaySound("Fireball 1 echo", 1 / 2.0f);
                        }
                        else
                        {
                            audioManager.PlaySound("Fireball 1", 1 / 2.0f);
                        }

                    }
                }
            }
        }


        //Test for water1 collisions
        public virtual void testForWater1Collision()
        {
            // Entities that are on screen and airborne are checked, and so is any entity falling
            // at 50 or more, even off screen or standing.
            if ((this.onScreen == true && this.isOnSomething == false) || this.velocity.Y >= 50)
            {
                // Samples 4 pixels above the hitbox bottom, at its horizontal centre.
                Vector2 coords = Level.convertPositionToTilePosition(new Vector2(this.HitboxWorld().Center.X, this.HitboxWorld().Bottom - 4));
                Entity tile = Level.getTile((int)coords.X, (int)coords.Y);
                // Only a tile whose current animation is named "141" splashes; after the switch
                // below that name no longer matches, so the splash does not repeat while
                // WaterSplashing stays current.
                if (tile != null && tile.Type == EntityType.WATER1 && tile.CurrentAnimation.Name == "141")
                {
                    // Raising the tile by 32 pixels while splashing, and holding the last frame,
                    // keeps the splash shown once it finishes.
                    tile.RenderOffset = new Vector2(0, -32f);
                    tile.SwitchAnimation("WaterSplashing");
                    tile.CurrentAnimation.Looped = false;
                    tile.CurrentAnimation.HoldLastFrame = true;

                    if (LevelTransitionManager.isEcho(this.Level.Name))
                    {
                        audioManager.PlaySound("WaterSplash 4 echo");
                    }
                    else
                    {
                        audioManager.PlaySound("WaterSplash 4");
                    }
                }
            }
        }

        //Update physics
        public virtual void updatePhysics(GameTime gameTime)
        {
            float elapsedTimeInSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Each axis is computed on its own, so drag or the cap on one axis never affects the
            // other.
            velocity.X = computeVelocity(velocity.X, acceleration.X, drag.X, maxVelocity.X, elapsedTimeInSeconds);
            velocity.Y = computeVelocity(velocity.Y, acceleration.Y, drag.Y, maxVelocity.Y, elapsedTimeInSeconds);
            Vector2 InYinyangVelocity = Vector2.Zero;
            // The floor of this frame's movement is the whole-pixel part; because of Math.Floor
            // the leftover fraction is always between 0 and 1, even for negative speeds.
            Vector2 FloorStorage = new Vector2((float)Math.Floor(velocity.X * elapsedTimeInSeconds), (float)Math.Floor(velocity.Y * elapsedTimeInSeconds));
            // Example at 60 fps with velocity.X 90: movement is 1.5, floor 1, fraction 0.5. One
            // frame with remainder 0.5 moves 1; the next takes it to 1.0, so the branch below adds
            // a pixel and moves 2.
            remainderVelocity = new Vector2(remainderVelocity.X + (velocity.X * elapsedTimeInSeconds - FloorStorage.X), remainderVelocity.Y + (velocity.Y * elapsedTimeInSeconds - FloorStorage.Y));
            // At most one carried pixel is released per axis per frame.
            if (remainderVelocity.X >= 1f)
            {
                remainderVelocity.X -= 1f;
                InYinyangVelocity.X += 1f;
            }
            else if (remainderVelocity.X <= -1f)
            {
                remainderVelocity.X += 1f;
                InYinyangVelocity.X -= 1f;
            }


            if (remainderVelocity.Y >= 1f)
            {
                remainderVelocity.Y -= 1f;
                InYinyangVelocity.Y += 1f;
            }
            else if (remainderVelocity.Y <= -1f)
            {
                remainderVelocity.Y += 1f;
                InYinyangVelocity.Y -= 1f;
            }
            // Total step is the floored movement plus any carried pixel; at velocity.X -90 and 60
            // fps it alternates between -2 and -1 pixels, averaging -1.5.
            totalMovementVector = new Vector2(FloorStorage.X + InYinyangVelocity.X, FloorStorage.Y + InYinyangVelocity.Y);
            desiredPosition += totalMovementVector;
        }

        //Get and set previous velocity
        public Vector2 PreviousVelocity
        {
            get { return previousVelocity; }
            set { previousVelocity = value; }
        }


        //Static method for computing velocity with a drag and acceleration and VEL
        public static float computeVelocity(float Velocity, float Acceleration, float Drag, float Max, float elapsedTimeInSeconds)
        {


            // Acceleration takes precedence: drag is applied only while acceleration on that axis
            // is exactly zero.
            if (Acceleration != 0.0f)
            {
                Velocity += Acceleration * elapsedTimeInSeconds;
            }
            else if (Drag != 0.0f)
            {
                // Example: velocity 10, drag 300, 1/60 s gives a drag of 5, so velocity becomes 5;
                // starting from 3, neither sign test passes and velocity snaps to 0 rather than
                // overshooting.
                float drag = Drag * elapsedTimeInSeconds;

                if (Velocity - drag > 0.0f)
                {
                    Velocity -= drag;
                }
                else if (Velocity + drag < 0.0f)
                {
                    Velocity += drag;
                }
                else
                {
                    Velocity = 0.0f;
                }
            }

            // A Max of exactly 10000 skips the cap. Otherwise speed is held to the range -Max to
            // Max, so Max 200 turns 250 into 200 and -250 into -200.
            if ((Velocity != 0.0f) && (Max != 10000f))
            {
                if (Velocity > Max)
                {
                    Velocity = Max;
                }
                else if (Velocity < -Max)
                {
                    Velocity = -Max;
                }
                
            }

            return Velocity;
        }

        //Draw the rippled picture
        public override void Draw(SpriteBatch drawer)
        {
            // Casting to int drops the fraction of origin plus position plus render offset, giving
            // a whole-pixel draw position.
            positionR = new Vector2((int)(origin.X + position.X + renderOffset.X), (int)(origin.Y + position.Y + renderOffset.Y));
            if (waterRippling == true)
            {
                //Last minute fix for sideways moving water drawing
                if (spriteEffects == SpriteEffects.FlipHorizontally || spriteEffects == (SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically))
                {
                    Rectangle sourceRect = sourceRectangle;
                    // The sprite is drawn one source row at a time, each slice (int)scale.Y high,
                    // and each row is shifted sideways by an entry of Global.rippleArray, wrapping
                    // with the modulo.
                    for (int i = 0; i < CurrentAnimation.SourceRectangle.Height; i += 1)
                    {
                        sourceRect = new Rectangle(sourceRectangle.X, sourceRectangle.Y + i, sourceRectangle.Width, (int)scale.Y);
                        // In this flipped case the row's vertical offset is Height - i, unscaled,
                        // so row 0 is placed lowest and later rows move up.
                        drawer.Draw(texture, positionR + new Vector2(Global.rippleArray[i % Global.rippleArray.Length], CurrentAnimation.SourceRectangle.Height - i), sourceRect, color, rotation, origin, scale, spriteEffects, layer);
                    }
                }
                else
                {
                    Rectangle sourceRect = sourceRectangle;
                    for (int i = 0; i < CurrentAnimation.SourceRectangle.Height; i += 1)
                    {
                        sourceRect = new Rectangle(sourceRectangle.X, sourceRectangle.Y + i, sourceRectangle.Width, (int)scale.Y);
                        // Unflipped rows go downwards, row i at i times scale.Y.
                        drawer.Draw(texture, positionR + new Vector2(Global.rippleArray[i % Global.rippleArray.Length],i* scale.Y), sourceRect, color, rotation, origin, scale, spriteEffects, layer);
                    }
                }
                
            }
            else
            {
                // The reflection copy is drawn only when the level has a tiled background image.
                if (Level.backgroundImageTiled != null)
                {
                    // Drawn 12 pixels right and 5 up, on entityReflectionLayer, before the normal
                    // sprite.
                    drawer.Draw(texture, positionR + new Vector2(12f, -5f), sourceRectangle, reflectionColor, rotation, origin, scale, spriteEffects, entityReflectionLayer);
                }
                base.Draw(drawer);
            }
        }
        

    }
}

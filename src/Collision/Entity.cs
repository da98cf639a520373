using System;
using System.Linq;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.Collision
{
    //CAUTION: Be careful when using the "Update" method Entity implements, because Player overrides this and 
    //does stuff that's important like movement.
    //Entity is designed for damsel, for blocks, and for enemies(enemies use a 
    //"HealthBarEnemy" type  but it inherits from Entity.
    //Note that many methods the LevelProcessing classes use are in the Entity class.

    /// <summary>
    /// Mostly used for blocks and boxes, not enemies.  Technically the enemy class
    /// inherits from this class though.  If you do not include a enum entity
    /// as a parameter then the default entity is of type empty and has a collisionType
    /// of passable.
    /// </summary>
    public class Entity : AnimatedSprite, Resettable
    {
        private const float ONE_PIXEL_SCALED = 0.0625f;

        protected Vector2 desiredPosition;
        public Rectangle hitbox;
        protected Vector2 hitboxOffset;//From position, we used to use this with world position hitboxOffsets, 
                                        //but not anymore

        private CollisionType collisionType;
        protected float previousBottom;//used to say if and where the impassable tile has moved from
        protected bool movable;//allows for the CollisionTile to react to collisions directly or indirectly
        protected bool active;//allows the CollisionTile to be updatable
        private bool visible;//allows the CollisionTile to be seen
        private Level level;
        protected EntityType type;//full of GameplayEntities used in tile based platform game engine
        private TimerCustom[] timers;//several Timers each object can use.  One array for each CollisionTile helps to maintain order
        protected Facing facing;
        protected bool forceJump;
        protected Vector2 lerpingPosition;
        private bool vineWiggling;
        private float wiggleAngle;
        private bool wigglingRight;
        protected byte[,] inflateArray;
        public byte inflateIndex;
        public bool inflating;
        public bool deflating;
        private Rectangle hitboxWorldLocal;

        public Vector2 DesiredPosition
        {
            get { return desiredPosition;}
            set { desiredPosition = value; }
        }

        public Facing Facing
        {
            get { return facing; }
            set { facing = value; }
        }

        public bool ForceJump
        {
            get { return forceJump;}
            set{ forceJump = value;}
        }

        public bool VineWiggling
        {
            get { return vineWiggling; }
            set { vineWiggling = value; }
        }

        public Entity(Vector2 position, Color color, Texture2D texture, float rotation, 
            Vector2 origin, Vector2 scale,
            SpriteEffects spriteEffects, float layer,
            Animation currentAnimation,
            Rectangle hitbox, Vector2 hitboxOffset,
            CollisionType collisionType, bool movable, bool active, bool visible) :
            base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation)
        {
            this.hitbox = hitbox;
            this.hitboxOffset = hitboxOffset;
            this.collisionType = collisionType;
            this.movable = movable;
            this.active = active;
            this.previousBottom = 0;
            this.visible = visible;
            // Slot 3 is left null. updateTimer, resetTimer, millisecondsComplete and isTimerDone
            // dereference the slot without a null check, so a TimerNameType that maps to index 3
            // needs addTimer to be called first. resetAllTimers skips null slots.
            this.timers = new TimerCustom[6];
            // Both constructors must build the same timer layout, because Update reads Timers[1]
            // as the freeze timer and Timers[2] as the glass break timer by index, not by name.
            this.Timers[0] = new TimerCustom(96);
            this.timers[1] = new TimerCustom(5000);
            this.Timers[2] = new TimerCustom(500);
            this.timers[4] = new TimerCustom(20000);
            this.timers[5] = new TimerCustom(16);
            calculateHitboxWorldLocal();
            positionR = new Vector2((int)((origin.X + position.X) + renderOffset.X), (int)((origin.Y + position.Y) + renderOffset.Y));
        }

        public Entity(Texture2D texture) :
            base(Vector2.Zero, texture, Animation.getAnimation("0"))
        {
            // SoftReset runs before timers is created, so its resetAllTimers call relies on the
            // null check that returns early for a missing array.
            this.SoftReset();
            this.timers = new TimerCustom[6];
            this.Timers[0] = new TimerCustom(96);
            this.timers[1] = new TimerCustom(5000);
            this.Timers[2] = new TimerCustom(500);
            this.timers[4] = new TimerCustom(20000);
            this.timers[5] = new TimerCustom(16);
            calculateHitboxWorldLocal();
            positionR = new Vector2((int)((origin.X + position.X) + renderOffset.X), (int)((origin.Y + position.Y) + renderOffset.Y));
        }

        /// <summary>
        /// Very important method that is basically a "start" method.  Used by a lot of things, this is the method
        /// that will allow the Entity class to then be used to model beginning states for all other Entities.
        /// </summary>
        /// <param name="position">Top-left position of the Entity</param>
        /// <param name="type">GameplayEntity type of the Entity</param>
        /// <param name="level">The level of the Entity's associated level.  Used for updating and cycling through resources of the level</param>
        /// <param name="facing">Facing of the Entity</param>
        public virtual void Activate(Vector2 position, EntityType type, Level level, Facing facing)
        {
            this.Color = Color.White;
            this.active = true;
            this.visible = true;
            this.movable = false;
            this.collisionType = CollisionType.Impassable;//the most common value
            this.hitbox = new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY);//the second most common value other than 0,0
            this.hitboxOffset = Vector2.Zero;//the "always" constant value
            this.type = type;
            this.position = position;
            this.desiredPosition = this.position;
            if (CurrentAnimation == null)
            {
                // Forcing the first frame's timer to complete makes the first update advance past
                // frame 0 right away instead of waiting out that frame's full time.
                this.CurrentAnimation = Animation.getAnimation(((int)type).ToString());
                this.CurrentAnimation.FrameList[0].Timer.ForceComplete();//fire
            }
            else
            {
                this.CurrentAnimation.setAnimation(((int)type).ToString());
                this.CurrentAnimation.FrameList[0].Timer.ForceComplete();//fire
            }
            this.level = level;
            this.facing = facing;
            CollisionType testType;
            layer = Global.tileLayer;//the "normal" layer
            forceJump = false;
            lerpingPosition = Vector2.Zero;//should be overriden mostly, but is zero 
            // PassableTiles and PlatformTiles override the Impassable default before the
            // type-specific switch, so the switch cases below can further adjust layer and origin.
            if (Global.PassableTiles.Contains((int)type))
            {
                testType = CollisionType.Passable;
                this.collisionType = testType;
                if (!Global.isWaterTile(type))
                {
                    layer = Global.passableTileLayer;
                    //gross hack
                    if (level.Name == LevelNameEnum.Level2Secret)
                    {
                        layer = Global.playerLayer + .001f;
                    }
                }
                else
                {
                    // Water is drawn at an almost-zero layer, kept apart from the passable tile
                    // layer. The water cases in the switch below then set the layer to exactly 0.
                    layer = .00000001f;
                }
            }
            else if (Global.PlatformTiles.Contains((int)type))
            {
                testType = CollisionType.Platform;
                this.collisionType = testType;
                layer = Global.passableTileLayer;
            }
            //Be very careful with some of the particular cases.
            switch (type)
            {
                //cases where its a random tile and require some kind of specific modification to the Entity after some kind of generic modification has been made.
                case EntityType.WATER1://water layer behind layer 0
                case EntityType.WATER2:
                case EntityType.WATER3:
                case EntityType.FLOWING_RIGHT1:
                case EntityType.FLOWING_RIGHT2:
                case EntityType.FLOWING_DOWN1:
                case EntityType.FLOWING_DOWN2:
                case EntityType.FLOWING_LEFT1:
                case EntityType.FLOWING_LEFT2:
                case EntityType.RED_WATER_1:
                case EntityType.RED_WATER_2:
                case EntityType.RED_WATER_3:
                    color = new Color(255, 255, 255, 128);
                    layer = 0;//otherLayer
                    CurrentAnimation.Start();
                    CurrentAnimation.Looped = true;
                    CurrentAnimation.HoldLastFrame = false;
                    break;
                case EntityType.TOWER_TILE2:
                    {
                        layer = 1;
                        Vector2 tilePosition = level.convertPositionToTilePosition(position);
                        int c;
                        // Columns are darkened by distance from the nearest level edge, 25 per
                        // column. For example column 0 gets c = 255 and column 4 gets 255 - 100 =
                        // 155. A column 10 or more from an edge would give a negative c.
                        if (tilePosition.X < 10) { c = (int)(255 - (tilePosition.X * 25)); }
                        else { c = (int)(255 - ((level.Width - tilePosition.X - 1) * 25)); }
                        color = new Color(c, c, c, 255);
                    }
                    break;
                case EntityType.VINE_MIDDLE:
                    // Middle vine pieces rotate around their center (8, 8). Bottom pieces rotate
                    // around their top-center (8, 0), so they hang from the segment above.
                    origin = new Vector2(8, 8);
                    break;
                case EntityType.FIRE_HEAD:
                case EntityType.FIRE_VERT_NECK:
                    inflateArray = new byte[17, 16];
                    setupInflateArray();
                    break;
                case EntityType.SET_CHAKRAM:
                case EntityType.SET_LOTUS:
                case EntityType.SET_SHELL:
                case EntityType.SET_MACE:
                    // Collectible set pieces have a hitbox 2 pixels shorter than a tile, anchored
                    // at the top.
                    hitbox = new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY - 2);
                    break;
                case EntityType.VINE_BOTTOM:
                    origin = new Vector2(8, 0);
                    break;
            }
            calculateHitboxWorldLocal();
            positionR = new Vector2((int)((origin.X + position.X) + renderOffset.X), (int)((origin.Y + position.Y) + renderOffset.Y));
        }

        public void calculateHitboxWorldLocal()
        {
            // Both the rounding and the flip branch use the current sourceRectangle and scale.
            // HitboxWorld calls this, so the cached value follows position, facing, hitbox and
            // animation changes.
            if (spriteEffects == SpriteEffects.None)
            {
                // Convert.ToInt32 rounds half to even, the same as Math.Round with no mode, so
                // this branch matches the others.
                int hX = System.Convert.ToInt32(Position.X + hitboxOffset.X);
                int hY = System.Convert.ToInt32(Position.Y + hitboxOffset.Y);
                this.hitboxWorldLocal = new Rectangle(hX, hY, hitbox.Width, hitbox.Height);

            }

            else if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                // When flipped horizontally, the offset is measured from the right edge of the
                // scaled sprite. For example at X = 100 with width 16, scale 1, offset 2 and
                // hitbox width 10, the hitbox starts at 100 + 16 - 2 - 10 = 104.
                this.hitboxWorldLocal = new Rectangle(
                    (int)(Math.Round(this.Position.X, 0)) +
                    (int)(sourceRectangle.Width * scale.X) -
                    (int)hitboxOffset.X - hitbox.Width,
                    (int)(Math.Round(this.Position.Y, 0)) +
                    (int)hitboxOffset.Y,
                    hitbox.Width,
                    hitbox.Height);
            }
            else
            {
                int newx = (int)(Math.Round(this.Position.X, 0)) + (int)hitboxOffset.X;
                int newy = (int)(Math.Round(this.Position.Y, 0)) + (int)hitboxOffset.Y;
                this.hitboxWorldLocal = new Rectangle(newx, newy, hitbox.Width, hitbox.Height);
            }
        }

        /// <summary>
        /// Each step (second index 0..7) holds a bulge of widths 8, 6, 3, 2, 1 that moves down
        /// about two rows per step, so the swelling travels from the top of the sprite toward the
        /// bottom. Steps 8..15 are never written and stay all zero, so those steps draw the sprite
        /// unwidened.
        /// </summary>
        private void setupInflateArray()
        {
            inflateArray[0, 0] = 8;
            inflateArray[1, 0] = 7;
            inflateArray[2, 0] = 5;
            inflateArray[3, 0] = 3;
            inflateArray[4, 0] = 2;
            inflateArray[5, 0] = 1;

            inflateArray[0, 1] = 5;
            inflateArray[1, 1] = 8;
            inflateArray[2, 1] = 8;
            inflateArray[3, 1] = 6;
            inflateArray[4, 1] = 3;
            inflateArray[5, 1] = 2;
            inflateArray[6, 1] = 1;

            inflateArray[0, 2] = 3;
            inflateArray[1, 2] = 6;
            inflateArray[2, 2] = 8;
            inflateArray[3, 2] = 8;
            inflateArray[4, 2] = 6;
            inflateArray[5, 2] = 3;
            inflateArray[6, 2] = 2;
            inflateArray[7, 2] = 1;

            inflateArray[0, 3] = 2;
            inflateArray[1, 3] = 3;
            inflateArray[2, 3] = 6;
            inflateArray[3, 3] = 8;
            inflateArray[4, 3] = 8;
            inflateArray[5, 3] = 6;
            inflateArray[6, 3] = 3;
            inflateArray[7, 3] = 2;
            inflateArray[8, 3] = 1;

            inflateArray[1, 4] = 1;
            inflateArray[2, 4] = 2;
            inflateArray[3, 4] = 3;
            inflateArray[4, 4] = 6;
            inflateArray[5, 4] = 8;
            inflateArray[6, 4] = 8;
            inflateArray[7, 4] = 6;
            inflateArray[8, 4] = 3;
            inflateArray[9, 4] = 2;
            inflateArray[10, 4] = 1;

            inflateArray[3, 5] = 1;
            inflateArray[4, 5] = 2;
            inflateArray[5, 5] = 4;
            inflateArray[6, 5] = 6;
            inflateArray[7, 5] = 8;
            inflateArray[8, 5] = 8;
            inflateArray[9, 5] = 6;
            inflateArray[10, 5] = 3;
            inflateArray[11, 5] = 2;
            inflateArray[12, 5] = 1;

            inflateArray[5, 6] = 1;
            inflateArray[6, 6] = 2;
            inflateArray[7, 6] = 3;
            inflateArray[8, 6] = 6;
            inflateArray[9, 6] = 8;
            inflateArray[10, 6] = 8;
            inflateArray[11, 6] = 6;
            inflateArray[12, 6] = 3;
            inflateArray[13, 6] = 2;
            inflateArray[14, 6] = 1;

            inflateArray[7, 7] = 1;
            inflateArray[8, 7] = 2;
            inflateArray[9, 7] = 3;
            inflateArray[10, 7] = 6;
            inflateArray[11, 7] = 8;
            inflateArray[12, 7] = 8;
            inflateArray[13, 7] = 6;
            inflateArray[14, 7] = 3;
            inflateArray[15, 7] = 2;
            inflateArray[16, 7] = 1;
        }

        public override void SoftReset()
        {
            base.SoftReset();
            this.hitbox = new Rectangle();
            this.hitboxOffset = Vector2.Zero;
            this.collisionType = CollisionType.Passable;
            this.movable = false;
            this.active = false;
            this.previousBottom = 0;
            this.visible = false;
            this.desiredPosition = position;
            this.level = null;
            this.type = EntityType.EMPTY;
            this.facing = Facing.left;
            forceJump = false;
            lerpingPosition = Vector2.Zero;
            resetAllTimers();
            vineWiggling = false;
            wiggleAngle = 0;
            wigglingRight = false;
            inflateIndex = 0;
            inflating = false;
            deflating = false;
        }

        public override bool isActive()
        {
            return this.active;
        }

        public Level Level
        {
            get { return this.level; }
            set { this.level = value; }
        }
        /// <summary>
        /// Starts method that is called by a calculation, in which targeting what happens to the level
        /// if an entity hits another entity.  We use it more in level to manipulate the non-entity tiles like trap tiles.
        /// A non-overriden Entity, by default does nothing.
        /// </summary>
        public virtual void hitLeft(Entity entity)
        {
        }

        /// <summary>
        /// Starts method that is called by a calculation, in which targeting what happens to the level
        /// if an entity hits another entity.  We use it more in level to manipulate the non-entity tiles like trap tiles.
        /// A non-overriden Entity, by default does nothing.
        /// </summary>
        public virtual void hitRight(Entity entity)
        {
        }

        /// <summary>
        /// Starts method that is called by a calculation, in which targeting what happens to the level
        /// if an entity hits another entity.  We use it more in level to manipulate the non-entity tiles like trap tiles.
        /// A non-overriden Entity, by default does nothing.
        /// </summary>
        public virtual void hitTop(Entity entity)
        {
        }

        /// <summary>
        /// Starts method that is called by a calculation, in which targeting what happens to the level
        /// if an entity hits another entity.  Advances the break timer of glass tiles that are landed on.
        /// </summary>
        public virtual void hitBottom(Entity entity)
        {
            if (entity.Type == EntityType.GLASS_TILE)
            {
                entity.updateTimer(TimerNameType.BREAK_TIMER, 16);
            }
            else if (entity.Type == EntityType.GLASS_TILE_UL1 || entity.Type == EntityType.GLASS_TILE_UR1 ||
                entity.Type == EntityType.GLASS_TILE_LL1 || entity.Type == EntityType.GLASS_TILE_LR1)
            {
                if (this is Player)
                {
                    Player p = (Player)this;
                    // A player breaks a corner glass tile only while holding or carrying an enemy
                    // whose scale is larger than 1. In that case the tile gets double the time, 32
                    // ms per contact.
                    if ((p.grabbingEnemy != null && p.grabbingEnemy.scale.X > Vector2.One.X)
                        || (p.carryingEnemy != null && p.carryingEnemy.scale.X > Vector2.One.X))
                    {
                        entity.updateTimer(TimerNameType.BREAK_TIMER, 32);
                    }
                }
                else
                {
                    // Non-player entities crack corner glass only when they are scaled up
                    // themselves. Plain GLASS_TILE cracks under anything that lands on it.
                    if (this.scale.X > Vector2.One.X)
                    {
                        entity.updateTimer(TimerNameType.BREAK_TIMER, 16);
                    }
                }
            }
        }

        /// <summary>
        /// Main drawing method for all entities.  Renders an entity if visible, drawing it line by line
        /// with widened rows while inflation or deflation is occuring.
        /// </summary>
        /// <param name="drawer">The spriteBatch used for drawing</param>
        public override void Draw(SpriteBatch drawer)
        {
            if (visible)
            {
                // Only FIRE_HEAD and FIRE_VERT_NECK allocate inflateArray in Activate, so setting
                // inflating or deflating on any other type reaches a null array here.
                if (inflating || deflating)
                {
                    Vector2 localPosition = new Vector2((int)((origin.X + position.X) + renderOffset.X), (int)((origin.Y + position.Y) + renderOffset.Y));
                    Rectangle smacked = sourceRectangle;
                    for (int y = 0; y < sourceRectangle.Height; y++)
                    {
                        smacked = new Rectangle(sourceRectangle.X, sourceRectangle.Y + y, sourceRectangle.Width, 1);
                        // inflateArray is indexed [row, step]: the first index is the sprite row y
                        // and the second is inflateIndex, so sprites taller than 17 rows or an
                        // inflateIndex above 15 run past the array bounds.
                        int addOn = inflateArray[y, inflateIndex];
                        // Each row is shifted left by addOn pixels and widened by addOn * 2 pixels
                        // of scale, so it stays centered. For example addOn = 8 shifts the row 8
                        // pixels left and adds 8 * 0.0625 * 2 = 1.0 to scale.X, doubling a
                        // 16-pixel row to 32 pixels.
                        drawer.Draw(texture, localPosition + new Vector2(-addOn, (int)(y * scale.Y)), smacked, color,
                                rotation, origin, scale + new Vector2(addOn * ONE_PIXEL_SCALED * 2, 0), spriteEffects, layer);
                    }
                }
                else
                {
                    base.Draw(drawer);
                }
            }
        }

        /// <summary>
        /// Returns the current array of timers that the Entity theoretically can use.  For example some "Entities"
        /// like "CollisionTile" don't need timers because they're not updatable.  Normal Entities can use timers though
        /// to do animations and general timing.  CollisionTiles use timers to animate open and close door animations.
        /// </summary>
        /// <returns>Entity's current timer array</returns>
        public TimerCustom[] Timers
        {
            get { return this.timers; }
            set { this.timers = value; }
        }

        /// <summary>
        /// Gives the Entity an opportunity to use and store a TimerCustom
        /// </summary>
        /// <param name="name">Name of the TimerCustom</param>
        /// <param name="timer">TimerCustom you want the entity to use</param>
        public void addTimer(TimerNameType name, TimerCustom timer)
        {
            this.timers[(int)name] = timer;
        }

        /// <summary>
        /// Updates the timer of the Entity indicated by "name"
        /// </summary>
        /// <param name="name">Timer to update</param>
        public void updateTimer(TimerNameType name, int milliseconds)
        {
            this.timers[(int)name].Update(milliseconds);
        }

        /// <summary>
        /// Resets timer of the Entity indicated by "name"
        /// </summary>
        /// <param name="name">Name of the Timer</param>
        public void resetTimer(TimerNameType name)
        {
            this.timers[(int)name].Reset();
        }

        /// <summary>
        /// Resets all timers attached to the Entity
        /// </summary>
        public void resetAllTimers()
        {
            if (this.timers == null) { return; }
            for (int x = 0; x < this.timers.Length; x++)
            {
                if (this.timers[x] != null)
                {
                    this.timers[x].Reset();
                }
            }
        }

        /// <summary>
        /// Returns current number of elapsed milliseconds of the named timer.
        /// </summary>
        /// <param name="name">Name of the timer we're looking up to give info on</param>
        /// <returns>Elapsed milliseconds of the timer</returns>
        public int millisecondsComplete(TimerNameType name)
        {
            return timers[(int)name].CurrentMilliseconds;
        }

        /// <summary>
        /// Returns a flag that says whether the named timer has finished or not.
        /// </summary>
        /// <param name="name">Name of the timer we're looking up to see if its done or not</param>
        /// <returns>Boolean of whether the timer's done or not</returns>
        public bool isTimerDone(TimerNameType name)
        {
            return this.timers[(int)name].Done;
        }

        /// <summary>
        /// Returns the current collision type of the Entity, used mainly in the calculation methods, which are in Level
        /// </summary>
        /// <returns>CollisionType of the Entity</returns>
        public CollisionType CollisionType
        {
            get { return this.collisionType; }
            set { this.collisionType = value; }
        }

        /// <summary>
        /// The previous bottom location of the top left position of the Entity's hitbox.
        /// Used by calculations in Level. 
        /// </summary>
        public float PreviousBottom
        {
            get { return this.previousBottom; }
            set { this.previousBottom = value; }
        }

        /// <summary>
        /// Indicates whether the CollisionTile receives collisions and can "extend" on the basis
        /// of calculations mentioned by the CollisionTile class.
        /// </summary>
        public bool Movable
        {
            get
            {
                return this.movable;
            }

            set
            {
                this.movable = value;
            }
        }

        /// <summary>
        /// Used so that "?" tiles could both flash and animate properly when used.  Semi-deprecated.
        /// </summary>
        public bool Active
        {
            get
            {
                return this.active;
            }

            set { this.active = value; }
        }

        /// <summary>
        /// Indicates whether the CollisionTile is rendered to the screen by the level
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set { this.visible = value; }
        }

        /// <summary>
        /// Designates the CollisionTiles type as EntityType, used throughout to specify what
        /// a CollisionType is and what activities it should perform.
        /// </summary>
        public EntityType Type
        {
            get
            {
                return this.type;
            }

            set { this.type = value; }
        }

        /// <summary>
        /// Simple way to flip the Entity's Facing from left to right or right to left.
        /// </summary>
        public void FlipFacing()
        {
            if (this.facing == Facing.left)
            {
                this.facing = Facing.right;
            }
            else if (facing == Facing.right)
            {
                this.facing = Facing.left;
            }
        }

        /// <summary>
        /// The current hitbox of the Entity translated to world coordinates.
        /// </summary>
        /// <returns>The hitbox in world coordinates</returns>
        public virtual Rectangle HitboxWorld()
        {
            calculateHitboxWorldLocal();
            return hitboxWorldLocal;
        }

        /// <summary>
        /// Main updating method for Entities.  Updates the Entity for animation, flashing for freezing, breaking glass,
        /// inflating, vine wiggling and any other kind of specific modification to draw, the sprite being rendered, or various
        /// attributes of the Entity.
        /// </summary>
        /// <param name="gameTime">Current gameTime of the game running, used for many operations that have a Timespan dependency.</param>
        public override void Update(GameTime gameTime)
        {
            // Vine tiles skip the whole Update while they are not wiggling, but only once
            // sourceRectangle is set. This lets the first update initialise the source rectangle
            // before the early return applies.
            if (!vineWiggling && sourceRectangle != Rectangle.Empty)
            {
                if (type == EntityType.VINE_BOTTOM || type == EntityType.VINE_MIDDLE)
                {
                    return;
                }
            }

            // Water tiles only count down while they are Impassable, which is their frozen state.
            // When the timer finishes, Activate reapplies the passable water settings, which thaws
            // the tile.
            if (collisionType == CollisionType.Impassable &&
                (Global.isWaterTile(type)))
            {
                updateTimer(TimerNameType.FREEZE_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                if (isTimerDone(TimerNameType.FREEZE_TIMER_NAME))
                {
                    resetTimer(TimerNameType.FREEZE_TIMER_NAME);
                    // The thawed tile is queued for removal from the always-rendered list before
                    // Activate resets it. This takes the tile out of the list the level uses to
                    // draw it while it is frozen.
                    level.AlwaysRenderTilesRemoveList.Add(this);
                    Activate(this.position, this.type, this.Level, this.facing);
                }
                else if (Timers[1].PercentDone() > 0.86f)
                {
                    this.SolidFlash();
                }
                else if (Timers[1].PercentDone() > 0.4f)
                {
                    this.scale = Vector2.One;
                    this.color = Color.White;
                }
                else if (Timers[1].PercentDone() > 0.2f)
                {
                    this.Scale = new Vector2(0.9375f, 0.9375f);
                    this.color = Color.White;
                }
            }
            if (type == EntityType.GLASS_TILE || type == EntityType.GLASS_TILE_UL1 || type == EntityType.GLASS_TILE_UR1 ||
                type == EntityType.GLASS_TILE_LL1 || type == EntityType.GLASS_TILE_LR1)
            {
                // Glass only reacts after hitBottom has put time on its break timer, so an
                // untouched tile stays on its intact animation.
                if (Timers[2].CurrentMilliseconds > 0)
                {
                    if (isTimerDone(TimerNameType.BREAK_TIMER))
                    {
                        // removeTile does not return from Update, so the rest of this frame still
                        // switches animations on a tile that has already been removed.
                        Level.removeTile(this);
                    }
                    float percentDone = Timers[2].PercentDone();
                    string oldName = CurrentAnimation.Name;
                    switch (type)
                    {
                        case EntityType.GLASS_TILE:
                            if (percentDone > 0.5f)
                            {
                                SwitchAnimation("1425");
                            }
                            else
                            {
                                SwitchAnimation("1424");
                            }
                            break;
                        case EntityType.GLASS_TILE_UL1:
                            if (percentDone > 0.5f)
                            {
                                SwitchAnimation("1816");
                            }
                            else
                            {
                                SwitchAnimation("1814");
                            }
                            break;
                        case EntityType.GLASS_TILE_UR1:
                            if (percentDone > 0.5f)
                            {
                                SwitchAnimation("1817");
                            }
                            else
                            {
                                SwitchAnimation("1815");
                            }
                            break;
                        case EntityType.GLASS_TILE_LL1:
                            if (percentDone > 0.5f)
                            {
                                SwitchAnimation("1944");
                            }
                            else
                            {
                                SwitchAnimation("1942");
                            }
                            break;
                        case EntityType.GLASS_TILE_LR1:
                            if (percentDone > 0.5f)
                            {
                                SwitchAnimation("1945");
                            }
                            else
                            {
                                SwitchAnimation("1943");
                            }
                            break;
                    }
                    // A pebble drops only on the frame where the animation name changes, meaning
                    // once when the crack reaches 50%, and not on every frame.
                    if (oldName != CurrentAnimation.Name)
                    {
                        Level.spawnEvent(position + new Vector2(0, 16), EntityType.PEBBLE);
                    }
                }
            }
            switch (type)
            {
                case EntityType.FIRE_HEAD:
                case EntityType.FIRE_VERT_NECK:
                    if (inflating || deflating)
                    {
                        updateTimer(TimerNameType.INFLATE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                        if (isTimerDone(TimerNameType.INFLATE_TIMER))
                        {
                            resetTimer(TimerNameType.INFLATE_TIMER);
                            if (inflating)
                            {
                                inflateIndex++;
                                // After 16 steps, 0 through 15, inflation stops and the index
                                // returns to 0, the first step.
                                if (inflateIndex >= 16)
                                {
                                    inflateIndex = 0;
                                    inflating = false;
                                }
                            }
                            else if (deflating)
                            {
                                inflateIndex--;
                                // inflateIndex is a byte, so decrementing it from 0 wraps to 255
                                // and never goes below zero. The == 255 test is the check that
                                // actually ends deflation, and it leaves the index at 15, the last
                                // step of inflation.
                                if (inflateIndex < 0 || inflateIndex == 255)
                                {
                                    inflateIndex = 15;
                                    deflating = false;
                                }
                            }
                        }
                    }
                    break;
                case EntityType.VINE_MIDDLE:
                    if (vineWiggling)
                    {
                        updateTimer(TimerNameType.VINE_WIGGLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                        if (isTimerDone(TimerNameType.VINE_WIGGLE_TIMER))
                        {
                            resetTimer(TimerNameType.VINE_WIGGLE_TIMER);
                            vineWiggling = false;
                            scale = Vector2.One;
                            rotation = 0;
                        }
                        else
                        {
                            scale = new Vector2(1.125f, 1);
                            if (wigglingRight)
                            {
                                // The angle swings between about -3 and +3 degrees in 0.3-degree
                                // steps, reversing direction once it passes a bound. It is
                                // converted to radians because rotation is stored in radians.
                                wiggleAngle += .3f;
                                if (wiggleAngle > 3) { wigglingRight = false; }
                            }
                            else
                            {
                                wiggleAngle -= .3f;
                                if (wiggleAngle < -3) { wigglingRight = true; }
                            }
                            rotation = MathHelper.ToRadians(wiggleAngle);
                        }
                    }
                    break;
                case EntityType.VINE_BOTTOM:
                    if (vineWiggling)
                    {
                        updateTimer(TimerNameType.VINE_WIGGLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                        if (isTimerDone(TimerNameType.VINE_WIGGLE_TIMER))
                        {
                            resetTimer(TimerNameType.VINE_WIGGLE_TIMER);
                            vineWiggling = false;
                            scale = Vector2.One;
                            rotation = 0;
                        }
                        else
                        {
                            scale = new Vector2(1.125f, 1);
                            if (wigglingRight)
                            {
                                // Vine bottoms swing wider than middles, about ±8 degrees in
                                // 1-degree steps, so the free end of the vine moves more.
                                wiggleAngle += 1f;
                                if (wiggleAngle > 8) { wigglingRight = false; }
                            }
                            else
                            {
                                wiggleAngle -= 1f;
                                if (wiggleAngle < -8) { wigglingRight = true; }
                            }
                            rotation = MathHelper.ToRadians(wiggleAngle);
                        }
                    }
                    break;
                case EntityType.WATER1:
                    // When the splash animation reaches its last frame, the tile switches back to
                    // its still-water animation and its render offset is cleared.
                    if (CurrentAnimation.Name == "WaterSplashing"
                        && CurrentAnimation.CurrentFrameIndex == CurrentAnimation.FrameCount - 1)
                    {
                        RenderOffset = Vector2.Zero;
                        SwitchAnimation("141");
                    }
                    break;
                case EntityType.TOWER_TILE2:
                    // Parallax for the tower backdrop. Columns 9 and 10 stay pinned to the level
                    // bottom, and each column further out rises by a larger fraction of the
                    // camera's distance from the bottom. For example at factor .05, with the
                    // camera 400 pixels above the bottom, the column rises 20 pixels. Columns 0
                    // and 19 or more are not moved.
                    Vector2 tilePosition = Level.convertPositionToTilePosition(position);
                    int totalLevelHeight = (level.Height) * Global.TileSizeY;
                    if (tilePosition.X == 9 || tilePosition.X == 10)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height);
                    }
                    else if (tilePosition.X == 8 || tilePosition.X == 11)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .05f);
                    }
                    else if (tilePosition.X == 7 || tilePosition.X == 12)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .11f);
                    }
                    else if (tilePosition.X == 6 || tilePosition.X == 13)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .16f);
                    }
                    else if (tilePosition.X == 5 || tilePosition.X == 14)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .22f);
                    }
                    else if (tilePosition.X == 4 || tilePosition.X == 15)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .27f);
                    }
                    else if (tilePosition.X == 3 || tilePosition.X == 16)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .33f);
                    }
                    else if (tilePosition.X == 2 || tilePosition.X == 17)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .38f);
                    }
                    else if (tilePosition.X == 1 || tilePosition.X == 18)
                    {
                        position.Y = totalLevelHeight - (sourceRectangle.Height) - ((totalLevelHeight - level.Camera.offSet.Y) * .44f);
                    }
                    // This runs after the parallax offset is applied, so the column is then moved
                    // by whole tiles back near the camera's top edge and stays on screen.
                    snapPositionToRenderablePosition();
                    break;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Toggles visibility and flashes a visible color.
        /// </summary>
        public void Flash()
        {
            this.Visible = !this.Visible;
            Color Gray = new Color(200, 200, 200, 200);
            // Visibility flips every call, so the red and white color steps show only on every
            // other call.
            if (color == Color.White || color == Gray)
            {
                color = Color.Red;
            }
            else
            {
                color = Color.White;
            }
        }

        /// <summary>
        /// Flashes a visible color when in a frozen state, used for ice tiles when breaking.
        /// </summary>
        public void SolidFlash()
        {
            Color Gray = new Color(200, 200, 200, 200);
            // The colors cycle from White to Gray to Red and back to White. Any other color resets
            // to White.
            if (color == Color.White)
            {
                color = Gray;
            }
            else if (color == Gray)
            {
                color = Color.Red;
            }
            else
            {
                color = Color.White;
            }
        }

        /// <summary>
        /// Snaps a Entity's position by whole tiles so that it displays near the camera's vertical offset.
        /// </summary>
        private void snapPositionToRenderablePosition()
        {
            // Above the camera the position is pulled up until it is at or above renderableY.
            // Otherwise it is pushed down until it is no more than 16 pixels above. With 16-pixel
            // tiles, this lands the tile within one tile above the camera's top edge.
            int renderableY = (int)level.Camera.offSet.Y;
            if (position.Y > renderableY)
            {
                while (position.Y > renderableY)
                {
                    position.Y -= Global.TileSizeY;
                }
            }
            else
            {
                while (position.Y < renderableY - 16)
                {
                    position.Y += Global.TileSizeY;
                }
            }
        }

        public Vector2 LerpingPosition
        {
            get { return lerpingPosition; }
            set { lerpingPosition = value; }
        }

        /// <summary>
        /// Change the entity to the new type and change its animation, and then spawn a jumping event of the
        /// given type at the specified position.
        /// </summary>
        protected void changeEntityAndSpawn(Entity entity, EntityType newType, Vector2 newPosition, EntityType spawn)
        {
            entity.Type = newType;
            entity.SwitchAnimation(((int)newType).ToString());
            Level.spawnJumpingEvent(newPosition, spawn);
        }

        /// <summary>
        /// Returns the Entity's Desired Hitbox in world coordinates, computed from the desired position
        /// instead of the actual position.  We use desired a little bit instead of actual when determining
        /// collision as to which side was collided into.
        /// </summary>
        /// <returns>The hitbox at the desired position in world coordinates</returns>
        public virtual Rectangle DesiredHitboxWorld()
        {
            // This mirrors calculateHitboxWorldLocal but uses desiredPosition, so collision code
            // can compare where the entity is now with where it is going next.
            if (spriteEffects == SpriteEffects.None)
            {
                int hX = (int)(Math.Round(this.desiredPosition.X, 0)) + (int)this.hitboxOffset.X;
                int hY = (int)(Math.Round(this.desiredPosition.Y, 0)) + (int)this.hitboxOffset.Y;
                Rectangle destination = new Rectangle(hX, hY, hitbox.Width, hitbox.Height);
                return destination;
            }

            else if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                Rectangle destination =
                    new Rectangle((int)(Math.Round(desiredPosition.X, 0)) +
                    (int)(sourceRectangle.Width * scale.X) -
                    (int)hitboxOffset.X - hitbox.Width,
                    (int)(Math.Round(desiredPosition.Y, 0)) +
                    (int)hitboxOffset.Y,
                    hitbox.Width,
                    hitbox.Height);
                return destination;
            }
            else
            {
                int newx = (int)(Math.Round(desiredPosition.X, 0)) + (int)hitboxOffset.X;
                int newy = (int)(Math.Round(desiredPosition.Y, 0)) + (int)hitboxOffset.Y;
                Rectangle destination = new Rectangle(newx, newy, hitbox.Width, hitbox.Height);
                return destination;
            }
        }

        /// <summary>
        /// Checks whether the horizontal distance between the two hitboxes is within the given distance.
        /// </summary>
        public bool isCloserThan(Entity compareGuy, int distance)
        {
            // Only the left edges of the two hitboxes are compared, so width is ignored. The
            // comparison is inclusive, so a distance of 0 is true when the X values are equal.
            int deltaX = Math.Abs(HitboxWorld().X - compareGuy.HitboxWorld().X);
            if (deltaX <= distance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the summed horizontal and vertical distance between the two hitboxes is within the given distance.
        /// </summary>
        public bool isTotesCloserThan(Entity compareGuy, int distance)
        {
            // This is a Manhattan distance between the hitboxes' top-left corners. For example an
            // offset of (3, 4) gives 7.
            int deltaX = Math.Abs(HitboxWorld().X - compareGuy.HitboxWorld().X);
            int deltaY = Math.Abs(HitboxWorld().Y - compareGuy.HitboxWorld().Y);
            if (deltaX + deltaY <= distance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A method for spawning a group of small wall destructing rocks in a 2x2 block pattern.  Commonly called when
        /// a wall is destroyed.
        /// </summary>
        protected void spawnRocks(Vector2 upperLeftSpawnPosition)
        {
            // The 12-pixel offsets place the four rock spawns in a 2x2 grid over a 16-pixel tile.
            // Each corner is spawned twice, giving eight rocks.
            Vector2 topRight = new Vector2(upperLeftSpawnPosition.X + 12, upperLeftSpawnPosition.Y);
            Vector2 bottomLeft = new Vector2(upperLeftSpawnPosition.X, upperLeftSpawnPosition.Y + 12);
            Vector2 bottomRight = new Vector2(upperLeftSpawnPosition.X + 12, upperLeftSpawnPosition.Y + 12);
            Level.spawnEvent(upperLeftSpawnPosition, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(topRight, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(bottomLeft, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(bottomRight, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(upperLeftSpawnPosition, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(topRight, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(bottomLeft, EntityType.BROKEN_ROCKS);
            Level.spawnEvent(bottomRight, EntityType.BROKEN_ROCKS);
            Event e = Level.spawnEvent(upperLeftSpawnPosition + new Vector2(4, 4), EntityType.SMOKE);
            // Random.Next has an exclusive upper bound, so X acceleration ranges from -50 to 29
            // with a leftward bias, and Y ranges from 4 to 17.
            e.Acceleration = new Vector2(-10 + Level.rand.Next(-40, 40), Level.rand.Next(4, 18));
            Event e1 = Level.spawnEvent(upperLeftSpawnPosition + new Vector2(4, 4), EntityType.SMOKE);
            e1.Acceleration = new Vector2(-10 + Level.rand.Next(-40, 40), Level.rand.Next(4, 18));
            Event e2 = Level.spawnEvent(upperLeftSpawnPosition + new Vector2(4, 4), EntityType.SMOKE);
            e2.Acceleration = new Vector2(-10 + Level.rand.Next(-40, 40), Level.rand.Next(4, 18));
            Event e3 = Level.spawnEvent(upperLeftSpawnPosition + new Vector2(4, 4), EntityType.SMOKE);
            e3.Acceleration = new Vector2(-10 + Level.rand.Next(-40, 40), Level.rand.Next(4, 18));
        }
    }
}

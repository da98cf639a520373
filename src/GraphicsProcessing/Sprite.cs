/*
 * Holds one drawable piece of a texture with every SpriteBatch.Draw setting, turns it by a fixed
 * step on each Update and draws it on whole pixels. Subclasses can override Update, Draw,
 * SoftReset, isActive and Position. SoftReset returns the drawing settings to their defaults but
 * keeps position, texture and layer as they were.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// A piece of the sprite sheet drawn at a position, with the usual SpriteBatch settings.
    /// </summary>
    public class Sprite
    {
        protected Vector2 position;
        protected Color color;
        protected Texture2D texture;
        protected float rotation;
        protected Vector2 origin;
        protected Vector2 scale;
        protected SpriteEffects spriteEffects;
        protected float layer;
        /// <summary>
        /// Not set by the constructor, so it starts as Rectangle.Empty. renderOffset and
        /// rotateAmount also start at zero.
        /// </summary>
        protected Rectangle sourceRectangle;
        protected Vector2 renderOffset;
        protected Vector2 positionR;//the rounded position that is drawn
        protected float rotateAmount;//added to the rotation on every update

        public Sprite(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer)
        {
            this.position = position;
            this.color = color;
            this.texture = texture;
            this.rotation = rotation;
            this.origin = origin;
            this.scale = scale;
            this.spriteEffects = spriteEffects;
            this.layer = layer;
        }

        public virtual void Update(GameTime gameTime)
        {
            // The step is added once per call and is not scaled by elapsed time. A rotateAmount of
            // 0.1 turns the sprite 6 radians over 60 updates, so the speed of the turn follows the
            // update rate.
            rotation += rotateAmount;
        }

        public virtual void Draw(SpriteBatch drawer)
        {
            // SpriteBatch puts the origin point at the drawn position, so adding origin back makes
            // position the sprite's unrotated top-left corner at scale 1. The (int) casts cut
            // toward zero to land on whole pixels: position (10.7, -3.4), origin (8, 8) and no
            // offset give (18, 4).
            positionR = new Vector2((int)((origin.X + position.X) + renderOffset.X), (int)((origin.Y + position.Y) + renderOffset.Y));
            drawer.Draw(texture, positionR, sourceRectangle, color, rotation, origin, scale, spriteEffects, layer);
        }

        /// <summary>
        /// Puts the sprite state back to its defaults, so a pooled object starts clean when reused.
        /// </summary>
        public virtual void SoftReset()
        {
            color = Color.White;
            rotation = 0;
            rotateAmount = 0;
            origin = Vector2.Zero;
            scale = Vector2.One;
            spriteEffects = SpriteEffects.None;
            sourceRectangle = Rectangle.Empty;
            renderOffset = Vector2.Zero;
        }

        public virtual bool isActive()
        {
            return true;
        }

        /// <summary>
        /// Only Position is virtual, so a subclass can react when it is moved. The other properties
        /// write their fields directly.
        /// </summary>
        public virtual Vector2 Position { get { return position; } set { position = value; } }
        public Color Color { get { return color; } set { color = value; } }
        public Texture2D Texture { get { return texture; } set { texture = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public Vector2 Origin { get { return origin; } set { origin = value; } }
        public Vector2 Scale { get { return scale; } set { scale = value; } }
        public float Layer { get { return layer; } set { layer = value; } }
        public SpriteEffects SpriteEffectsRef { get { return spriteEffects; } set { spriteEffects = value; } }
        public Rectangle SourceRectangle { get { return sourceRectangle; } set { sourceRectangle = value; } }
        public Vector2 RenderOffset { get { return renderOffset; } set { renderOffset = value; } }
        public float RotateAmount { get { return rotateAmount; } set { rotateAmount = value; } }
    }
}

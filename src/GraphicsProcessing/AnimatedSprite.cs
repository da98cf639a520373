using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// A sprite whose source rectangle is stepped through the frames of its current animation.
    /// </summary>
    public class AnimatedSprite : Sprite
    {
        private Animation currentAnimation;

        public AnimatedSprite(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale,
            SpriteEffects spriteEffects, float layer, Animation currentAnimation) :
            base(position, color, texture, rotation, origin, scale, spriteEffects, layer)
        {
            this.currentAnimation = currentAnimation;
            // Sprites that are drawn without ever being updated still show their first frame.
            if (currentAnimation != null)
                sourceRectangle = currentAnimation.SourceRectangle;
        }

        public AnimatedSprite(Vector2 position, Texture2D texture, Animation currentAnimation) :
            this(position, Color.White, texture, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0, currentAnimation)
        {
        }

        /// <summary>
        /// Starts the named animation, unless it is the one already playing.
        /// </summary>
        public void SwitchAnimation(string name)
        {
            if (currentAnimation.Name == name)
                return;
            currentAnimation.setAnimation(name);
            sourceRectangle = currentAnimation.SourceRectangle;
        }

        public override void Update(GameTime gameTime)
        {
            if (currentAnimation != null)
                currentAnimation.Update(gameTime.ElapsedGameTime.Milliseconds, this);
            base.Update(gameTime);
        }

        public Animation CurrentAnimation { get { return currentAnimation; } set { currentAnimation = value; } }
    }
}

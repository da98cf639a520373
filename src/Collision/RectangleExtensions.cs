using System;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Collision
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// How far a overlaps b on each axis, signed so that adding it to a's position moves a out
        /// of b; zero when they don't overlap.
        /// </summary>
        public static Vector2 GetIntersectionDepth(Rectangle a, Rectangle b)
        {
            Vector2 halfA = new Vector2(a.Width / 2.0f, a.Height / 2.0f);
            Vector2 halfB = new Vector2(b.Width / 2.0f, b.Height / 2.0f);
            Vector2 distance = new Vector2(a.Left + halfA.X - (b.Left + halfB.X), a.Top + halfA.Y - (b.Top + halfB.Y));
            Vector2 reach = halfA + halfB;

            if (Math.Abs(distance.X) >= reach.X || Math.Abs(distance.Y) >= reach.Y)
                return Vector2.Zero;

            return new Vector2(distance.X > 0 ? reach.X - distance.X : -reach.X - distance.X,
                distance.Y > 0 ? reach.Y - distance.Y : -reach.Y - distance.Y);
        }
    }
}

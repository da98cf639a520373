namespace CurseOfTheCrescentIsleDX.Collision
{
    /// <summary>
    /// How an entity blocks movement; the boss is set Passable once dead.
    /// </summary>
    public enum CollisionType
    {
        Passable = 0,
        Impassable = 1,
        Platform = 2,
        /// <summary>
        /// Open space, the same as Passable: nothing collides with it.
        /// </summary>
        None = 0,
        Hollow = 3
    }
}

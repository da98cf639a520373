/*
 * Preallocates fixed-size pools of Entity and Event objects, all built with the same texture, and
 * hands out pooled objects placed and activated at a given location so that none are created
 * during play. SoftReset resets both pools and clears Active on every object they hold.
 */
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace CurseOfTheCrescentIsleDX.Common
{
    public class PoolManager : Resettable
    {
        /// <summary>
        /// Filled with Global.EntityPoolSize entities up front and reached only through
        /// getAvailableEntity and SoftReset.
        /// </summary>
        private Pool<Entity> entityPool;
        public Pool<Event> eventPool;

        /// <summary>
        /// Each pool is filled to its Capacity here, so every object exists before the first
        /// request is made.
        /// </summary>
        public PoolManager(Texture2D texture, CollisionHandler collisionHandler)
        {

            entityPool = new Pool<Entity>(Global.EntityPoolSize);
            for (int i = 0; i < entityPool.Capacity; i++)
            {
                entityPool.Add(new Entity(texture));
            }

            eventPool = new Pool<Event>(Global.EventPoolSize);
            for (int i = 0; i < eventPool.Capacity; i++)
            {
                eventPool.Add(new Event(texture));
            }
        }

        /// <summary>
        /// The pools are reset first, and then Active is cleared on each object in both lists, so
        /// no object handed out earlier stays active after the reset.
        /// </summary>
        public void SoftReset()
        {
            entityPool.SoftReset();
            eventPool.SoftReset();

            for (int i = 0; i < entityPool.List.Count; i++)
                ((Entity)entityPool.List[i]).Active = false;
            for (int i = 0; i < eventPool.List.Count; i++)
                ((Event)eventPool.List[i]).Active = false;
        }

        public bool isActive()
        {
            return true;
        }

        /// <summary>
        /// Whatever the type, every entity handed out here starts facing left, and its Position is
        /// set before Activate receives the same location.
        /// </summary>
        public Entity getAvailableEntity(Vector2 location, EntityType type, Level level)
        {
            var entity = (Entity)entityPool.getAvailableObject();
            entity.Position = location;
            entity.Activate(location, type, level, Facing.left);
            return entity;
        }

        /// <summary>
        /// Works the same way as getAvailableEntity but draws from eventPool, so events also start
        /// facing left.
        /// </summary>
        public Event getAvailableEvent(Vector2 location, EntityType type, Level level)
        {
            var entity = (Event)eventPool.getAvailableObject();
            entity.Position = location;
            entity.Activate(location, type, level, Facing.left);
            return entity;
        }
    }

}

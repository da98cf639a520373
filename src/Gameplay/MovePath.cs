/*
 * Holds the settings for a path made of points: a speed, whether it loops, a current index, a list
 * of points and a list of scales. It only stores them behind plain get/set properties and computes
 * no movement itself.
 */
using System;
using System.Collections.Generic;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public class MovePath
    {
        private bool looped;
        private float speed;
        /// <summary>
        /// Index into the point lists; nothing here checks it against their counts.
        /// </summary>
        private int index;
        private  List<Microsoft.Xna.Framework.Vector2> waypoints;
        private List<Microsoft.Xna.Framework.Vector2> wayPointScales;

        public bool Looped
        {
            get
            {
                return looped;
            }

            set
            {
                looped = value;
            }
        }

        public float Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }

        public List<Microsoft.Xna.Framework.Vector2> Waypoints
        {
            get
            {
                return waypoints;
            }

            set
            {
                waypoints = value;
            }
        }

        public List<Microsoft.Xna.Framework.Vector2> WaypointScales
        {
            get
            {
                return wayPointScales;
            }

            set
            {
                wayPointScales = value;
            }
        }

        /// <summary>
        /// Sets only speed and looped, so index starts at 0 and both lists stay null until assigned
        /// through their properties.
        /// </summary>
        public MovePath(float speed, bool looped)
        {
            this.speed = speed;
            this.looped = looped;
        }
    }
}

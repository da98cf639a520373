/*
 * Carries which player's controller raised an event, as an EventArgs whose PlayerIndex is set once
 * at construction and only read afterward.
 */
using System;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class PlayerIndexEventArgs : EventArgs
    {
        private PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}

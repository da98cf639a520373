using System;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// A line of text on a MenuScreen, at a fixed position in the 320x180 screen space.
    /// </summary>
    class MenuEntry
    {
        public string Text { get; set; }
        public Vector2 Position { get; set; }
        public bool isHighlighted;

        public event EventHandler<PlayerIndexEventArgs> Selected;
        public event EventHandler<PlayerIndexEventArgs> MenuPress;

        public MenuEntry(string text, Vector2 position)
        {
            Text = text;
            Position = position;
        }

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            Selected?.Invoke(this, new PlayerIndexEventArgs(playerIndex));
        }

        protected internal virtual void OnMenuPress(PlayerIndex playerIndex)
        {
            MenuPress?.Invoke(this, new PlayerIndexEventArgs(playerIndex));
        }
    }
}

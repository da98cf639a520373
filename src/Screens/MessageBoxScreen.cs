/*
 * A popup whose prompt has the yes/no keys appended. Select raises Accepted with the player who
 * pressed it and then closes; cancel closes without raising anything.
 */
using System;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// A popup that asks a question: select accepts it, cancel closes it.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        private string message;

        public event EventHandler<PlayerIndexEventArgs> Accepted;

        public MessageBoxScreen(string message)
        {
            this.message = message + "\nSELECT: YES    CANCEL: NO";
            IsPopup = true;
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Accepted is raised before ExitScreen. The ?. means that with no subscribers,
                // select only closes the box.
                Accepted?.Invoke(this, new PlayerIndexEventArgs(playerIndex));
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens the screens behind to at most two thirds black, in step with the fade.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            DrawText(message, new Vector2(20, 70));
        }
    }
}

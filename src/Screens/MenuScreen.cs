/*
 * Base for menus. HandleInput moves a wrapping selection over a list of MenuEntry items, then
 * routes at most one of select, cancel, plus or minus per call, in that order of priority. Select
 * is forwarded to the chosen entry and cancel exits the screen. Plus and minus do nothing unless a
 * subclass overrides them. Draw renders the title and the entries, enlarged by the global camera
 * scale, with the selected entry in yellow.
 */
using System.Collections.Generic;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// A screen with a list of entries: up and down move the selection, select raises the
    /// selected entry's Selected event, cancel exits the screen.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        private readonly List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected int selectedEntry = 0;
        private string menuTitle;

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;
        }

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        public override void HandleInput(InputState input)
        {
            // Guards both modulo operations against a count of zero when the menu has no entries.
            if (menuEntries.Count > 0)
            {
                if (input.IsMenuUp(ControllingPlayer))
                    selectedEntry = (selectedEntry + menuEntries.Count - 1) % menuEntries.Count;
                if (input.IsMenuDown(ControllingPlayer))
                    selectedEntry = (selectedEntry + 1) % menuEntries.Count;
            }

            PlayerIndex playerIndex;
            // Because of the else-if chain, if select and cancel both fire in one frame, only
            // select is handled.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                OnSelectEntry(selectedEntry, playerIndex);
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                OnCancel(playerIndex);
            else if (input.IsMenuPlus(ControllingPlayer, out playerIndex))
                OnPlus(selectedEntry, playerIndex);
            else if (input.IsMenuMinus(ControllingPlayer, out playerIndex))
                OnMinus(selectedEntry, playerIndex);
        }

        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // The bounds check covers an empty list, where selectedEntry stays 0 but no entry
            // exists.
            if (entryIndex < menuEntries.Count)
                menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        protected virtual void OnMenuPress(int entryIndex, PlayerIndex playerIndex)
        {
            if (entryIndex < menuEntries.Count)
                menuEntries[entryIndex].OnMenuPress(playerIndex);
        }

        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Lets a menu entry's event close the screen as cancel does.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        protected virtual void OnPlus(int entryIndex, PlayerIndex playerIndex) { }

        protected virtual void OnMinus(int entryIndex, PlayerIndex playerIndex) { }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Point sampling with a scale matrix enlarges the layout by the camera scale without
            // blurring. Entry positions are therefore given in unscaled coordinates, such as (30,
            // 30).
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null,
                Matrix.CreateScale(Global.CameraScale.X, Global.CameraScale.Y, 1));
            spriteBatch.DrawString(ScreenManager.Font, menuTitle, new Vector2(10, 2), Color.White * TransitionAlpha);
            for (int i = 0; i < menuEntries.Count; i++)
            {
                Color color = i == selectedEntry ? Color.Yellow : Color.White;
                spriteBatch.DrawString(ScreenManager.Font, menuEntries[i].Text, menuEntries[i].Position, color * TransitionAlpha);
            }
            spriteBatch.End();
        }
    }
}

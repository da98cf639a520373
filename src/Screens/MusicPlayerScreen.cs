using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Lists the music tracks; selecting one plays it in a loop, cancel stops it and returns.
    /// </summary>
    class MusicPlayerScreen : MenuScreen
    {
        private static readonly string[] tracks = {
            "1 - Title Screen", "2 - Game Start", "3 - Ruined City (Intro)", "4 - Ruined City", "5 - God Room",
            "6 - Underground", "7 - Boss Theme", "8 - Boss Defeated", "9 - Boss Defeated (Loop)", "10 - Town Theme 1",
            "11 - Waterfall Area", "12 - Stone Temple", "13 - Town Theme 2", "14 - Glass Area", "15 - Town Theme 3",
            "16 - Stone Temple 2", "17 - Ending Theme", "19 - Final Boss (mixed)" };

        public MusicPlayerScreen() : base("MUSIC PLAYER")
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                // At 7 px a letter no two of the longest names fit side by side in 320 px: tracks 1-9
                // and 10-17 stand in two columns, the last one on a row of its own beneath them.
                bool last = i == tracks.Length - 1;
                MenuEntry entry = new MenuEntry(tracks[i], new Vector2(i < 9 || last ? 10 : 180, 18 + (last ? 9 : i % 9) * 14));
                entry.Selected += track_Selected;
                MenuEntries.Add(entry);
            }
            MenuEntry back = new MenuEntry("BACK", new Vector2(10, 160));
            back.Selected += OnCancel;
            MenuEntries.Add(back);
        }

        void track_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySound(((MenuEntry)sender).Text, .5f, 0f, 0f, true);
        }

        /// <summary>
        /// The main menu beneath plays the title music again.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySound("1 - Title Screen", .5f, 0f, 0f, true);
            base.OnCancel(playerIndex);
        }
    }
}

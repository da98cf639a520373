/*
 * Each entry changes a Global setting in place when chosen. The resolution and full screen entries
 * are applied through Game1.graphics and then written to disk. The sound entry only flips
 * Global.soundOff and stops what is playing; it is not written to the settings file. The labels
 * are rebuilt from Global after each change, so they always show the current values.
 */
using System.IO;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Resolution and full screen, applied at once and saved to the settings file that Game1
    /// reads at start, and sound on or off.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        private const int MAX_SCALE = 6;
        private MenuEntry resolutionEntry, fullScreenEntry, soundEntry;

        public OptionsMenuScreen() : base("OPTIONS")
        {
            // Starts with empty text, which SetMenuEntryText fills at the end of the constructor.
            resolutionEntry = new MenuEntry("", new Vector2(30, 30));
            fullScreenEntry = new MenuEntry("", new Vector2(30, 45));
            soundEntry = new MenuEntry("", new Vector2(30, 60));
            MenuEntry back = new MenuEntry("BACK", new Vector2(30, 90));

            resolutionEntry.Selected += resolutionEntry_Selected;
            fullScreenEntry.Selected += fullScreenEntry_Selected;
            soundEntry.Selected += soundEntry_Selected;
            back.Selected += OnCancel;

            MenuEntries.Add(resolutionEntry);
            MenuEntries.Add(fullScreenEntry);
            MenuEntries.Add(soundEntry);
            MenuEntries.Add(back);
            SetMenuEntryText();
        }

        void SetMenuEntryText()
        {
            resolutionEntry.Text = "RESOLUTION: " + Global.ScreenWidth + "x" + Global.ScreenHeight;
            fullScreenEntry.Text = "FULL SCREEN: " + (Global.fullScreen ? "ON" : "OFF");
            soundEntry.Text = "SOUND: " + (Global.soundOff ? "OFF" : "ON");
        }

        /// <summary>
        /// Steps to the next whole multiple of 320x180, back to 1 after the largest.
        /// </summary>
        void resolutionEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // Truncates the scale to int, takes the modulo, then adds one, so the scale runs from
            // 1 to 6 and wraps. At 6: 6 % 6 + 1 = 1. At 2: the next scale is 3, giving 960x540. A
            // scale of 2.5 would truncate to 2 and step to 3.
            int scale = (int)Global.CameraScale.X % MAX_SCALE + 1;
            Global.CameraScale.X = scale;
            Global.CameraScale.Y = scale;
            Global.ScreenWidth = 320 * scale;
            Global.ScreenHeight = 180 * scale;
            // ApplyChanges resizes the back buffer now, not at the next start.
            Game1.graphics.PreferredBackBufferWidth = Global.ScreenWidth;
            Game1.graphics.PreferredBackBufferHeight = Global.ScreenHeight;
            Game1.graphics.ApplyChanges();
            SaveSettings();
        }

        void fullScreenEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            Global.fullScreen = !Global.fullScreen;
            Game1.graphics.IsFullScreen = Global.fullScreen;
            Game1.graphics.ApplyChanges();
            SaveSettings();
        }

        void soundEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            Global.soundOff = !Global.soundOff;
            // Turning sound back on restarts nothing here; only sounds played afterward are heard.
            if (Global.soundOff)
                ScreenManager.audioManager.StopAllSounds();
            SetMenuEntryText();
        }

        /// <summary>
        /// Writes the lines that Game1.updateSettings parses.
        /// </summary>
        void SaveSettings()
        {
            // Overwrites the whole file each time. At scale 2 in a window the lines read
            // resolution-2-2-640-360 and fullScreen-False, because bool.ToString gives True or
            // False.
            File.WriteAllLines("CurseDXSettings.sav", new[] {
                "resolution-" + Global.CameraScale.X + "-" + Global.CameraScale.Y + "-" + Global.ScreenWidth + "-" + Global.ScreenHeight,
                "fullScreen-" + Global.fullScreen });
            SetMenuEntryText();
        }
    }
}

/*
 * Builds the title menu: the selected entry either opens a secondary screen on top, or sets a game
 * mode and raises a start flag. Picking a game mode only records the choice; the next Update call
 * sends the game to the loading screen, and input is ignored until then. A save file, if it has a
 * first line, adds a continue entry. Selecting that entry parses the saved stage, character, coin
 * count and player count from the file.
 */
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Menu screen whose handlers write shared fields (mode, player count, stage index, coins);
    /// Update then reads them to pick which screen to load.
    /// </summary>
    internal class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Set by any handler that starts play, and cleared once Update has queued the loading
        /// screen.
        /// </summary>
        private bool startGame = false;
        private PlayerIndexEventArgs e;
        /// <summary>
        /// Static, so it is rebuilt by every constructor call from the current contents of the map
        /// dictionary.
        /// </summary>
        private static LevelNameEnum[] stageNames;
        /// <summary>
        /// Stays -1 unless a save file names a known stage or the level-pick entry is used; Update
        /// treats -1 in story mode as a fresh start.
        /// </summary>
        public int selectedStageNameIndex;
        private MenuEntry levelSelectMenuEntry, numPlayersMenuEntry, continueMenuEntry;

        private GameModeType gameModeType;
        private PlayerSelection playerSelection;

        /// <summary>
        /// Only filled from the save file; Princess Quest resets it to zero before use.
        /// </summary>
        int coinCount;

        public MainMenuScreen()
            : base("")
        {
            // Must be set before the players entry is built, since its label includes the count.
            playerCount = 1;
            // Entries sit in two columns at x 30 and 170, with rows 15 units apart.
            MenuEntry SinglePlayerMenuEntry = new MenuEntry("STORY MODE", new Vector2(30, 5));
            MenuEntry princessQuest = new MenuEntry("PRINCESS QUEST", new Vector2(30, 20));
            continueMenuEntry = new MenuEntry("CONTINUE", new Vector2(30, 35));
            numPlayersMenuEntry = new MenuEntry("PLAYERS: " + playerCount, new Vector2(30, 50));
            MenuEntry bossRushModeEntry = new MenuEntry("BOSS RUSH MODE", new Vector2(30, 65));
            MenuEntry speedRunModeEntry = new MenuEntry("SPEED RUN MODE", new Vector2(30, 80));
            MenuEntry Options = new MenuEntry("OPTIONS", new Vector2(170, 5));
            MenuEntry Controls = new MenuEntry("CONTROLS", new Vector2(170, 20));
            MenuEntry Credits = new MenuEntry("CREDITS", new Vector2(170, 35));
            MenuEntry MusicPlayerEntry = new MenuEntry("MUSIC PLAYER", new Vector2(170, 50));
            MenuEntry passwordMenuEntry = new MenuEntry("PASSWORD", new Vector2(170, 65));
            MenuEntry exitMenuEntry = new MenuEntry("EXIT", new Vector2(170, 80));
            levelSelectMenuEntry = new MenuEntry("PICK A LEVEL", new Vector2(100, 80));

            // Hook up menu event handlers.
            SinglePlayerMenuEntry.Selected += SinglePlayerMenuEntrySelected;
            princessQuest.Selected += princessQuest_Selected;
            continueMenuEntry.Selected += continueMenuEntry_Selected;
            numPlayersMenuEntry.Selected += numPlayersMenuEntry_Selected;
            Credits.Selected += creditsMenuEntry_Selected;
            MusicPlayerEntry.Selected += musicPlayerMenuEntry_Selected;
            bossRushModeEntry.Selected += bossRushModeEntry_Selected;
            speedRunModeEntry.Selected += speedRunModeEntry_Selected;
            Controls.Selected += controlsMenuEntry_Selected;
            Options.Selected += OptionsMenuEntrySelected;
            passwordMenuEntry.Selected += passwordMenuEntry_Selected;
            exitMenuEntry.Selected += OnCancel;
            levelSelectMenuEntry.Selected += levelSelectMenuEntry_Selected;

            // Add entries to the menu.
            //get stage names using dictionary
            stageNames = new LevelNameEnum[ScreenManager.mapDictionary.Count];
            // Stage order follows the dictionary's enumeration order, and index positions in this
            // array are what the save lookup and Update use.
            int i = 0;
            foreach (KeyValuePair<LevelNameEnum, XDocument> map in ScreenManager.mapDictionary)
            {
                stageNames[i++] = map.Key;
            }
            selectedStageNameIndex = -1;
            gameModeType = GameModeType.StoryMode;
            MenuEntries.Add(SinglePlayerMenuEntry);

            
            // The continue entry appears only when the save file exists and has a first line;
            // otherwise the players entry follows story mode directly.
            if (hasSaveFile())
            {
                MenuEntries.Add(continueMenuEntry);
            }
            MenuEntries.Add(numPlayersMenuEntry);
            MenuEntries.Add(bossRushModeEntry);
            MenuEntries.Add(speedRunModeEntry);
            MenuEntries.Add(Options);
            MenuEntries.Add(Controls);
            MenuEntries.Add(Credits);
            MenuEntries.Add(MusicPlayerEntry);
            MenuEntries.Add(passwordMenuEntry);
            MenuEntries.Add(exitMenuEntry);
            // Any sound still playing from a previous screen is stopped when the menu is built.
            ScreenManager.audioManager.StopAllSounds();
        }


        int playerCount;
        private void princessQuest_Selected(object sender, PlayerIndexEventArgs e)
        {
            startGame = true;
            this.e = e;
            gameModeType = GameModeType.PrincessQuest;
        }

        /// <summary>
        /// Returns true only when the save file opens and yields a first line; a missing or
        /// unreadable file throws, the exception is caught, and the result stays false.
        /// </summary>
        private bool hasSaveFile()
        {
            bool result = false;

            try
            {
                // The path is relative, so the file is looked up in the process's working
                // directory.
                StreamReader inputFile = new StreamReader("SaveFile.sav");

                if (inputFile.ReadLine() != null)
                {
                    result = true;
                }

                inputFile.Close();
            }
            catch (Exception ex) { }

            return result;
        }
        /// <summary>
        /// Reads one space-separated line, for example "Stage1 KingAndQueen 3 42". That line gives
        /// stage "Stage1", two players, checkpoint "3" and 42 coins.
        /// </summary>
        private void continueMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            startGame = true;
            this.e = e;
            gameModeType = GameModeType.StoryMode;
            try
            {
                using StreamReader inputFile = new StreamReader("SaveFile.sav");
                string line;
                if ((line = inputFile.ReadLine()) != null)
                {
                    Console.WriteLine(line);
                    // A line with fewer than four fields throws on indexing, which the catch below
                    // turns into a cancelled start.
                    string[] sArray = line.Split(' ');
                    string stageName = sArray[0];
                    // Enum.Parse throws for a name that is not a PlayerSelection member, so a
                    // corrupted character field also cancels the start.
                    playerSelection = (PlayerSelection)Enum.Parse(typeof(PlayerSelection), sArray[1]);
                    if (playerSelection == PlayerSelection.KingAndQueen)
                    {
                        playerCount = 2;
                    }
                    else
                    {
                        playerCount = 1;
                    }
                    string checkpointIndex = sArray[2];
                    coinCount = Int32.Parse(sArray[3]);

                    // If no stage name matches, the index keeps its earlier value. With -1, Update
                    // falls back to the character selection screen for a new story game.
                    for (int x = 0; x < stageNames.Length; x++)
                    {
                        if (stageNames[x].ToString() == stageName)
                        {
                            selectedStageNameIndex = x;
                        }
                    }
                }
                inputFile.Close();
            }
            catch (Exception ex)
            {
                // Clearing the flag means a bad save file leaves the player on the menu instead of
                // starting a game.
                startGame = false;
            }
        }

        /// <summary>
        /// Cycles the count 1, 2, 1, … and refreshes the label so it always shows the current
        /// value.
        /// </summary>
        private void numPlayersMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            playerCount++;
            if (playerCount > 2)
            {
                playerCount = 1;
            }
            numPlayersMenuEntry.Text = "PLAYERS: " + playerCount;
        }

        private void controlsMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControlsMenuScreen(), e.PlayerIndex);
        }
        private void speedRunModeEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            startGame = true;
            this.e = e;
            gameModeType = GameModeType.SpeedRunMode;
        }
        private void passwordMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            startGame = true;
            this.e = e;
            gameModeType = GameModeType.PasswordMode;
        }
        private void musicPlayerMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new MusicPlayerScreen(), e.PlayerIndex);
        }
        /// <summary>
        /// Advances through the stage list, starting from -1, and shows the chosen stage's name in
        /// the entry label.
        /// </summary>
        private void levelSelectMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            selectedStageNameIndex++;
            selectedStageNameIndex = (selectedStageNameIndex) % (stageNames.Length - 1);

            levelSelectMenuEntry.Text = "PICK A LEVEL: " + stageNames[selectedStageNameIndex];
        }

        /// <summary>
        /// Stops leftover audio, then loops the title track at half volume.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySound("1 - Title Screen", .5f, 0f, 0f, true);
        }

        /// <summary>
        /// While a start is pending, input is not passed to the base menu. This stops a second
        /// selection from changing the mode before Update acts on it.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (startGame == false)
                base.HandleInput(input);
        }

        private void bossRushModeEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            startGame = true;
            this.e = e;
            gameModeType = GameModeType.BossRushMode;
        }

        private void SinglePlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            startGame = true;
            this.e = e;
            gameModeType = GameModeType.StoryMode;
        }


        private void creditsMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Overridden with an empty body, so the minus input does nothing on this menu.
        /// </summary>
        protected override void OnMinus(int entryIndex, PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            const string message = "Are you sure you want to exit this game?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Acts on a pending start once per flag. It chooses between character selection and direct
        /// gameplay from the mode and whether a stage index was set.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (startGame == true)
            {
                ScreenManager.audioManager.StopAllSounds();
                // A new story game goes to character selection, while a story game with a stage
                // index, such as one from a save file, goes directly to the gameplay branch below.
                if (selectedStageNameIndex == -1 && gameModeType == GameModeType.StoryMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));

                }
                else if (gameModeType == GameModeType.BossRushMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));
                }
                else if (gameModeType == GameModeType.SpeedRunMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));
                }
                else if (gameModeType == GameModeType.PasswordMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));
                }
                else if (gameModeType == GameModeType.PrincessQuest)
                {
                    // Princess Quest ignores the menu's player count and any loaded save data,
                    // always starting one princess player with no coins on PQ1_8.
                    playerSelection = PlayerSelection.Princess;
                    playerCount = 1;
                    coinCount = 0;
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(playerCount, playerSelection, LevelNameEnum.PQ1_8, gameModeType, coinCount));
                }
                else
                {
                    // Reached for story mode with a stage index, using the character, player count
                    // and coins taken from the save file.
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(playerCount, playerSelection, stageNames[selectedStageNameIndex], gameModeType, coinCount));
                }
                // Cleared after queuing the screen, so the load is requested only once and
                // HandleInput accepts input again.
                startGame = false;
            }
        }

        /// <summary>
        /// Draws the background menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Adds no drawing of its own; the base menu renders all entries.
            base.Draw(gameTime);
        }
    }
}

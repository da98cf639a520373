/*
 * Plays a cutscene as a series of pages, each made of a background animation name, a looping song
 * name and a line of dialogue, read as consecutive triples from the list stored in
 * Global.cutsceneDictionary. The constructor copies and splits that list, and LoadContent builds
 * the background sprite for the first page. Each frame, Update brings the animation and music in
 * line with dialogueIndex, and HandleInput moves that index forward or back. Draw renders the
 * current page under the global camera scale. Once the index passes the last page, or a skip is
 * requested, the screen exits and opens the next screen, chosen by game mode and by whether a
 * running time was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Gameplay;

using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class CutsceneScreen : GameScreen
    {
        ContentManager content;

        SpriteFont gameFont;

        AnimatedSprite background;
        List<string> dialogueList;
        List<string> backgroundList;
        List<string> songNameList;
        int dialogueIndex;
        int playerCount;
        int elapsedMilliseconds;

        PlayerSelection playerSelection;
        GameModeType gameModeType;
        
        public CutsceneScreen(int playerCount, PlayerSelection playerSelection,
              string cutsceneName, GameModeType gameModeType, int runningTime)
        {          
            // The cutscene appears at once but takes one second to transition off.
            TransitionOnTime = TimeSpan.FromSeconds(0.0f);
            TransitionOffTime = TimeSpan.FromSeconds(1.0f);

            this.playerCount = playerCount;
            this.playerSelection = playerSelection;
            this.gameModeType = gameModeType;

            dialogueIndex = 0;

            // Copied so that the replacements below change only this copy and leave the
            // dictionary's entry untouched.
            List<string> list = new List<string>(Global.cutsceneDictionary[cutsceneName]);
            dialogueList = new List<string>();
            backgroundList = new List<string>();
            songNameList = new List<string>();

            elapsedMilliseconds = runningTime;
            // runningTime is in milliseconds: 3723004 becomes "01:02:03:004", which is what
            // replaces the --TIME-- marker in the text.
            TimeSpan ts = TimeSpan.FromMilliseconds(runningTime);
            string elapsedTime = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}",
                                        ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);

            for (int i = 0; i < list.Count; ++i)
            {
                // Turns the two-character sequence backslash-n in the data into real line breaks
                // for DrawString.
                list[i] = list[i].Replace(@"\n", "\n");
                list[i] = list[i].Replace("--TIME--", elapsedTime);
            }

            // Entries are read in triples (background, song, dialogue), so the list length must be
            // a multiple of three; six entries give two pages.
            for (int i = 0; i < list.Count; i += 3)
            {
                backgroundList.Add(list[i]);
                songNameList.Add(list[i + 1]);
                dialogueList.Add(list[i + 2]);
            }
        }

        /// <summary>
        /// Load graphics content for the game
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once, even if LoadContent runs again.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            gameFont = ScreenManager.Font;

            // Starts on the first page's animation; Update switches it to whichever page is
            // current.
            background = new AnimatedSprite(new Vector2(32,0), Color.White, ScreenManager.SpriteSheet,
                0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.1f,
                Animation.getAnimation(backgroundList[dialogueIndex]));
        }

        /// <summary>
        /// Unload all thee graphics content for the game
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active, or
        /// if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Call baseclass
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Called every frame, so a page change in HandleInput shows its new background on the
            // next update.
            background.SwitchAnimation(backgroundList[dialogueIndex]);

            // A new track starts only when the current page's song is not already playing, so
            // neighbouring pages with the same song keep it running without a restart.
            if(!ScreenManager.audioManager.IsSoundActive(songNameList[dialogueIndex]))
            {
                //Stop the previous track and play another one
                ScreenManager.audioManager.StopAllSounds();
                ScreenManager.audioManager.PlaySound(songNameList[dialogueIndex],
                                       0.5f, 0.0f, 0.0f, true);
            }
            
            // Update Stats
            background.Update(gameTime);
             
        }

        /// <summary>
        /// Process inputs
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Either player's pickup button, or player one's pickup key, advances one page.
            if ((input.IsNewButtonPress(Global.pickupButtonPlayer1, ControllingPlayer.Value))
                || (input.IsNewButtonPress(Global.pickupButtonPlayer2, ControllingPlayer.Value))
                || (input.IsNewKeyPress(Global.pickupKeyPlayer1, ControllingPlayer.Value)))
            {
                dialogueIndex ++;
            }
            else if (input.BackupText)
            {
                // Going back stops at the first page.
                if(dialogueIndex > 0)
                {
                    dialogueIndex --;
                }
            }

            // The index is pulled back to the last page so that any later Update or Draw still
            // reads a valid entry.
            if ((dialogueIndex >= dialogueList.Count) || (input.SkipText))
            {
                dialogueIndex = dialogueList.Count - 1;
                ScreenManager.audioManager.StopAllSounds();
                ExitScreen();

                // A story-mode cutscene with no running time goes on to the first level; one with
                // a running time goes back to the press-start screen.
                if((gameModeType == GameModeType.StoryMode)
                    && (elapsedMilliseconds == 0))
                {
                    LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                    new GameplayScreen(playerCount, playerSelection,
                        LevelNameEnum.Level1Update1, gameModeType, 0));
                }
                else if(gameModeType == GameModeType.StoryMode)
                {
                    // Story, boss-rush and speed-run modes all leave this way; any other mode only
                    // exits the screen.
                    ScreenManager.AddScreen(new PressStartScreen(), ControllingPlayer);
                    ScreenManager.RemoveScreen(this);
                }
                else if (gameModeType == GameModeType.BossRushMode)
                {
                    ScreenManager.AddScreen(new PressStartScreen(), ControllingPlayer);
                    ScreenManager.RemoveScreen(this);
                }
                else if (gameModeType == GameModeType.SpeedRunMode)
                {
                    ScreenManager.AddScreen(new PressStartScreen(), ControllingPlayer);
                    ScreenManager.RemoveScreen(this);
                } 
            }
        }

        /// <summary>
        /// Draws menus for the screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The translations and rotation are all zero, so this reduces to scaling by
            // Global.CameraScale.
            Matrix cameraTransform =
                        Matrix.Identity *
                        Matrix.CreateTranslation(0.0f, 0.0f, 0.0f) *
                        Matrix.CreateRotationZ(0.0f) *
                        Matrix.CreateTranslation(0.0f, 0.0f, 0.0f) *
                        Matrix.CreateScale(new Vector3(Global.CameraScale.X,
                            Global.CameraScale.Y, 1.0f));
            //Begin the sprite batch
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend,
                SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone,
                null, cameraTransform);

            background.Draw(spriteBatch);

            // The text sits at a fixed point below the background, in unscaled coordinates, and is
            // scaled with it.
            spriteBatch.DrawString(gameFont, 
                                    dialogueList[dialogueIndex],
                                    new Vector2(32, 148),
                                    Color.White);


            spriteBatch.End();

            if (TransitionPosition > 0)
            {
                // Darkens the screen more as the transition goes on.
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }

        }
    }
}

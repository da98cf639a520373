/*
 * Runs the stack of game screens and the shared resources they draw with, such as the sprite
 * batch, font, tile sheet, audio and loaded level maps. LoadContent starts Steam, loads the shared
 * graphics, reads every .tmx level into the static map dictionary, loads sounds, then loads each
 * screen already added, and finally fills the ripple table. Each Update reads input once and walks
 * the screens from the last added to the first. Along the way it hands input only to the topmost
 * active screen and tells screens under an active non-popup that they are covered. Draw runs first
 * to last, so later screens paint over earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;

using System.Xml.Linq;
using CurseOfTheCrescentIsleDX.Audio;


using System.Security;

using Steamworks;
using CurseOfTheCrescentIsleDX.Steamworks;
using System.Media;

namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    public class ScreenManager : DrawableGameComponent
    {
        // ALL LOADED LEVEL MAPS
        public static Dictionary<LevelNameEnum, XDocument> mapDictionary = new Dictionary<LevelNameEnum, XDocument>(50);

        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D blankTexture;
        private Texture2D spriteSheet;
        public static AudioManager audioManager;

        /// <summary>
        /// Set only after base.Initialize has run, which in DrawableGameComponent calls
        /// LoadContent. Screens added before that point are loaded by the loop in LoadContent, and
        /// from then on AddScreen and RemoveScreen load or unload content themselves.
        /// </summary>
        private bool isInitialized;

        private bool traceEnabled;

        public static Effect effect;


        //Steam Stuff

        private CGameID m_GameID;

        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
        
        /// <summary>
        /// Static, so it is shared through the class rather than through an instance. It is created
        /// in LoadContent even when Steam fails to start, because Update calls it every frame.
        /// </summary>
        public static SteamSingleton steamSingleton;
        
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public Texture2D SpriteSheet
        {
            get { return spriteSheet; }
        }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }


        // A LIST OF ALL THE SCREENS
        private List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Scratch copy of the screen list, refilled each Update, so screens can add or remove
        /// screens while the update walk is running.
        /// </summary>
        private List<GameScreen> screensToUpdate = new List<GameScreen>();
        private InputState input = new InputState();

        public ScreenManager(Game game) : base(game)
        {
            // The sound folder path is built with the platform separator. The manager is static,
            // so every screen reaches it through the class.
            audioManager = new AudioManager(game, "Content" + Path.DirectorySeparatorChar + "Sounds");
        }

        public override void Initialize()
        {
            base.Initialize();
            isInitialized = true;
        }

        protected override void LoadContent()
        {
            // STEAM CODE

            steamSingleton = new SteamSingleton(); 
            


            Console.WriteLine("Attempting SteamAPI.Init() \n");
            // Initialized is set true and OnEnable is called only when the Steam API starts. On
            // failure the game just logs it and carries on.
            if (SteamAPI.Init())
            {
                Console.WriteLine("Steam API init worked.");
                steamSingleton.Initialized = true;
                steamSingleton.OnEnable();
                string name = SteamFriends.GetPersonaName();
                Console.WriteLine(name);
                SteamUser.GetSteamID();
                
            }
            else
            {
                Console.WriteLine("SteamAPI.Init() failed :( \n");
            }

            // END STEAM CODE

            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;
            
            spriteBatch = new SpriteBatch(GraphicsDevice);
            blankTexture = content.Load<Texture2D>("blank");

            font = content.Load<SpriteFont>("eggboycolor");
            // Overrides the font's own line height, so multi-line text is drawn 14 pixels per
            // line.
            font.LineSpacing = 14;

            spriteSheet = content.Load<Texture2D>("Tilesheet");

            Global.ImageSize = new Vector2(spriteSheet.Width, spriteSheet.Height);
            
            // Integer division drops any partial column; for example, a 256-pixel-wide sheet with
            // 16-pixel tiles gives 16 tiles per row.
            Global.tilesPerRow = (int)Global.ImageSize.X / Global.TileSizeX;
            
            // Levels and sounds are loaded before the screens' LoadContent runs, so they are
            // already present when each screen loads.
            LoadLevels(content);
            LoadSounds(content);

            // Tell each of the screens to load their content.
            for (int i = 0; i < screens.Count; i++)
            {
                screens[i].LoadContent();
            }

            for (int i = 0; i < Global.rippleArray.Length; i++)
            {
                // Builds a triangle wave: even blocks of waterRipple entries count up and odd
                // blocks count down. For example, with waterRipple 4, i 0 to 3 gives 0,1,2,3, and
                // i 4 to 7 gives 4 - (i % 4), that is 4,3,2,1, after which the pattern repeats.
                if (((i / Global.waterRipple) % 2) == 0)
                {
                    Global.rippleArray[i] = i % Global.waterRipple;
                }
                else
                {
                    Global.rippleArray[i] = (i % Global.waterRipple) + Global.waterRipple - ((i % Global.waterRipple) * 2);
                }
            }
        }

        // load all sounds here after all of the above
        private void LoadSounds(ContentManager content)
        {
            // now load actual music tracks
            audioManager.LoadSound("1 - Title Screen");
            audioManager.LoadSound("2 - Game Start");
            audioManager.LoadSound("3 - Ruined City (Intro)");
            audioManager.LoadSound("4 - Ruined City");
            audioManager.LoadSound("5 - God Room");
            audioManager.LoadSound("6 - Underground");
            audioManager.LoadSound("7 - Boss Theme");
            audioManager.LoadSound("8 - Boss Defeated");
            audioManager.LoadSound("9 - Boss Defeated (Loop)");
            audioManager.LoadSound("10 - Town Theme 1");
            audioManager.LoadSound("11 - Waterfall Area");
            audioManager.LoadSound("12 - Stone Temple");
            audioManager.LoadSound("13 - Town Theme 2");
            audioManager.LoadSound("14 - Glass Area");
            audioManager.LoadSound("15 - Town Theme 3");
            audioManager.LoadSound("16 - Stone Temple 2");
            audioManager.LoadSound("17 - Ending Theme");
            audioManager.LoadSound("19 - Final Boss (mixed)");


            audioManager.LoadSound("climb 2");
            audioManager.LoadSound("DamageNew 1");
            audioManager.LoadSound("EnemiesCollidingNew 1");
            audioManager.LoadSound("EnemiesCollidingNew 3");
            audioManager.LoadSound("EnemySpittingNew 1");
            audioManager.LoadSound("Final Boss WIP");
            audioManager.LoadSound("Fireball 1");
            audioManager.LoadSound("Freeze 1");
            audioManager.LoadSound("GravityFlip 1");
            audioManager.LoadSound("Heart 1");
            audioManager.LoadSound("JumpRemix 4");
            audioManager.LoadSound("Landing 1");
            audioManager.LoadSound("Landing 3");
            audioManager.LoadSound("Pickup 2");
            audioManager.LoadSound("RockBreak 2");
            audioManager.LoadSound("Rumble");
            audioManager.LoadSound("SmokeSpawn 1");
            audioManager.LoadSound("ThrowingNew 2");
            audioManager.LoadSound("FemaleVoice 2");
            audioManager.LoadSound("MaleVoice 3");
            audioManager.LoadSound("MaleVoice 2");
            audioManager.LoadSound("TimeStop 2");
            audioManager.LoadSound("GhostAppearance 2");
            audioManager.LoadSound("CoinPickup 1");
            audioManager.LoadSound("WaterSplash 4");
            audioManager.LoadSound("JumpRemix 3");
            audioManager.LoadSound("Drilling 2");
            audioManager.LoadSound("Shrinking 1");
            audioManager.LoadSound("Expanding 1");
            audioManager.LoadSound("Expanding 2");

            audioManager.LoadSound("Sitar_Transition");





            // echoed sounds

            audioManager.LoadSound("DamageNew 1 echo");
            audioManager.LoadSound("EnemiesCollidingNew 1 echo");
            audioManager.LoadSound("EnemiesCollidingNew 3 echo");
            audioManager.LoadSound("EnemySpittingNew 1 echo");
            audioManager.LoadSound("Fireball 1 echo");
            audioManager.LoadSound("Freeze 1 echo");
            audioManager.LoadSound("GravityFlip 1 echo");
            audioManager.LoadSound("Heart 1 echo");
            audioManager.LoadSound("JumpRemix 4 echo");
            audioManager.LoadSound("Landing 1 echo");
            audioManager.LoadSound("Landing 3 echo");
            audioManager.LoadSound("Pickup 2 echo");
            audioManager.LoadSound("RockBreak 2 echo");
            audioManager.LoadSound("SmokeSpawn 1 echo");
            audioManager.LoadSound("ThrowingNew 2 echo");
            audioManager.LoadSound("FemaleVoice 2 echo");
            audioManager.LoadSound("MaleVoice 3 echo");
            audioManager.LoadSound("MaleVoice 2 echo");
            audioManager.LoadSound("TimeStop 2 echo");
            audioManager.LoadSound("GhostAppearance 2 echo");
            audioManager.LoadSound("CoinPickup 1 echo");
            audioManager.LoadSound("WaterSplash 4 echo");
            audioManager.LoadSound("JumpRemix 3 echo");
            audioManager.LoadSound("Drilling 2 echo");
            audioManager.LoadSound("Shrinking 1 echo");
            audioManager.LoadSound("Expanding 1 echo");
            audioManager.LoadSound("Expanding 2 echo");
            audioManager.LoadSound("climb 2 echo");
        }

        // loads all levels here
        private static void LoadLevels(ContentManager content)
        {
            // Gets the directory of levels
            DirectoryInfo directory = new DirectoryInfo(content.RootDirectory + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + "Levels");
            
            // checks if the path exists
            if (!directory.Exists)
            {

                // With no Levels folder, the map dictionary stays empty and no error is raised.
                return;
            }

            // Gets all the level files in the given directory
            FileInfo[] levelInfos = directory.GetFiles("*.tmx*");

            // Each level file's name without extension must exactly match a LevelNameEnum member,
            // or Enum.Parse throws.
            LevelNameEnum newEnum;

            // goes through each file
            foreach (FileInfo fileInfo in levelInfos)
            {
                // adds the XML file
                // and initializes dictionary

                
                newEnum = (LevelNameEnum)(Enum.Parse(typeof(LevelNameEnum), Path.GetFileNameWithoutExtension(fileInfo.Name)));

                System.Console.WriteLine("Loading Level..." + newEnum + "\n");
                // Dictionary.Add throws if the key is already present, which happens if two files
                // map to the same member or if levels are loaded twice, since mapDictionary is
                // static.
                mapDictionary.Add(newEnum, ReadXML(content, fileInfo.Name));
            }
        }

        // reads each xml file
        private static XDocument ReadXML(ContentManager content, String fileName)
        {
            // Rebuilds the same Levels folder path used by LoadLevels and parses the whole file.
            // XDocument.Load throws on a missing file or malformed XML.
            XDocument xml = XDocument.Load(content.RootDirectory + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + "Levels" + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + fileName);
            return xml;
        }

        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Read the keyboard and gamepad.
            input.Update();
            // The list is cleared and then refilled from screens, so the walk below works on a
            // copy. RemoveScreen also takes a screen out of this copy, so a screen removed
            // mid-walk is not updated later in the same frame.
            screensToUpdate.Clear();

            // UPDATE THE STEAM SINGLETON
            steamSingleton.Update();

            // Updates the audio manager
            audioManager.Update(gameTime);

            foreach (GameScreen screen in screens)
            {
                screensToUpdate.Add(screen);
            }

            // While the game window is inactive this starts true, so no screen gets input for that
            // frame.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Example: with screens [gameplay, pause popup], the popup is updated first,
                // handles input and claims focus. Because it is a popup, covered stays false, so
                // the gameplay screen is updated uncovered but gets no input. A non-popup on top
                // would mark the gameplay screen as covered.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            // Print debug trace?
            if (traceEnabled)
                TraceScreens();
        }

        // ignore this, might be useful later
        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in screens)
            {
                // Hidden screens are skipped entirely. Every other state, including transitions,
                // is drawn in list order.
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;
                
                screen.Draw(gameTime);
            }
        }

        // adds a new screen to the screen manager
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            // Links the screen back to this manager and clears IsExiting, so a reused screen
            // starts fresh.
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }


        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            // List.Remove quietly does nothing if the screen is not present, so removing a screen
            // twice does not throw.
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        // public draw methods
        public GameScreen[] GetScreens()
        {
            // Returns a copy, so callers can loop over it while screens are added or removed.
            return screens.ToArray();
        }

        // makes background fade to black
        public void FadeBackBufferToBlack(float alpha)
        {

            Viewport viewport = GraphicsDevice.Viewport;

            // Uses its own Begin/End pair, so it must not be called while the shared sprite batch
            // is already between Begin and End, because SpriteBatch throws on a second Begin.
            spriteBatch.Begin();
            // Covers the whole viewport with the blank texture tinted black and scaled by alpha;
            // for example, alpha 0.5 darkens the frame to half, and 1 blacks it out.
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Microsoft.Xna.Framework.Color.Black * alpha);
            spriteBatch.End();

        }

    }
}

/*
 * Builds all startup state before the game loop runs. The constructor reads
 * Content/Config/Config.xml into static Global tables: tile lists, camera scale, cutscenes,
 * frames, animations and screen sizes. It then creates the graphics device manager from those
 * sizes and registers a ScreenManager component holding a splash screen. Last, it lets a saved
 * settings file override resolution and full screen. The order matters: config must load before
 * the back buffer is sized, and saved settings are applied last so they win over config values.
 * Update and Draw defer to the base class, which drives the registered components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using System.Xml.Linq;
using System.IO;

namespace CurseOfTheCrescentIsleDX {
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game {
        /// <summary>
        /// Static, so other code can reach the device manager without holding a Game1 instance.
        /// </summary>
        public static GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        ScreenManager screenManager;

        /// <summary>
        /// Stays null until a Game1 has been constructed; it then refers to that game's Content
        /// manager.
        /// </summary>
        public static ContentManager ContentStatic;

        public Game1() : base() {
            // This is the same manager object as Content, so the root directory set on the next
            // line also applies through ContentStatic.
            ContentStatic = Content;
            Content.RootDirectory = "Content";

            System.Console.WriteLine("LoadConfigData starting...\n");
            // Must run after RootDirectory is set, because LoadConfigData builds its folder path
            // from it, and before the back buffer is sized, because that reads
            // Global.ScreenWidth/Height.
            LoadConfigData(Content);
            System.Console.WriteLine("LoadConfigData completed...\n");

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Global.ScreenWidth;
            graphics.PreferredBackBufferHeight = Global.ScreenHeight;
            graphics.PreferMultiSampling = false;

            // Create the screen manager component.
            screenManager = new ScreenManager(this);
            // Registering the screen manager as a component lets base.Initialize, base.Update and
            // base.Draw drive it.
            Components.Add(screenManager);
            screenManager.AddScreen(new SplashScreen("GarlarenTitle",0), null);

            // Runs last so values from the settings file replace the config sizes applied above.
            updateSettings();
        }

        /// <summary>
        /// Reads CurseDXSettings.sav from the working directory line by line, splitting each
        /// recognised line on '-'. For example, "resolution-3-3-960-540" sets camera scale X and Y
        /// to 3 and the buffer to 960x540, leaving CameraScale.Z as loaded from config. Lines are
        /// applied in file order, so a later line overrides an earlier one.
        /// </summary>
        void updateSettings() {
            // Any exception, such as a missing file or an unparsable number, is swallowed. Lines
            // applied before the failure stay in effect.
            try {
                using StreamReader settingssr = new StreamReader("CurseDXSettings.sav");
                string line;
                while ((line = settingssr.ReadLine()) != null) {
                    Console.WriteLine(line);
                    if (line.Contains("resolution")) {
                        string[] settings = line.Split('-');
                        Global.CameraScale.X = int.Parse(settings[1]);
                        Global.CameraScale.Y = int.Parse(settings[2]);
                        Global.ScreenWidth = int.Parse(settings[3]);
                        Global.ScreenHeight = int.Parse(settings[4]);
                        graphics.PreferredBackBufferWidth = Global.ScreenWidth;
                        graphics.PreferredBackBufferHeight = Global.ScreenHeight;
                        graphics.ApplyChanges();
                    } else if (line.Contains("fullScreen")) {
                        string[] settings = line.Split('-');
                        // bool.Parse ignores case, so "fullScreen-True" and "fullScreen-true" both
                        // work.
                        bool fullScreen = bool.Parse(settings[1]);
                        graphics.IsFullScreen = fullScreen;
                        Global.fullScreen = fullScreen;
                        if (fullScreen) {
                            // Picks the largest whole multiple of 320 that fits the display width.
                            // A 1920-wide display gives 6, so 1920x1080 at scale 6; a 1366-wide
                            // display gives 4, so 1280x720. Height is derived from the width
                            // factor alone.
                            int bestFitRes = graphics.GraphicsDevice.Adapter.CurrentDisplayMode.Width / 320;
                            int newWidth = bestFitRes * 320;
                            int newHeight = bestFitRes*180;
                            graphics.PreferredBackBufferWidth = newWidth;
                            graphics.PreferredBackBufferHeight = newHeight;
                            Global.CameraScale = new Vector3(bestFitRes, bestFitRes, bestFitRes);
                            Global.ScreenWidth = graphics.PreferredBackBufferWidth;
                            Global.ScreenHeight = graphics.PreferredBackBufferHeight;
                        } 
                        // Applied whether full screen is on or off, so "fullScreen-False" also
                        // takes effect.
                        graphics.ApplyChanges();
                    }
                }
                settingssr.Close();
            } catch (Exception) { //No settings file saved

            }
        }

        protected override void OnExiting(Object sender, EventArgs args) {
            // Shuts down the Steam API before the base class finishes its exit handling.
            global::Steamworks.SteamAPI.Shutdown();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Fills the static Global tables from Config.xml. If the Config folder is missing, it
        /// returns silently and the globals keep whatever values they already had. Nothing here
        /// catches exceptions, so bad data stops construction of the game.
        /// </summary>
        void LoadConfigData(ContentManager content) {
            DirectoryInfo configDirectory = new DirectoryInfo(content.RootDirectory + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + "Config");

            if (!configDirectory.Exists)
                return;

	        //Get only the xml files into an array of type fileinfo
            FileInfo[] dataFiles = configDirectory.GetFiles("*.xml*");

            // The pattern matches several XML files, but only the file named exactly Config.xml is
            // read.
            foreach (FileInfo fileObj in dataFiles) {
                if (fileObj.Name == "Config.xml") {
                    XDocument xmldoc =  XDocument.Load(content.RootDirectory + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + "Config" + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + fileObj.Name);
                    //-----------------Load Global Variables-----------------
                    //Load up the passable tiles
                    string temp =  xmldoc.Element("Data").Element("GlobalSettings").Element("PassableTiles").Value;
                    // Expects comma-separated integers, e.g. "1,2,5" gives [1,2,5]. An empty entry
                    // such as "1,,5" makes int.Parse throw.
                    string[] tempArray = temp.Split(',');
                    int[] tempIntArray = new int[tempArray.Length];
                    for (int i = 0; i < tempArray.Length; i++)
                        tempIntArray[i] = int.Parse(tempArray[i]);

                    Global.PassableTiles = new System.Collections.Generic.List<int>(tempIntArray);

                    
                    //Load up the platform selectable tiles
                    temp =  xmldoc.Element("Data").Element("GlobalSettings").Element("PlatformTiles").Value;
                    tempArray = temp.Split(',');
                    tempIntArray = new int[tempArray.Length];
                    for (int i = 0; i < tempArray.Length; i++)
                        tempIntArray[i] = int.Parse(tempArray[i]);
                    Global.PlatformTiles = new System.Collections.Generic.List<int>(tempIntArray);

                    //Load up the CameraScale
                    temp = xmldoc.Element("Data").Element("GlobalSettings").Element("CameraScale").Value;
                    tempArray = temp.Split(',');
                    // Exactly three comma-separated integers are read, e.g. "2,2,1". Extra values
                    // are ignored; fewer throw.
                    Global.CameraScale = new Vector3(int.Parse(tempArray[0]), int.Parse(tempArray[1]), int.Parse(tempArray[2]));

                    XElement tempElements = xmldoc.Element("Data").Element("GlobalSettings").Element("Cutscenes");
                    IEnumerable<XNode> eleList = tempElements.Nodes();
                    //Load up CutsceneDictionary
                    foreach (var item in eleList) {
                        if (!(item is XComment)) {
                            XElement ele = (XElement)item;
                            string key = ele.Attribute("id").Value;
                            IEnumerable<XNode> pageNodes = ele.Nodes();
                            // Each page appends three entries in order: background, song name,
                            // text. So the list holds 3 × page count items, and page n starts at
                            // index 3n. The 3 is only the starting capacity.
                            List<string> argsList = new List<string>(3);
                            foreach (var pageNode in pageNodes) {
                                // Unlike the outer loop, comments are not skipped here, so any
                                // non-element node inside a cutscene fails this cast.
                                XElement page = (XElement)pageNode;
                                argsList.Add(page.Attribute("background").Value);
                                argsList.Add(page.Attribute("songName").Value);
                                argsList.Add(page.Value);
                            }
                            // Dictionary.Add throws on a duplicate id, so each cutscene id must be
                            // unique.
                            Global.cutsceneDictionary.Add(key, argsList);
                        }
                    }

                    Global.TileSizeX = int.Parse(xmldoc.Element("Data").Element("GlobalSettings").Element("TileSizeX").Value);
                    Global.TileSizeY = int.Parse(xmldoc.Element("Data").Element("GlobalSettings").Element("TileSizeY").Value);
                    Global.ScreenWidth = int.Parse(xmldoc.Element("Data").Element("GlobalSettings").Element("ScreenWidth").Value);
                    Global.ScreenHeight = int.Parse(xmldoc.Element("Data").Element("GlobalSettings").Element("ScreenHeight").Value);
                    Global.EntityPoolSize = int.Parse(xmldoc.Element("Data").Element("GlobalSettings").Element("EntityPoolSize").Value);
                    Global.EventPoolSize = int.Parse(xmldoc.Element("Data").Element("GlobalSettings").Element("EventPoolSize").Value);

                    XElement tempElement = xmldoc.Element("Data").Element("NonTileFrames");
                    eleList = tempElement.Nodes();

                    foreach (var item in eleList) {
                        if (!(item is XComment)) {
                            XElement ele = (XElement)item;
                            // Enum.Parse accepts a FrameType member name or its numeric value.
                            FrameType key = (FrameType)Enum.Parse(typeof(FrameType), ele.Attribute("id").Value);
                            // The cast to ushort truncates values above 65535, e.g. 70000 becomes
                            // 4464.
                            ushort milliseconds = (ushort)int.Parse(ele.Attribute("milliseconds").Value);
                            string value = ele.Value;
                            tempArray = value.Split(',');
                            // The element text is "x,y,width,height" for the frame's source
                            // rectangle.
                            Rectangle rect = new Rectangle(int.Parse(tempArray[0]), int.Parse(tempArray[1]), int.Parse(tempArray[2]), int.Parse(tempArray[3]));
                            // Duplicate frame ids throw here as well.
                            Global.frameDictionary.Add(key, new Frame(rect, milliseconds));
                        }
                    }

                    XElement animElement = xmldoc.Element("Data").Element("Animations");
                    eleList = animElement.Nodes();
                    //Construct the animation for the player.
                    foreach (var item in eleList) {
                        if (!(item is XComment)) {
                            XElement ele = (XElement)item;
                            string key = ele.Attribute("id").Value;
                            string value = ele.Value;
                            tempArray = value.Split(',');
                            // Each animation id maps to its comma-separated names, kept as
                            // strings. Whitespace is not trimmed, so "a, b" stores " b".
                            Global.animationDictionary.Add(key, new List<string>(tempArray));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            // Initialises the registered components, including the screen manager.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime) {
            // Forwards the update to the registered components, so the screen manager runs the
            // active screens.
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            
            // Clears before base.Draw so the components' screens draw over a black background each
            // frame.
            GraphicsDevice.Clear(Color.Black);
            
            base.Draw(gameTime);
        }
    }
}

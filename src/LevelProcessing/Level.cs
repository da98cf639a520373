/*
 * Loads and runs one stage of a tile-based game. setStage(WarpLocation) picks the map XML for a
 * level name, banks a coin pickup and writes the story-mode save. It then has the private setStage
 * rebuild the tile grid, its update flags, the event list, backgrounds, boss, music and camera
 * from that document. Each frame Update advances tiles by category (flagged tiles in view, water
 * in a wider window, always-render tiles everywhere), then events, players, camera shake and the
 * boss, and Draw submits a similar set for a fixed window. Other members answer tile and event
 * queries, spawn and remove events, flood-freeze water and play the off-stage transition; they
 * share the grid, event list, freeze queue and view-window fields, which exist only after the
 * first setStage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;

namespace CurseOfTheCrescentIsleDX.LevelProcessing
{

    public class Level
    {
        /// <summary>
        /// Song named by the first map property, filled by setStage; Update compares it with the
        /// intro track to decide when to start the looping track.
        /// </summary>
        private string songName = "";
        public int RemainingTimeAsInt
        {
            get
            {
                return remainingLevelTime;
            }
            set
            {
                remainingLevelTime = value;
            }
        }
        private int levelNumber;
        private int remainingLevelTime;
        public string remainingLevelTimeAsString;
        //id, tile type
        private Entity[,] tiles;
        /// <summary>
        /// Entities updated and drawn every frame whatever the camera view: gid 256 tiles from the
        /// map and water tiles frozen by cascadeFreezing. The first full pass and the water pass in
        /// Update and the main tile pass in Draw skip tiles listed here, so those passes don't
        /// handle them twice.
        /// </summary>
        private List<Entity> alwaysRenderTiles;
        //If a tile within the updateIfOnScreenTiles array is visible in-game, update it
        private bool[,] updateIfOnScreenTiles;
        /// <summary>
        /// True where the grid held a water tile at load, per Global.isWaterTile. Such cells are
        /// updated in a wider window than other tiles and drawn in a separate pass after the rest;
        /// setTile doesn't change these flags.
        /// </summary>
        private bool[,] updateWaterTiles;
        private bool turnOffLevelSounds;
        public bool TurnOffLevelSounds
        {
            get
            {
                return turnOffLevelSounds;
            }
            set
            {
                turnOffLevelSounds = value;
            }
        }
        public bool RenderClouds
        {
            get
            {
                return renderClouds;
            }
            set
            {
                renderClouds = value;
            }
        }
        public List<Entity> AlwaysRenderTiles
        {
            get
            {
                return alwaysRenderTiles;
            }
            set
            {
                alwaysRenderTiles = value;
            }
        }
        /// <summary>
        /// Tiles waiting to leave alwaysRenderTiles; Update applies and clears this queue only
        /// after it has updated the list, so nothing is removed from the list while the loop walks
        /// it.
        /// </summary>
        private List<Entity> alwaysRenderTilesRemoveList;
        public List<Entity> AlwaysRenderTilesRemoveList
        {
            get
            {
                return alwaysRenderTilesRemoveList;
            }
            set
            {
                alwaysRenderTilesRemoveList = value;
            }
        }
        /// <summary>
        /// Map size in tiles, parsed as ushort in setStage, so a map wider or taller than 65535
        /// tiles fails to load with an OverflowException.
        /// </summary>
        private ushort width, height;
        private bool renderClouds;
        public int Width
        {
            get
            {
                return width;
            }
        }
        public int Height
        {
            get
            {
                return height;
            }
        }
        public Camera Camera
        {
            get
            {
                return camera;
            }
            set
            {
                camera = value;
            }
        }
        public LevelNameEnum Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// freezeAnimationTimer paces draining of the frozen-tile queue in Update; transitionTimer
        /// paces the tile steps of TransitionOffStage. Both are fed elapsed milliseconds.
        /// </summary>
        private TimerCustom freezeAnimationTimer, transitionTimer;
        /// <summary>
        /// Counts completed transition ticks since the last load; GoBlackOneTileAtATime blackens
        /// this many tiles on each tick.
        /// </summary>
        private uint transitionIterations;
        private GameModeType gameModeType;

        private List<Event> events;
        private List<Player> players;
        private Player player;
        private Camera camera;
        public Color color = Color.White;
        private LevelNameEnum name;
        private PoolManager poolManager;
        /// <summary>
        /// Map XML for each level name; setStage(WarpLocation) looks the target up here, and a
        /// missing entry leaves the map null, which makes the load throw.
        /// </summary>
        private Dictionary<LevelNameEnum, XDocument> mapDictionary;
        private CollisionHandler collisionHandler;
        public Random rand = new Random();
        private Entity solidBlockTile, passableBlockTile;
        private const float ONE_PIXEL_SCALED = 0.0625f;
        public AnimatedSprite backgroundImage = null;
        public AnimatedSprite backgroundImageTiled = null;
        public AnimatedSprite midgroundImage = null;
        public AnimatedSprite backgroundMode7 = null;
        public AnimatedSprite reflectImage = null;
        public Color backgroundColor = Color.White;
        public bool AllStonesSet = false;
        public WarpLocation afterStageWarpLocation;
        /// <summary>
        /// Largest per-frame camera jitter along each axis in pixels; Update draws each axis from
        /// [-value, value), so both components must be non-negative or Random.Next throws.
        /// </summary>
        public Vector2 shakeValue = Vector2.Zero;
        /// <summary>
        /// A MaxMilliseconds of 0 means no shake is running, and Update then skips the shake block
        /// entirely.
        /// </summary>
        private TimerCustom shakeTimer;
        private bool logCamera = false;
        public bool hideDoor = false;
        private Boss1 boss1;
        public Boss2Part1 boss2;
        private Boss3 boss3;
        public Boss4 boss4;
        public string coinAmount = "x0";
        /// <summary>
        /// numCoins holds banked coins; pickedUpCoin marks a coin taken in the current stage, which
        /// is banked as one more coin only when setStage moves to a different level. coinAmount is
        /// the HUD text built from both.
        /// </summary>
        public int numCoins = 0;
        public bool pickedUpCoin = false;
        /// <summary>
        /// False after each stage load; the first Update then runs every grid tile once before
        /// switching to view-limited updates.
        /// </summary>
        public bool updatedOnce = false;
        /// <summary>
        /// View window in tile columns and rows, upper bounds exclusive. Update,
        /// switchDoorAnimations and TransitionOffStage all rewrite these fields and each recomputes
        /// them before use.
        /// </summary>
        int minX, maxX, minY, maxY;
        /// <summary>
        /// Wider window used only by the water pass in Update.
        /// </summary>
        int waterMinX, waterMaxX, waterMinY, waterMaxY;
        string seconds = "";
        int secondsInt = -1;
        int lastSeconds = -1;
        /// <summary>
        /// Tile coordinates (not pixels) of water tiles frozen by cascadeFreezing that still wait
        /// for their frozen animation; created by setStage, so Update throws before the first stage
        /// load.
        /// </summary>
        private List<Vector2> freezeQueue;

        /// <summary>
        /// Only the pool, timers and off-map sentinel tiles are built here. The Player property and
        /// the Players list must be filled before setStage(WarpLocation). Update, Draw and the tile
        /// helpers depend on arrays that only setStage creates.
        /// </summary>
        public Level(Texture2D texture, Dictionary<LevelNameEnum, XDocument> mapDictionary, CollisionHandler collisionHandler, GameModeType gameModeType)
            : base()
        {
            this.gameModeType = gameModeType;
            this.players = new List<Player>();
            this.poolManager = new PoolManager(texture,collisionHandler);
            this.mapDictionary = mapDictionary;
            levelNumber = 0;
            this.collisionHandler = collisionHandler;
            shakeTimer = new TimerCustom(32);
            // Both sentinels are one tile wide and five tiles tall, with animation "0"; only their
            // collision type differs, solid for the map's sides and passable above and below.
            solidBlockTile = new Entity(Vector2.Zero, Color.White, null, 0f, Vector2.Zero, Vector2.Zero, SpriteEffects.None, 0f, Animation.getAnimation("0"),
                new Rectangle(0,0, Global.TileSizeX, Global.TileSizeY*5), Vector2.Zero, CollisionType.Impassable, false, true, false);
            solidBlockTile.Type = EntityType.END_TILE;

            passableBlockTile = new Entity(Vector2.Zero, Color.White, null, 0f, Vector2.Zero, Vector2.Zero, SpriteEffects.None, 0f, Animation.getAnimation("0"),
                new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY*5), Vector2.Zero, CollisionType.Passable, false, true, false);
            freezeAnimationTimer = new TimerCustom(32);
            transitionTimer = new TimerCustom(80);
        }


        public string RemainingTime
        {
            get
            {
                return remainingLevelTimeAsString;
            }
            set
            {
                remainingLevelTimeAsString = value;
            }
        }

        /// <summary>
        /// Updates every non-null tile in the camera window with the same bounds as Update, but
        /// ignores the update flags and alwaysRenderTiles and leaves events, players and the shared
        /// window fields alone.
        /// </summary>
        public void UpdateTilesOnly(GameTime gameTime)
        {
            // Camera offset in whole tiles, truncated toward zero by
            // convertPositionToTilePosition.
            Vector2 cameraTileOffset = convertPositionToTilePosition(camera.offSet);

            int minX = (int)(cameraTileOffset.X);
            // Say the screen is 320 pixels wide, tiles are 16 pixels and scale is 1: 320 / 16 / 1
            // + 2 = 22, so with the camera at column 10 columns 10 to 31 are updated. Rows start
            // one above the camera's top row.
            int maxX = (int)(cameraTileOffset.X) + (int)((Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2);
            int minY = (int)cameraTileOffset.Y - 1;
            int maxY = (int)(cameraTileOffset.Y) + (int)((Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2);

            // Clamping keeps the loops inside the grid; a camera past the left or top edge gives
            // negative bounds that become 0, and bounds past the far edge become width or height.
            if (minX < 0)
                minX = 0;
            if (maxX > width)
                maxX = width;
            if (minY < 0)
                minY = 0;
            if (maxY > height)
                maxY = height;
            Entity tileReference;

            for (int w = minX; w < maxX; w++)
            {
                for (int h = minY; h < maxY; h++)
                {
                    tileReference = tiles[w, h];
                    if (tileReference != null)
                    {
                        tileReference.Update(gameTime);
                    }
                }
            }
        }
        /// <summary>
        /// Runs one frame of the stage in a fixed order: frozen-tile queue, grid tiles, water
        /// tiles, always-render tiles and their removals, events, players, camera shake, the boss,
        /// then level-specific door visibility and music. Needs setStage to have run first.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Vector2 cameraTileOffset = convertPositionToTilePosition(camera.offSet);

            minX = (int)(cameraTileOffset.X);
            maxX = (int)(cameraTileOffset.X) + (int)((Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2);
            minY = (int)cameraTileOffset.Y - 1;
            maxY = (int)(cameraTileOffset.Y) + (int)((Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2);

            if (minX < 0)
                minX = 0;
            if (maxX > width)
                maxX = width;
            if (minY < 0)
                minY = 0;
            if (maxY > height)
                maxY = height;


            //The extra few lines are for the BUBBLES!
            waterMinX = (int)(cameraTileOffset.X) - 5;
            // Compared with the normal window, the water window reaches five more columns left,
            // three more right, two more rows above and one more below. With a 20-tile-wide screen
            // and the camera at column 10 that is columns 5 to 34.
            waterMaxX = (int)(cameraTileOffset.X) + (int)((Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 5);
            waterMinY = (int)cameraTileOffset.Y - 3;
            waterMaxY = (int)(cameraTileOffset.Y) + (int)((Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 3);

            if (waterMinX < 0)
                waterMinX = 0;
            if (waterMaxX > width)
                waterMaxX = width;
            if (waterMinY < 0)
                waterMinY = 0;
            if (waterMaxY > height)
                waterMaxY = height;


            // Frozen water tiles wait in freezeQueue; each time this timer completes, a few of
            // them, picked at random, switch to animation "1933" at 0.875 scale.
            freezeAnimationTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            int animationsCount = 2;
            // A long queue drains faster: with 25 positions queued the next tick takes 6, leaving
            // 19, and from then on 2 per tick.
            if(freezeQueue.Count > 20)
            {
                animationsCount = 6;
            }
            if (freezeAnimationTimer.Done)
            {
                freezeAnimationTimer.Reset();
                for (int i = 0; i < animationsCount; i++)
                {
                    if (freezeQueue.Count <= 0)
                        break;
                    // Random.Next's upper bound is exclusive, so any index in the queue can be
                    // picked. A position whose cell is now empty is still taken off the queue.
                    int queueLocation = rand.Next(0, freezeQueue.Count);
                    Entity t = getTile((int)freezeQueue[queueLocation].X, (int)freezeQueue[queueLocation].Y);
                    if (t != null)
                    {
                        t.SwitchAnimation("1933");
                        t.Scale = new Vector2(.875f, .875f);
                    }
                    // List.Remove drops the first equal Vector2; a position queued twice keeps its
                    // second copy and is animated again on a later tick.
                    freezeQueue.Remove(freezeQueue[queueLocation]);
                }
                if (freezeQueue.Count == 0)
                {
                    freezeAnimationTimer.ForceComplete();
                }
            }

            Entity tileReference;
            int numTilesDrawn = 0;
            int i1, j1;
            // The first Update after a load widens the window to the whole map and updates every
            // grid tile not held in alwaysRenderTiles once, so tiles outside both update
            // categories still get one update. Later frames update only flagged tiles in view.
            if (!updatedOnce)
            {
                minX = 0;
                minY = 0;
                maxX = width;
                maxY = height;
                updatedOnce = true;
                for (i1 = minX; i1 < maxX; i1++)
                {
                    for (j1 = minY; j1 < maxY; j1++)
                    {
                        tileReference = tiles[i1, j1];
                        if (tileReference != null)
                        {
                            // Count == 0 short-circuits the linear Contains scan when nothing is
                            // always-rendered.
                            if (alwaysRenderTiles.Count == 0 || !alwaysRenderTiles.Contains(tileReference))
                            {
                                tileReference.Update(gameTime);
                                numTilesDrawn++;
                            }
                        }
                    }
                }
            }
            else
            {
                for (i1 = minX; i1 < maxX; i1++)
                {
                    for (j1 = minY; j1 < maxY; j1++)
                    {
                        // After the first frame only cells flagged in updateIfOnScreenTiles
                        // (doors, glass, vines and the numbered types) are updated here; water has
                        // its own pass below, and other tiles are not updated by this method.
                        if (updateIfOnScreenTiles[i1, j1])
                        {
                            tileReference = tiles[i1, j1];
                            if (tileReference != null)
                            {
                                tileReference.Update(gameTime);
                            }
                        }
                    }
                }
            }
            //water    
            int i2, j2;
            for (i2 = waterMinX; i2 < waterMaxX; i2++)
            {
                for (j2 = waterMinY; j2 < waterMaxY; j2++)
                {
                    // Water tiles that have been frozen into alwaysRenderTiles are skipped here,
                    // since the loop after this one updates them anyway.
                    if (updateWaterTiles[i2, j2])
                    {
                        tileReference = tiles[i2, j2];
                        if (tileReference != null)
                        {
                            if (alwaysRenderTiles.Count == 0 || !alwaysRenderTiles.Contains(tileReference))
                            {
                                tileReference.Update(gameTime);
                            }
                        }
                    }
                }
            }
            int count;
            // Always-render tiles update every frame, even far off screen.
            for (count = 0; count < alwaysRenderTiles.Count; count++)
            {
                alwaysRenderTiles[count].Update(gameTime);
            }
            for (count = 0; count < alwaysRenderTilesRemoveList.Count; count++)
            {
                alwaysRenderTiles.Remove(alwaysRenderTilesRemoveList[count]);
            }
            if (alwaysRenderTilesRemoveList.Count > 0)
            {
                alwaysRenderTilesRemoveList.Clear();
            }



            // events.Count is read on each pass, so events that spawnEvent appends during an
            // update are updated in this same frame.
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null)
                {
                    events[i].Update(gameTime);
                }
            }

            for (int i = 0; i < players.Count; i++)
            {
                players[i].Update(gameTime);
            }

            // A running shake adds a fresh random offset to the camera each frame, on top of last
            // frame's. With shakeValue (3, 3) each axis moves by -3 to 2 pixels. On completion the
            // shake is switched off by zeroing MaxMilliseconds, and the camera offset is restored
            // through ResetOffset.
            if (shakeTimer.MaxMilliseconds > 0)
            {
                // Next(0, 0) returns 0, so a zero shakeValue leaves the camera where it is while
                // the timer runs.
                Vector2 shakeCalc = new Vector2(rand.Next((int)-shakeValue.X, (int)shakeValue.X), rand.Next((int)-shakeValue.Y, (int)shakeValue.Y));
                if (shakeTimer.Done)
                {
                    shakeValue = Vector2.Zero;
                    shakeTimer.Reset();
                    shakeTimer.MaxMilliseconds = 0;
                    camera.ResetOffset();
                }
                else
                {
                    shakeTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                    camera.offSet = new Vector2(camera.offSet.X + shakeCalc.X, camera.offSet.Y + shakeCalc.Y);
                }
            }

            // At most one of the first three bosses is updated, checked in this order; setStage
            // creates at most one boss per load.
            if (boss1 != null)
            {
                boss1.Update(gameTime);
            }
            else if (boss2 != null)
            {
                boss2.Update(gameTime);
            }
            else if (boss3 != null)
            {
                boss3.Update(gameTime);
            }

            //set the blue tiles on 7-1 to visible
            if (name == LevelNameEnum.Level1TowerTopSecret)
            {
                // While this level is loaded the blue door tiles are shown again on every frame in
                // which the player isn't talking, which rescans the whole map each time.
                if (!player.Talking)
                {
                    SetBlueTilesVisible(true);
                }
            }
            else if ((songName == "3 - Ruined City (Intro)" && !ScreenManager.audioManager.IsSoundActive(songName) && !ScreenManager.audioManager.IsSoundActive("4 - Ruined City") && !ScreenManager.audioManager.IsSoundActive("Sitar_Transition") && !player.SwitchingStage))
            {
                // setStage starts the intro track without looping. Once it, the looping track and
                // the transition sound are all silent and no stage switch is in progress, the
                // looping track starts at volume 0.5; checking the looping track too keeps it from
                // being started again every frame.
                ScreenManager.audioManager.PlaySound("4 - Ruined City", .5f, 0f, 0f, true);
            }
        }



        /// <summary>
        /// Draws a fixed window of 22 columns by 14 rows from the camera's tile, not scaled by
        /// camera.Scale as Update's window is. Non-water grid tiles, players, boss, events and
        /// always-render tiles are submitted first, then the water tiles in view.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 cameraTileOffset = convertPositionToTilePosition(camera.offSet);

            int widthMin = (int)(cameraTileOffset.X);
            int widthMax = (int)(cameraTileOffset.X) + 22;
            int heightMin = (int)(cameraTileOffset.Y);
            int heightMax = (int)(cameraTileOffset.Y) + 14;

            if (widthMin < 0)
                widthMin = 0;
            if (widthMax > width)
                widthMax = width;
            if (heightMin < 0)
                heightMin = 0;
            if (heightMax > height)
                heightMax = height;

            Entity tileReference;
            int numTilesDrawn = 0;
            int i;
            int j;

            for (i = widthMin; i < widthMax; i++)
            {
                for (j = heightMin; j < heightMax; j++)
                {
                    tileReference = tiles[i, j];
                    if (tileReference != null && !updateWaterTiles[i, j])
                    {
                        // Always-render tiles are left out here because the loop after the events
                        // draws them whether on screen or not.
                        if (alwaysRenderTiles.Count == 0 || alwaysRenderTiles.Count > 0 && !alwaysRenderTiles.Contains(tileReference))
                        {
                            tileReference.Draw(spriteBatch);
                            numTilesDrawn++;
                        }
                    }
                }
            }
            int numDraws = 0;
            for (int i1 = 0; i1 < players.Count; i1++)
            {
                players[i1].Draw(spriteBatch);
                numDraws++;
            }
            if (boss1 != null) { boss1.Draw(spriteBatch); }
            else if (boss2 != null) { boss2.Draw(spriteBatch); }
            else if (boss3 != null) { boss3.Draw(spriteBatch); }
            if (events != null)
            {
                for (int i1 = 0; i1 < events.Count; i1++)
                {
                    if (events[i1] != null)
                    {
                        events[i1].Draw(spriteBatch);
                        numDraws++;
                    }
                }
            }
            for (int i1 = 0; i1 < alwaysRenderTiles.Count; i1++)
            {
                alwaysRenderTiles[i1].Draw(spriteBatch);
                numTilesDrawn++;
            }

            //Water!
            for (i = widthMin; i < widthMax; i++)
            {
                for (j = heightMin; j < heightMax; j++)
                {
                    // The water pass reuses the window above and draws only cells flagged in
                    // updateWaterTiles, which the first pass skipped.
                    if (updateWaterTiles[i, j])
                    {
                        tileReference = tiles[i, j];
                        if (tileReference != null)
                        {
                            tileReference.Draw(spriteBatch);
                            numTilesDrawn++;
                        }
                    }
                }
            }
            if (boss1 != null) { boss1.Draw(spriteBatch); }
            else if (boss2 != null) { boss2.Draw(spriteBatch); }
            else if (boss3 != null) { boss3.Draw(spriteBatch); }
        }
        public Player Player
        {
            get
            {
                return player;
            }
            set
            {
                player = value;
            }
        }
        public List<Event> Events
        {
            get
            {
                return events;
            }
        }
        public List<Player> Players
        {
            get
            {
                return players;
            }
            set
            {
                players = value;
            }
        }
        private WarpLocation startPosition;
        public WarpLocation StartPosition
        {
            get
            {
                return startPosition;
            }
            set
            {
                startPosition = value;
            }
        }

        /// <summary>
        /// Moves to the level named by warpLocation: banks the coin taken in this stage if the
        /// level changes, writes the story-mode save, rebuilds everything through the private
        /// overload and places players at the warp tile. A zero Tileposition leaves them where the
        /// map's start tile put them. Example: numCoins 3 with a coin picked up, warping to another
        /// level gives 4 and HUD "x4"; warping into the same level keeps 3, and the pickup is lost
        /// when pickedUpCoin is cleared.
        /// </summary>
        public void setStage(WarpLocation warpLocation)
        {
            XDocument thisMap;
            // A level missing from mapDictionary leaves thisMap null, and the private setStage
            // then throws on its first map access.
            mapDictionary.TryGetValue(warpLocation.LevelName, out thisMap);
            startPosition = warpLocation;
            // Compared before name is reassigned below; pickedUpCoin itself is cleared by the
            // private overload.
            if (name != warpLocation.LevelName)
            {
                if (pickedUpCoin) {
                    numCoins++;
                }
            }
            if (gameModeType == GameModeType.StoryMode)
            {
                // Errors while writing the save are swallowed, and the file is closed. A failed
                // save never interrupts the stage change.
                try
                {
                    using TextWriter tw = new StreamWriter("SaveFile.sav");
                    // Two players save as KingAndQueen; otherwise the first player's isQueen flag
                    // decides. With no players, players[0] throws, the catch swallows it and the
                    // save file, already opened for overwrite, is left empty.
                    PlayerSelection playerType = PlayerSelection.King;
                    if (players.Count == 2) {
                        playerType = PlayerSelection.KingAndQueen;
                    } else if (players[0].isQueen) {
                        playerType = PlayerSelection.Queen;
                    }
                    // The first line holds level name, player selection, game mode and banked coin
                    // count separated by spaces, for example "Level2Part6 Queen StoryMode 4". The
                    // file sits in the working directory and is overwritten each time.
                    tw.WriteLine(warpLocation.LevelName + " " + playerType.ToString() + " " + gameModeType.ToString() + " " + numCoins);
                    tw.WriteLine("thank pixelfan77 for suggesting the save feature :eyeroll:");
                    tw.Close();
                }
                catch (Exception)
                {
                }
            }
            name = warpLocation.LevelName;
            // Players are moved to the warp tile both before and after the rebuild. Before, so the
            // private setStage activates them and settles the camera at the warp point; after,
            // because a startTile object in the new map moves them during the rebuild. Tile (5,
            // 10) with 16-pixel tiles is pixel (80, 160).
            if (warpLocation.Tileposition != Vector2.Zero)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].Position = convertTilePositionToPosition(warpLocation.Tileposition);
                    players[i].DesiredPosition = players[i].Position;
                }
            }
            setStage(thisMap, camera);
            if (warpLocation.Tileposition != Vector2.Zero)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].Position = convertTilePositionToPosition(warpLocation.Tileposition);
                    players[i].DesiredPosition = players[i].Position;
                }
            }
            // Whether grabbing is allowed is looked up per level, after name holds the new level.
            Global.canGrab = LevelTransitionManager.getCanGrab(name);
        }

        private string extractVariable(XDocument document, string elementName)
        {
            string foundValue = "";
            foundValue = document.Element("map").Attribute("width").Value;
            return foundValue;
        }


        /// <summary>
        /// Rebuilds the stage from map XML. It resets players and the pool, clears per-stage state
        /// and reads size and song. It then fills the tile grid and update flags, creates events
        /// from the object group and sets up boss, music and camera. The map must hold
        /// map/layer/data with one element per cell and a map/objectgroup.
        /// </summary>
        private void setStage(XDocument map, Camera camera)
        {
            player.SoftReset();
            for (int i = 0; i < players.Count; i++)
            {
                players[i].SoftReset();
            }
            // The pool is reset before any getAvailableEntity or getAvailableEvent call below, and
            // those calls take every tile and event of the new map from it.
            poolManager.SoftReset();


            //background stuff
            renderClouds = false;
            // Background state is cleared so that a map without the matching property ends up with
            // none; the object properties below set these again.
            backgroundImage = null;
            backgroundImageTiled = null;
            backgroundMode7 = null;
            midgroundImage = null;
            reflectImage = null;
            backgroundColor = Color.White;
            AllStonesSet = false;
            afterStageWarpLocation = null;
            // shake() stops any shake, then a 32 ms run with zero amplitude starts, and its
            // completion in Update calls camera.ResetOffset. A shaking property below replaces it,
            // since 40000 is longer than 32.
            shake();
            shakeTimer.Reset();
            shakeTimer.MaxMilliseconds = 32;
            transitionTimer.Reset();
            transitionIterations = 0;
            hideDoor = false;
            // A fresh queue drops positions still waiting from the previous stage.
            freezeQueue = new List<Vector2>();
         

            pickedUpCoin = false;
            // pickedUpCoin was just cleared, so this is "x" plus the banked count, such as "x4".
            coinAmount = "x" + (numCoins + Convert.ToInt32(pickedUpCoin)).ToString();
            // The next Update runs the one-time full-map tile update.
            updatedOnce = false;

            turnOffLevelSounds = false;

            // Size in tiles comes from the root map element's width and height attributes.
            this.width = ushort.Parse(map.Element("map").Attribute("width").Value);
            this.height = ushort.Parse(map.Element("map").Attribute("height").Value);

            if (map.Element("map") != null)
            {
                if (map.Element("map").Element("properties") != null)
                {
                    if (map.Element("map").Element("properties").Element("property") != null)
                    {
                        // Only the first property under map/properties is read, and its value is
                        // taken as the song name whatever the property is called; no properties
                        // element or no property leaves the song empty.
                        songName = map.Element("map").Element("properties").Element("property").Attribute("value").Value;
                    }
                    else
                    {
                        songName = "";
                    }
                }
                else
                {
                    songName = "";
                }
            }
            else
            {
                songName = "";
            }
            // This song name is swapped for the boss theme before playback.
            if (songName == "Final Boss WIP")
            {
                songName = "7 - Boss Theme";
            }
            // Camera limits are given in tiles.
            camera.updateMaximums(new Vector2(width, height));
            //   { id (array of tiles), type }
            tiles = new Entity[width, height];
            // New arrays start all false and all null, so flags and tiles from the previous stage
            // don't carry over.
            updateIfOnScreenTiles = new bool[width, height];
            updateWaterTiles = new bool[width, height];
            alwaysRenderTiles = new List<Entity>(200);
            alwaysRenderTilesRemoveList = new List<Entity>(200);
            events = new List<Event>(500);
            // Only the first layer element is read. Each child of data must be an element with a
            // gid attribute, in row-major order; a text node would fail the XElement cast.
            IEnumerable<XNode> tileIDs =
                (from el in map.Element("map").Element("layer").Element("data").Nodes()
                 select el);
            int counter = 0;
            Entity[,] temporaryArray = new Entity[width, height];
            foreach (XNode node in tileIDs)
            {
                // Cells run row by row: with width 100, node 250 is column 50, row 2.
                int tileXNum = counter % width;
                int tileYNum = counter / width;

                    XElement element = (XElement)node;
                    string tileID = element.Attribute("gid").Value;
                    // gid "256" tiles go only into alwaysRenderTiles and not into the grid, so
                    // getTile returns null at their cell. gid "0" is an empty cell. Enum.Parse on
                    // a numeric string yields that value even when EntityType has no member for
                    // it.
                    if (tileID == "256")
                    {
                        Entity tile = poolManager.getAvailableEntity(new Vector2(tileXNum * Global.TileSizeX, tileYNum * Global.TileSizeY), (EntityType)Enum.Parse(typeof(EntityType), tileID, false),this);
                        alwaysRenderTiles.Add(tile);
                    }
                    else
                    {
                        if (tileID != "0")
                        {
                            Entity tile = poolManager.getAvailableEntity(new Vector2(tileXNum * Global.TileSizeX, tileYNum * Global.TileSizeY), (EntityType)Enum.Parse(typeof(EntityType), tileID, false),this);
                            temporaryArray[tileXNum, tileYNum] = tile;
                        }
                    }
                counter++;
                // The filled array is committed to tiles only after exactly width × height nodes;
                // a data list shorter than that leaves tiles empty, and extra nodes start a new
                // array that is never committed.
                if (counter >= (width * height))
                {
                    counter = 0;
                    this.tiles = temporaryArray;
                    temporaryArray = new Entity[width, height];
                }
            }

            //Set values based on other loosely hardcoded conditions
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Entity tileToTest = tiles[x, y];
                    if (tileToTest != null)
                    {
                        // The tile's type number, as a string, is checked against a fixed list.
                        // Matches are updated when in view after the first frame, other water
                        // tiles get the water flag, and the else-if keeps any cell from getting
                        // both flags.
                        string tileTypeID = ((int)tileToTest.Type).ToString();
                        if (tileTypeID == "521" ||
                            tileTypeID == "522" ||
                            tileTypeID == "523" ||
                            tileTypeID == "1681" ||
                            tileTypeID == "1553" ||
                            tileToTest.Type == EntityType.RED_DOOR_UL ||
                            tileToTest.Type == EntityType.RED_DOOR_UR ||
                            tileToTest.Type == EntityType.RED_DOOR_LL ||
                            tileToTest.Type == EntityType.RED_DOOR_LR ||
                            tileToTest.Type == EntityType.BLUE_DOOR_UL ||
                            tileToTest.Type == EntityType.BLUE_DOOR_UR ||
                            tileToTest.Type == EntityType.BLUE_DOOR_LL ||
                            tileToTest.Type == EntityType.BLUE_DOOR_LR ||
                            tileToTest.Type == EntityType.BLUE_DOOR_CLEAR_UL ||
                            tileToTest.Type == EntityType.BLUE_DOOR_CLEAR_UR ||
                            tileToTest.Type == EntityType.BLUE_DOOR_CLEAR_LL ||
                            tileToTest.Type == EntityType.BLUE_DOOR_CLEAR_LR ||
                            tileToTest.Type == EntityType.GLASS_TILE ||
                            tileToTest.Type == EntityType.GLASS_TILE_UL1 ||
                            tileToTest.Type == EntityType.GLASS_TILE_UR1 ||
                            tileToTest.Type == EntityType.GLASS_TILE_LL1 ||
                            tileToTest.Type == EntityType.GLASS_TILE_LR1 ||
                            tileToTest.Type == EntityType.VINE_BOTTOM ||
                            tileToTest.Type == EntityType.VINE_MIDDLE)
                        {
                            updateIfOnScreenTiles[x, y] = true;
                        }
                        else if (Global.isWaterTile(tileToTest.Type))
                        {
                            updateWaterTiles[x, y] = true;
                        }
                    }
                }
            }



            // Objects come from the first objectgroup only; a map without one throws here.
            IEnumerable<XNode> objects =
                from el in map.Element("map").Element("objectgroup").Nodes()
                select el;
            foreach (XNode node in objects)
            {
                XElement element = (XElement)node;
                string eventTypeString;
                // An object without a gid is created as type 128.
                if (element.Attribute("gid") == null)
                {
                    eventTypeString = "128";
                }
                else
                {
                    eventTypeString = element.Attribute("gid").Value;
                }
                EntityType type = (EntityType)Enum.Parse(typeof(EntityType), eventTypeString, false);

                // Coordinates are pixels parsed with int.Parse, so a fractional value such as 12.5
                // throws FormatException.
                int x = int.Parse(element.Attribute("x").Value);
                int y = int.Parse(element.Attribute("y").Value);

                y -= Global.TileSizeY;//This makes events slightly higher than they appear in the tool to match how the tool actually reads data

                //create the event
                Event levelEvent = poolManager.getAvailableEvent(new Vector2(x, y),type,this);
                
                // Any child element is taken to mean a properties element; an object whose child
                // is something else throws on the null.
                if (element.HasElements)
                {
                    var properties = element.Element("properties").Nodes();
                    foreach (var propertyNode in properties)
                    {
                        // Once a playerCount property drops the event, later properties are
                        // skipped, though those listed before it have already run.
                        if (levelEvent != null)
                        {
                            XElement property = (XElement)propertyNode;
                            string propertyName = property.Attribute("name").Value;

                            //At the moment this code is the absolute worst, it needs to become more efficient or we will see millions of issues in the game.
                            switch (propertyName)
                            {
                                // Adds twelve petal events straight to events, so they stay even
                                // if this event is later dropped. Six pink ones sit 16 pixels up
                                // and left (p3 to p6 copy p2), and six tan ones 32 or 24 pixels
                                // further up and left of p1. With the object at (100, 84): pink at
                                // (84, 68), tan at (52, 36) and (60, 44). Each gets its own target
                                // scale, spin and layer.
                                case "lotusSpawner":
                                    {
                                        Event p1 = spawnEvent(new Vector2(x, y), EntityType.PINK_PETALS);
                                        p1.TargetScale = new Vector2(2, 2);
                                        p1.RotateAmount = MathHelper.ToRadians(1);
                                        p1.Layer = .813f;
                                        p1.Position -= new Vector2(16, 16);

                                        Event p2 = spawnEvent(new Vector2(x, y), EntityType.PINK_PETALS);
                                        p2.TargetScale = new Vector2(2, 2);
                                        p2.RotateAmount = MathHelper.ToRadians(-1);
                                        p2.Layer = .812f;
                                        p2.Position -= new Vector2(16, 16);

                                        Event p3 = spawnEvent(new Vector2(x, y), EntityType.PINK_PETALS);
                                        p3.TargetScale = new Vector2(4, 4);
                                        p3.RotateAmount = MathHelper.ToRadians(.1f);
                                        p3.Layer = .816f;
                                        p3.Position = new Vector2(p2.Position.X, p2.Position.Y);

                                        Event p4 = spawnEvent(new Vector2(x, y), EntityType.PINK_PETALS);
                                        p4.TargetScale = new Vector2(3, 3);
                                        p4.RotateAmount = MathHelper.ToRadians(-.15f);
                                        p4.Layer = .815f;
                                        p4.Position = new Vector2(p2.Position.X, p2.Position.Y);

                                        Event p5 = spawnEvent(new Vector2(x, y), EntityType.PINK_PETALS);
                                        p5.TargetScale = new Vector2(1.5f, 1.5f);
                                        p5.RotateAmount = MathHelper.ToRadians(2);
                                        p5.Layer = .811f;
                                        p5.Position = new Vector2(p2.Position.X, p2.Position.Y);

                                        Event p6 = spawnEvent(new Vector2(x, y), EntityType.PINK_PETALS);
                                        p6.TargetScale = new Vector2(1, 1);
                                        p6.RotateAmount = MathHelper.ToRadians(3);
                                        p6.Layer = .810f;
                                        p6.Position = new Vector2(p2.Position.X, p2.Position.Y);

                                        Event a1 = spawnEvent(new Vector2(x, y), EntityType.TAN_PETALS);
                                        a1.TargetScale = new Vector2(2, 2);
                                        a1.RotateAmount = MathHelper.ToRadians(1);
                                        a1.Layer = .821f;
                                        a1.Position = new Vector2(p1.Position.X - 32, p1.Position.Y - 32);

                                        Event a2 = spawnEvent(new Vector2(x, y), EntityType.TAN_PETALS);
                                        a2.TargetScale = new Vector2(2, 2);
                                        a2.RotateAmount = MathHelper.ToRadians(-1);
                                        a2.Layer = .8211f;
                                        a2.Position = new Vector2(p1.Position.X - 32, p1.Position.Y - 32);

                                        Event a3 = spawnEvent(new Vector2(x, y), EntityType.TAN_PETALS);
                                        a3.TargetScale = new Vector2(1f, 1f);
                                        a3.RotateAmount = MathHelper.ToRadians(-1);
                                        a3.Layer = .82111f;
                                        a3.Position = new Vector2(p1.Position.X - 32, p1.Position.Y - 32);

                                        Event a4 = spawnEvent(new Vector2(x, y), EntityType.TAN_PETALS);
                                        a4.TargetScale = new Vector2(1.5f, 1.5f);
                                        a4.RotateAmount = MathHelper.ToRadians(-1.5f);
                                        a4.Layer = .821111f;
                                        a4.Position = new Vector2(p1.Position.X - 24, p1.Position.Y - 24);

                                        Event a5 = spawnEvent(new Vector2(x, y), EntityType.TAN_PETALS);
                                        a5.TargetScale = new Vector2(3, 3);
                                        a5.RotateAmount = MathHelper.ToRadians(.2f);
                                        a5.Layer = .85f;
                                        a5.Position = new Vector2(p1.Position.X - 24, p1.Position.Y - 24);

                                        Event a6 = spawnEvent(new Vector2(x, y), EntityType.TAN_PETALS);
                                        a6.TargetScale = new Vector2(4, 4);
                                        a6.RotateAmount = MathHelper.ToRadians(-.1f);
                                        a6.Layer = .851f;
                                        a6.Position = new Vector2(p1.Position.X - 24, p1.Position.Y - 24);
                                        break;
                                    }
                                case "scale":
                                    // One integer scales both axes ("1.5" throws FormatException),
                                    // and the hitbox becomes 32 × 32 whatever the scale.
                                    levelEvent.Scale = new Vector2(int.Parse(property.Attribute("value").Value), int.Parse(property.Attribute("value").Value));
                                    levelEvent.hitbox=new Rectangle(0,0,32,32);
                                    break;
                                case "autoTalker": //IsAutoTalker
                                    // The player starts the stage talking to this event.
                                    player.TalkingTo = levelEvent;
                                    player.Talking = true;
                                    break;
                                case "dialogue":
                                    levelEvent.Dialogue = property.Attribute("value").Value;
                                    break;
                                case "shaking":
                                    shake(40000, 3, 3, false);
                                    break;
                                case "renderClouds":
                                    renderClouds = true;
                                    break;
                                case "hideDoor":
                                    hideDoor = true;
                                    break;
                                case "backgroundColor":
                                    // Only the three listed names change the colour; any other
                                    // value keeps the Color.White set at the start of the load.
                                    string sky = property.Attribute("value").Value;
                                    switch (sky)
                                    {
                                        case "SkyBlue":
                                            backgroundColor = Color.SkyBlue;
                                            break;
                                        case "White":
                                            backgroundColor = Color.Black;
                                            break;
                                        case "Black":
                                            backgroundColor = new Color(0, 0, 33);
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case "warpTo":
                                    // The value is "LevelName,tileX,tileY", parsed by
                                    // processWarpToProperty.
                                    levelEvent.WarpLocation = processWarpToProperty(property.Attribute("value").Value);
                                    break;
                                case "startTile"://IsStartTile
                                    // Every player goes 16 pixels above the object's adjusted
                                    // position, so an object at (100, 84) puts them at (100, 68).
                                    // Start-tile objects are never added to events.
                                    levelEvent.StartTile = true;
                                    for (int i = 0; i < players.Count; i++)
                                    {
                                        players[i].Position = new Vector2(x, y - 16);
                                    }
                                    break;
                                case "endTile":
                                    levelEvent.EndTile = true;
                                    break;
                                case "backgroundImage":
                                    // Background sprites use the player's texture with the
                                    // animation the value names; backgrounds sit at layer 1, the
                                    // midground at 0.9 and the reflection at 0.81.
                                    backgroundImage = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(property.Attribute("value").Value));
                                    backgroundImage.Layer = 1f;
                                    break;
                                case "backgroundImageTiled":
                                    backgroundImageTiled = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(property.Attribute("value").Value));
                                    backgroundImageTiled.Layer = 1f;
                                    break;
                                case "midgroundImage":
                                    midgroundImage = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(property.Attribute("value").Value));
                                    midgroundImage.Layer = .9f;
                                    break;
                                case "backgroundMode7":
                                    backgroundMode7 = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(property.Attribute("value").Value));
                                    backgroundMode7.Layer = 1f;
                                    break;
                                case "reflectImage":
                                    // The fields are animation, x and y; int.Parse accepts the
                                    // spaces after the commas, and the animation name is used as
                                    // written.
                                    string[] reflectData = property.Attribute("value").Value.Split(',');
                                    //value="3270, -1, 1024"
                                    reflectImage = new AnimatedSprite(new Vector2(int.Parse(reflectData[1]), int.Parse(reflectData[2])), player.Texture, Animation.getAnimation(reflectData[0]));
                                    reflectImage.Layer = .81f;
                                    // The reflection is drawn with a grey tint at alpha 100 of
                                    // 255.
                                    reflectImage.Color = new Color(100, 100, 100, 100);
                                    break;
                                case "facing":
                                    // Any value other than "left" faces right.
                                    if (property.Attribute("value").Value == "left")
                                    {
                                        levelEvent.Facing = Facing.left;
                                    }
                                    else
                                    {
                                        levelEvent.Facing = Facing.right;
                                    }
                                    break;
                                case "allStonesSet":
                                    AllStonesSet = true;
                                    break;
                                case "afterStageWarpLocation":
                                    afterStageWarpLocation = processWarpToProperty(property.Attribute("value").Value);
                                    break;
                                case "gravity":
                                    // The integer multiplies the event's acceleration and the
                                    // result is also stored as OriginalAcceleration; "2" doubles
                                    // it and "-1" reverses it.
                                    levelEvent.Acceleration *= int.Parse(property.Attribute("value").Value);
                                    levelEvent.OriginalAcceleration = levelEvent.Acceleration;
                                    break;
                                case "layer":
                                    double layer;
                                    double.TryParse(property.Attribute("value").Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out layer);
                                    // The value is read with a dot as the decimal separator in
                                    // every culture. If that gives 0, it is read again in the
                                    // culture's own format with the dot changed to a comma, which
                                    // covers a value written with a comma. A real layer of 0 just
                                    // parses to 0 again.
                                    if (layer == 0) double.TryParse(property.Attribute("value").Value.Replace(".", ","), out layer);
                                    levelEvent.Layer = (float)layer;
                                    break;
                                case "playerCount":
                                    int playerCount = int.Parse(property.Attribute("value").Value);
 
                                    // An event that needs more players than are present is
                                    // dropped: playerCount 2 with one player leaves it out of
                                    // events.
                                    if (players.Count < playerCount)
                                    {
                                        levelEvent = null;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                // Start-tile objects only place players; they don't become live events.
                if (levelEvent != null && !levelEvent.StartTile)
                {
                    events.Add(levelEvent);
                }
            }
            
            // A hideDoor property hides the blue door tiles right after loading.
            if (hideDoor)
            {
                SetBlueTilesVisible(false);
            }
            // Every boss reference is cleared first so one from the previous stage doesn't carry
            // over; at most one is created, chosen by level name, at a position given in tiles.
            boss1 = null;
            boss2 = null;
            boss3 = null;
            boss4 = null;
            if (name == LevelNameEnum.Level1BottomBossRoom || name == LevelNameEnum.BossRoom1)
            {
                boss1 = new Boss1(new Vector2(0, Global.TileSizeY * 11), Vector2.Zero, Color.White, player.Texture, 0, Vector2.One, SpriteEffects.FlipHorizontally, 0, true, true, true, true, 0, 0,
                                Animation.getAnimation(EntityType.BOSS1.ToString()), CollisionType.Impassable, this);
                boss1.Level = this;
                boss1.Layer = .2f;
                boss1.Facing = Facing.left;
            }
            else
                if (name == LevelNameEnum.Level2Part6 || name == LevelNameEnum.BossRushLevel2Part6)
                {
                    boss2 = new Boss2Part1(new Vector2(Global.TileSizeX * 56, Global.TileSizeY * 7), Vector2.Zero, Color.White, player.Texture, 0, Vector2.One, SpriteEffects.None, .2f, true, true, true, true, 0, 0,
                                Animation.getAnimation("16376"), CollisionType.Impassable, this);
                    boss2.Level = this;
                    boss2.Layer = .2f;
                }
                else
                    if (name == LevelNameEnum.Level3Part7 || name == LevelNameEnum.BossRushLevel3Part7)
                    {
                        boss3 = new Boss3(new Vector2(Global.TileSizeX * 8, Global.TileSizeY * 49), Vector2.Zero, Color.White, player.Texture, 0, Vector2.One, SpriteEffects.FlipHorizontally, 0, true, true, true, true, 0, 0,
                                Animation.getAnimation("16375"), CollisionType.Impassable, this);
                        boss3.Level = this;
                        boss3.Layer = .2f;
                        boss3.Facing = Facing.left;
                    }
                    else
                        if (name == LevelNameEnum.Level4Part7 || name == LevelNameEnum.BossRushLevel4Part7)
                        {
                            boss4 = new Boss4(new Vector2(Global.TileSizeX * 29, Global.TileSizeY * 42), Vector2.Zero, Color.White, player.Texture, 0, Vector2.One, SpriteEffects.FlipHorizontally, 0, true, true, true, true, 0, 0,
                                Animation.getAnimation("2579"), CollisionType.Impassable, this,gameModeType);
                            boss4.Level = this;
                            boss4.Layer = .2f;
                            boss4.Facing = Facing.left;
                        }

            // Players are activated at their current position, which is by now the start tile or
            // the warp tile set by the public setStage.
            for (int i = 0; i < players.Count; i++)
            {
                players[i].Activate(players[i].Position, EntityType.NORMAL, this, Facing.down);
            }

            color = Color.White;
            // The intro track plays once at volume 0.3, and Update chains the looping track after
            // it; any other song loops.
            ScreenManager.audioManager.StopAllSounds();
            if (!string.IsNullOrEmpty(songName))
            {
                if (songName == "3 - Ruined City (Intro)")
                    ScreenManager.audioManager.PlaySound(songName, .3f, 0, 0, false);
                else
                    ScreenManager.audioManager.PlaySound(songName, .3f, 0, 0, true);
            }
            //the camera doesn't reset and look at the player unless we update it some amount first~!
            for (int i = 0; i < 10000; i++)
            {
                // players[0] must exist here, so a load with no players throws.
                camera.Update(players[0]);
            }
            // A full garbage collection runs after each load.
            GC.Collect();


        }

        /// <summary>
        /// Scans the whole grid, sets the visibility of the eight blue door types and records the
        /// opposite in hideDoor. In Level2Part6 and its boss-rush copy hidden doors stay visible
        /// but show animation "1291", and showing them restores the animation named by their type
        /// number.
        /// </summary>
        public void SetBlueTilesVisible(bool visible)
        {
            hideDoor = !visible;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (tiles[i, j] != null)
                    {
                        if (tiles[i, j].Type == EntityType.BLUE_DOOR_UL ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_UR ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_LL ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_LR ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_CLEAR_UL ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_CLEAR_UR ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_CLEAR_LL ||
                            tiles[i, j].Type == EntityType.BLUE_DOOR_CLEAR_LR)
                        {
                            tiles[i, j].Visible = visible; //Usually false

                            //this will NOT work in most other cases, pretty hacky here!
                            if (name == LevelNameEnum.Level2Part6 || name == LevelNameEnum.BossRushLevel2Part6)
                            {
                                if (visible)
                                {
                                    tiles[i, j].CurrentAnimation = Animation.getAnimation(((int)tiles[i, j].Type).ToString());
                                    tiles[i, j].CurrentAnimation.Start();
                                }
                                else
                                {
                                    tiles[i, j].CurrentAnimation = Animation.getAnimation("1291");
                                    tiles[i, j].CurrentAnimation.Start();
                                    tiles[i, j].Visible = true;
                                }
                            }
                        }
                    }
                }
            }

        }
        #region utilityFunctions
        /// <summary>
        /// Takes an event from the pool, appends it to events and returns it so the caller can
        /// adjust it; it is live from the next events pass, or the current one if that pass is
        /// still running.
        /// </summary>
        public Event spawnEvent(Vector2 position, EntityType type)
        {
            Event newEvent = poolManager.getAvailableEvent(position, type,this);
            events.Add(newEvent);
            return newEvent;
        }
        public Event spawnEvent(Vector2 position, EntityType type, SpriteEffects spriteEffects)
        {
            Event newEvent = poolManager.getAvailableEvent(position, type,this);
            newEvent.SpriteEffectsRef = spriteEffects;
            events.Add(newEvent);
            return newEvent;
        }
        /// <summary>
        /// Starts the event with velocity (0, -400), upward since y grows downward, under the
        /// global gravity and twice the global vertical speed limit; horizontal speed stays zero.
        /// </summary>
        public Event spawnJumpingEvent(Vector2 position, EntityType type)
        {
            Event newEvent = poolManager.getAvailableEvent(position, type,this);
            newEvent.ForceJump = true;
            newEvent.Velocity = new Vector2(0, -400);
            newEvent.MaxVelocity = new Vector2(0, Global.maxVelocityY * 2);
            newEvent.Acceleration = new Vector2(0, Global.accelerationY);
            events.Add(newEvent);
            return newEvent;
        }
        /// <summary>
        /// Parses "LevelName,tileX,tileY": "Level2Part6,3,12" gives Level2Part6 at tile (3, 12).
        /// Enum.Parse is case-sensitive and throws on an unknown name, and fewer than three fields
        /// throws IndexOutOfRangeException.
        /// </summary>
        private WarpLocation processWarpToProperty(string warpValue)
        {
            string[] values = warpValue.Split(',');
            return new WarpLocation((LevelNameEnum)Enum.Parse(typeof(LevelNameEnum), values[0]), new Vector2(float.Parse(values[1]), float.Parse(values[2])));
        }
        /// <summary>
        /// Pixel to tile by division and truncation toward zero: (40, -8) with 16-pixel tiles gives
        /// (2, 0), so anything within one tile left of or above the origin lands on 0.
        /// </summary>
        public Vector2 convertPositionToTilePosition(Vector2 position)
        {
            return new Vector2((int)((position.X) / Global.TileSizeX), (int)((position.Y) / Global.TileSizeY));
        }
        /// <summary>
        /// The float cast keeps the division from being integer division on the rectangle's int
        /// coordinates.
        /// </summary>
        public static Vector2 convertPositionToTilePosition(Rectangle rectangle)
        {
            return new Vector2((int)(rectangle.X / (float)Global.TileSizeX), (int)(rectangle.Y / (float)Global.TileSizeY));
        }
        /// <summary>
        /// Tile to the pixel of that tile's top-left corner.
        /// </summary>
        public Vector2 convertTilePositionToPosition(Vector2 tilePosition)
        {
            return new Vector2(tilePosition.X * Global.TileSizeX, tilePosition.Y * Global.TileSizeY);
        }
        /// <summary>
        /// Cells inside the grid return their entity or null. Outside, a column left or right of
        /// the map gives the solid sentinel moved to that cell, corners included since the column
        /// test comes first; (-1, 3) with 16-pixel tiles returns it at (-16, 48).
        /// </summary>
        public Entity getTile(int x, int y)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
            {
                return tiles[x, y];
            }
            else
            {
                if (x < 0 || x >= width)
                {
                    solidBlockTile.Position = new Vector2(x * Global.TileSizeX, y * Global.TileSizeY);
                    solidBlockTile.calculateHitboxWorldLocal();
                    return solidBlockTile;
                }
                // A row above or below the map is open: passableBlockTile, placed there.
                if (y < 0 || y >= height)
                {
                    passableBlockTile.Position = new Vector2(x * Global.TileSizeX, y * Global.TileSizeY);
                    passableBlockTile.calculateHitboxWorldLocal();
                    return passableBlockTile;
                }
                return tiles[x, y];
            }
        }
        /// <summary>
        /// Finds the first event in list order that has dialogue and whose world hitbox overlaps
        /// the rectangle; events without dialogue are never returned.
        /// </summary>
        public Event getEventAtPosition(Rectangle hitbox)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null && !string.IsNullOrEmpty(events[i].Dialogue))
                {
                    if (events[i].HitboxWorld().Intersects(hitbox))
                    {
                        return events[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Uses exact Vector2 equality, so a position off by a fraction of a pixel finds nothing.
        /// </summary>
        public Event getEventAtPosition(Vector2 position)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null && events[i].Position == position)
                {
                    return events[i];
                }
            }
            return null;
        }
       
        /// <summary>
        /// Deactivates and removes every event of the type except those in exceptionList, compared
        /// by reference, and spawns spawnReplace at each removed event's position;
        /// EntityType.NORMAL means no replacement. Walking backwards keeps removals from shifting
        /// unvisited entries, and replacements appended at the end are never visited, even when
        /// spawnReplace equals entityType.
        /// </summary>
        internal void removeAllInstancesOfExcept(EntityType entityType, List<Event> exceptionList, EntityType spawnReplace)
        {
            bool skip = false;
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i] != null)
                {
                    if (events[i].Type == entityType)
                    {
                        skip = false;
                        for (int j = 0; j < exceptionList.Count; j++)
                        {
                            if (events[i] == exceptionList[j])
                            {
                                skip = true;
                            }
                        }
                        if (!skip)
                        {
                            events[i].Active = false;
                            // Links the player field holds to the removed event are cleared and
                            // its bounding rectangle reset, so the player isn't left grabbing,
                            // standing on or carrying an inactive event.
                            if (player.grabbingEnemy == events[i])
                            {
                                player.grabbingEnemy = null;
                                player.resetBoundingRectangle();
                            }
                            if (player.standOnEnemy == events[i])
                            {
                                player.standOnEnemy = null;
                                player.resetBoundingRectangle();
                            }
                            if (player.carryingEnemy == events[i])
                            {
                                player.carryingEnemy = null;
                                player.resetBoundingRectangle();
                            }
                            if (spawnReplace != EntityType.NORMAL)
                            {
                                spawnEvent(events[i].Position, spawnReplace);
                            }
                            events.Remove(events[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same removal as removeAllInstancesOf, with a smoke effect spawned at each event's
        /// position before it is deactivated.
        /// </summary>
        internal void removeAllInstancesOfWithSmoke(EntityType entityType)
        {
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i] != null)
                {
                    if (events[i].Type == entityType)
                    {
                        events[i].spawnSmoke(events[i].Position, new Rectangle(0, 0, 16, 16), 2, 2, 2, 2, 2);
                        events[i].Active = false;
                        if (player.grabbingEnemy == events[i])
                        {
                            player.grabbingEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        if (player.standOnEnemy == events[i])
                        {
                            player.standOnEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        if (player.carryingEnemy == events[i])
                        {
                            player.carryingEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        events.Remove(events[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates and removes every event of the given type, walking backwards so each removal
        /// doesn't cause an entry to be skipped.
        /// </summary>
        internal void removeAllInstancesOf(EntityType entityType)
        {
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i] != null)
                {
                    if (events[i].Type == entityType)
                    {

                        events[i].Active = false;
                        if (player.grabbingEnemy == events[i])
                        {
                            player.grabbingEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        if (player.standOnEnemy == events[i])
                        {
                            player.standOnEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        if (player.carryingEnemy == events[i])
                        {
                            player.carryingEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        events.Remove(events[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first occurrence of p; an event not in the list is left untouched,
        /// Active included. It clears the player's links but, unlike the bulk removals, doesn't
        /// reset the bounding rectangle.
        /// </summary>
        internal void removeEvent(Event p)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null && events[i] == p)
                {

                    p.Active = false;
                    if (player.grabbingEnemy == p)
                    {
                        player.grabbingEnemy = null;
                    }
                    if (player.standOnEnemy == p)
                    {
                        player.standOnEnemy = null;
                    }
                    if (player.carryingEnemy == p)
                    {
                        player.carryingEnemy = null;
                    }
                    events.Remove(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the first grid cell holding this reference. Tiles held only in alwaysRenderTiles
        /// aren't in the grid and are left alone, and the cell's update flags stay as they were.
        /// </summary>
        internal void removeTile(Entity tile)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (tile == tiles[i, j])
                    {
                        tile = null;
                        tiles[i, j] = null;
                        return;
                    }
                }
            }
        }


        public int LevelNumber
        {
            get
            {
                return levelNumber;
            }
            set
            {
                levelNumber = value;
            }
        }

        /// <summary>
        /// Adds amount to red, green and blue of every grid tile except V1 to V12, skipping tiles
        /// whose green is already 0. Color's int constructor clamps to 0–255 and sets alpha to 255.
        /// With amount -64 a white tile goes 191, 127, 63, clamps to 0 on the fourth call and is
        /// skipped after that.
        /// </summary>
        public void TurnBlack(int amount)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Entity tile = tiles[i, j];
                    if (tile != null)
                    {
                        if (tile.Type != EntityType.V1 && tile.Type != EntityType.V2 &&
                            tile.Type != EntityType.V3 && tile.Type != EntityType.V4 &&
                            tile.Type != EntityType.V5 && tile.Type != EntityType.V6 &&
                            tile.Type != EntityType.V7 && tile.Type != EntityType.V8 &&
                            tile.Type != EntityType.V9 && tile.Type != EntityType.V10 &&
                            tile.Type != EntityType.V11 && tile.Type != EntityType.V12)
                        {
                            if (tile.Color.G != Color.Black.G)
                            {
                                tile.Color = new Color(tile.Color.R + amount, tile.Color.G + amount, tile.Color.B + amount);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Recolours every grid tile, but only when the colour differs from the last one set here;
        /// setStage resets that record to white. Always-render tiles outside the grid aren't
        /// recoloured.
        /// </summary>
        public void TurnColor(Color color)
        {
            if (this.color != color)
            {
                this.color = color;
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        Entity tile = tiles[i, j];
                        if (tile != null)
                        {
                            tile.Color = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides every grid tile with Hollow collision.
        /// </summary>
        public void TurnHollowTiles(bool visible)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Entity tile = tiles[i, j];
                    if (tile != null)
                    {
                        if (tile.CollisionType == CollisionType.Hollow)
                        {
                            tile.Visible = visible;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Flood-freezes connected water tiles. A water tile joins if it isn't yet in
        /// alwaysRenderTiles or its Timers[1] is past 65%. It is then queued for the frozen
        /// animation, its timer reset, made impassable and added to alwaysRenderTiles before
        /// recursing into its four neighbours and itself. The revisit stops because the tile is now
        /// listed with a just-reset timer, and the recursion can go as deep as the connected water
        /// is large.
        /// </summary>
        public void cascadeFreezing(Entity testTile)
        {
            if (testTile != null)
            {
                Vector2 tilePosition = convertPositionToTilePosition(testTile.Position);
                if (Global.isWaterTile(testTile.Type))
                {
                    if (!(alwaysRenderTiles.Contains(testTile)) || testTile.Timers[1].PercentDone() > .65f)
                    {
                        freezeQueue.Add(tilePosition);
                        testTile.Timers[1].Reset();
                        testTile.CollisionType = CollisionType.Impassable;
                        testTile.Origin = new Vector2(8, 8);
                        if (!alwaysRenderTiles.Contains(testTile))
                        {
                            alwaysRenderTiles.Add(testTile);
                        }
                        // Out-of-range neighbours come back as solidBlockTile or
                        // passableBlockTile. Neither is a water tile, so the flood stops at the map
                        // edge.
                        cascadeFreezing(getTile((int)tilePosition.X + 1, (int)tilePosition.Y));
                        cascadeFreezing(getTile((int)tilePosition.X - 1, (int)tilePosition.Y));
                        cascadeFreezing(getTile((int)tilePosition.X, (int)tilePosition.Y + 1));
                        cascadeFreezing(getTile((int)tilePosition.X, (int)tilePosition.Y - 1));
                        cascadeFreezing(getTile((int)tilePosition.X, (int)tilePosition.Y));
                    }
                }
            }
        }

        /// <summary>
        /// No bounds check and no flag update: x or y outside the grid throws, and the cell keeps
        /// the update category it had at load.
        /// </summary>
        public void setTile(int x, int y, Entity entity)
        {
            tiles[x, y] = entity;
        }
        /// <summary>
        /// z is not used; this acts as the two-coordinate overload.
        /// </summary>
        public void setTile(int x, int y, int z, Entity entity)
        {
            tiles[x, y] = entity;
        }
        #endregion

        /// <summary>
        /// Returns the first event of the type in list order, or null when there is none.
        /// </summary>
        internal Event getFirstInstanceOf(EntityType entityType)
        {
            Event foundEntity = null;

            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].Type == entityType)
                {
                    foundEntity = events[i];
                    break;
                }
            }
            return foundEntity;
        }
        #region ESCAPE!
        /// <summary>
        /// Restarts the current shake's timer with its duration unchanged.
        /// </summary>
        internal void resetShakeTimer()
        {
            shakeTimer.Reset();
        }
        /// <summary>
        /// A new shake replaces the current one only when none is running, the timer is done or the
        /// new one is longer; during a 40000 ms shake, shake(500, ...) is ignored. Duration is a
        /// ushort, so at most 65535 ms. logCamera has the camera log its offset; otherwise any
        /// logged offset is dropped.
        /// </summary>
        public void shake(ushort duration, int shakeX, int shakeY, bool logCamera)
        {

            if (shakeTimer.Done || shakeTimer.MaxMilliseconds == 0
                || duration > shakeTimer.MaxMilliseconds)
            {

                shakeTimer.MaxMilliseconds = duration;
                shakeValue = new Vector2(shakeX, shakeY);
                this.logCamera = logCamera;
                if (logCamera)
                {
                    camera.LogOffset();
                }
                else
                {
                    camera.DestroyLogOffset();
                }
            }

        }
        /// <summary>
        /// Stops shaking at once without restoring the camera offset; of the shake paths, only
        /// Update's completion branch calls ResetOffset.
        /// </summary>
        public void shake()
        {
            shakeTimer.MaxMilliseconds = 0;
            shakeValue = Vector2.Zero;
        }

        /// <summary>
        /// Within the camera window, switches closed red and blue door tiles, matched by animation
        /// name, to their opening animations. Returns true if any tile in view was switched or
        /// already shows an opening animation; those keep their name after the last frame, so the
        /// result stays true while an opened door is in view.
        /// </summary>
        internal bool switchDoorAnimations()
        {
            bool openedDoor = false;
            Vector2 cameraTileOffset = convertPositionToTilePosition(camera.offSet);

            minX = (int)(cameraTileOffset.X);
            maxX = (int)(cameraTileOffset.X) + (int)((Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2);
            minY = (int)cameraTileOffset.Y - 1;
            maxY = (int)(cameraTileOffset.Y) + (int)((Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2);

            if (minX < 0)
                minX = 0;
            if (maxX > width)
                maxX = width;
            if (minY < 0)
                minY = 0;
            if (maxY > height)
                maxY = height;



            for (int i1 = minX; i1 < maxX; i1++)
            {
                for (int j1 = minY; j1 < maxY; j1++)
                {
                    Entity tileReference = tiles[i1, j1];
                    if (tileReference != null)
                    {
                        if (tileReference.CurrentAnimation.Name == "385")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("RedOpeningUL");
                        }
                        else if (tileReference.CurrentAnimation.Name == "386")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("RedOpeningUR");

                        }
                        else if (tileReference.CurrentAnimation.Name == "401")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("RedOpeningLL");
                        }
                        else if (tileReference.CurrentAnimation.Name == "402")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("RedOpeningLR");
                        }
                        else if (tileReference.CurrentAnimation.Name == "665")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningUL");
                        }
                        else if (tileReference.CurrentAnimation.Name == "666")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningUR");
                        }
                        else if (tileReference.CurrentAnimation.Name == "777")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningLL");
                        }
                        else if (tileReference.CurrentAnimation.Name == "778")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningLR");
                        }
                        else if (tileReference.CurrentAnimation.Name == "5747")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningClearUL");
                        }
                        else if (tileReference.CurrentAnimation.Name == "5748")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningClearUR");
                        }
                        else if (tileReference.CurrentAnimation.Name == "5875")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningClearLL");
                        }
                        else if (tileReference.CurrentAnimation.Name == "5876")
                        {
                            openedDoor = true;
                            tileReference.SwitchAnimation("BlueOpeningClearLR");
                        }
                        else if (tileReference.CurrentAnimation.Name.Contains("Opening"))
                        {
                            //looking through all the opening animations....
                            openedDoor = true;
                        }
                        // Only the opening doors play once and hold their last frame; other
                        // tiles in view, such as water, go on looping.
                        if (tileReference.CurrentAnimation.Name.Contains("Opening"))
                        {
                            tileReference.CurrentAnimation.HoldLastFrame = true;
                            tileReference.CurrentAnimation.Looped = false;
                        }
                    }
                }
            }
            return openedDoor;
        }



        /// <summary>
        /// Replaces the coin with its disappearing image and marks a pickup. The HUD adds at most
        /// one coin per stage however many are picked up: with 3 banked it shows "x4" after the
        /// first coin and still after the second.
        /// </summary>
        internal void addCoin(Event coin)
        {
            spawnEvent(coin.Position, EntityType.COIN_DISAPPEARING_IMAGE);
            removeEvent(coin);
            pickedUpCoin = true;
            coinAmount = "x" + (numCoins + Convert.ToInt32(pickedUpCoin)).ToString();
        }
        #endregion

        /// <summary>
        /// For each queued frozen tile, overlapping events other than ICE_DUDE and BROKEN_ROCKS are
        /// frozen and moved to one tile above the tile's top. Overlapping players are moved up by
        /// their hitbox height above that top and stopped, keeping only vertical acceleration.
        /// Queued tile (4, 10) with 16-pixel tiles is rectangle (64, 160, 16, 16), and an event
        /// there moves to y 144.
        /// </summary>
        public void checkForFreezingEnemyCollision()
        {
            Vector2[] queuedTiles = freezeQueue.ToArray();
            for (int i = 0; i < queuedTiles.Length; i++)
            {
                Vector2 tilePosition = convertTilePositionToPosition(queuedTiles[i]);
                Rectangle tileRectangle = new Rectangle((int)tilePosition.X, (int)tilePosition.Y, Global.TileSizeX, Global.TileSizeY);
                for (int j = 0; j < events.Count; j++)
                {
                    if (events[j] != null && events[j].Type != EntityType.ICE_DUDE && events[j].Type != EntityType.BROKEN_ROCKS && tileRectangle.Intersects(events[j].HitboxWorld()))
                    {
                        events[j].WaterRippling = false;
                        events[j].enemyState = EnemyState.Frozen;
                        events[j].Position = new Vector2(events[j].Position.X, tileRectangle.Y - Global.TileSizeY);
                        events[j].DesiredPosition = events[j].Position;
                    }
                }
                for (int j = 0; j < Players.Count; j++)
                {
                    if (players[j] != null && tileRectangle.Intersects(players[j].HitboxWorld()))
                    {
                        players[j].Position = new Vector2(players[j].Position.X, tileRectangle.Y - players[j].HitboxWorld().Height);
                        players[j].DesiredPosition = players[j].Position;
                        players[j].Velocity = Vector2.Zero;
                        players[j].Acceleration = new Vector2(0, players[j].Acceleration.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Each call darkens the background sprites and colour by 5, 5, 3, with the sprites other
        /// than backgroundImage also losing 3 alpha. Every event drops 15, 11, 12 and 15 alpha;
        /// Color clamps at 0, so a white event is black and transparent after 17 calls. Each time
        /// transitionTimer completes, the non-door tiles in view change by the chosen type.
        /// </summary>
        internal void TransitionOffStage(GameTime gameTime, LevelTransitionType type)
        {
            if (backgroundImage != null)
            {
                // The three-argument Color constructor sets alpha to 255, so backgroundImage and
                // backgroundColor stay fully opaque while darkening.
                backgroundImage.Color = new Color(backgroundImage.Color.R - 5, backgroundImage.Color.G - 5, backgroundImage.Color.B - 3);
            }
            backgroundColor = new Color(backgroundColor.R - 5, backgroundColor.G - 5, backgroundColor.B - 3);
            if (backgroundImageTiled != null)
            {
                backgroundImageTiled.Color = new Color(backgroundImageTiled.Color.R - 5, backgroundImageTiled.Color.G - 5, backgroundImageTiled.Color.B - 3, backgroundImageTiled.Color.A - 3);
            }
            if (midgroundImage != null)
            {
                midgroundImage.Color = new Color(midgroundImage.Color.R - 5, midgroundImage.Color.G - 5, midgroundImage.Color.B - 3, midgroundImage.Color.A - 3);
            }
            if (backgroundMode7 != null)
            {
                backgroundMode7.Color = new Color(backgroundMode7.Color.R - 5, backgroundMode7.Color.G - 5, backgroundMode7.Color.B - 3, backgroundMode7.Color.A - 3);
            }
            if (reflectImage != null)
            {
                reflectImage.Color = new Color(reflectImage.Color.R - 5, reflectImage.Color.G - 5, reflectImage.Color.B - 3, reflectImage.Color.A - 3);
            }
            for (int j = 0; j < events.Count; j++)
            {

                if (events[j] != null)
                {
                    events[j].Color = new Color(events[j].Color.R - 15, events[j].Color.G - 11, events[j].Color.B - 12, events[j].Color.A - 15);
                }
            }
            transitionTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            if (transitionTimer.Done)
            {
                transitionTimer.Reset();
                // Counts ticks since the stage loaded; setStage sets it back to 0.
                transitionIterations++;
                int numLoops = 0;
                Vector2 cameraTileOffset = convertPositionToTilePosition(camera.offSet);

                minX = (int)(cameraTileOffset.X);
                maxX = (int)(cameraTileOffset.X) + (int)((Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2);
                minY = (int)cameraTileOffset.Y - 1;
                maxY = (int)(cameraTileOffset.Y) + (int)((Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2);

                if (minX < 0)
                    minX = 0;
                if (maxX > width)
                    maxX = width;
                if (minY < 0)
                    minY = 0;
                if (maxY > height)
                    maxY = height;

                // Rows are the outer loop and columns the inner, so GoBlackOneTileAtATime fills in
                // reading order; door tiles are never changed.
                for (int j = minY; j < maxY; j++)
                {
                    for (int i = minX; i < maxX; i++)
                    {
                        if (tiles[i, j] != null && !Global.isDoorTile(tiles[i, j].Type))
                        {
                            switch (type)
                            {
                                case LevelTransitionType.FadeToBlackTileShrink:
                                    // Each tick trims one pixel from the source rectangle, the
                                    // side set by cell parity: even column and row lose the left
                                    // edge, even column and odd row the right, odd column and even
                                    // row the top, odd both the bottom. A 16-pixel side reaches 0
                                    // after 16 ticks and then stays.
                                    transitionTimer.MaxMilliseconds = 80;
                                    Rectangle rect = tiles[i, j].SourceRectangle;
                                    int x = rect.X;
                                    int y = rect.Y;
                                    int w = rect.Width;
                                    int h = rect.Height;
                                    if (i % 2 == 0 && j % 2 == 0)
                                    {
                                        if (w - 1 >= 0)
                                        {
                                            x += 1;
                                            w -= 1;
                                        }
                                    }
                                    else if (i % 2 == 0 && j % 2 == 1)
                                    {

                                        if (w - 1 >= 0)
                                        {
                                            w -= 1;
                                        }
                                    }
                                    else if (i % 2 == 1 && j % 2 == 0)
                                    {

                                        if (h - 1 >= 0)
                                        {
                                            y += 1;
                                            h -= 1;
                                        }
                                    }
                                    else
                                    {

                                        if (h - 1 >= 0)
                                        {
                                            h -= 1;
                                        }
                                    }
                                    tiles[i, j].SourceRectangle = new Rectangle(x, y, w, h);
                                    break;
                                case LevelTransitionType.FadeToBlackTileScaleSmall:
                                    transitionTimer.MaxMilliseconds = 80;
                                    // Scale drops by Global.ONE_PIXEL_SCALED on both axes each
                                    // tick while its x is above zero.
                                    if (tiles[i, j].Scale.X > 0)
                                    {
                                        tiles[i, j].Scale = new Vector2(tiles[i, j].Scale.X - Global.ONE_PIXEL_SCALED, tiles[i, j].Scale.Y - Global.ONE_PIXEL_SCALED);
                                    }
                                    break;
                                case LevelTransitionType.GoBlackOneTileAtATime:
                                    // Uses a 16 ms tick; on tick n the first n non-door tiles in
                                    // view are set black, so one more tile goes dark each tick.
                                    transitionTimer.MaxMilliseconds = 16;
                                    if (numLoops < transitionIterations)
                                    {
                                        tiles[i, j].Color = Color.Black;
                                        numLoops++;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}

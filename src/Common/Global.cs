/*
 * Holds game-wide mutable state as public static fields: tile and screen sizes, sprite layer
 * depths, movement tuning, animation and frame tables, tile lists and per-player keyboard and
 * gamepad bindings. Sizing fields start at zero or null and must be assigned before code that
 * reads them runs. fitTextToTextbox splits dialogue into pages in two passes: parseText inserts
 * line breaks so each line fits the box width, then convertParsedText groups those lines into
 * pages that fit the box height, with "/p" forcing a page break. isWaterTile and isDoorTile
 * classify entity types for game code.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;

using CurseOfTheCrescentIsleDX.Gameplay;

namespace CurseOfTheCrescentIsleDX.Common
{
    public static class Global
    {
        /// <summary>
        /// Pixel width of one tile; tile indices are multiplied by this to get world positions, as
        /// Boss3 does with 8 * TileSizeX. It stays zero until assigned.
        /// </summary>
        public static int TileSizeX;

        /// <summary>
        /// Pixel height of one tile. Anything computed from it before assignment, such as Boss3's
        /// waterHeight, comes out as zero.
        /// </summary>
        public static int TileSizeY;

        public static Vector2 ImageSize;

        public static int tilesPerRow;

        public static int ScreenWidth;

        public static int ScreenHeight;

        /// <summary>
        /// One shared generator, created when the class is first used, so every caller draws from
        /// the same sequence.
        /// </summary>
        public static Random random = new Random();

        public static bool fullScreen = false;

        public static int EntityPoolSize;

        public static int EventPoolSize;

        /// <summary>
        /// Sprite layer depths within the 0 to 1 range used by SpriteBatch. Only their order
        /// relative to each other affects stacking, and only when drawing uses a depth-sorted mode.
        /// </summary>
        public static float playerLayer = .2f;

        /// <summary>
        /// A tiny depth that is still nonzero; hollowTileLayer below is ten times smaller, so the
        /// two keep a fixed order.
        /// </summary>
        public static float eventLayer = .000000001f;

        public static float tileLayer = .15f;

        public static float UILayer = .25f;

        public static float hollowTileLayer = .0000000001f;

        public static float passableTileLayer = .8f;

        public static float entityReflectionLayer = .81f;

        public static Dictionary<string, string> flagDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Movement tuning shared by entities; Boss3 passes dragX/dragY and
        /// maxVelocityX/maxVelocityY to its base constructor as its drag and velocity limits.
        /// </summary>
        public static int walkSpeed = 10;
        public static int runSpeed = 16;
        public static int jumpSpeed = 280;
        public static int runningJumpSpeed = 65;

        public static int dragX = 190;
        public static int dragXRunning = 250;
        public static int dragY = 150;

        public static int maxVelocityX = 140;
        public static int maxVelocityXRunning = 200;
        public static int maxVelocityY = 280;
        public static int maxVelocityYRunning = 330;

        public static int accelerationY = 1200;


        /// <summary>
        /// The numbers given are starting capacities, which only presize the tables; they can still
        /// grow past them.
        /// </summary>
        public static Dictionary<string, List<String>> animationDictionary = new Dictionary<string, List<String>>(150);
        public static Dictionary<FrameType, Frame> frameDictionary = new Dictionary<FrameType, Frame>(350);
        public static Dictionary<string, List<String>> cutsceneDictionary = new Dictionary<string, List<string>>(5);

        public static int maxAnimationFrames = 10;

        public static bool debug = false;

        public static bool canGrab = false;

        /// <summary>
        /// Both lists stay null until assigned, so any lookup made before then throws.
        /// </summary>
        public static List<int> PassableTiles;
        public static List<int> PlatformTiles;

        /// <summary>
        /// 0.0625 is 1/16, so sixteen of these steps add up to one unit.
        /// </summary>
        public static float ONE_PIXEL_SCALED = .0625f;

        public static int[] rippleArray = new int[16];
        //The rest of the values are automatically zero
        public static int waterRipple = 4;
        //This controls the water ripple

        public static Vector3 CameraScale;

        /// <summary>
        /// Returns a list of pages, where each page holds lines that each end in '\n'. Example: a
        /// 400-wide box with an X offset of 20 leaves 360 pixels per line, and lines go on a page
        /// until the measured page height passes Height - offset.Y.
        /// </summary>
        public static List<string> fitTextToTextbox(SpriteFont gameFont, Rectangle dialogueBox, Vector2 dialogueOffset, Vector2 scale, string text)
        {
            // Wrapping by width has to come first so that the height pass measures the final
            // lines.
            string parsedText = parseText(gameFont, dialogueBox, dialogueOffset, scale, text);
            return convertParsedText(gameFont, dialogueBox, dialogueOffset, scale, parsedText);
        }

        /// <summary>
        /// Greedy word wrap. Each word is measured against the current line, which already ends in
        /// a space. If adding it would pass the width minus the left and right offsets, the line is
        /// closed with '\n' and the word starts a new line. A word too wide on its own is never
        /// split.
        /// </summary>
        private static string parseText(SpriteFont gameFont, Rectangle dialogueBox, Vector2 dialogueOffset, Vector2 scale, string text)
        {
            String line = String.Empty;
            String returnString = String.Empty;
            // Splitting on single spaces means two spaces in a row produce an empty word, which
            // adds an extra space to the line.
            String[] wordArray = text.Split(' ');

            foreach (String word in wordArray)
            {
                if (gameFont.MeasureString(line + word).X > dialogueBox.Width - dialogueOffset.X * 2)
                {
                    returnString = returnString + line + '\n';
                    line = String.Empty;
                }

                line = line + word + ' ';
            }

            // The last line gets no closing '\n', so convertParsedText does not see a trailing
            // empty line.
            returnString = returnString + line;

            return returnString;
        }

        /// <summary>
        /// Builds pages from the '\n'-separated lines. The page measured so far includes its
        /// earlier lines, so its height grows with each line added. When the next line would
        /// overflow, the page is closed and that line starts a new one.
        /// </summary>
        private static List<string> convertParsedText(SpriteFont gameFont, Rectangle dialogueBox, Vector2 dialogueOffset, Vector2 scale, string text)
        {
            List<string> returnList = new List<string>();
            String[] wordArray = text.Split('\n');
            String line = String.Empty;

            foreach (String word in wordArray)
            {
                // A "/p" anywhere in a line closes the current page, even an empty one, and starts
                // a new page with that line after every "/p" is removed.
                if (word.Contains("/p"))
                {
                    returnList.Add(line);
                    line = String.Empty;
                    line = line + word.Replace("/p", "") + '\n';
                }
                else if (gameFont.MeasureString(line + word).Y <= dialogueBox.Height - dialogueOffset.Y)
                {
                    line = line + word + '\n';
                }
                else
                {
                    returnList.Add(line);
                    line = String.Empty;
                    line = line + word + '\n';
                }
            }

            // The last page is always added, so the result has at least one entry, even for empty
            // text.
            returnList.Add(line);

            return returnList;
        }

        /// <summary>
        /// True for exactly nine types: the six flowing variants and WATER1 to WATER3.
        /// </summary>
        public static bool isWaterTile(EntityType typeR)
        {
            return (typeR == EntityType.FLOWING_RIGHT1 || typeR == EntityType.FLOWING_RIGHT2 || typeR == EntityType.FLOWING_DOWN1 || typeR == EntityType.FLOWING_LEFT1
                || typeR == EntityType.FLOWING_LEFT2 || typeR == EntityType.FLOWING_DOWN2 || typeR == EntityType.WATER1 || typeR == EntityType.WATER2 || typeR == EntityType.WATER3);
        }

        /// <summary>
        /// True for twelve types: the UL, UR, LL and LR quarters of the clear blue, blue and red
        /// doors.
        /// </summary>
        public static bool isDoorTile(EntityType typeR)
        {
            return (typeR == EntityType.BLUE_DOOR_CLEAR_UL || typeR == EntityType.BLUE_DOOR_UL || typeR == EntityType.RED_DOOR_UL || typeR == EntityType.BLUE_DOOR_CLEAR_UR
                || typeR == EntityType.BLUE_DOOR_UR || typeR == EntityType.RED_DOOR_UR || typeR == EntityType.BLUE_DOOR_CLEAR_LL || typeR == EntityType.BLUE_DOOR_LL
                || typeR == EntityType.RED_DOOR_LL || typeR == EntityType.BLUE_DOOR_CLEAR_LR || typeR == EntityType.BLUE_DOOR_LR || typeR == EntityType.RED_DOOR_LR);
        }

        public static bool soundOff = false;

        /// <summary>
        /// Player 1 bindings: each action has one key and one button, and each direction has a
        /// second button, so both the thumbstick and the D-pad work.
        /// </summary>
        public static Keys jumpKeyPlayer1 = Keys.Space;
        public static Buttons jumpButtonPlayer1 = Buttons.A;
        public static Keys pickupKeyPlayer1 = Keys.F;
        public static Buttons pickupButtonPlayer1 = Buttons.X;
        public static Keys throwKeyPlayer1 = Keys.G;
        public static Buttons throwButtonPlayer1 = Buttons.B;
        public static Keys upKeyPlayer1 = Keys.W;
        public static Buttons upButtonPlayer1 = Buttons.LeftThumbstickUp;
        public static Buttons upButton2Player1 = Buttons.DPadUp;
        public static Keys downKeyPlayer1 = Keys.S;
        public static Buttons downButtonPlayer1 = Buttons.LeftThumbstickDown;
        public static Buttons downButton2Player1 = Buttons.DPadDown;
        public static Keys leftKeyPlayer1 = Keys.A;
        public static Buttons leftButtonPlayer1 = Buttons.LeftThumbstickLeft;
        public static Buttons leftButton2Player1 = Buttons.DPadLeft;
        public static Keys rightKeyPlayer1 = Keys.D;
        public static Buttons rightButtonPlayer1 = Buttons.LeftThumbstickRight;
        public static Buttons rightButton2Player1 = Buttons.DPadRight;
        public static Keys skipTextKeyPlayer1 = Keys.Enter;
        public static Buttons skipTextButtonPlayer1 = Buttons.Start;

        /// <summary>
        /// Player 2 uses the same gamepad buttons as player 1 but different keys (J/K/L and the
        /// arrow keys). Both players share Enter and Start for skipping text.
        /// </summary>
        public static Keys jumpKeyPlayer2 = Keys.J;
        public static Buttons jumpButtonPlayer2 = Buttons.A;
        public static Keys pickupKeyPlayer2 = Keys.K;
        public static Buttons pickupButtonPlayer2 = Buttons.X;
        public static Keys throwKeyPlayer2 = Keys.L;
        public static Buttons throwButtonPlayer2 = Buttons.B;
        public static Keys upKeyPlayer2 = Keys.Up;
        public static Buttons upButtonPlayer2 = Buttons.LeftThumbstickUp;
        public static Buttons upButton2Player2 = Buttons.DPadUp;
        public static Keys downKeyPlayer2 = Keys.Down;
        public static Buttons downButtonPlayer2 = Buttons.LeftThumbstickDown;
        public static Buttons downButton2Player2 = Buttons.DPadDown;
        public static Keys leftKeyPlayer2 = Keys.Left;
        public static Buttons leftButtonPlayer2 = Buttons.LeftThumbstickLeft;
        public static Buttons leftButton2Player2 = Buttons.DPadLeft;
        public static Keys rightKeyPlayer2 = Keys.Right;
        public static Buttons rightButtonPlayer2 = Buttons.LeftThumbstickRight;
        public static Buttons rightButton2Player2 = Buttons.DPadRight;

        public static Keys skipTextKeyPlayer2 = Keys.Enter;
        public static Buttons skipTextButtonPlayer2 = Buttons.Start;
    }
}

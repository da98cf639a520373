/*
 * A Frame pairs a sprite-sheet rectangle with its own countdown TimerCustom, which callers advance
 * with Update and test with Done to know when to move on. Frames can be built from a FrameType, a
 * plain rectangle or a string name. The static helpers turn a name into a rectangle or a display
 * time by reading Global.frameDictionary, so that dictionary must be filled before frames are
 * built from names.
 */
using CurseOfTheCrescentIsleDX.Common;
using Microsoft.Xna.Framework;
using System;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    public class Frame
    {
        private Rectangle textureLocation;
        private TimerCustom timer;
        public Frame(FrameType name, ushort millisecondsOnThisFrame)
        {
            var rectangle = getRectangle(name);
            if (rectangle == Rectangle.Empty)
            {
                // TryGetValue leaves frame null when the name is absent, so the rectangle then
                // stays Empty.
                Global.frameDictionary.TryGetValue(name, out Frame frame);
                if (frame != null)
                    rectangle = Global.frameDictionary[name].TextureLocation;
            }
            textureLocation = rectangle;
            // Each frame gets a new timer, so frames that share a rectangle still keep separate
            // timing.
            timer = new TimerCustom(millisecondsOnThisFrame);
        }
        public Frame(Rectangle rectangle, ushort millisecondsOnThisFrame)
        {
            textureLocation = rectangle;
            timer = new TimerCustom(millisecondsOnThisFrame);
        }
        public Frame(string name, ushort milliseconds)
        {
            textureLocation = getRectangle(name);
            timer = new TimerCustom(milliseconds);
        }
        public void Update(int milliseconds)
        {
            timer.Update(milliseconds);
        }
        public bool Done()
        {
            return timer.Done;
        }
        public ushort CurrentMilliseconds { get => timer.CurrentMilliseconds; set => timer.CurrentMilliseconds = value; }
        public Rectangle TextureLocation
        {
            get => textureLocation;
            set
            {
                textureLocation = value;
            }
        }
        public TimerCustom Timer
        {
            get => timer;
            set
            {
                timer = value;
            }
        }
        /// <summary>
        /// Resolves a name to a sheet rectangle: FrameType names come from the frame dictionary, a
        /// number with an underscored FrameType (996 for _996) from that frame, other numbers are
        /// tile indexes.
        /// </summary>
        public static Rectangle getRectangle(string name)
        {
            var toReturn = new Rectangle();
            // When parsing fails, result keeps FrameType's zero value, and the dictionary lookups
            // below then use that value.
            Enum.TryParse(name, out FrameType result);
            // Any name with an underscore goes straight to the dictionary, using whatever TryParse
            // produced.
            if (name.Contains("_"))
            {
                return Global.frameDictionary[result].textureLocation;
            }
            // A bare number such as "996" is tried first as the underscored member _996, and it is
            // only used if the dictionary holds it.
            if (Enum.IsDefined(typeof(FrameType), "_" + name))
            {
                result = (FrameType)Enum.Parse(typeof(FrameType), "_" + name);
                if (Global.frameDictionary.ContainsKey(result))
                    return Global.frameDictionary[result].textureLocation;
            }
            if (Enum.IsDefined(typeof(FrameType), name))
            {
                if (Global.frameDictionary.ContainsKey(result))
                    return Global.frameDictionary[result].textureLocation;
            }
            bool isNumeric = Int32.TryParse(name, out int tileNumber);
            if (isNumeric)
            {
                // Numbers count from 1, so "1" and "0" both become index 0 and give
                // Rectangle.Empty. If tilesPerRow were 16, "18" would become index 17, which is
                // column 1 and row 1.
                if (tileNumber != 0)
                    tileNumber = tileNumber - 1;
                if (tileNumber == 0)
                {
                    toReturn = Rectangle.Empty;
                }
                else
                {
                    int x = tileNumber % Global.tilesPerRow;
                    int y = tileNumber / Global.tilesPerRow;
                    toReturn = new Rectangle(x * Global.TileSizeX, y * Global.TileSizeY, Global.TileSizeX, Global.TileSizeY);
                }
            }
            else
                return Global.frameDictionary[result].textureLocation;
            return toReturn;
        }
        /// <summary>
        /// Display time for a named frame from the dictionary (a number by its underscored name);
        /// unknown or other numeric names get the 256 ms default.
        /// </summary>
        public static ushort getMilliseconds(string name)
        {
            ushort toReturn = 256;
            Enum.TryParse(name, out FrameType result);
            if (name.Contains("_"))
            {
                // This reads the stored timer's MaxMilliseconds, the full display time, and not
                // its current countdown.
                return Global.frameDictionary[result].timer.MaxMilliseconds;
            }
            if (Enum.IsDefined(typeof(FrameType), "_" + name))
            {
                result = (FrameType)Enum.Parse(typeof(FrameType), "_" + name);
                if (Global.frameDictionary.ContainsKey(result))
                    return Global.frameDictionary[result].timer.MaxMilliseconds;
            }
            if (Enum.IsDefined(typeof(FrameType), name))
            {
                if (Global.frameDictionary.ContainsKey(result))
                    return Global.frameDictionary[result].timer.MaxMilliseconds;
            }
            return toReturn;
        }
        public static Rectangle getRectangle(FrameType name)
        {
            return Global.frameDictionary[name].TextureLocation;
        }
    }
}

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Gameplay;

namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Follows the player with a smoothed offset kept inside the level bounds and builds the
    /// visible and extended rectangles from it.
    /// </summary>
    public class Camera
    {
        private const float HORIZONTAL_SCREEN_MOVE_PERCENT = 0.5f;
        private const float VERTICAL_SCREEN_MOVE_PERCENT = 0.5f;
        private const int RESET_SCREENS_HORZ_HEIGHT = 5;          
        private const int RESET_SCREENS_VERT_HEIGHT = 5;   
        private float CAMERA_INTERPOLATE_PERCENT = 0.2f;

        private Vector2 minimums;
        private Vector2 maximums;

        public Vector2 offSet = Vector2.Zero;
        public Vector2 backupOffset = Vector2.Zero;

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        private Vector3 scale;

        public void updateMaximums(Vector2 stageSize)
        {
            // Maximums are in scaled pixels: level size in tiles times tile size times scale.
            this.maximums = new Vector2(stageSize.X * Global.TileSizeX * scale.X,
                                        stageSize.Y * Global.TileSizeY * scale.Y);
        }

        public static Rectangle viewPort { get; set; }
        public static Rectangle scaledViewPort { get; set; }
        public static Rectangle resetViewPort { get; set; }

        public Camera()
        {
            minimums = Vector2.Zero;

            viewPort = new Rectangle();
            resetViewPort = new Rectangle();
            scaledViewPort = new Rectangle();
        }

        public Camera(Vector3 scale)
        {
            minimums = Vector2.Zero;

            viewPort = new Rectangle();
            scaledViewPort = new Rectangle();
            resetViewPort = new Rectangle();

            this.scale = scale;
        }

        public void Update(Player player)
        {
            //Use for smooth transition
            Vector2 previosOffSet = new Vector2(offSet.X, offSet.Y);

            // Places the player at the horizontal middle of the unscaled view, one tile in from
            // the player's position.
            float tempX = -1 * (Global.ScreenWidth * HORIZONTAL_SCREEN_MOVE_PERCENT
                                  / scale.X - player.Position.X - Global.TileSizeX);

            // Caps the offset so the view never runs past the right edge of the level.
            if (tempX > (maximums.X - Global.ScreenWidth) / scale.X)
            {
                tempX = (maximums.X - Global.ScreenWidth) / scale.X;
            }
            else if (tempX < minimums.X)
            {
                tempX = minimums.X;
            }

            //This is added to center the level if there is nothing preventing left to right
            //movement. (It is virtually limited since the level isn't rendered outside of the the
            //viewing frame, but we are doing it in the camera to keep characters on the screen)
            if (player.Level.Width * Global.TileSizeX < (Global.ScreenWidth / scale.X))
            {
                tempX = (Global.ScreenWidth / scale.X - player.Level.Width * Global.TileSizeX) / (-2);
            }


            float tempY = -1 * (Global.ScreenHeight * VERTICAL_SCREEN_MOVE_PERCENT
                                   / scale.Y - player.Position.Y - Global.TileSizeY);

            if (tempY > (maximums.Y - Global.ScreenHeight) / scale.Y)
            {
                tempY = (maximums.Y - Global.ScreenHeight) / scale.Y;
            }
            else if (tempY < minimums.Y)
            {
                tempY = minimums.Y;
            }

            // Same centring as for width, applied when the level is shorter than the view.
            if (player.Level.Height * Global.TileSizeY < (Global.ScreenHeight / scale.Y))
            {
                tempY = (Global.ScreenHeight / scale.Y - player.Level.Height * Global.TileSizeY) / (-2);
            }

            // Moves part of the way toward the target each frame, which gives the smooth follow; a
            // larger percent follows more tightly.
            offSet = Vector2.SmoothStep(previosOffSet, new Vector2((int)tempX, (int)tempY), CAMERA_INTERPOLATE_PERCENT);
            // Rounded to whole pixels toward the whole-pixel target, so tiles are drawn on exact
            // pixel positions and a step of less than a pixel still reaches the target.
            offSet = new Vector2(offSet.X > previosOffSet.X ? (float)Math.Ceiling(offSet.X) : (float)Math.Floor(offSet.X),
                                 offSet.Y > previosOffSet.Y ? (float)Math.Ceiling(offSet.Y) : (float)Math.Floor(offSet.Y));


            viewPort = new Rectangle(Math.Abs((int)offSet.X),
                                     Math.Abs((int)offSet.Y),
                                     Global.ScreenWidth, Global.ScreenHeight);

            scaledViewPort = new Rectangle(viewPort.X, viewPort.Y,
                                    (int)(viewPort.Width / Global.CameraScale.X),
                                    (int)(viewPort.Height / Global.CameraScale.Y));

            // The reset area starts two screens up and left and spans five screens each way, so it
            // surrounds the view by two screens on every side.
            resetViewPort = new Rectangle(Math.Abs((int)offSet.X) - (Global.ScreenWidth * 2),
                                     Math.Abs((int)offSet.Y) - (Global.ScreenHeight * 2),
                                     Global.ScreenWidth * RESET_SCREENS_HORZ_HEIGHT, Global.ScreenHeight * RESET_SCREENS_VERT_HEIGHT);

        }

        public void Reset()
        {
            offSet = Vector2.Zero;
        }

        public void SetForNewStage(Player player)
        {
            // Unlike Update, this jumps straight to the target with no smoothing. The target and
            // its bounds are Update's.
            offSet.X = -1 * (Global.ScreenWidth * HORIZONTAL_SCREEN_MOVE_PERCENT
                                  / scale.X - player.Position.X - Global.TileSizeX);
            offSet.X = MathHelper.Min(offSet.X, (maximums.X - Global.ScreenWidth) / scale.X);
            offSet.X = MathHelper.Max(offSet.X, minimums.X);

            offSet.Y = -1 * (Global.ScreenHeight * VERTICAL_SCREEN_MOVE_PERCENT
                                   / scale.Y - player.Position.Y - Global.TileSizeY);
            offSet.Y = MathHelper.Min(offSet.Y, (maximums.Y - Global.ScreenHeight) / scale.Y);
            offSet.Y = MathHelper.Max(offSet.Y, minimums.Y);

            viewPort = new Rectangle(Math.Abs((int)offSet.X),
                                     Math.Abs((int)offSet.Y),
                                     Global.ScreenWidth, Global.ScreenHeight);

            scaledViewPort = new Rectangle(viewPort.X, viewPort.Y, 
                                    (int)(viewPort.Width / Global.CameraScale.X), 
                                    (int)(viewPort.Height / Global.CameraScale.Y));

            resetViewPort = new Rectangle(Math.Abs((int)offSet.X) - (Global.ScreenWidth * 2),
                                     Math.Abs((int)offSet.Y) - (Global.ScreenHeight * 2),
                                     Global.ScreenWidth * RESET_SCREENS_HORZ_HEIGHT, Global.ScreenHeight * RESET_SCREENS_VERT_HEIGHT);
        }

        // This is to be used to save the offset from the previous doorway's value
        internal void LogOffset()
        {
            backupOffset = offSet;
        }

        // This is to be used to reset the offset to the previous doorway's value
        internal void ResetOffset()
        {
            // A zero backup is treated as nothing saved, so an offset that really is zero is never
            // restored.
            if (backupOffset != Vector2.Zero)
            {
                offSet = backupOffset;
            }
        }

        // This is to be used to destroy the offset so it doesn't become influential
        internal void DestroyLogOffset()
        {
            // Clearing to zero makes a later ResetOffset do nothing.
            backupOffset = Vector2.Zero;
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// Animation is part of Sprite.  Animations allow a sprite to have
    /// multiple pictures that will rotate according to the number of frames and 
    /// the speed of the animation, or milliseconds (animated frame) index number.
    /// 
    /// In short, this Animation class allows a single sprite to do multiple
    /// things, such as with different animations for walking left, right,
    /// up, or down.
    /// </summary>

    public class Animation
    {
        // FIELDS *****************
        //
        // waits 256 milliseconds before cycling to the next image frame, which is normal.
        private const ushort DEFAULT_MILLISECONDS_OF_ANIMATION_PER_FRAME = 256;
        private byte frameCount;  //the last index frame is "FrameCount - 1"
        private bool looped;  //where the animation replays after completion or not
        private bool started; //where we stop the animation
        private byte currentFrameIndex; //up to 256 frames, mostly planning on 3-6 (one cycle for up to six frames).
        private Frame[] frameList;
        private bool holdLastFrame; //Move the animation to the end, but DO NOT move the shape into a square box
        protected float animationMultiplier; //a multiplier for speeding up animations
        private string name; //reference to the name of the stuff

        //
        // END FIELDS ***************

        // a typical constructor
        public Animation(bool looped, bool visible, byte currentFrameIndex, bool holdLastFrame, Frame[] frameList)
        {
            this.looped = looped;
            this.currentFrameIndex = currentFrameIndex;
            this.frameList = frameList;
            this.holdLastFrame = holdLastFrame;
            animationMultiplier = 1f;
            name = "";
            // frameCount starts at 10, so a later setAnimation (through Reset) needs the first ten
            // frameList slots to be non-null.
            frameCount = 10; //approximate.
           
        }

        public Animation(bool looped, bool visible, byte currentFrameIndex, bool holdLastFrame, Frame[] frameList, string name, byte frameCount)
        {
            this.looped = looped;
            this.currentFrameIndex = currentFrameIndex;
            this.frameList = frameList;
            this.holdLastFrame = holdLastFrame;
            animationMultiplier = 1f;
            this.name = name;
            this.frameCount = frameCount; //approximate.

            // The frameList argument is replaced by a fresh array of Global.maxAnimationFrames
            // empty slots. getAnimation or setAnimation fill it in later.
            this.frameList = new Frame[Global.maxAnimationFrames];
        }


        // animation's calculations
        /// <summary>
        /// Given the time in milliseconds, and the animation can run through its 
        /// 'frame list' and increment frames, according its its speed of cycling - in
        /// milliseconds.  
        /// 
        /// The animation, moves one frame at a time, according to the total time (in 
        /// milliseconds) of the timer, and the maximum which is required to change frames.
        /// 
        /// Should the animation be modified, this method should be updated.  It might also
        /// be possible to configure animations for separate sprites by example (for different 
        /// storylines).  
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <param name="parentSprite"></param>
        public void Update(int milliseconds, Sprite parentSprite)
        {
            // Only animations with more than one frame advance. A started single-frame animation
            // shows its frame once and stops itself in the branch below.
            if (started && frameCount > 1)
            {
                // The elapsed time is scaled by animationMultiplier: 2 runs twice as fast, 0.5 at half
                // speed.
                frameList[currentFrameIndex].Update((int)(milliseconds * animationMultiplier));

                if (frameList[currentFrameIndex].Done())
                {
                    frameList[currentFrameIndex].Timer.Reset();
                    currentFrameIndex++;

                    // Past the end, a looped animation restarts at frame 0, holdLastFrame stays on
                    // the last frame with its time cleared, and a plain one stops back at frame 0.
                    if (currentFrameIndex >= frameCount)
                    {
                        if (looped)
                            currentFrameIndex = 0;
                        else if (holdLastFrame)
                        {
                            currentFrameIndex = (byte)(FrameCount - 1);
                            frameList[currentFrameIndex].CurrentMilliseconds = 0;
                        }
                        else
                        {
                            currentFrameIndex = 0;
                            started = false;
                        }
                    }
                    // needed to change the actual frame for rendering.
                    parentSprite.SourceRectangle = frameList[currentFrameIndex].TextureLocation;
                }
            }
            else if (started)
            {
                started = false;
                parentSprite.SourceRectangle = frameList[currentFrameIndex].TextureLocation; ;
            }
        }
        

        public Rectangle SourceRectangle
        {
            get
            {
                return frameList[currentFrameIndex].TextureLocation;
            }
        }

        /// <summary>
        /// This method should be called when the sprite is intended to have its 
        /// animation begin, rather than just being idle in one frame.
        /// </summary>
        public void Start()
        {
            if (!started)
            {
                started = true;
            }
        }

        /// <summary>
        /// This method should be called when a sprite's animation is intended to stop; 
        /// it resets itself back to the first animation frame.
        /// </summary>
        public void Stop()
        {
            // Clears only the time of the frame being shown before jumping back to frame 0.
            frameList[currentFrameIndex].CurrentMilliseconds = 0;
            currentFrameIndex = 0;
            started = false;
        }

        public void setAnimation(string name)
        {

            this.name = name;
            // Reset runs with the old frameCount, clearing the previous animation's frames. It
            // leaves started true, so a newly set animation plays at once.
            Reset();
            // in case it is added the animation does not exist and gives a texture rectangle instead
            if (Global.animationDictionary.ContainsKey(name))
            {
                List<String> tempList = Global.animationDictionary[name];

                // Cast to byte: more than 255 entries wrap (256 becomes 0), and more than
                // Global.maxAnimationFrames entries index past frameList.
                frameCount = (byte)tempList.Count;
                for (int i = 0; i < tempList.Count; i++)
                {
                    FrameType tempFrame;

                    Enum.TryParse(tempList[i], out tempFrame);

                    Frame tempF;
                    ushort milliseconds;
                    // IsDefined rejects numeric strings that TryParse would accept. Frames without
                    // a frameDictionary entry get the 256 ms default.
                    if (Enum.IsDefined(typeof(FrameType), tempList[i]) && Global.frameDictionary.TryGetValue(tempFrame, out tempF))
                    {
                        
                        milliseconds = Global.frameDictionary[tempFrame].Timer.MaxMilliseconds;
                    }
                    else
                    {
                        milliseconds = DEFAULT_MILLISECONDS_OF_ANIMATION_PER_FRAME;
                    }
                    // Existing Frame objects are reused; only their texture and duration are
                    // replaced.
                    if (frameList[i] == null)
                    {
                        frameList[i] = new Frame(tempList[i], milliseconds);
                    }
                    else
                    {
                        frameList[i].TextureLocation = Frame.getRectangle(tempList[i]);
                        frameList[i].Timer.MaxMilliseconds = milliseconds;
                    }


                }
            }
            else
            {
                // An unknown name is taken as a single frame name, and frameList[0] must already
                // hold a Frame.
                frameList[0].TextureLocation = Frame.getRectangle(name);
                frameCount = 1;
            }
        }

        private void Reset()
        {
            started = true;
            currentFrameIndex = 0; //first frame

            //sets all frames to 0
            for (int i = 0; i < frameCount; i++)
            {
                frameList[i].CurrentMilliseconds = 0;
                frameList[i].Timer.Reset();
            }
        }

        public static Animation getAnimation(string name)
        {
            // Built looped, not holding the last frame and not started, so the caller must call
            // Start before it advances.
            Animation anim = new Animation(true, true, 0, false, null, name, 0);

            if (Global.animationDictionary.ContainsKey(name))
            {
                List<String> list = Global.animationDictionary[name];

                anim.FrameCount = (byte)list.Count;
                for (int j = 0; j < list.Count; j++)
                {

                    if (anim.FrameList[j] == null)
                    {
                        // Placeholder frame; addFrame below overwrites its rectangle and duration.
                        anim.FrameList[j] = new Frame(FrameType._0, 0);
                    }
                    addFrame(anim.FrameList[j], list[j]);
                }
            }
            else
            {
                if (anim.FrameList[0] == null)
                {
                    anim.FrameList[0] = new Frame(FrameType._0, 0);
                }
                addFrame(anim.FrameList[0], name);
                anim.FrameCount = 1;
            }
            return anim;
        }

        public static void addFrame(Frame frame, string name)
        {

            frame.TextureLocation = Frame.getRectangle(name);
            // Unlike setAnimation, this takes the duration from Frame.getMilliseconds, not from
            // frameDictionary.
            frame.Timer.MaxMilliseconds = Frame.getMilliseconds(name);
            // The timer is reset so a reused frame runs its full duration.
            frame.Timer.Reset();
        }

        public static void addFrame(List<Frame> frameList, string name, ushort milliseconds)
        {
            frameList.Add(new Frame(name, milliseconds));
        }

        public bool HoldLastFrame
        {
            get { return holdLastFrame; }
            set { holdLastFrame = value; }
        }

        public byte CurrentFrameIndex
        {
            get { return currentFrameIndex; }
            set { currentFrameIndex = value; }
        }

        public float AnimationMultiplier
        {
            get { return animationMultiplier; }
            set { animationMultiplier = value; }
        }

        public Frame[] FrameList
        {
            get { return frameList; }
            set { frameList = value; }
        }
        public bool Looped
        {
            get { return looped; }
            set { looped = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public byte FrameCount
        {
            get { return frameCount; }
            set { frameCount = value; }
        }
    }
}

/*
 * Treats one texture as a sheet of equal-size frames, with one animation per row and one frame per
 * column, and steps through a row's frames over time. Textures are cached in a static dictionary
 * keyed by content path, so sprites sharing a path share one Texture2D. playAnimation picks the
 * row, rate and frame limit, update advances currentFrame, and getCurrentFrameRectangle turns the
 * current row and frame into the source rectangle the caller draws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fenestro.Entities
{
    public class Sprite2D : Updateable
    {
        protected Texture2D tex;
        /// <summary>
        /// Size of one frame, not of the whole texture, once frame dimensions are set.
        /// </summary>
        public int width;
        public int height;
        protected GraphicsDevice graphics;
        protected String imagePath;

        public int animationWidth;
        public int animationHeight;

        protected int numAnimations;
        protected int currentAnimation;
        protected int currentFrame;
        protected int numAnimatedFrames;
        /// <summary>
        /// Frame count per row, indexed by animation.
        /// </summary>
        protected int[] numFramesForAnimation;
        protected float currentRate; // (seconds per frame)
        protected float currentFrameTime; // seconds
        protected bool isPlaying;

        /// <summary>
        /// Makes the next wrap-around stop playback instead of looping.
        /// </summary>
        protected bool isFinishing;
        protected bool animationReversed;

        public Sprite2D()
        {
        }

        /// <summary>
        /// Negative frame sizes mean the full texture size. A positive frameHeight splits the
        /// texture into rows, so a 256-pixel-tall sheet with 64-pixel frames holds 4 animations.
        /// </summary>
        public Sprite2D(String path, ContentManager content, GraphicsDevice g,
            int frameWidth, int frameHeight, int[] numFrames)
        {
            imagePath = path;
            // Reuses the cached texture for this path; only the first sprite with a given path
            // loads it through the ContentManager.
            if (textureDict.ContainsKey(path))
            {
                tex = textureDict[path];
            }
            else
            {
                tex = content.Load<Texture2D>(path);
                textureDict.Add(path, tex);
            }
            graphics = g;

            width = frameWidth;
            height = frameHeight;


            if (frameWidth < 0)
                width = tex.Width;
            if (frameHeight < 0)
                height = tex.Height;

            if (frameHeight > 0)
                numAnimations = tex.Height/frameHeight;
            else
                numAnimations = 1;

            numFramesForAnimation = numFrames;
            numAnimatedFrames = -1;
        }

        /// <summary>
        /// Treats the whole texture as one frame; the single-entry {1} array marks this default,
        /// which setFrameDimensions later replaces.
        /// </summary>
        public Sprite2D(String path, ContentManager content, GraphicsDevice g)
        {
            imagePath = path;
            if (textureDict.ContainsKey(path))
            {
                tex = textureDict[path];
            }
            else
            {
                tex = content.Load<Texture2D>(path);
                textureDict.Add(path, tex);
            }
            graphics = g;

            width = tex.Width;
            height = tex.Height;
            numAnimations = 1;
            numFramesForAnimation = new int[] {1};

            numAnimatedFrames = -1;
        }

        /// <summary>
        /// Frames run left to right within a row, so frame 2 of animation 1 with 32x32 frames is
        /// the rectangle at (64, 32). Out-of-range indices, such as -1 after a reversed finish,
        /// fall back to the top-left frame.
        /// </summary>
        public Rectangle getCurrentFrameRectangle()
        {
            if (currentFrame >=0 && currentAnimation >= 0 && currentAnimation < numAnimations
                && currentFrame < numFramesForAnimation[currentAnimation])
                return new Rectangle(currentFrame * width, currentAnimation * height, width, height);
            else return new Rectangle(0, 0, width, height);
        }

        public void setFrameDimensions(int frameWidth, int frameHeight)
        {
            // A size of 0 or less falls back to the full texture dimension.
            if (frameWidth <= 0)
                frameWidth = tex.Width;
            if (frameHeight <= 0)
                frameHeight = tex.Height;
            width = frameWidth;
            height = frameHeight;

            numAnimations = tex.Height/frameHeight;
            // Only the untouched {1} default is replaced, filling every row with the column count:
            // a 128x64 texture with 32x32 frames gets 2 rows of 4 frames. An explicit frame array
            // survives repeated calls.
            if(numFramesForAnimation.Count() == 1 & numFramesForAnimation[0] == 1)
                numFramesForAnimation = Enumerable.Repeat(tex.Width/frameWidth, numAnimations).ToArray();
        }

        /// <summary>
        /// Play an animation. Rate is in units of seconds per frame.
        /// numAnimatedFrames indicates how many animated frames are playing in the animation;
        /// numAnimatedFrames = -1 means the whole sheet. 
        /// Reverse starts an animation going backwards. 
        /// </summary>
        public void playAnimation(int animation, float rate, int numAnimatedFrames, bool reverse)
        {
            // A negative animation or rate is ignored. The call does not reset currentFrame, so
            // switching rows keeps the frame index.
            if (animation < 0 || rate < 0)
                return;
            animationReversed = reverse;
            isPlaying = true;
            currentAnimation = animation;
            currentRate = rate;
            this.numAnimatedFrames = numAnimatedFrames;
        }

        /// <summary>
        /// Play an animation. Rate is in units of seconds per frame.
        /// numAnimatedFrames indicates how many animated frames are playing in the animation;
        /// numAnimatedFrames = -1 means the whole sheet. 
        /// </summary>
        public void playAnimation(int animation, float rate, int numAnimatedFrames)
        {
            playAnimation(animation, rate, numAnimatedFrames, false);
        }

        /// <summary>
        /// Set the animation direction of the current animation.
        /// Animations play in a forward direction by default (false).
        /// </summary>
        public void setAnimationDirection(Boolean reversed)
        {
            animationReversed = reversed;
        }

        /// <summary>
        /// Finish up whatever animation is current.
        /// </summary>
        public void finishAnimation()
        {
            isFinishing = true;
        }

        /// <summary>
        /// Stop any current animations.
        /// </summary>
        public void stopAnimation()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Restart the current animation.
        /// </summary>
        public void restartAnimation()
        {
            currentFrame = 0;
        }

        public virtual void update(float dt)
        {
            if (!isPlaying)
                return;

            currentFrameTime += dt;
            // Time builds up until it exceeds the rate and is then reset to 0, so leftover time is
            // dropped; a rate of 0 advances one frame on every update with a positive dt.
            if (currentFrameTime > currentRate) // update
            {
                currentFrameTime = 0.0f;
                currentFrame += (animationReversed == true ? -1 : 1);
                // Moving forward, the frame wraps to 0 on reaching numAnimatedFrames, when that is
                // not negative, or on reaching the row's frame count; a pending finish stops
                // playback on that wrap.
                if ((numAnimatedFrames >= 0 && currentFrame >= numAnimatedFrames) ||
                    currentFrame >= numFramesForAnimation[currentAnimation])
                {
                    if (isFinishing)
                    {
                        isPlaying = false;
                        isFinishing = false;
                    }
                    currentFrame = 0;
                }
                // Moving backward past 0 wraps to the last frame of the same range, or, on a
                // pending finish, stops and returns with currentFrame left at -1.
                if (currentFrame < 0)
                {
                    if (isFinishing)
                    {
                        isPlaying = false;
                        isFinishing = false;
                        return;
                    }
                    currentFrame = numAnimatedFrames >= 0 
                        ? numAnimatedFrames - 1 : numFramesForAnimation[currentAnimation] - 1;
                }
            }
        }

        public Texture2D getTexture()
        {
            return tex;
        }

        /// <summary>
        /// Reloads only this sprite's texture from the .png under the content root; the shared
        /// cache keeps the old texture for other sprites and for later loads.
        /// </summary>
        public void updateContent()
        {
            using (FileStream fileStream = new FileStream(
                LiveUpdater.getRootContentPath() + imagePath + ".png", FileMode.Open))
                tex = Texture2D.FromStream(graphics, fileStream);
        }

        public string getPath()
        {
            return LiveUpdater.getRootContentPath() + imagePath + ".png";
        }

        /// <summary>
        /// Static and shared by every Sprite2D; nothing here removes entries.
        /// </summary>
        static Dictionary<String, Texture2D> textureDict = new Dictionary<String, Texture2D>();
    }
}

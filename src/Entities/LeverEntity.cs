/*
 * A lever that toggles when the player presses up within ActionRadius, using the keyboard, the
 * D-pad, the left stick or the Kinect up flag. A cooldown of 50 update calls separates flips. Each
 * flip calls the base trigger or untrigger and plays a lever sound. Draw shows one of two sprites
 * depending on isEnabled, and update keeps the second sprite's animation in step with the first.
 * Since the collision expression is always false, every contact returns false after the base
 * handler runs.
 */
using System;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace Fenestro.Entities
{
    public class LeverEntity : PhysicsEntity
    {
        public float ActionRadius { get; set; }
        private bool isEnabled { get; set; }
        private float cooldown;
        /// <summary>
        /// Counted in update calls, not seconds; at 60 updates per second that is about 0.83 s.
        /// </summary>
        readonly private float maxCooldown = 50f;
        private Sprite2D enabledSprite;

        public string path2 { get; set; }

        public LeverEntity()
            : base()
        { }

        public LeverEntity(World w, Vector2 position, float width, float height, float density, string path, string path2)
            : base(w, position, width, height, density, path)
        {
            this.path = path;
            this.path2 = path2;
            body.UserData = this;


        }

        protected override bool onCollide(Fixture f1, Fixture f2, Contact c)
        {
            base.onCollide(f1, f2, c);

            return (f2.Body.UserData is Player && false);
        }

        /// <summary>
        /// Does nothing while cooldown is above 0, so holding up flips the lever once every 50
        /// updates.
        /// </summary>
        public void trigger() // Can be triggered by either proximity of player, or single ray shot
        {
            if (cooldown == 0)
            {
                isEnabled = !isEnabled;
                
                cooldown = maxCooldown;

                if(isEnabled) // Should be reversed (true implies enabled), but whatever
                {
                    base.onTrigger();
                    SoundManager.Play(SoundManager.SFXSelection.leverSound); 
                }
                else
                {
                    base.onUnTrigger(); 
                    SoundManager.Play(SoundManager.SFXSelection.leverSound);
                }
            }
        }

        //load the content of the object
        public override void loadContent(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice g)
        {
            base.loadContent(content, g);
            enabledSprite = new Sprite2D(this.path2, content, g);
        }

        public override void update(float dt)
        {
            base.update(dt);

            // The second sprite copies the frame size, animation and rate of the main sprite so
            // swapping between them does not jump frames.
            enabledSprite.setFrameDimensions(frameWidth, frameHeight);
            enabledSprite.playAnimation(animation, frameRate, numAnimatedFrames);
            enabledSprite.update(dt);

            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            GamePadThumbSticks sticks = gamePadState.ThumbSticks;
            // Angle is normalised to 0..2π. The stick counts as up when its length exceeds 0.1 and
            // the angle lies in (π/4, 3π/4]: (0,1) gives π/2 and counts, while (1,1) gives exactly
            // π/4 and does not.
            double angle = Math.Atan2(sticks.Left.Y, sticks.Left.X);
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }

            float length = sticks.Left.Length();

            bool thumbStickUp = false;

            if (length > .1f && angle > .25 * Math.PI && angle <= .75 * Math.PI)
                thumbStickUp = true;
                

            if ((Keyboard.GetState().IsKeyDown(Player.KEY_UP) || GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed || thumbStickUp || Fenestra.KinectController.kinectUp))
            {
                    if (Vector2.Distance(WorldControl.game.player.pos, pos) < ActionRadius)
                        trigger();
            } 

            // The decrement runs after the trigger check, so a flip sets 50 and leaves 49. The
            // next flip is possible 50 updates later.
            if (cooldown > 0)
                cooldown--;
        }

        public override void draw(SpriteBatch b)
        {
            if (spriteOffScreen())
                return;

            Vector2 origin = new Vector2(sprite.width / 2, sprite.height / 2);
            Vector2 scale = new Vector2(width / sprite.width, height / sprite.height);

            // isEnabled true draws the base sprite and false draws the path2 sprite.
            if (isEnabled)
                b.Draw(sprite.getTexture(), pos, sprite.getCurrentFrameRectangle(), Color.White, rotation + spriteRotation, origin, scale, SpriteEffects.None, layerDepth);
            else
                b.Draw(enabledSprite.getTexture(), pos, enabledSprite.getCurrentFrameRectangle(), Color.White, rotation + spriteRotation, origin, scale, SpriteEffects.None, layerDepth);

            if (drawBoundingBoxFlag)
                drawBoundingBox(b);
            
        }
    }

}

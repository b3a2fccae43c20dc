/*
 * A trigger zone that fades a block of story lines in while the player stands inside the sprite's
 * current frame, and fades them out after the player leaves. Every frame, update runs the hit test
 * and then advances the fade. onTrigger and onUnTrigger call the same start and stop paths. The
 * state moves from hidden, to fading in, to shown, to fading out. loadContent must run before draw
 * because it sets the font and sprite; until then, update returns early.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.ComponentModel;

using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace Fenestro.Entities
{
    public class NarrativeEntity : Entity
    {
        #region Properties
        [Category("Narrative Strings")]
        [Description("Narrative strings to present to the user in succession.")]
        [Editor(@"System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public List<string> narrativeStrings { get; set; }
        [Category("Text Width")]
        [Description("Width of the player collision bounding box used to test if text should be displayed.")]
        public int textWidth { get; set; }
        [Category("Text Height")]
        [Description("Height of the player collision bounding box used to test if text should be displayed.")]
        public int textHeight { get; set; }
        [Category("Text Position")]
        [Description("Position of the text in world coordinates.")]
        public Vector2 textPos { get; set; }
        [Category("Text Color")]
        [Description("Color the text.")]
        public Color textColor { get; set; }
        #endregion

        /// <summary>
        /// Set in loadContent; draw uses it without a null check.
        /// </summary>
        SpriteFont font = null;

        bool narrativeShown = false;

        bool isFading = false;
        float fadeAlpha = 0.0f;
        /// <summary>
        /// Alpha changes per unit of dt. Fading in uses double this rate, so at 1.0 the text fades
        /// in after dt adds up to 0.5 and fades out after it adds up to 1.0.
        /// </summary>
        float fadeRate = 1.0f;
        bool fadeOut = false;

        /// <summary>
        /// Vertical distance in pixels between successive narrative lines.
        /// </summary>
        readonly int TEXT_LINE_SPACING = 25;

        public NarrativeEntity() { }

        public NarrativeEntity(List<string> narrativeString, Vector2 position, int textWidth, int textHeight, Color textColor,
            Vector2 textPos, String p) : base(position, p)
        {
            this.narrativeStrings = narrativeString;
            this.textWidth = textWidth;
            this.textHeight = textHeight;
            this.textColor = textColor;
            this.textPos = textPos;
        }

        /// <summary>
        /// Ignored while a fade is running, so coming back in during a fade-out does not restart
        /// until that fade ends. update calls this on every frame the player is inside. Once the
        /// fade-in is done, onCollide therefore runs on each of those frames.
        /// </summary>
        private void startNarrative()
        {
            if (!isFading)
            {
                fadeOut = false;
                isFading = true;
                narrativeShown = true;

                if (scriptObject != null)
                {
                    scriptObject.onCollide();
                }
            }
        }

        /// <summary>
        /// Acts only after a fade-in has finished. If the player leaves mid-fade-in, the fade-in
        /// completes and the fade-out starts on the next frame's call.
        /// </summary>
        private void stopNarrative()
        {
            if (narrativeShown && !isFading )
            {
                isFading = true;
                fadeOut = true;
                narrativeShown = false;
            }
        }

        public override void update(float dt)
        {
            base.update(dt);

            if (sprite == null) return;

            Vector2 targetPos = WorldControl.game.player.pos;

            // The box is centred on pos and sized by the sprite frame, not by textWidth and
            // textHeight. All four edges count as inside.
            if (targetPos.X >= pos.X - (sprite.getCurrentFrameRectangle().Width / 2.0f) &&
                targetPos.X <= pos.X + (sprite.getCurrentFrameRectangle().Width / 2.0f) &&
                targetPos.Y >= pos.Y - (sprite.getCurrentFrameRectangle().Height / 2.0f) &&
                targetPos.Y <= pos.Y + (sprite.getCurrentFrameRectangle().Height / 2.0f))
            {
                startNarrative();
            }
            else
            {
                stopNarrative();
            }

            if (isFading)
            {
                if (fadeOut)
                {
                    // For example, from 1.0 with dt 0.016 it takes about 63 frames to drop below
                    // zero and hide the text.
                    fadeAlpha -= dt * fadeRate;
                    if (fadeAlpha < 0.0f)
                    {
                        isFading = false;
                        fadeAlpha = 0.0f;
                        narrativeShown = false;
                    }
                }
                else
                {
                    fadeAlpha += (dt * fadeRate * 2.0f);
                    if (fadeAlpha > 1.0f)
                    {
                        isFading = false;
                        fadeAlpha = 1.0f;
                    }
                }
            }
        }

        public override void onUnTrigger()
        {
            base.onUnTrigger();
            stopNarrative();
        }

        public override void onTrigger()
        {
            base.onTrigger();
            startNarrative();
        }

        public override void draw(SpriteBatch b)
        {
            if (spriteOffScreen()) return;

            // Putting the origin at the sprite centre makes pos the centre of the drawn sprite,
            // which matches the hit test. animScale stretches each frame to the entity's width and
            // height.
            Vector2 spriteOffset = new Vector2(sprite.width / 2.0f, sprite.height / 2.0f);
            Vector2 animScale = new Vector2(width / sprite.width, height / sprite.height);

            b.Draw(sprite.getTexture(), pos, sprite.getCurrentFrameRectangle(), color, rotation + spriteRotation, spriteOffset,
                animScale, spriteEffects, layerDepth);

            if (drawBoundingBoxFlag) drawBoundingBox(b);

            if (narrativeShown || isFading)
            {
                // Each line is centred horizontally on textPos.X, and the lines stack downward
                // from textPos.Y.
                int lineY = 0;
                foreach (string narrLine in narrativeStrings)
                {
                    Vector2 narrSize = font.MeasureString(narrLine);
                    int halfSize = (int)(narrSize.X / 2.0f);
                    // The shadow is drawn 2 pixels down and right, and first, so the white text
                    // sits on top. Both passes are scaled by fadeAlpha.
                    b.DrawString(font, narrLine, new Vector2(textPos.X - halfSize + 2, textPos.Y + 2 + lineY), Color.MidnightBlue * fadeAlpha);
                    b.DrawString(font, narrLine, new Vector2(textPos.X - halfSize, textPos.Y + lineY), Color.White * fadeAlpha);

                    lineY += TEXT_LINE_SPACING;
                }
            }
        }

        public override void loadContent(ContentManager content, GraphicsDevice g)
        {
            font = content.Load<SpriteFont>("Fonts/narrativefont");
            // ContentManager caches loaded assets, so this spacing also applies to other code that
            // loads this font through the same manager.
            font.Spacing = 2.0f;

            this.graphics = g;

            sprite = new Sprite2D(path, content, g);
            sprite.playAnimation(0, 5.0f, 4);

            // Takes the sprite's size only when both dimensions are still zero.
            if (width == 0.0f && height == 0.0f)
            {
                width = sprite.width;
                height = sprite.height;
            }
        }
    }
}

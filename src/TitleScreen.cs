using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Fenestro.Entities;

namespace Fenestro
{
    public class TitleScreen
    {
        private Sprite2D logo; // Studio logo
        private SpriteFont font; // Font for the title
        public float titleTime = 5.0f; // Timer for the title's display length
        private float fadeAlpha = 1.0f; // Alpha for the title fade in/out

        private bool playedBoom = false; // Whether or not boom sound has been played or not
        private bool startedMusic = false; // Wether or not level music has been started

        public void LoadContent(ContentManager content, GraphicsDevice g)
        {
            logo = new Sprite2D("pigeon_bordered", content, g);
            font = content.Load<SpriteFont>("Fonts/titlefont");
        }

        // Resets all values in the title screen
        public void Reset()
        {
            titleTime = 5.0f;
            fadeAlpha = 1.0f;
            playedBoom = false;
            startedMusic = false;
        }

        public void Update(KeyboardState keys, float dt)
        {
            // Setting sound variables for fade
            SoundManager.SetMusicVolume(MathHelper.Clamp(1.0f - fadeAlpha, 0.0f, 1.0f));
            if (SoundManager.ambientSound != null)
                SoundManager.ambientSound.Volume = MathHelper.Clamp(1.0f - fadeAlpha, 0.0f, 1.0f);

            // play boom sound at the start only
            if (!playedBoom)
            {
                playedBoom = true;
                SoundManager.Play(SoundManager.SFXSelection.boomSound);
            }

            // Timer logic
            titleTime -= dt;
            if (titleTime < 1.0f)
            {
                if (!startedMusic)
                {
                    startedMusic = true;
                    WorldControl.game.CurrentLevel.startPlayingMusic();
                }

                fadeAlpha = Math.Max(0, titleTime); // Begin fading
            }
            if (titleTime < 0)
            {
                WorldControl.game.displayTitleScreen = false; // End the title screen
            }
        }
        public void Draw(GameTime gameTime, SpriteBatch b, GraphicsDeviceManager g)
        {
            b.Begin(SpriteSortMode.Deferred, null, null, null, null, null, WorldControl.game.letterBoxMatrix);

            LineBatch.DrawRectangle(b, Color.Black, new Vector2(0, 0), WorldControl.game.GAME_WIDTH, WorldControl.game.GAME_HEIGHT, 0);

            // Draw logo, centered with fade
            Vector2 origin = new Vector2(logo.getTexture().Width / 2f, logo.getTexture().Height / 2f);
            b.Draw(logo.getTexture(), new Vector2(WorldControl.game.GAME_WIDTH / 2, WorldControl.game.GAME_HEIGHT / 2), null, Color.White * fadeAlpha, 0, origin, 0.5f, SpriteEffects.None, 0);  
            
            // Draws title text
            Vector2 pos = new Vector2(WorldControl.game.GAME_WIDTH / 2, 25); // Top portion
            Vector2 size = font.MeasureString("NORTHWIND");
            int centerOffset = (int)(size.X / 2);
            b.DrawString(font, "NORTHWIND", new Vector2(pos.X - centerOffset, pos.Y), Color.White * fadeAlpha);
            pos = new Vector2(WorldControl.game.GAME_WIDTH / 2, 575); // Bottom portion
            size = font.MeasureString("INTERACTIVE");
            centerOffset = (int)(size.X / 2);
            b.DrawString(font, "INTERACTIVE", new Vector2(pos.X - centerOffset, pos.Y), Color.White * fadeAlpha);
            
            b.End();
        }
    }
}

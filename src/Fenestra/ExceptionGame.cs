/*
 * Fallback game shown after a crash: a 1280x720 window with a blue background, a crash image, a
 * centred heading and the exception text, closed by any key or by Start, A, B or Back on the first
 * gamepad.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fenestro.Entities;

namespace Fenestra
{
    public class ExceptionGame : Game
    {
        private readonly Exception exception;
        SpriteBatch batch;
        SpriteFont font;
        SpriteFont title;
        Sprite2D crash;

        public ExceptionGame(Exception e)
        {
            // The manager registers itself with the game when constructed, so no reference to it
            // is kept.
            new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = 1280,
                PreferredBackBufferHeight = 720
            };
           
			exception = e;

            // Content loading
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Fonts/narrativefont");
            title = Content.Load<SpriteFont>("Fonts/titlefont");
            crash = new Sprite2D("crash", Content, GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Checked on every update, so a key still held when this game starts closes it on the
            // first frame.
            if (Keyboard.GetState().GetPressedKeys().Count() > 0
                || GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed
                || GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed
                || GamePad.GetState(PlayerIndex.One).Buttons.B == ButtonState.Pressed
                || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                Exit();
            }

        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Blue);
            Vector2 exceptionPos = new Vector2(25, 175);
            batch.Begin();
            // With the origin at the texture centre, the position given is where the image centre
            // lands; at scale 0.5 it is drawn half size, centred at half the viewport width and y
            // = 125.
            Vector2 origin = new Vector2(crash.getTexture().Width / 2f, crash.getTexture().Height / 2f);
            batch.Draw(crash.getTexture(), new Vector2(GraphicsDevice.Viewport.Width / 2, 125), null, Color.White, 0, origin, 0.5f, SpriteEffects.None, 0);
			Vector2 topmid = new Vector2 (GraphicsDevice.Viewport.Width/2, 25);
			Vector2 titleDrawSize = font.MeasureString("Catastrophic Failure");
			// Subtracting half the measured width centres the heading: a 400-pixel-wide string on
			// the 1280-wide viewport starts at x = 440.
			int offset = (int)(titleDrawSize.X/2);
			batch.DrawString(font, "Catastrophic Failure", new Vector2(topmid.X - offset, topmid.Y), Color.White);
            // Full exception text, stack trace included, drawn from (25, 175) without wrapping.
            batch.DrawString(font, exception.ToString(), exceptionPos, Color.White);
            batch.End();
            base.Draw(gameTime);
        }
    }
}

/*
 * While any peek input is held, draws the level layer that is not active through a refraction
 * effect and overlays it at half opacity; when the input is released, the overlay fades out.
 * Update tracks the input and fade state. renderIfNeeded draws the other layer into an offscreen
 * target and then switches back to the backbuffer. drawPeek lays that target over the screen.
 * loadContent must run first, and Update does nothing until the target exists.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fenestro.Entities;
using Fenestra;
namespace Fenestro
{
	public class PeekController
	{
		Texture2D waterfallTexture;

		RenderTarget2D renderTarget;
		SpriteBatch targetBatch;

		bool isPeeking = false;

		Effect refractionEffect;

		bool isFading = false;
		float fadeAlpha = 1.0f;
		float fadeRate = 2.0f;

		public void loadContent(ContentManager content, GraphicsDevice g)
		{
			refractionEffect = content.Load<Effect>("Effects/refraction");
			waterfallTexture = content.Load<Texture2D>("waterfall");

			// The offscreen target matches the game resolution, so it can be drawn at the origin
			// to cover the screen.
			renderTarget = new RenderTarget2D(g, WorldControl.game.GAME_WIDTH, WorldControl.game.GAME_HEIGHT, false, g.DisplayMode.Format, DepthFormat.Depth24);
			targetBatch = new SpriteBatch(renderTarget.GraphicsDevice);
		}

		public void Update(KeyboardState keys, float dt)
		{
			if (renderTarget == null) return;

			// Triggers count as pressed past half travel.
			if (keys.IsKeyDown(Keys.LeftAlt) || GamePad.GetState(PlayerIndex.One).Buttons.LeftShoulder == ButtonState.Pressed
				|| GamePad.GetState(PlayerIndex.One).Triggers.Left > 0.5f || GamePad.GetState(PlayerIndex.One).Buttons.RightShoulder == ButtonState.Pressed
				|| GamePad.GetState(PlayerIndex.One).Triggers.Right > 0.5f || KinectController.kinectPeek)
			{
				isPeeking = true;
				// Alpha resets to 0.5 on every frame the input is held. If the input is pressed
				// during a fade-out, isFading stays set: alpha drops from 0.5 each frame and is
				// reset again, and on release the fade continues from 0.5.
				fadeAlpha = 0.5f;
			}
			else
			{
				if (isPeeking && !isFading)
				{
					isFading = true;
					fadeAlpha = 0.5f;
					isPeeking = false;
				}
			}

			if (isFading)
			{
				// At fadeRate 2, starting from 0.5, the overlay disappears once dt adds up to
				// 0.25.
				fadeAlpha -= dt * fadeRate;
				if (fadeAlpha < 0.0f)
				{
					isFading = false;
					fadeAlpha = 0.0f;
					isPeeking = false;
				}
			}
		}

		public void renderIfNeeded(SpriteBatch b, GraphicsDevice g, GameTime gameTime)
		{
			if (isPeeking || isFading)
			{
				g.SetRenderTarget(renderTarget);
				g.Clear(Color.Black);

				refractionEffect.Parameters["DisplacementScroll"].SetValue(MoveInCircle(gameTime, 0.2f));
				// The camera transform lines the distorted layer up with the world as currently
				// seen.
				b.Begin(SpriteSortMode.Deferred, null, null, null, null, refractionEffect, WorldControl.game.camera.getTransformation(g));
				// Taking one minus the current instance picks the other of two layers numbered 0
				// and 1.
				WorldControl.game.CurrentLevel.drawInstance(b, (1 - WorldControl.game.CurrentLevel.currentInstance));
				b.End();

				g.SetRenderTarget(null);
			}
		}

		public void drawPeek(SpriteBatch b, GraphicsDevice g, float percentage)
		{
			if (isPeeking || isFading)
			{
				b.Begin(SpriteSortMode.Deferred, null, null, null, null, refractionEffect, WorldControl.game.letterBoxMatrix);
				// SpriteBatch binds the drawn texture to slot 0, so the effect's extra texture
				// goes in slot 1. In Deferred mode, drawing happens at End, so setting it after
				// Begin still applies.
				g.Textures[1] = waterfallTexture;
				// The grey tint of 173 dims the layer before fadeAlpha scales it further.
				b.Draw(renderTarget, new Vector2(0.0f, 0.0f), new Color(173, 173, 173) * fadeAlpha);
				b.End();
			}
		}

		/// <summary>
		/// Returns a point on the unit circle. At speed 0.2 radians per second it takes about 31.4
		/// seconds to go around once.
		/// </summary>
		private static Vector2 MoveInCircle(GameTime gameTime, float speed)
		{
			double time = gameTime.TotalGameTime.TotalSeconds * speed;

			float x = (float)System.Math.Cos(time);
			float y = (float)System.Math.Sin(time);

			return new Vector2(x, y);
		}
	}
}

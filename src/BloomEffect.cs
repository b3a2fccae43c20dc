/*
 * Produces a glow pass. PostProcess renders the level's transcendent layer into a full-size scene
 * target, blurs it horizontally and then vertically through two half-resolution targets, and
 * composites the blur with the scene into a final target. Draw then puts that final target on
 * screen through the letterbox matrix with a fade. LoadContent must run before either method,
 * because it creates the sprite batch, the effects and all render targets. Blur weights and
 * offsets are recomputed before each blur pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Fenestro {
    public class BloomEffect {
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Static, so every instance shares it, and the most recent LoadContent call decides which
        /// shader it holds.
        /// </summary>
        public static Effect gaussianBlurEffect;
        private Effect compositeEffect;
        private RenderTarget2D renderTarget1, renderTarget2;
        private RenderTarget2D renderTargetFinal;
        private RenderTarget2D sceneRenderTarget;
        /// <summary>
        /// Passed to ComputeGaussian as the spread. At 50, the weights barely fall off over the few
        /// taps the effect holds.
        /// </summary>
        public readonly float BlurAmount = 50; //amount of blurring in the bloom effect

        /// <summary>
        /// Only checks the argument. All resources come from LoadContent.
        /// </summary>
        public BloomEffect(Game game) {
            if (game == null)
                throw new ArgumentNullException("game");
        }

        //allocates the rendertargets and loads the effects
        public void LoadContent(ContentManager content, GraphicsDevice g) {
            spriteBatch = new SpriteBatch(g);
            gaussianBlurEffect = content.Load<Effect>("Effects/GaussianBlur");
            compositeEffect = content.Load<Effect>("Effects/GlowComposite");

            PresentationParameters pp = g.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;


            //note that we use half the screen resolution because it's not needed to do the blurring at full res
            width /= 2;
            height /= 2;
            // Both half-resolution targets share one size, so either can be the source or
            // destination of a blur pass. For a 1280 x 720 back buffer, each is 640 x 360.
            renderTarget1 = new RenderTarget2D(g, width, height, false, format, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(g, width, height, false, format, DepthFormat.None);
            // The final and scene targets use the fixed game size and a depth buffer, whatever the
            // back buffer size is.
            renderTargetFinal = new RenderTarget2D(g, WorldControl.game.GAME_WIDTH, WorldControl.game.GAME_HEIGHT, false, g.DisplayMode.Format, DepthFormat.Depth24);
            sceneRenderTarget = new RenderTarget2D(g, WorldControl.game.GAME_WIDTH, WorldControl.game.GAME_HEIGHT, false, g.DisplayMode.Format, DepthFormat.Depth24);
        }

        //unloads the rendertargets
        public void UnloadContent() {
            renderTarget1.Dispose();
            renderTarget2.Dispose();
            renderTargetFinal.Dispose();
            sceneRenderTarget.Dispose();
            spriteBatch.Dispose();
        }

        //applies the bloom postprocess over the scene BEFORE the scene is drawn
        public void PostProcess(GameTime gameTime, GraphicsDevice g) {
            // Passes sceneRenderTarget to the level for drawing. Later passes read it as the
            // unblurred scene.
            WorldControl.game.CurrentLevel.drawTranscendent(spriteBatch, sceneRenderTarget);
            // Sampler 1 is where the composite reads the scene. Clamping keeps edge samples from
            // wrapping to the opposite side.
            g.SamplerStates[1] = SamplerState.LinearClamp;

            //first do a horizontal blur
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0.0f);
            // The horizontal pass draws the full-size scene into a half-size target, so it
            // downsamples in the same step. Its step is one texel of the half-size target.
            DrawFullscreenQuad(sceneRenderTarget, renderTarget2, gaussianBlurEffect, IntermediateBuffer.BlurredHorizontally, g);

            //then do a vertical blur at half resolution on the smaller render target
            SetBlurEffectParameters(0.0f, 1.0f / renderTarget1.Height);
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect, IntermediateBuffer.BlurredBothWays, g);

            //combine both effects with the original scene and draw it into a render target
            g.Textures[1] = sceneRenderTarget;
            // The scene sits in texture slot 1 while the blurred image is drawn as slot 0, so the
            // composite effect sees both.
            DrawFullscreenQuad(renderTarget1, renderTargetFinal, compositeEffect, IntermediateBuffer.FinalResult, g);

            //unset the render targets (so they can be set later)
            g.SetRenderTarget(null);
        }

        //Draws the rendertarget -> use in place of spritebatch.draw(texture...) for post processed objects
        public void Draw(GameTime gameTime, GraphicsDevice g, float fadeAlpha) {
            // fadeAlpha multiplies white: 0 hides the result and 1 shows it at full strength.
            // letterBoxMatrix scales the game-size image to the window.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, WorldControl.game.letterBoxMatrix);
            spriteBatch.Draw(renderTargetFinal, new Rectangle(0, 0, WorldControl.game.GAME_WIDTH,
            WorldControl.game.GAME_HEIGHT), Color.White * fadeAlpha);
            spriteBatch.End();
        }

        //draws a full screen quad with the defined effect applied to the source texture and renders it to the specified render target
        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect, IntermediateBuffer currentBuffer, GraphicsDevice g) {
            // Binding the target first makes the inner overload draw into it at the target's own
            // size.
            g.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, currentBuffer);
        }

        //draws the texture with the effect applied over a quad of the given width and height into the currently set render target
        private void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect, IntermediateBuffer currentBuffer) {
            //Begin a sprite batch so we can draw 
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            //Draw texture
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            //end the sprite batch
            spriteBatch.End();
        }

        //helper for setting up the gaussian blur effect
        private void SetBlurEffectParameters(float dx, float dy) {
            EffectParameter weightsParameter, offsetsParameter;
            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];
            // The sample count comes from the effect's SampleWeights array, so the shader decides
            // how many taps are used.
            int sampleCount = weightsParameter.Elements.Count;
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];

            // Each pass of the loop fills a symmetric pair around the centre tap. With 15 samples,
            // indices 1 to 14 hold 7 pairs.
            for (int i = 0; i < sampleCount / 2; i++) {
                float weight = ComputeGaussian(i + 1);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;

                // Offsets of 1.5, 3.5, 5.5 texels fall between texel pairs, so linear filtering
                // blends two texels per tap.
                float sampleOffset = i * 2 + 1.5f;
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Dividing by the total makes the weights sum to 1, which keeps overall brightness
            // unchanged.
            for (int i = 0; i < sampleWeights.Length; i++)
                sampleWeights[i] /= totalWeights;
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        //helper used by SetBlurEffectParameters
        private float ComputeGaussian(float n) {
            float blurAmount = BlurAmount; //changes the amount of blurring

            // n is the tap index, not a texel distance. With BlurAmount 50 the exponent is -n
            // squared / 5000, so tap 7 still weighs about 0.99 of the centre and the blur is close
            // to an even average.
            return (float)(1.0 / Math.Sqrt(2 * Math.PI * blurAmount) * Math.Exp(-(n * n) / (2 * blurAmount * blurAmount)));
        }

        //Enum describing the different intermediate buffers
        public enum IntermediateBuffer {
            /// <summary>
            /// Labels the pass given to DrawFullscreenQuad. PostProcess passes only the last three
            /// values.
            /// </summary>
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }

    }
}

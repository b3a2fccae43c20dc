/*
 * Plays the real engine through the Play helpers and checks level features by what they visibly
 * do: spawned rocks and enemies, placed particle systems, sprite-sheet rows, narrative fades,
 * camera zones, peeking, the bloom pass, level scripts and a script that fails to build. Each test
 * loads a level with Play.Level, which shortens the title screen and runs 100 frames first. The
 * tests then step frames, hold keys or move entities, and read the results. Private state is read
 * by reflection through Play.Field, so renaming a private field breaks these tests even when
 * behaviour is unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Fenestro;
using Fenestro.Entities;
using Fenestro.Entities.Particle_System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Fenestra.Tests
{
    public class LevelThingsTests
    {
        [Fact]
        public void SpawnedRocksBurstIntoSmokeAndSpawnedEnemiesWalkToThePlayer()
        {
            using (Engine game = Play.Level("level2.xml"))
            {
                var entities = game.CurrentLevel.entities;
                // Until stops as soon as the condition holds and then returns it, so 60 is the
                // most frames to wait for the first spawned rock, not a fixed wait.
                Assert.True(game.Until(60, () => entities.OfType<PhysicsEntity>().Any(e => e.isSpawned && e.path == "rock")));
                PhysicsEntity rock = entities.OfType<PhysicsEntity>().First(e => e.isSpawned && e.path == "rock");
                Assert.True(rock.isDangerous && rock.destroyOnContact);
                // The rock must be removed within 120 frames, and its removal must leave a
                // one-time particle system in the entity list at once.
                Assert.True(game.Until(120, () => !entities.Contains(rock)));
                Assert.Contains(entities, e => e is ParticleSystem && ((ParticleSystem)e).oneTime);
                // One-time particle systems must remove themselves within 300 frames.
                Assert.True(game.Until(300, () => !entities.Any(e => e is ParticleSystem && ((ParticleSystem)e).oneTime)));

                // First takes the earliest enemy in entity order. The assertion needs it to move
                // more than 20 px to the left in 60 frames.
                EnemyEntity enemy = entities.OfType<EnemyEntity>().First();
                float x = enemy.pos.X;
                game.Frames(60);
                Assert.True(enemy.pos.X < x - 20);
            }
        }

        [Fact]
        public void PlacedParticleSystemsEmitAndFade()
        {
            using (Engine game = Play.Level("level2.xml"))
            {
                // A live count between 5 and 60, with at least one particle already partly faded,
                // shows that the system has been emitting during the 100 warm-up frames.
                Particle[] particles = Play.Field<Particle[]>(game.Entity("sparks_0"), "particles");
                Assert.InRange(particles.Count(p => p.alive), 5, 60);
                Assert.Contains(particles, p => p.alive && p.alpha < 255);

                // Alpha runs from 255 down: a particle at half of it is drawn half see-through.
                Particle one = particles.First(p => p.alive);
                // Only one particle is kept alive, at the centre of a 16 x 16 target, so the pixel
                // at (8, 8) shows that particle's alpha alone.
                foreach (Particle p in particles)
                    p.alive = false;
                one.alive = true;
                one.position = new Vector2(8, 8);
                one.alpha = 127.5f;
                // The target has a Color surface and no depth buffer. It is cleared to
                // transparent, so any alpha at the sampled pixel comes from the particle.
                RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 16, 16, false, SurfaceFormat.Color, DepthFormat.None);
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Transparent);
                SpriteBatch batch = new SpriteBatch(game.GraphicsDevice);
                batch.Begin();
                game.Entity("sparks_0").draw(batch);
                batch.End();
                game.GraphicsDevice.SetRenderTarget(null);
                // An alpha of 127.5 out of 255 should come out near 128. The 120 to 135 range
                // allows for rounding and blending. The pixels are read from the target's private
                // bitmap field.
                Assert.InRange(Play.Field<System.Drawing.Bitmap>(target, "bitmap").GetPixel(8, 8).A, 120, 135);
            }
        }

        [Fact]
        public void AnEntityPlaysTheRowOfItsSpriteSheetThatItIsSetTo()
        {
            using (Engine game = Play.Level())
            {
                Entity welcome = game.Entity("welcome");
                welcome.path = "waterfall"; // 256 x 256: four rows of four 64 x 64 frames
                welcome.loadContent(game.Content, game.GraphicsDevice);
                welcome.frameWidth = 64;
                welcome.frameHeight = 64;
                // Animation 1 selects the second row, so the frame rectangle's Y must be 1 x 64 =
                // 64.
                welcome.animation = 1;
                // A very short frame time lets the row advance within three frames, which moves X
                // off 0.
                welcome.frameRate = 0.01f;
                welcome.numAnimatedFrames = -1; // the whole row
                game.Frames(3);
                Assert.Equal(64, welcome.sprite.getCurrentFrameRectangle().Y);
                Assert.NotEqual(0, welcome.sprite.getCurrentFrameRectangle().X);
            }
        }

        [Fact]
        public void NarrativeLinesFadeInWhileThePlayerStandsInsideAndOutAfter()
        {
            using (Engine game = Play.Level())
            {
                Entity welcome = game.Entity("welcome");
                // After 30 frames with the player at its start, the line is fully faded in.
                game.Frames(30);
                Assert.Equal(1f, Play.Field<float>(welcome, "fadeAlpha"));
                // At (600, 600) the player is outside the line's area. After 30 frames the fade is
                // only part way, and after 40 more it reaches 0.
                game.player.pos = new Vector2(600, 600);
                game.Frames(30);
                Assert.InRange(Play.Field<float>(welcome, "fadeAlpha"), 0.1f, 0.9f);
                game.Frames(40);
                Assert.Equal(0f, Play.Field<float>(welcome, "fadeAlpha"));
            }
        }

        [Fact]
        public void CameraZonesTakeTheCameraToTheirTarget()
        {
            using (Engine game = Play.Level("level3.xml"))
            {
                // At x 1400 the camera must sit exactly on the zone's target, (1400, 300).
                game.player.pos = new Vector2(1400, 600);
                game.Frames(2);
                Assert.Equal(new Vector2(1400, 300), game.camera.pos);
                game.player.pos = new Vector2(1250, 600); // a quarter into the left blend
                game.Frames(1);
                Assert.InRange(game.camera.pos.Y, 340, 350);
                game.player.pos = new Vector2(2600, 600); // onlyY
                game.Frames(2);
                // Inside the onlyY zone, Y is pinned to 200 while X still follows the player to
                // within 5 px.
                Assert.Equal(200, game.camera.pos.Y);
                Assert.InRange(game.camera.pos.X, 2595, 2605);
            }
        }

        [Fact]
        public void PeekDrawsTheOtherInstanceWhileLeftAltIsHeldThenFades()
        {
            using (Engine game = Play.Level("level1.xml"))
            {
                PeekController peek = Play.Field<PeekController>(game, "peekController");
                // Holding LeftAlt for 10 frames turns peeking on and sets the shader's
                // DisplacementScroll parameter. One frame after release the peek is fading, and 20
                // frames later both flags are off.
                game.Hold(Keys.LeftAlt, 10);
                Assert.True(Play.Field<bool>(peek, "isPeeking"));
                Assert.NotNull(Play.Field<Effect>(peek, "refractionEffect").Parameters["DisplacementScroll"].Value);
                game.Frames(1);
                Assert.True(Play.Field<bool>(peek, "isFading"));
                game.Frames(20);
                Assert.False(Play.Field<bool>(peek, "isPeeking") || Play.Field<bool>(peek, "isFading"));
            }
        }

        [Fact]
        public void GlowingTranscendentalEntitiesAreDrawnIntoTheBloomPass()
        {
            using (Engine game = Play.Level("level3.xml"))
            {
                // The bloom's final render target is reached through two private fields in turn.
                RenderTarget2D glow = Play.Field<RenderTarget2D>(Play.Field<BloomEffect>(game, "bloomEffect"), "renderTargetFinal");
                var pixels = Play.Field<System.Drawing.Bitmap>(glow, "bitmap");
                // glow_0 (650, 520) is 500 px right of the camera's centre; the ground (noGlow) is not there.
                Assert.NotEqual(0, pixels.GetPixel(640 + 500, 520).A);
                Assert.Equal(0, pixels.GetPixel(640, 680).A);
            }
        }

        [Fact]
        public void LevelScriptsRunTheirTriggersAndUpdates()
        {
            using (Engine game = Play.Level("level3.xml"))
            {
                // At x 1850, pressing Up must fire the level script's trigger, and after 60 frames
                // the lift must stand at y 450.
                game.player.pos = new Vector2(1850, 600);
                game.Frames(5);
                game.Tap(Keys.Up);
                game.Frames(60);
                Assert.Equal(450, game.Entity("lift").pos.Y);
            }
            // A second engine on main.xml checks that raising level3Done reaches the script that
            // clears the credits door's two lines within two frames.
            using (Engine game = Play.Level())
            {
                NarrativeEntity text = (NarrativeEntity)game.Entity("creditsDoorText");
                Assert.Equal(2, text.narrativeStrings.Count); // the credits door is locked
                game.CurrentLevel.triggerGlobal("level3Done");
                game.Frames(2);
                Assert.Empty(text.narrativeStrings);
            }
        }

        [Fact]
        public void AScriptThatDoesNotCompilePrintsItsErrorsAndTheLevelStillPlays()
        {
            // Console output is captured so the build errors can be checked. The finally block
            // puts the old writer back even when an assertion fails.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                using (Engine game = Play.Level("broken.xml"))
                {
                    Assert.Contains("-- Errors Building crate --", output.ToString());
                    // A script that failed to build has no script object. Holding Right for 30
                    // frames must still carry the player past x 340, which shows the level keeps
                    // running.
                    Assert.Null(game.Entity("broken").getScriptObject());
                    game.Hold(Keys.Right, 30);
                    Assert.True(game.player.pos.X > 340);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}

/*
 * Checks music and ambient sound, the pause menu, full-screen toggling and the crash screen by
 * playing the real engine. Sound reads SoundManager's private static fields by reflection. Exiting
 * reads the base Game's private exiting flag, and PlayerTests uses it too. Because those
 * SoundManager fields are static, their values outlive each Engine. Choose opens the pause menu
 * with Escape, taps a direction a given number of times and confirms with Enter, so its steps
 * count from the item that is selected when the menu opens.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Fenestro;
using Fenestro.Levels;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Forms;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Fenestra.Tests
{
    public class MenuAndSoundTests
    {
        /// <summary>
        /// If the name matches no private static field, GetField returns null and GetValue then
        /// throws a NullReferenceException.
        /// </summary>
        private static object Sound(string field)
        {
            return typeof(SoundManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static DynamicSoundEffectInstance WorldTrack()
        {
            return (DynamicSoundEffectInstance)Sound("worldTrack");
        }

        internal static bool Exiting(Microsoft.Xna.Framework.Game game)
        {
            return (bool)typeof(Microsoft.Xna.Framework.Game).GetField("exiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        private static void Choose(Engine game, Keys move, int steps)
        {
            // Each Tap takes two frames, so a choice of n steps advances the game by 2n + 4
            // frames. For example, Down once costs 6 frames.
            game.Tap(Keys.Escape);
            for (int i = 0; i < steps; i++)
                game.Tap(move);
            game.Tap(Keys.Enter);
        }

        [Fact]
        public void TitleStartsTheMusicInItsLastSecondAndFadesItIn()
        {
            using (Engine game = Play.Start())
            {
                // Play.Start has already run one frame. Here currentInstance must still be -1, and
                // it must become 0, with the track playing, within 32 more frames.
                game.Frames(4 * 60 - 2);
                Assert.Equal(-1, SoundManager.currentInstance);
                game.Frames(32);
                Assert.Equal(0, SoundManager.currentInstance);
                Assert.Equal(SoundState.Playing, WorldTrack().State);
                // Mid-fade the volume is near half, and the ambient sound must have exactly the
                // same volume. After 31 more frames the track is at full volume.
                Assert.InRange(WorldTrack().Volume, 0.4f, 0.6f);
                Assert.Equal(WorldTrack().Volume, SoundManager.ambientSound.Volume);
                game.Frames(31);
                Assert.Equal(1f, WorldTrack().Volume);
            }
        }

        [Fact]
        public void PauseMenuItemsWork()
        {
            using (Engine game = Play.Level())
            {
                // After walking, Escape opens the pause menu. Holding Right again must leave x
                // unchanged while the menu is showing.
                game.Hold(Keys.Right, 30);
                game.Tap(Keys.Escape);
                float x = game.player.pos.X;
                game.Hold(Keys.Right, 30);
                Assert.Equal(x, game.player.pos.X);

                game.Tap(Keys.Up);
                game.Tap(Keys.Down);
                game.Tap(Keys.Enter); // wrapped round to Resume
                Assert.False(game.isShowingPauseMenu);
                Assert.Equal(SoundState.Playing, WorldTrack().State);

                // Down once from Resume selects the music item. The first choice stops the track
                // and the second starts it again.
                Choose(game, Keys.Down, 1);
                Assert.Equal(SoundState.Stopped, WorldTrack().State);
                Choose(game, Keys.Down, 1);
                Assert.Equal(SoundState.Playing, WorldTrack().State);

                // The current instance is kept before leaving, because WorldTrack reads the field
                // again and will return the new track afterwards.
                DynamicSoundEffectInstance oldTrack = WorldTrack();
                Choose(game, Keys.Down, 2); // Return to Main: main.xml's start, the old track stopped
                game.Frames(130);
                Assert.InRange(game.player.pos.X, 299, 301);
                Assert.Equal(SoundState.Stopped, oldTrack.State);

                // Setting a global first makes the check on the saved file meaningful: after New
                // Game, no true value may remain in it.
                game.CurrentLevel.triggerGlobal("opened");
                Choose(game, Keys.Up, 2); // New Game
                game.Frames(70);
                Assert.True(game.displayTitleScreen);
                Assert.DoesNotContain("true", File.ReadAllText("gamestate.xml")); // doors look their globals up again as false
                Assert.Equal(0f, WorldTrack().Volume); // the music waits for the title's last second

                // The title is shortened to its last second, and 70 frames take the game past it
                // before Quit is chosen.
                game.titleScreen.titleTime = 1.01f;
                game.Frames(70);
                // The file is deleted first, so its presence afterwards shows that Quit Game wrote
                // it.
                File.Delete("gamestate.xml");
                Choose(game, Keys.Up, 1); // Quit Game
                Assert.True(File.Exists("gamestate.xml"));
                Assert.True(Exiting(game));
            }
        }

        [Fact]
        public void F11TogglesFullScreenOutsideTheLevelEditor()
        {
            using (Engine game = Play.Level())
            {
                // In a level the first F11 leaves the game windowed and the second makes it full
                // screen. The editor, started with true, must stay windowed after F11.
                game.Tap(Keys.F11);
                Assert.False(game.graphics.IsFullScreen);
                game.Tap(Keys.F11);
                Assert.True(game.graphics.IsFullScreen);
            }
            using (Engine editor = Play.Start("main.xml", true))
            {
                editor.Tap(Keys.F11);
                Assert.False(editor.graphics.IsFullScreen);
            }
        }

        [Fact]
        public void WalkingLoopsOnceAndDyingSwitchesTrackAndAmbientLoop()
        {
            using (Engine game = Play.Level())
            {
                // playingLoops must hold two entries while Right is held and only one two frames
                // after release.
                IDictionary loops = (IDictionary)Sound("playingLoops");
                game.Hold(Keys.Right, 30);
                Assert.Equal(2, loops.Count);
                game.Frames(2);
                Assert.Single(loops);

                // The ambient instance is kept because the death replaces it. After 120 frames the
                // old one is stopped, a new one plays, track 1's stream has been read from, and
                // currentInstance is 1.
                SoundEffectInstance rain = SoundManager.ambientSound;
                game.player.destroy();
                game.Frames(120);
                Assert.Equal(1, SoundManager.currentInstance);
                Assert.Equal(SoundState.Stopped, rain.State);
                Assert.Equal(SoundState.Playing, SoundManager.ambientSound.State);
                Assert.True(((Stream)Sound("track1Stream")).Position > 0);
                Assert.Equal(SoundState.Playing, WorldTrack().State);
            }
        }

        [Fact]
        public void APastTrackShorterThanThePlayedPresentKeepsPlayingAfterTheSwap()
        {
            // The handler is attached only after the swap, so fed counts only buffer requests made
            // by the short past track over the next 30 frames.
            using (Engine game = Play.Level("shortpast.xml")) // its past track lasts 0.1 s
            {
                game.Frames(30);
                game.player.destroy();
                game.Frames(120);
                int fed = 0;
                WorldTrack().BufferNeeded += delegate { fed++; };
                game.Frames(30);
                Assert.Equal(1, SoundManager.currentInstance);
                Assert.True(fed > 0);
            }
        }

        [Fact]
        public void CrashScreenEndsOnAnyKey()
        {
            // ExceptionGame is built directly, not through Play.Start, so the working directory is
            // set to the test output folder by hand.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(Play).Assembly.Location));
            using (ExceptionGame crash = new ExceptionGame(new Exception("x")))
            {
                // One frame with no input must not exit. A key down, a frame, then a key up must.
                crash.RunOneFrame();
                Assert.False(Exiting(crash));
                Play.Key(Control.FromHandle(crash.Window.Handle), Keys.Space, "OnKeyDown");
                crash.RunOneFrame();
                Play.Key(Control.FromHandle(crash.Window.Handle), Keys.Space, "OnKeyUp");
                Assert.True(Exiting(crash));
            }
        }
    }
}

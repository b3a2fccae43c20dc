/*
 * Runs the game's Engine the way a level editor does and checks the results: a game embedded in a
 * WinForms panel, a free camera moved by keys, a level saved and loaded back, sprite reloading
 * when the window is activated, and script compiling for Xbox. The first test drives Engine.Run
 * itself from a WinForms timer, which sends keys, captures screen pixels and then calls Exit; the
 * others start the game through Play.Start and step it with frame and key helpers. The tests share
 * the process's current directory, the saved.xml and again.xml files written there, and static
 * state in SoundManager and WorldControl. Three private helpers support them: Screen copies pixels
 * from the real display, Activate raises the game form's Activated event by reflection, and
 * MessageShownBy closes the modal box a call opens and returns its text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Fenestro;
using Fenestro.Entities;
using Fenestro.Levels;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Fenestra.Tests
{
    /// <summary>The calls a level editor makes: embedding, free camera, level files, live update, Xbox scripts.</summary>
    public class EditorTests
    {
        [Fact]
        public void EmbeddedEditorDrawsInThePanelWindowedWithMusicAndNoTitle()
        {
            // Relative paths such as Content/ground.png and Content/main.xml resolve against the
            // folder that holds the game's assembly.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(Play).Assembly.Location));
            // Clearing the static ambient sound means the Playing check at the end can only pass
            // on a sound that this run created.
            SoundManager.ambientSound = null;
            // The top-left pixel of the ground texture, as ARGB, is the colour searched for in the
            // panel's captured row.
            int ground = new Bitmap("Content/ground.png").GetPixel(0, 0).ToArgb();
            int[] panelRow = null, ownWindow = null;
            using (Form host = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 300), ClientSize = new Size(1280, 720) })
            using (Panel panel = new Panel { Dock = DockStyle.Fill })
            using (Engine game = new Engine(panel.Handle, true))
            using (Timer timer = new Timer { Interval = 100 })
            {
                host.Controls.Add(panel);
                game.levelString = "Content/main.xml";
                int ticks = 0;
                timer.Tick += delegate
                {
                    // Tick 1 (about 100 ms in) presses F11 and each later tick releases it;
                    // captures start on tick 3, so the assertions see the game after a full F11
                    // press and release.
                    Play.Key(host, Keys.F11, ++ticks == 1 ? "OnKeyDown" : "OnKeyUp");
                    if (ticks < 3)
                        return;
                    // The ground fills the panel's bottom 80 px (rain may cross it); the hidden window shows nothing.
                    panelRow = Screen(panel.PointToScreen(new Point(900, 700)), 100);
                    ownWindow = Screen(Control.FromHandle(game.Window.Handle).PointToScreen(new Point(10, 10)), 10);
                    game.Exit();
                };
                host.Show();
                timer.Start();
                // Run returns once the third tick calls Exit, so the assertions below read what
                // that tick captured.
                game.Run();
                Assert.Contains(ground, panelRow);
                Assert.DoesNotContain(SystemColors.Control.ToArgb(), ownWindow);
                // The game is still windowed after the F11 press sent by the timer.
                Assert.False(game.graphics.IsFullScreen);
                // The viewport matches the host's 1280×720 client area, which the docked panel
                // fills.
                Assert.Equal(new[] { 1280, 720 }, new[] { game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height });
                Assert.False(game.displayTitleScreen);
                Assert.Equal(SoundState.Playing, SoundManager.ambientSound.State);
            }
        }

        [Fact]
        public void FTogglesAFreeCameraMovedByWasd()
        {
            using (Engine game = Play.Start("main.xml", true))
            {
                game.Frames(30);
                Vector2 camera = game.camera.pos;
                game.Tap(Keys.F);
                game.Hold(Keys.D, 10);
                game.Hold(Keys.W, 10);
                // F switches the free camera on; then 10 frames of D and 10 of W move it 50 px
                // right and 50 px up (negative Y), which is 5 px a frame on each axis.
                Assert.Equal(camera + new Vector2(50, -50), game.camera.pos);
                // With the free camera on, 30 frames of Right move the player more than 100 px but
                // leave the camera where WASD put it.
                game.Hold(Keys.Right, 30);
                Assert.Equal(camera + new Vector2(50, -50), game.camera.pos);
                Assert.True(game.player.pos.X > camera.X + 100);
                game.Tap(Keys.F);
                // Turning the free camera off brings it back to within 5 px of the player's X on
                // the same tap.
                Assert.InRange(game.camera.pos.X - game.player.pos.X, -5, 5);
            }
        }

        [Fact]
        public void ASavedLevelLoadsBackTheSameAndSwitchesInstance()
        {
            using (Engine game = Play.Start("editor.xml", true))
            {
                // Every type named by XmlInclude on Level must appear among editor.xml's entities,
                // so the round trip below writes each of those types at least once.
                var format = typeof(Level).GetCustomAttributes<XmlIncludeAttribute>().Select(a => a.Type);
                Assert.Empty(format.Except(game.CurrentLevel.entities.Select(e => e.GetType())));
                Level.serializeToXML(game.CurrentLevel, "saved.xml");
                game.loadLevel("saved.xml", true);
                Level.serializeToXML(game.CurrentLevel, "again.xml");
                // The second save must match the first exactly, except for the level's own path,
                // which the file records: Content/editor.xml in the first save and saved.xml in
                // the second.
                Assert.Equal(File.ReadAllText("saved.xml").Replace("Content/editor.xml", "saved.xml"), File.ReadAllText("again.xml"));

                // World instance 1 disables the lever's physics body and enables the door's;
                // Single also fails if the level holds more than one of either.
                WorldControl.changeWorldInstance(1);
                Assert.Equal(1, WorldControl.getWorldInstance());
                Assert.False(game.CurrentLevel.entities.OfType<LeverEntity>().Single().body.Enabled);
                Assert.True(game.CurrentLevel.entities.OfType<DoorEntity>().Single().body.Enabled);
            }
        }

        [Fact]
        public void ARegisteredSpriteReloadsOnlyAChangedPngOnActivation()
        {
            using (Engine game = Play.Start("main.xml", true))
            {
                Sprite2D sprite = game.CurrentLevel.getEntity("ground").sprite;
                LiveUpdater.registerUpdate(sprite);
                var loaded = sprite.getTexture();
                Activate(game);
                // An activation with the PNG unchanged keeps the very same texture object.
                Assert.Same(loaded, sprite.getTexture());
                // Writing the file's own bytes back leaves its content as it was, yet the next
                // activation loads a new texture, so reloading does not depend on the content
                // differing.
                File.WriteAllBytes(sprite.getPath(), File.ReadAllBytes(sprite.getPath()));
                Activate(game);
                Assert.NotSame(loaded, sprite.getTexture());
            }
            // A copy of the game with no Fenestro folder above it stops looking at the root.
            string deployed = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(deployed);
            File.Copy("Fenestra.exe", Path.Combine(deployed, "Fenestra.exe"));
            MethodInfo find = Assembly.LoadFile(Path.Combine(deployed, "Fenestra.exe")).GetType("Fenestro.LiveUpdater").GetMethod("getRootContentPath");
            // getRootContentPath runs on a pool thread, so a call that never returns fails the
            // test after 5 s instead of hanging it; LoadFile makes the copy's location the
            // temporary folder.
            Assert.True(System.Threading.Tasks.Task.Run(() => find.Invoke(null, null)).Wait(5000));
            Directory.Delete(deployed, true);
        }

        [Fact]
        public void XboxScriptCompileWantsANameAndFailsHere()
        {
            using (Engine game = Play.Start("main.xml", true))
            {
                Entity ground = game.CurrentLevel.getEntity("ground");
                bool compiled = true;
                // With an empty objectName, the compile stops with a message box asking for a name
                // and returns false.
                ground.objectName = "";
                Assert.StartsWith("Name this object", MessageShownBy(() => compiled = ground.compileScriptForXbox()));
                Assert.False(compiled);
                ground.objectName = "ground";
                // With a name set, compiling still fails in this test environment and reports
                // "Error compiling assembly."
                Assert.Equal("Error compiling assembly.", MessageShownBy(() => compiled = ground.compileScriptForXbox()));
                Assert.False(compiled);
            }
        }

        /// <summary>A row of pixels (ARGB) as the screen shows them.</summary>
        private static int[] Screen(Point from, int width)
        {
            using (Bitmap shot = new Bitmap(width, 1))
            {
                // CopyFromScreen reads what the display shows, so anything covering the window at
                // that moment ends up in the row.
                Graphics.FromImage(shot).CopyFromScreen(from, Point.Empty, shot.Size);
                return Enumerable.Range(0, width).Select(x => shot.GetPixel(x, 0).ToArgb()).ToArray();
            }
        }

        private static void Activate(Engine game)
        {
            // Calls the protected Form.OnActivated on the game's form, which raises its Activated
            // event as a real activation would, without the window having to take focus.
            typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Control.FromHandle(game.Window.Handle), new object[] { EventArgs.Empty });
        }

        /// <summary>Makes the call, closes the message box it opens and returns that box's text.</summary>
        private static string MessageShownBy(Action call)
        {
            string text = null;
            using (Timer timer = new Timer { Interval = 50 })
            {
                // The modal box's own message loop keeps the timer ticking while call() is blocked
                // inside it; ticks that find no modal form do nothing.
                timer.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (box == null)
                        return;
                    // The text is read by reflection from a private field named msgbox_text on the
                    // box's type; a box type without that field makes GetField return null and
                    // this line throw.
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();
                call();
            }
            // The result is null when the call opened no modal box.
            return text;
        }
    }
}

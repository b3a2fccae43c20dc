using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Fenestro;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Fenestra.Tests
{
    /// <summary>
    /// Starts the real Engine from the output folder, as Program does, and plays it frame by frame
    /// with keys pressed through the window's own key events.
    /// </summary>
    public static class Play
    {
        public static Engine Start(string level = "main.xml", bool isLevelEditor = false)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(Play).Assembly.Location));
            File.Delete("gamestate.xml");
            Engine game = new Engine(isLevelEditor);
            game.levelString = game.Content.RootDirectory + "/" + level;
            game.RunOneFrame();
            return game;
        }

        /// <summary>Starts a level and plays through the title screen, shortened to its last second.</summary>
        public static Engine Level(string level = "main.xml")
        {
            Engine game = Start(level);
            game.titleScreen.titleTime = 1.01f;
            game.Frames(70);
            return game;
        }

        public static void Frames(this Engine game, int count)
        {
            for (int i = 0; i < count; i++)
                game.RunOneFrame();
        }

        /// <summary>Holds a key for the given number of frames, then lets it go.</summary>
        public static void Hold(this Engine game, Keys key, int frames)
        {
            Key(game, key, "OnKeyDown");
            game.Frames(frames);
            Key(game, key, "OnKeyUp");
        }

        public static void Tap(this Engine game, Keys key)
        {
            game.Hold(key, 1);
            game.Frames(1);
        }

        public static void Key(Microsoft.Xna.Framework.Game game, Keys key, string handler)
        {
            Control window = Control.FromHandle(game.Window.Handle);
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window, new object[] { new KeyEventArgs((System.Windows.Forms.Keys)key) });
        }
    }
}

using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Fenestro;
using Fenestro.Entities;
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
            Fenestro.Levels.Level.globals.Clear();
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
            game.Frames(100);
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
            Control window = Control.FromHandle(game.Window.Handle);
            Key(window, key, "OnKeyDown");
            game.Frames(frames);
            Key(window, key, "OnKeyUp");
        }

        public static void Tap(this Engine game, Keys key)
        {
            game.Hold(key, 1);
            game.Frames(1);
        }

        /// <summary>Reads a private field of the game's own code, where nothing public shows it.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Plays until the condition holds, at most the given number of frames.</summary>
        public static bool Until(this Engine game, int frames, System.Func<bool> condition)
        {
            for (int i = 0; i < frames && !condition(); i++)
                game.RunOneFrame();
            return condition();
        }

        public static Entity Entity(this Engine game, string name)
        {
            return game.CurrentLevel.getEntity(name);
        }

        /// <summary>Raises a key event (handler "OnKeyDown" or "OnKeyUp") on a window.</summary>
        public static void Key(Control window, Keys key, string handler)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window, new object[] { new KeyEventArgs((System.Windows.Forms.Keys)key) });
        }
    }
}

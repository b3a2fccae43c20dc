/*
 * Starts the engine on main.xml under the content root. With a debugger attached, exceptions
 * propagate so the debugger stops on them; otherwise any exception from building or running the
 * engine is caught and shown by ExceptionGame.
 */
using System;

namespace Fenestro
{
    static class Program
    {
        public static Engine game;

        static void Main(string[] args)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                using (game = new Engine(false))
                {
                    game.levelString = game.Content.RootDirectory + "/main.xml";
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (game = new Engine(false))
                    {
                        game.levelString = game.Content.RootDirectory + "/main.xml";
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    using (var game = new Fenestra.ExceptionGame(e))
                        game.Run();
                }
            }
        }
    }
}

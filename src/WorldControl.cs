using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Fenestro.Entities;
using Fenestro.Levels;

namespace Fenestro
{
    public static class WorldControl
    {
        public static Engine game; // For assets and such, **INSTANCE VARIABLES CANNOT BE SET UP THIS WAY**
        public static Level level; // For instance variables, read warning above

        private static bool spacePressed; // space previously pressed
        private static bool enterPressed;
        private static bool isF11Pressed; // To toggle fullscreen only once per press

        // Set up instance
        public static void Init(Level l, Engine gameV)
        {
            level = l;
            game = gameV;

            spacePressed = false;
            enterPressed = false;

            isF11Pressed = false;
        }      
        // Change instance for deserializing hot spots entities for level editors
        public static void changeWorldInstance(int instance)
        {
            game.CurrentLevel.setInstance(instance);
        }
        public static int getWorldInstance()
        {
            return game.CurrentLevel.getInstance();
        }
        // To be used to update some selected keys, rest in player
        public static void updateKeys()
        {
            // Key controls
            KeyboardState keys = Keyboard.GetState();

            // Fullscreen toggle
            if (keys.IsKeyDown(Keys.F11))
            {
                if (!isF11Pressed)
                {
                    if (!game.isLevelEditor)
                    {
                        game.graphics.ToggleFullScreen();
                        isF11Pressed = true;
                    }
                }
            }
            else
            {
                isF11Pressed = false;
            }

            KeyboardState keyboard = Keyboard.GetState();

            // Spawn object
            if (keyboard.IsKeyDown(Keys.Space) && game.isLevelEditor)
            {
                if (!spacePressed)
                {
                    spacePressed = true; // do stuff on press
                }
            }
            else
            {
                spacePressed = false;
            }

            // Pause Game
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
            {
                if (!enterPressed)
                {
                    game.isShowingPauseMenu = true;
                    enterPressed = true;
                    SoundManager.Play(SoundManager.SFXSelection.stabInSound);
                }
            }
            else
            {
                enterPressed = false;
            }
        }
    }
}

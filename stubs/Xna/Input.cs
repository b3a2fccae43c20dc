/*
 * Stand-in for XNA's keyboard and game pad input. The keyboard state comes from the key events
 * of the window that shows the game (XNA's Keys values are the Windows key codes; Alt arrives as
 * Menu and counts as LeftAlt). No game pad is connected: every button is released, the sticks
 * and triggers rest at zero, and vibration does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        Enter = 13, Escape = 27, Space = 32, Left = 37, Up = 38, Right = 39, Down = 40,
        A = 65, D = 68, F = 70, P = 80, S = 83, W = 87, F11 = 122, LeftAlt = 164
    }

    public enum ButtonState { Released, Pressed }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        internal KeyboardState(Keys[] pressed)
        {
            this.pressed = pressed;
        }

        public bool IsKeyDown(Keys key) { return pressed.Contains(key); }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
        public Keys[] GetPressedKeys() { return (Keys[])pressed.Clone(); }
    }

    public static class Keyboard
    {
        private static readonly HashSet<Keys> pressed = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            return new KeyboardState(pressed.ToArray());
        }

        /// <summary>Follows the key events of a window; keys held when it loses focus are let go.</summary>
        internal static void Watch(Form window)
        {
            window.KeyPreview = true;
            window.KeyDown += (sender, e) => pressed.Add(ToXna(e.KeyCode));
            window.KeyUp += (sender, e) => pressed.Remove(ToXna(e.KeyCode));
            window.Deactivate += (sender, e) => pressed.Clear();
        }

        private static Keys ToXna(System.Windows.Forms.Keys key)
        {
            return key == System.Windows.Forms.Keys.Menu ? Keys.LeftAlt : (Keys)key;
        }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState Back { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
        public ButtonState LeftShoulder { get { return ButtonState.Released; } }
        public ButtonState RightShoulder { get { return ButtonState.Released; } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
    }

    public struct GamePadTriggers
    {
        public float Left { get { return 0; } }
        public float Right { get { return 0; } }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return false;
        }
    }
}

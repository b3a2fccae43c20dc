/*
 * Shows a pause overlay with the title sprite and five menu entries, moved by arrow keys, D-pad or
 * left stick and confirmed with Enter or A. Update acts on each input once per press: a flag is
 * set on the first frame an input is down and cleared only when it is released. Confirming runs
 * the chosen action, then closes the menu through WorldControl.game.isShowingPauseMenu and puts
 * the cursor back on the first entry. LoadContent must run before Update or Draw, which both use
 * the loaded sprite and font.
 */
using System;
using System.Linq;
using Fenestro;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Fenestro.Entities;
using Fenestro.Levels;

namespace Fenestro
{
    class PauseMenu
    {
        private Sprite2D title; // The word "title"
        private SpriteFont font; // Font for the title
        private int selectedMenuItem = 0; // Selected pause menu item
        /// <summary>
        /// Entry order must match the case numbers in Update's switch, and the wrap-around
        /// arithmetic relies on menuItems.Length.
        /// </summary>
        private string[] menuItems = new string[] { "Resume", "Toggle Music", "Return to Main", "New Game", "Quit Game"}; // Pause menu item choices
        private bool upPressed; // Just pressed up
        private bool downPressed; // Just pressed down
        /// <summary>
        /// Being static, this flag is shared by every PauseMenu and can be changed by other code;
        /// while it is true, Enter or A does nothing until released.
        /// </summary>
        public static bool enterPressed; // Just pressed enter
        public static bool backPressed; // Just pressed back

        private readonly int TEXT_LINE_SPACING = 75; // Spacing in between menu items
        private readonly Color selectedColor = Color.Salmon; // Item is selected
        private readonly Color textColor = Color.White; // Normal text color

        // Fade in/out variables
        private Color fadeColor = Color.Black;
        /// <summary>
        /// Scales the overlay, the text and the shadows, so the game stays partly visible under a
        /// 75% black layer.
        /// </summary>
        private float fadeAlpha = 0.75f;
        public void LoadContent(ContentManager content, GraphicsDevice g)
        {
            title = new Sprite2D("title", content, g);
            font = content.Load<SpriteFont>("Fonts/menufont");
        }

        public void Update(KeyboardState keys, float dt)
        {
            title.update(dt);

            // Virtual joystick controls
            double angle = Math.Atan2(GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y, GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X); // angle in radians
            // Atan2 gives (-pi, pi]; a stick held straight down, (0, -1), gives -pi/2, which
            // becomes 3pi/2.
            if (angle < 0) angle += MathHelper.TwoPi; // Bump angle into [0, 2 * pi] rather than [-pi, pi]
            float dist = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Length(); // magnitude of displacement from center (tilt strength)


            bool upMove = false;
            bool downMove = false;
            // Up is the sector (pi/4, 3pi/4] and down is (5pi/4, 7pi/4], beyond a 0.1 dead zone; a
            // diagonal at exactly pi/4, such as (0.5, 0.5), counts as neither.
            if (dist > 0.1f && angle > MathHelper.PiOver4 && angle <= 3 * MathHelper.PiOver4) // up
                upMove = true;
            if (dist > 0.1f && angle > 5 * MathHelper.PiOver4 && angle <= 7 * MathHelper.PiOver4) // down
                downMove = true;

            // Up arrow one step
            if (Keyboard.GetState().IsKeyDown(Keys.Up) || GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed || upMove)
            {
                // Without this check, holding the key would move the cursor on every frame.
                if (!upPressed)
                {
                    selectedMenuItem--;
                    // Wraps upward, so pressing up on Resume (0) selects Quit Game (4).
                    if (selectedMenuItem < 0) selectedMenuItem = menuItems.Length - 1;

                    upPressed = true;

                    SoundManager.Play(SoundManager.SFXSelection.cursorSound);
                }
            }
            else
            {
                upPressed = false;
            }

            // Down arrow one step
            if (Keyboard.GetState().IsKeyDown(Keys.Down) || GamePad.GetState(PlayerIndex.One).DPad.Down == ButtonState.Pressed || downMove)
            {
                if (!downPressed)
                {
                    // Wraps downward, so 4 + 1 becomes 0.
                    selectedMenuItem = (selectedMenuItem + 1) % menuItems.Length;

                    downPressed = true;

                    SoundManager.Play(SoundManager.SFXSelection.cursorSound);
                }
            }
            else
            {
                downPressed = false;
            }

            // Selection
            if (Keyboard.GetState().IsKeyDown(Keys.Enter) || GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
            {
                if (!enterPressed)
                {
                    switch (selectedMenuItem)
                    {
                        // Resume needs no action of its own; the steps after the switch close the
                        // menu.
                        case 0: // Resume
                            break;
                        case 1: // Toggle Music
                            SoundManager.toggleMute();
                            break;
                        case 2: // Return to Main
                            // The level reload runs in the callback, only after the fade out
                            // finishes, and then starts the fade back in.
                            WorldControl.game.startFadeOut(Color.Black, delegate()
                            {
                                WorldControl.game.loadLevel(WorldControl.game.Content.RootDirectory + "/main.xml", true);
                                WorldControl.game.startFadeIn(Color.Black, 0.001f, true);
                            }, 0.001f, true);
                            break;
                        case 3: // New Game
                            // Globals are cleared at once, before the fade; the callback then
                            // reloads main.xml and resets the title screen. It also zeroes the
                            // music, which TitleScreen.Update raises again as its fade ends.
                            Level.clearGlobals();
                            WorldControl.game.startFadeOut(Color.Black, delegate()
                            {
                                WorldControl.game.loadLevel(WorldControl.game.Content.RootDirectory + "/main.xml", false);
                                // Reset title screen settings for next fade in
                                WorldControl.game.titleScreen.Reset();
                                WorldControl.game.displayTitleScreen = true;
                                SoundManager.SetMusicVolume(0);
                            }, 0.001f, false);
                            break;
                        case 4: // Save and Quit Game
                            // The game state is saved before Exit so the save is written first.
                            Level.serializeGameState();
                            WorldControl.game.Exit();
                            break;
                    }
                    // Runs for every choice, so each selection also closes the menu and resets the
                    // cursor.
                    WorldControl.game.isShowingPauseMenu = false;
                    selectedMenuItem = 0;
                    enterPressed = true;
                    // Play selection sound
                    SoundManager.Play(SoundManager.SFXSelection.stabOutSound);
                }
            }
            else
            {
                enterPressed = false;
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch b, GraphicsDeviceManager g)
        {
            // The letterbox transform lets all positions below be given in game-resolution pixels.
            b.Begin(SpriteSortMode.Deferred, null, null, null, null, null, WorldControl.game.letterBoxMatrix); // Disables scaling to window

            LineBatch.DrawRectangle(b, fadeColor * fadeAlpha, new Vector2(0, 0), WorldControl.game.GAME_WIDTH, WorldControl.game.GAME_HEIGHT, 0);

            // Center box
            Vector2 titleOrigin = new Vector2(title.getTexture().Width / 2f + 50, 0);
            // The origin sits 50 texture pixels right of center; at scale 0.5 this draws the title
            // 25 screen pixels left of center.
            b.Draw(title.getTexture(), new Vector2(WorldControl.game.GAME_WIDTH / 2, 25), null, Color.White, 0, titleOrigin, 0.5f, SpriteEffects.None, 0);

            // Items start at y 250 and are 75 apart, so the fifth entry lands at y 550.
            Vector2 pos = new Vector2(WorldControl.game.GAME_WIDTH / 2, 250);
            int lineY = 0;
            int itemIterator = 0;
            foreach (string item in menuItems)
            {
                // Half the measured width, truncated to an int, is subtracted from the center to
                // center each entry.
                Vector2 size = font.MeasureString(item);
                int centerOffset = (int)(size.X / 2);

                // Shadow
                b.DrawString(font, item, new Vector2(pos.X - centerOffset + 2, (pos.Y + 2) + lineY), Color.Black * fadeAlpha);

                // Text
                b.DrawString(font, item, new Vector2(pos.X - centerOffset, pos.Y + lineY), (itemIterator == selectedMenuItem ? selectedColor : textColor) * fadeAlpha);
                lineY += TEXT_LINE_SPACING;
                itemIterator++;
            }

            b.End();
        }
    }
}

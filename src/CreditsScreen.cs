/*
 * Scrolling end-credits screen. LoadContent loads the sprites and fonts. Update moves a shared
 * scroll offset upward and fades content in, and Draw renders every block of text and art through
 * one translated sprite batch, so the offset moves all of them together. Blocks are stacked one
 * CREDITS_OFFSET apart below the visible area, so each enters the screen in turn as scrollPos
 * grows more negative. Update also leaves the screen, either quitting the game or loading the main
 * level, and DrawLoading draws a separate loading card into a batch the caller has already begun.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Fenestro.Entities;
using Fenestro.Levels;
using Fenestro;
using String = System.String;

namespace Fenestro
{
    class CreditsScreen
    {
        public  float titleTime = 3;

        /// <summary>
        /// Scroll speed in units per second. With the exit threshold of -7 * 720 = -5040, the
        /// credits run about 5040 / 35 = 144 seconds before leaving on their own.
        /// </summary>
        private readonly float scrollRate = 35;

        /// <summary>
        /// Vertical step between content blocks; each block in Draw is placed at a multiple of
        /// this, so it appears once the scroll has moved that far.
        /// </summary>
        private readonly int CREDITS_OFFSET = 720;
        /// <summary>
        /// Each element is drawn centered as one block, with TEXT_LINE_SPACING added between
        /// elements; line breaks inside an element are laid out by the font.
        /// </summary>
        private string[] creditsItems =
            {
                "\r\n            Northwind Games\r\n                    \r\n              GROUP LEAD\r\n              Alex Rowan\r\n\r\n              PROGRAMMING                ART\r\n              Sam Keller (Lead)          Dana Holt\r\n              Chris Warden\r\n\r\n             SOUND DESIGN                WRITING\r\n              Lee Marsh                        Alex Rowan\r\n                                                     Chris Warden\r\n\r\n                    SPECIAL THANKS:\r\n                        Pat Greene\r\n                        Jordan Vale\r\n                        Robin Ames\r\n                        Example University\r\n                        All the great playtesters.\r\n"
            };
        private readonly int TEXT_LINE_SPACING = 75;
        private readonly Color selectedColor = Color.Salmon;
        private readonly Color textColor = Color.White;


        //Images/Fonts
        Sprite2D logo;
        Sprite2D title;
        Sprite2D pigeon;
        Sprite2D chick;

        SpriteFont titleFont;
        SpriteFont menuFont;

        /// <summary>
        /// Multiplier for text and sprite colors; Update raises it from 0 to 1 over the first
        /// second and then holds it there.
        /// </summary>
        private float fadeAlpha = 0;
        /// <summary>
        /// Vertical translation for the whole scrolling batch; it starts at 0 and only decreases.
        /// </summary>
        private float scrollPos = 0;


        public void LoadContent(ContentManager content, GraphicsDevice g)
        {
            logo = new Sprite2D("pigeon_bordered", content, g);
            title = new Sprite2D("title", content, g);
            pigeon = new Sprite2D("pigeon", content, g);
            chick = new Sprite2D("swordchick", content, g);
            titleFont = content.Load<SpriteFont>("Fonts/titlefont");
            menuFont = content.Load<SpriteFont>("Fonts/menufont");
        }


        #region Update
        public void Update(KeyboardState keys, float dt)
        {
            // For example, at 60 frames per second dt is about 0.0167, which moves content up
            // about 0.58 units per frame.
            scrollPos -= scrollRate * dt;
            fadeAlpha = Math.Min(1f, fadeAlpha + dt);

            // Input is read here directly from the keyboard and gamepad 0.
            KeyboardState keyState = Keyboard.GetState();
            GamePadState gamepadState = GamePad.GetState(0);
            if (keyState.IsKeyDown(Keys.Escape) || gamepadState.Buttons.Back == ButtonState.Pressed)
            {
                // Game state is serialized before Exit, so quitting from the credits keeps
                // progress.
                Level.serializeGameState();
                WorldControl.game.Exit();
            }
            //Exit the screen after certain point.
            if (Keyboard.GetState().IsKeyDown(Keys.Enter) || scrollPos < -7 * CREDITS_OFFSET ||
                GamePad.GetState(0).Buttons.Start == ButtonState.Pressed)
            {
                // Both flags are cleared before the main level loads, so the game stops updating
                // and drawing this screen.
                WorldControl.game.crediting = false;
                WorldControl.game.isDrawingCreditsScreen = false;
                WorldControl.game.loadLevel(WorldControl.game.Content.RootDirectory + "/main.xml", true);
                WorldControl.game.startFadeIn(Color.Black, 0.001f, true);
            }
        }
        #endregion

        #region Draw
        public void Draw(GameTime gameTime, SpriteBatch b, GraphicsDeviceManager g)
        {
            //Draw background
            b.Begin(SpriteSortMode.Deferred, null, null, null, null, null, WorldControl.game.letterBoxMatrix);
            // Fills the whole game area with black under the letterbox transform; it uses its own
            // batch so it does not scroll.
            LineBatch.DrawRectangle(b, Color.Black, new Vector2(0, 0), WorldControl.game.GAME_WIDTH, WorldControl.game.GAME_HEIGHT, 0);
            b.End();

            // The scroll translation is applied before the letterbox matrix, so scrollPos is in
            // game units and every element drawn below moves together.
            b.Begin(SpriteSortMode.Immediate, null, null, null, null, null, Matrix.CreateTranslation(new Vector3(0, scrollPos, 0)) * WorldControl.game.letterBoxMatrix);

            //Draw Titles
            Vector2 center = new Vector2(title.getTexture().Width / 2f + 50, 0);
            // Origin X is half the texture width plus 50, so at scale 0.75 the image sits 37.5
            // units left of true center. It starts just below the first screen at 720 + 25.
            b.Draw(title.getTexture(), new Vector2(WorldControl.game.GAME_WIDTH / 2, 25 + CREDITS_OFFSET), null, Color.White, 0, center, 0.75f, SpriteEffects.None, 0);

            

            //Draw main credits items
            center = new Vector2(WorldControl.game.GAME_WIDTH / 2, 250 + 2*CREDITS_OFFSET);
            int lineY = 0;
            int lineCount = 0;
            Vector2 member_size = new Vector2();
            int x = 0;
            foreach (String name in creditsItems)
            {
                member_size = menuFont.MeasureString(name);
                x = (int)(member_size.X / 2);
                // Centering subtracts half the measured width from the center X. For example, if
                // GAME_WIDTH were 1280, a block 600 wide would start at x = 640 - 300 = 340.
                b.DrawString(menuFont, name, new Vector2(center.X - x, center.Y + lineY), textColor * fadeAlpha);
                lineY = lineY + TEXT_LINE_SPACING;
                lineCount++;
            }
            

            //Draw pigeon
            center = new Vector2(logo.getTexture().Width / 2f, logo.getTexture().Height / 2f);
            // Placed four offsets down and one and a half line spacings (112.5) below mid-screen,
            // and drawn at a third of its size around its own center.
            b.Draw(logo.getTexture(), new Vector2(WorldControl.game.GAME_WIDTH / 2, (WorldControl.game.GAME_HEIGHT / 2) + (1.5f * TEXT_LINE_SPACING) + (4 * CREDITS_OFFSET)), null, Color.White * fadeAlpha, 0, center, 0.333f, SpriteEffects.None, 0);


            //Draw PARTHENON,ENGINE
            center = new Vector2(WorldControl.game.GAME_WIDTH / 2, 25);
            member_size = titleFont.MeasureString("PARTHENON");
            x = (int)(member_size.X / 2);
            // Two title-font words frame the sprite drawn between them, all within the block five
            // offsets down.
            b.DrawString(titleFont, "PARTHENON", new Vector2(center.X - x, center.Y + 5 * CREDITS_OFFSET), Color.White * fadeAlpha);

            
            
            center = new Vector2(chick.getTexture().Width / 2f, chick.getTexture().Height / 2f);
            b.Draw(chick.getTexture(), new Vector2(WorldControl.game.GAME_WIDTH / 2, WorldControl.game.GAME_HEIGHT / 2 + 5 * CREDITS_OFFSET), null, Color.White * fadeAlpha, 0, center, .5f, SpriteEffects.None, 0);

            

            center = new Vector2(WorldControl.game.GAME_WIDTH / 2, 575);
            member_size = titleFont.MeasureString("ENGINE");
            x = (int)(member_size.X / 2);
            b.DrawString(titleFont, "ENGINE", new Vector2(center.X - x, center.Y + 5 * CREDITS_OFFSET ), Color.White * fadeAlpha);


            center = new Vector2(WorldControl.game.GAME_WIDTH / 2, WorldControl.game.GAME_HEIGHT / 2);
            member_size = menuFont.MeasureString("\"Never recreate from your memory.");
            x = (int)(member_size.X / 2);
            // The quote sits six offsets down; its second line is one TEXT_LINE_SPACING below the
            // first, and both are drawn in yellow.
            b.DrawString(menuFont, "\"Never recreate from your memory.", new Vector2(center.X - x, center.Y + 6 * CREDITS_OFFSET), Color.Yellow * fadeAlpha);
            member_size = menuFont.MeasureString("Always imagine new places!\" :)");
            x = (int)(member_size.X / 2);
            b.DrawString(menuFont, "Always imagine new places!\" :)", new Vector2(center.X - x, center.Y + TEXT_LINE_SPACING + 6 * CREDITS_OFFSET), Color.Yellow * fadeAlpha);


            b.End();
        }

        /// <summary>
        /// Does not call Begin or End, so the caller must have begun the batch. The alpha comes
        /// from the caller instead of fadeAlpha, and nothing here is scrolled.
        /// </summary>
        public void DrawLoading(GameTime gameTime, SpriteBatch b, GraphicsDeviceManager g, float fadeAlphaLoading)
        {
            Vector2 center = new Vector2(chick.getTexture().Width / 2f, chick.getTexture().Height / 2f);
            b.Draw(chick.getTexture(), new Vector2(WorldControl.game.GAME_WIDTH / 2, WorldControl.game.GAME_HEIGHT / 2), null, Color.White * fadeAlphaLoading, 0, center, 0.75f, SpriteEffects.None, 0);


            //Draw LOADING
            center = new Vector2(WorldControl.game.GAME_WIDTH / 2, 25);
            Vector2 member_size = titleFont.MeasureString("LOADING...");
            int x = (int)(member_size.X / 2);
            b.DrawString(titleFont, "LOADING...", new Vector2(center.X - x, center.Y), Color.White * fadeAlphaLoading);
        }

        #endregion
    }
}

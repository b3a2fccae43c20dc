/*
 * Holds public static flags and walk forces that other code reads as motion input; PeekController,
 * for example, reads kinectPeek. Update and Draw are empty, so nothing here changes the flags from
 * false or the forces from zero. LoadContent creates a marker sprite, loads the narrative font and
 * makes a blank texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Fenestro;
using Fenestro.Entities;

namespace Fenestra
{
    class KinectController
    {
        #region fields
        /// <summary>
        /// The field is static, so every new instance's constructor overwrites the engine that all
        /// instances share.
        /// </summary>
        public static Engine game;
        public static bool kinectLeft = false;
        public static bool kinectRight = false;
        public static bool kinectUp = false;
        public static bool kinectDown = false;
        public static bool kinectJump = false;
        public static bool kinectPeek = false;

        public static float leftWalkForce = 0.0f;
        public static float rightWalkForce = 0.0f;

        private static Sprite2D sprite;

        private static SpriteFont font;

        /// <summary>
        /// These give the width and height in pixels of the KinectRGB texture, which is 640 by 480.
        /// </summary>
        private static readonly int xMax = 640;
        private static readonly int yMax = 480;

        public Texture2D KinectRGB;

        private float runningAverage = 0.0f;
        private float runningAverage2 = 0.0f;
        private readonly float alpha = 0.1f;
        private readonly float videoScale = 0.33f;
        #endregion

        public KinectController(Engine game)
        {
            KinectController.game = game;
        }

        #region Load Content
        public void LoadContent(ContentManager content, GraphicsDevice g)
        {
            sprite = new Sprite2D("entitySpawnSymbol", content, g);

            font = content.Load<SpriteFont>("Fonts/narrativefont");

            // The texture starts blank and nothing in this class ever writes to it.
            KinectRGB = new Texture2D(g, xMax, yMax);
        }
        #endregion

        #region Update and Draw
        public void Update(KeyboardState keys, float dt)
        {

        }

        public void Draw(GameTime gameTime, SpriteBatch b, GraphicsDeviceManager g)
        {
        }
        #endregion
    }
}

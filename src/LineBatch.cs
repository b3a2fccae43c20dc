/*
 * Draws lines and filled rectangles by stretching a single 1×1 texture through SpriteBatch and
 * tinting it with the given colour. Init must run before either draw method, and the texture's one
 * pixel is set to white on the first draw. Both methods only queue sprite draws, so they must be
 * called between the batch's Begin and End.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fenestro
{
    public static class LineBatch
    {
        static bool _set_data = false;
        static Texture2D _empty_texture;

        public static void Init(GraphicsDevice device)
        {
            _empty_texture = new Texture2D(device, 1, 1, true, SurfaceFormat.Color);
        }

        /// <summary>
        /// Draws at layer depth 0.
        /// </summary>
        public static void DrawLine(SpriteBatch batch, Color color, Vector2 point1, Vector2 point2)
        {
            DrawLine(batch, color, point1, point2, 0);
        }

        public static void DrawLine(SpriteBatch batch, Color color, Vector2 point1, Vector2 point2, float Layer)
        {
            if (!_set_data)
            {
                _empty_texture.SetData<Color>(new Color[] { Color.White });
                _set_data = true;
            }

            // The angle from Atan2 rotates the texture about point1, because the origin is zero,
            // and the x scale stretches the one-pixel texture to the full length at one pixel of
            // thickness. For example, (0,0) to (3,4) gives length 5 and an angle of about 0.927
            // rad.
            float angle = (float)Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
            float length = (point2 - point1).Length();

            batch.Draw(_empty_texture, point1, null, color,
                       angle, Vector2.Zero, new Vector2(length, 1),
                       SpriteEffects.None, Layer);
        }

        public static void DrawRectangle(SpriteBatch batch, Color color, Vector2 pos, float width, float height, float Layer)
        {

            if (!_set_data)
            {
                _empty_texture.SetData<Color>(new Color[] { Color.White });
                _set_data = true;
            }

            // Because the texture is 1×1, the scale is the rectangle's size in pixels, with its
            // top-left corner at pos and no rotation.
            batch.Draw(_empty_texture, pos, null, color,
                       0.0f, Vector2.Zero, new Vector2(width,height),
                       SpriteEffects.None, Layer);
        }
    }
}

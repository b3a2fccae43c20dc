/*
 * Draws one background strip that repeats horizontally and scrolls at its own rate. loadContent
 * builds the sprite from path, update advances it, and draw places two copies side by side.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fenestro.Entities;

namespace Fenestro.ParallaxBackgrounds {
    public class ParallaxLayer {

        public float positionScale { get; set; }

        public String path { get; set; }
        public Sprite2D texture { get; set; }

        public ParallaxLayer() { }

        public ParallaxLayer(String p, float scale) {
            positionScale = scale;
            path = p;
        }

        public void loadContent(ContentManager content, GraphicsDevice g) {
            texture = new Sprite2D(path, content, g);
        }

        public void update(float dt) {
            texture.update(dt);
        }

        public void draw(SpriteBatch b, Vector2 position) {
            if (texture == null)
                return;
            // Keeps (1 - positionScale) of X and adds whole texture widths so the two copies sit
            // next to each other. For example, with width 100, scale 0.5 and X 250, the result is
            // 125 + 100·ceil(1.25) = 325, and the second copy is drawn at 225.
            position.X = position.X * (1f - positionScale) +
                texture.width * (float)(Math.Ceiling(position.X * positionScale / texture.width));
            b.Draw(texture.getTexture(), position, Color.White);
            b.Draw(texture.getTexture(), position - new Vector2(texture.width, 0), Color.White);
        }

    }
}

/*
 * Groups parallax layers and forwards loading, updating and drawing to each one in list order,
 * passing every layer the single shared position set through setPosition.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fenestro.ParallaxBackgrounds
{
    public class ParallaxBackground
    {
        public Vector2 position = Vector2.Zero;
        public List<ParallaxLayer> layers { get; set; }
        public float Multiplier { get; set; }

        public ParallaxBackground()
        {
            // The list starts empty; addLayer appends to it.
            layers = new List<ParallaxLayer>();
        }

        public void loadContent(ContentManager content, GraphicsDevice g)
        {
            foreach (ParallaxLayer pl in layers)
                pl.loadContent(content, g);
        }

        public void setPosition(Vector2 pos)
        {
            position = pos;
        }

        public void addLayer(ParallaxLayer l)
        {
            layers.Add(l);
        }

        /// <summary>
        /// Layers are drawn in list order, so later layers are drawn after earlier ones.
        /// </summary>
        public void draw(SpriteBatch b)
        {
            foreach(ParallaxLayer pl in layers)
                pl.draw(b, position);
        }

        public void update(float dt)
        {
            foreach (ParallaxLayer pl in layers)
                pl.update(dt);
        }
    }
}

/*
 * Spawns decorative leaves just above the top edge of the camera view at a fixed interval of
 * updates, moves them down along a swaying path, and drops them once they pass below the view.
 * Leaves keep moving in every instance, but draw renders them only when the instance mask entry
 * for the current level's instance is true. loadContent must set the sprite before draw, because
 * draw scales by the sprite's size.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using FarseerPhysics.Dynamics;
using Fenestro.Entities;
using FarseerPhysics.Factories;

namespace Fenestro
{
    internal class LeafController
    {
        /// <summary>
        /// angle is the heading used for movement; visualAngle is the tilt used when drawing,
        /// derived from the heading in update.
        /// </summary>
        private class Leaflet
        {
            public Vector2 position;
            public float speed;
            public Color color;

            public float angle;
            public float visualAngle;
            public float leafAngularVel;
            public float direction;

            public Leaflet(Vector2 p, float s, Color col, float a, float omega)
            {
                position = p;
                color = col;
                angle = a;
                visualAngle = a;
                speed = s;
                color = color * (speed/LEAF_SPEED);
                leafAngularVel = omega;
                direction = 1;
            }
        }
        private Engine game;
        private List<Leaflet> leaflets = new List<Leaflet>();
        private World world;
        private bool[] instances;
        static float LEAF_TRANSPARENCY = 0.8f;
        Color LEAF_COLOR = new Color(1f, 1f, 1f, LEAF_TRANSPARENCY);

        /// <summary>
        /// Static so the nested Leaflet constructor can read it without a LeafController instance.
        /// </summary>
        static float LEAF_SPEED = 2.5f;
        float LEAF_SPEED_SPREAD = 0.25f;

        float LEAF_ANGLE_SPREAD = 15;

        float LEAF_ROTATION_SPREAD = 0.15f;

        Vector2 LEAF_SIZE = new Vector2(35f,35f);

        /// <summary>
        /// Speeds and angular velocities are multiplied by dt times 45: at dt = 1/45, a leaf with
        /// speed 2.5 moves 2.5 units per update along its heading.
        /// </summary>
        const float DELTATIME_MULTIPLIER = 45f;

        int leafCounter = 0;
        /// <summary>
        /// Counted in update calls, not time: the counter goes from 0 to 26 over 26 updates and the
        /// 27th spawns, so one batch appears every 27 updates.
        /// </summary>
        int LEAF_COOLDOWN = 25;
        int NUM_LEAVES_TO_ADD = 1;
        int screenWidth;
        int screenHeight;

        [XmlIgnore]
        public Sprite2D sprite = new Sprite2D();
        Random rand;

        public LeafController(Engine game, bool[] validInstances)
        {
            world = game.world;
            screenWidth = game.GAME_WIDTH;
            screenHeight = game.GAME_HEIGHT;
            instances = validInstances;
            this.game = game;
            rand = new Random();
        }

        public virtual void loadContent(String path, ContentManager content, GraphicsDevice g)
        {
            sprite = new Sprite2D(path, content, g);                
        }


        /// <summary>
        /// The heading is uniform in [-LEAF_ANGLE_SPREAD/2, LEAF_ANGLE_SPREAD/2) and the angular
        /// velocity in [-0.075, 0.075).
        /// </summary>
        public void addLeaf()
        {
            float angle = (float)rand.NextDouble() * LEAF_ANGLE_SPREAD - LEAF_ANGLE_SPREAD / 2f;
                // Scales the colour by a random factor between 0.9 and 1.1.
                Color color = Color.Multiply(LEAF_COLOR, 0.9f + (float)rand.NextDouble() * 0.2f);
                float omegaLeaf = (float)rand.NextDouble() * LEAF_ROTATION_SPREAD - LEAF_ROTATION_SPREAD / 2f;
                // x is uniform across the view width centred on the camera; y is one leaf size
                // above the top edge, so a new leaf drifts in rather than appearing on screen.
                Vector2 pos = new Vector2(WorldControl.game.camera.pos.X - screenWidth / 2 + (float)rand.NextDouble() * screenWidth, WorldControl.game.camera.pos.Y - WorldControl.game.GAME_HEIGHT  / 2f - LEAF_SIZE.X);
                // Uniform in [2.375, 2.625).
                float speed = (LEAF_SPEED + (float)rand.NextDouble() * LEAF_SPEED_SPREAD - LEAF_SPEED_SPREAD / 2f);
                leaflets.Add(new Leaflet(pos, speed, color, angle,omegaLeaf));
        }

        public void update(float dt)
        {
            List<Leaflet> removeList = new List<Leaflet>();
            foreach (Leaflet leaf in leaflets)
            {
                leaf.position.X = leaf.position.X + leaf.speed*(float)Math.Cos(leaf.angle) * dt * DELTATIME_MULTIPLIER;
                // Adding speed to speed·sin keeps the vertical step at or above zero, so leaves
                // never rise; the heading only sways them sideways and changes how fast they fall.
                leaf.position.Y = leaf.position.Y + (leaf.speed*(float)Math.Sin(leaf.angle) + leaf.speed) * dt * DELTATIME_MULTIPLIER;
                leaf.angle = leaf.angle + leaf.leafAngularVel*dt* DELTATIME_MULTIPLIER;
                // Wraps the heading into (-π, π], takes its absolute value, subtracts π/2 and
                // halves, which limits the tilt to [-π/4, π/4]: a heading of 0 gives -π/4 and a
                // heading of π/2 gives 0.
                leaf.visualAngle = (Math.Abs(MathHelper.WrapAngle(leaf.angle)) - (float)Math.PI / 2) * 0.5f;

                // remove leaves that ran off the bottom of the screen
                if (leaf.position.Y > screenHeight  / 2f + WorldControl.game.camera.pos.Y + LEAF_SIZE.Y || leaf.position.Y < -100)
                {
                    removeList.Add(leaf);
                }
            }

            // do the actual removing of leaves outside the loop on the list of leaves so that the removing doesn't mess with the iteration
            foreach (Leaflet leaf in removeList)
            {
                leaflets.Remove(leaf);
            }

                // add new leaves at cooldown intervals
                if(leafCounter > LEAF_COOLDOWN)
                {
                    leafCounter = 0;
                    for (int j = 0; j < NUM_LEAVES_TO_ADD; j++)
                    {
                        addLeaf();
                    }
                } else
                {
                    leafCounter++;
                }
        }

        public void draw(SpriteBatch b)
        {
            // Scaling by the sprite's size draws every leaf at 35×35 whatever the texture's size;
            // the centred origin makes the tilt pivot about the middle.
            Vector2 origin = new Vector2(sprite.width / 2f, sprite.height / 2f);
            Vector2 scale = new Vector2(LEAF_SIZE.X / sprite.width, LEAF_SIZE.Y / sprite.height);
            // The current instance indexes the mask directly, so validInstances needs an entry for
            // every instance value the level can be in.
            if (instances[game.CurrentLevel.currentInstance])
            {
                foreach (Leaflet leaflet in this.leaflets)
                {
                    b.Draw(sprite.getTexture(), leaflet.position, sprite.getCurrentFrameRectangle(), leaflet.color, leaflet.visualAngle, origin, scale, SpriteEffects.None, 0);
                }
            }
        }

    }
}

/*
 * Spawns rain streaks just above the screen across the camera's horizontal span, moves them on
 * each update and draws them as lines. When a drop is created, its end point is found by
 * ray-casting its path through the physics world, so it stops at the first obstacle instead of
 * falling through. Drops are drawn only in level instances flagged true in the array passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;

namespace Fenestro
{
    class RainController
    {
        private static float DROP_TRANSPARENCY = 0.2f;
        private static float DROP_SPEED = 25f;
        /// <summary>
        /// Each colour channel is premultiplied by the transparency.
        /// </summary>
        private Color DROP_COLOR = new Color(0.7f * DROP_TRANSPARENCY, 0.7f * DROP_TRANSPARENCY, 0.8f * DROP_TRANSPARENCY, DROP_TRANSPARENCY);
        private float DROP_LENGTH = 200f;
        private float DROP_SPEED_SPREAD = 10f;
        private float DROP_ANGLE_SPREAD = 0.05f;
        /// <summary>
        /// Radians from +X with Y pointing down. Its cosine is small and positive, so drops fall
        /// nearly straight down with a slight rightward lean.
        /// </summary>
        private float DROP_ANGLE = 1.4707963f;
        private int RAIN_COOLDOWN = 1;
        private int NUM_DROPS_TO_ADD = 5;

        private Engine game;
        private World world;
        /// <summary>
        /// Indexed by the level's currentInstance, so it needs an entry for every instance the
        /// level can switch to.
        /// </summary>
        private bool[] instances;
        private int rainCounter = 0;
        private int screenWidth;
        private Random rand;
        private List<RainDrop> drops = new List<RainDrop>();

        public RainController(Engine game, bool[] validInstances)
        {

            world = game.world;
            screenWidth = game.GAME_WIDTH;
            instances = validInstances;
            this.game = game;
            rand = new Random();
        }
        public void addDrop()
        {
            // Angle and speed are spread evenly about their bases: the angle by plus or minus
            // 0.025, and the speed from 20 to 30.
            float dropAngle = DROP_ANGLE + (float)rand.NextDouble() * DROP_ANGLE_SPREAD - DROP_ANGLE_SPREAD / 2;
            Color scaledDropColor = Color.Multiply(DROP_COLOR, (0.9f + (float)rand.NextDouble() * 0.2f));
            // X is chosen anywhere within one screen width centred on the camera. Y starts one
            // drop length above the top.
            Vector2 initialDropPosition = new Vector2(WorldControl.game.camera.pos.X - screenWidth / 2 + (float)rand.NextDouble() * screenWidth, -DROP_LENGTH);
            // The unobstructed path runs 5000 px along the angle.
            Vector2 finalPosition = initialDropPosition + new Vector2(5000f * (float)Math.Cos(dropAngle), 5000f * (float)Math.Sin(dropAngle));
            float speed = DROP_SPEED + (float)rand.NextDouble() * DROP_SPEED_SPREAD - DROP_SPEED_SPREAD / 2;
            Vector2 actualFinalPosition = finalPosition;
            RayCastCallback callback =
                delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
                {
                    // Returning the fraction clips the ray at each hit, so the last call reports
                    // the nearest obstacle. With no hit, the end stays at finalPosition.
                    actualFinalPosition = ConvertUnits.ToDisplayUnits(point);
                    return fraction;
                };
            // The ray is cast in simulation units, and the hit point is converted back to pixels.
            world.RayCast(callback, ConvertUnits.ToSimUnits(initialDropPosition), ConvertUnits.ToSimUnits(finalPosition));

            RainDrop newDrop = new RainDrop(initialDropPosition, actualFinalPosition, speed, scaledDropColor, dropAngle);
            drops.Add(newDrop);
        }
        public void update(float dt)
        {
            List<RainDrop> removed = new List<RainDrop>();
            foreach (RainDrop drop in drops)
            {
                // Each call moves the drop by speed pixels along its angle; dt does not scale
                // this.
                drop.currentPosition.X += drop.speed * (float)Math.Cos(drop.angle);
                drop.currentPosition.Y += drop.speed * (float)Math.Sin(drop.angle);

                // A drop is dropped once it is within one step of its end, so it never overshoots
                // the obstacle.
                if (Vector2.Distance(drop.currentPosition, drop.finalPosition) < drop.speed)
                {
                    // Drops are collected first and removed after the loop, because the list can't
                    // change while it is being enumerated.
                    removed.Add(drop);
                }
            }
            foreach (RainDrop rd in removed)
            {
                drops.Remove(rd);
            }
            // With RAIN_COOLDOWN 1 the counter runs 0, 1, 2, so NUM_DROPS_TO_ADD drops are added
            // on every third call.
            if (rainCounter > RAIN_COOLDOWN)
            {

                rainCounter = 0;
                for (int i = 0; i < NUM_DROPS_TO_ADD; i++)
                    addDrop();
            }
            else
                rainCounter++;
        }
        public void draw(SpriteBatch b)
        {
            if (instances[game.CurrentLevel.currentInstance])
            {
                foreach (RainDrop rd in drops)
                {
                    // When the part left above the end point is shorter than a full streak, the
                    // line stops at finalPosition so it doesn't cross the obstacle.
                    if (DROP_LENGTH * (float)Math.Sin(rd.angle) > rd.finalPosition.Y - rd.currentPosition.Y)
                    {
                        LineBatch.DrawLine(b, rd.color, rd.currentPosition, rd.finalPosition);
                    }

                    else
                    {
                        LineBatch.DrawLine(b, rd.color, rd.currentPosition, new Vector2(rd.currentPosition.X + DROP_LENGTH * (float)Math.Cos(rd.angle),
                            rd.currentPosition.Y + DROP_LENGTH * (float)Math.Sin(rd.angle)));

                    }
                }
            }
        }
        class RainDrop
        {
            public Vector2 currentPosition;
            public Vector2 finalPosition;
            public float speed;
            public Color color;
            public float angle;

            public RainDrop(Vector2 c, Vector2 f, float s, Color col, float a)
            {
                currentPosition = c;
                finalPosition = f;
                color = col;
                angle = a;
                speed = s;
                // Scales the colour by speed relative to DROP_SPEED. Speed 30 gives 1.2 and speed
                // 20 gives 0.8, so faster drops look brighter.
                color = color * (speed / RainController.DROP_SPEED);
            }
        }
    }
}

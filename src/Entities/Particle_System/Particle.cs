/*
 * Holds one particle's position, velocity, acceleration, lifetime, opacity and spin as settable
 * properties; nothing here advances them. The full constructor chains to the default one, so every
 * particle starts dead and fully opaque before its motion values are set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fenestro.Entities.Particle_System
{
    // data model for individual particles
    public class Particle
    {
        public Vector2 position { get; set; }
        public Vector2 velocity { get; set; }
        public Vector2 acceleration { get; set; }

        public bool alive { get; set; }
        public float ttl { get; set; }
        public float alpha { get; set; }

        public float rotation { get; set; }
        public float rotationRate { get; set; }

        public Particle()
        {
            alive = false;
            // A starting alpha of 255 puts opacity on a 0 to 255 scale rather than 0 to 1.
            alpha = 255.0f;
        }

        public Particle(Vector2 position, Vector2 velocity, Vector2 acceleration, float ttl, float rotation, float rotationRate)
            : this()
        {
            this.position = position;
            this.velocity = velocity;
            this.acceleration = acceleration;
            this.ttl = ttl;
            this.rotation = rotation;
            this.rotationRate = rotationRate;
        }

    }
}

/*
 * Emits sprite particles from a fixed-size pool at the entity's position. Each particle moves
 * under constant acceleration, fades by a fixed fraction each update, spins, and dies when its
 * time to live runs out or its alpha falls to 0.1; dead slots are then reused. Continuous systems
 * emit at most one particle each time emitTimer reaches emitRate, while oneTime systems emit only
 * through emitParticles and, once every particle is dead, report canBeDestroyed so Level.update
 * deletes them. The pool is built by the full constructor or, for a level loaded from XML, by
 * deSerialize from the saved numParticles.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerPhysics.Dynamics;
using System.Xml.Serialization;
using FarseerPhysics.Factories;
using System.ComponentModel;
using System.Windows.Forms;


namespace Fenestro.Entities.Particle_System
{
    public class ParticleSystem : Entity
    {
        /// <summary>
        /// Private, so it is never serialized; it is rebuilt in deSerialize.
        /// </summary>
        private Particle[] particles;
        private Random r = new Random();

        [Category("Acceleration"), Description("Acceleration vector of the particles.")]
        public Vector2 acceleration{get; set;}
        [Category("Velocity Min"), Description("Minimum velocity vector of each particle.")]
        public Vector2 velMin { get; set; }
        [Category("Velocity Max"), Description("Maximum velocity vector of each particle.")]
        public Vector2 velMax { get; set; }
        [Category("Particle Time"), Description("Time-to-live (TTL) for each particle.")]
        public float particleTime { get; set; }
        [Category("Number of Particles"), Description("Number of particles.")]
        public int numParticles{get; set;}
        [Category("Alpha Decay Rate"), Description("Alpha transparency decay rate (exponential decay).")]
        public float alphaDecayRate { get; set; }
        /// <summary>
        /// Used as an interval in the units of dt, not as a rate: 0.5 means at most one particle
        /// every 0.5.
        /// </summary>
        [Category("Alpha Decay Rate"), Description("Particle emission rate.")]
        public float emitRate{get;set;}
        [Category("Particle Scale"), Description("Scale factor for particle sprites.")]
        public float particleScale { get; set; }
        [Category("Particle Rotation Rate"), Description("Rotation rate for particle sprites.")]
        public float rotationRate { get; set; }
        /// <summary>
        /// The full constructor sets this to false, so one-time emission has to be switched on
        /// afterwards.
        /// </summary>
        [Category("One Time"), Description("Whether to continuously emit new particles or not.")]
        public bool oneTime { get; set; }

        /// <summary>
        /// Reset to zero rather than reduced by emitRate, so any time past the threshold is
        /// dropped.
        /// </summary>
        private float emitTimer;

        public ParticleSystem()
        {
            ; //For XML Serialization
        }

        //oneTime - one-time particle emission for explosions, etc.
        public ParticleSystem(Vector2 position, String p, int numParticles, Vector2 acceleration
            , Vector2 velMin, Vector2 velMax, float particleTime, float alphaDecayRate, float emitRate, float particleScale, float rotationRate)
            : base(position,p)
        {
            // Every slot starts dead; the random velocity and rotation set here are replaced when
            // the slot is emitted.
            particles = new Particle[numParticles];
            for(int i = 0; i < numParticles; i++){
                particles[i] = new Particle();
                particles[i].position = position;
                particles[i].acceleration = acceleration;
                //Randomly generate the x and y components of velocity.
                particles[i].velocity = new Vector2((float) r.NextDouble() * (velMax.X - velMin.X) + velMin.X , (float) r.NextDouble() * (velMax.Y - velMin.Y) + velMin.Y);
                // Uniform in [0, 2π).
                particles[i].rotation = (float)r.NextDouble() * 2 * (float)Math.PI;
                particles[i].alive = false;  //particles are only alive when they are being used.
                particles[i].alpha = 255;
                particles[i].rotationRate = rotationRate;
            }

            this.acceleration = acceleration;
            this.velMin = velMin;
            this.velMax = velMax;
            this.numParticles = numParticles;
            this.particleTime = particleTime;
            this.alphaDecayRate = alphaDecayRate;
            this.emitRate = emitRate;
            this.particleScale = particleScale;
            this.rotationRate = rotationRate;
            oneTime = false;
        }

        /// <summary>
        /// Each of the n passes takes the first dead slot; once the pool has no dead slot the
        /// remaining passes do nothing, so the number emitted is the smaller of n and the number of
        /// dead particles.
        /// </summary>
        public void emitParticles(int numParticles)
        {

            for (int j = 0; j < numParticles; j++)
            {
                foreach (Particle p in particles)
                {
                    if (!p.alive)
                    {
                        p.ttl = particleTime;
                        p.position = pos;
                        p.acceleration = acceleration;
                        //Randomly generate the x and y components of velocity.
                        p.velocity = new Vector2((float)r.NextDouble() * (velMax.X - velMin.X) + velMin.X, (float)r.NextDouble() * (velMax.Y - velMin.Y) + velMin.Y);
                        p.rotation = (float)r.NextDouble() * 2 * (float)Math.PI;
                        p.alpha = 255;
                        p.alive = true;  //particles are only alive when they are being used.
                        p.rotationRate = rotationRate;
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Every slot is moved and aged each update, alive or not; only the alive flag decides
        /// drawing and reuse.
        /// </summary>
        public override void update(float dt)
        {
            emitTimer += dt;
            foreach (Particle p in particles)
            {
                    //update velocity and position of particle in question.
                    p.velocity = p.velocity + p.acceleration * dt;
                    p.position = p.position + p.velocity * dt;
                    p.ttl -= dt;
                    // The decay is applied per update, not per unit of time: at rate 0.05, alpha
                    // is 255·0.95¹⁰ ≈ 152.7 after 10 updates and first drops to 0.1 or below after
                    // 153.
                    p.alpha = p.alpha * (1 - alphaDecayRate);
                    p.rotation += p.rotationRate*dt;
                    //particles ded once ttl expires (or before it expires if higher alpha-rate), so set alive to false and make particle invisible.
                    if ((particleTime > 0 && p.ttl <= 0) || p.alpha <= 0.1)
                    {
                        p.alive = false; //particle is dead once ttl hits zero
                    }
            }

            //Emit new particles
            if (!oneTime && emitTimer >= emitRate){
                emitTimer = 0;
                foreach (Particle p in particles)
                {
                    if (!p.alive)
                    {
                        p.ttl = particleTime;
                        p.position = pos;
                        p.acceleration = acceleration;
                        //Randomly generate the x and y components of velocity.
                        p.velocity = new Vector2((float)r.NextDouble() * (velMax.X - velMin.X) + velMin.X, (float)r.NextDouble() * (velMax.Y - velMin.Y) + velMin.Y);
                        p.rotation = (float)r.NextDouble() * 2 * (float)Math.PI;
                        p.alpha = 255;
                        p.alive = true;  //particles are only alive when they are being used.
                        p.rotationRate = rotationRate;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Centring the origin makes each particle rotate about its middle; all particles share the
        /// entity's texture and layer depth.
        /// </summary>
        public override void draw(SpriteBatch b)
        {
            foreach (Particle p in particles)
            {
                if (p.alive)
                {
                    Vector2 origin = new Vector2(sprite.getTexture().Width / 2f, sprite.getTexture().Height / 2f);
                    b.Draw(sprite.getTexture(), p.position, null, Color.White * (p.alpha / 255f), p.rotation, origin, particleScale, SpriteEffects.None, layerDepth);
                }
            }
        }

        /// <summary>
        /// A continuous system never reports true. A one-time system reports true whenever no
        /// particle is alive, including before it has emitted anything, because the pool starts out
        /// dead.
        /// </summary>
        public bool canBeDestroyed()
        {
            if (!oneTime)
                return false;
            foreach (Particle p in particles)
            {
                if (p.alive)
                    return false;
            }
            return true;
        }

        //Initializes particles from parent deSerialize
        public override void deSerialize(World w){
            // The base call comes first because the pool is seeded from pos, which it restores;
            // numParticles comes from the XML.
            base.deSerialize(w); //Call deSerialize of parent Entity
            particles = new Particle[numParticles];
            for (int i = 0; i < numParticles; i++)
            {
                particles[i] = new Particle();
                particles[i].position = pos;
                particles[i].acceleration = acceleration;
                //Randomly generate the x and y components of velocity.
                particles[i].velocity = new Vector2((float)r.NextDouble() * (velMax.X - velMin.X) + velMin.X, (float)r.NextDouble() * (velMax.Y - velMin.Y) + velMin.Y);
                particles[i].rotation = (float)r.NextDouble() * 2 * (float)Math.PI;
                particles[i].alive = false;  //particles are only alive when they are being used.
                particles[i].alpha = 255;
                particles[i].rotationRate = rotationRate;
            }
        }
    }
}

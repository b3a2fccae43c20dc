using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using System.ComponentModel;
using System.Xml.Serialization;
using Fenestro.Entities.Particle_System;

namespace Fenestro.Entities
{
    public class PhysicsEntity : Entity
    {
        protected bool isContacting; // For physics collision responses. Inheriting classes that need to know if they are touching something.
        protected bool isSliding;
        protected int timeContacting; // Frames that you have been in contact
        protected bool m_isStatic = false;
        protected float m_rotation = 0;

        [XmlIgnore]
        public Body body { get; set; } // FarseerPhysics Rigid Body

        protected World world { get; set; } // FarseerPhysics World

        [Category("PhysicsEntity Property"), Description("Boolean flag indicating whether the physics object will kill the player or not.")]
        public bool isDangerous { get; set; } // Is the physicsEntity dangerous

        [Category("PhysicsEntity Property"), Description("If the entity should be destroyed on contact with another object (think fireball hitting a wall)")]
        public bool destroyOnContact {get; set; } // Flag for determining whether the entity dies on collision or not
        [Category("PhysicsEntity Property"), Description("If the entity should be destroyed on contact with a dangerous object (think object hitting spikes)")]
        public bool destroyOnDangerousContact { get; set; } // Flag for determining whether the entity dies on collision with a dangerous object or not
        [Category("PhysicsEntity Property"), Description("Should the entity respawn when destroyed?")]
        public bool respawnOnDestroy {get; set; } // Flag for determining whether the object should respawn instead of being destroyed

        [Category("Dimensions"), Description("Width of the physics object buffer zone in pixels")]
        public int widthBuffer {get; set; }
        [Category("Dimensions"), Description("Height of the physics object buffer zone in pixels")]
        public int heightBuffer {get; set; }

        public override float rotation
        {
            get { return body.Rotation; }
            set
            {
                if (body != null)
                    body.Rotation = value;
                else
                    m_rotation = value;
            }
        }
        [Category("Is Static"), Description("Boolean flag indicating whether the object is a static physics object.")]
        public bool isStatic
        {
            get { return m_isStatic; }
            set
            {
                m_isStatic = value;
                if (body != null)
                    body.BodyType = value ? BodyType.Static : BodyType.Dynamic;
            }
        }
        [Category("Density"), Description("Density of the physics object.")]
        public float density { get; set; }

        // Temporary holder for position when FarseerPhysics rigid body is null
        public override Vector2 pos
        {
            set { if (body != null) body.Position = ConvertUnits.ToSimUnits(value); else deserializedPos = value; }
            get { if (body == null) return deserializedPos; else return ConvertUnits.ToDisplayUnits(body.Position); }
        }

        public PhysicsEntity() { }

        // Called when there is a collision between something and this PhysicsEntity
        protected virtual bool onCollide(Fixture f1, Fixture f2, Contact c) 
        {
            if (scriptObject != null)
                if (!scriptObject.onCollide(f1, f2))
                    return false;

            // Ignores door, ladder, lever, and null objects for now
            if (f2.Body.UserData is LadderEntity || f2.Body.UserData is DoorEntity || f2.Body.UserData is LeverEntity || f2.Body.UserData == null)
                return false;

            if (isStatic && f2.Body.UserData is PushButtonEntity)
                return false;      

            isContacting = true;
            timeContacting = 0;

            bool shouldBeDestroyed = false;

            if (destroyOnContact)
                shouldBeDestroyed = true;
            if (destroyOnDangerousContact)
            {
                // Ignore spawned dangerous things; Causes instant death otherwise
                if (((PhysicsEntity)f2.Body.UserData).isDangerous && !((PhysicsEntity)f2.Body.UserData).isSpawned)
                    shouldBeDestroyed = true;
            }

            if (shouldBeDestroyed)
            {
                // Spawn particle system to indicate destruction; Isn't oneTime so it starts and stops automatically after its done
                ParticleSystem p = new ParticleSystem(pos, "smoke", 100, new Vector2(0, -1), new Vector2(-100, -100), new Vector2(100, 100), -5, 0.2f, 0.05f, 0.5f, 0.25f);
                p.worldInstance = WorldControl.game.CurrentLevel.getInstance();
                p.loadContent(WorldControl.game.Content, WorldControl.game.GraphicsDevice);
                p.emitParticles(15);
                p.oneTime = true;
                WorldControl.game.CurrentLevel.addEntity(p);

                // Play sounds on death
                if (!isSpawned)
                {
                    SoundManager.Play(SoundManager.SFXSelection.crashSound);
                    SoundManager.Play(SoundManager.SFXSelection.breakSound);

                    // Vibration for Explosions only
                    GamePad.SetVibration(PlayerIndex.One, 1.0f, 1.0f);
                    WorldControl.game.player.vibrationTimer = 0.2f;
                }

                // Respawn behavior if specified, delete entity otherwise
                if (respawnOnDestroy)
                {
                    pos = deserializedPos;
                    body.Rotation = 0;
                    body.LinearVelocity = Vector2.Zero;
                }
                else
                {
                    WorldControl.game.CurrentLevel.deleteEntity(this);
                }
            }

            return true;
        }
        public virtual void onDestroy()
        {
            //Not override code here since it plays a crash sound that we dont want for bullets, they
            //may be seperated though if we want custom ones
        }
        public virtual void onSeparate(Fixture f1, Fixture f2) // When a collision is no longer occuring
        {
            isContacting = false;
            if (scriptObject != null)
                scriptObject.onSeparate(f1, f2);
        }
        public Body getBody()
        {
            return body;
        }

        // Constructor
        public PhysicsEntity(World w, Vector2 position, float width, float height, float density, string path) : base(position, path)
        {
            this.spriteRotationRate = 0; // No automatic sprite rotation by default on physics entities

            body = BodyFactory.CreateRectangle(w, ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(height), density);
            this.density = density;

            this.width = width;
            this.height = height;
            this.world = w;
            w.RemoveBody(body);
            body = createBody();
        }

        // Update
        public override void update(float dt)
        {
            base.update(dt);

            if (isContacting)
            {
                Vector2 vel = body.LinearVelocity;
                if (vel.Length() > 0.001f && !isSliding) // begin sliding
                    isSliding = true;
                else if (isSliding)
                {
                    // done sliding
                    if (body.LinearVelocity.Length() < 0.001f)
                        isSliding = false;
                }             
            }
            else if (isSliding)
                isSliding = false;
        }

        // Bounding box draw
        public override void drawBoundingBox(SpriteBatch b)
        {
            if (spriteOffScreen())
                return;

            Matrix m = Matrix.CreateRotationZ(rotation);
            LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(-width / 2, -height / 2), m), pos + Vector2.Transform(new Vector2(-width / 2, height / 2), m));
            LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(width / 2, -height / 2), m), pos + Vector2.Transform(new Vector2(width / 2, height / 2), m));
            LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(width / 2, -height / 2), m), pos + Vector2.Transform(new Vector2(-width / 2, -height / 2), m));
            LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(width / 2, height / 2), m), pos + Vector2.Transform(new Vector2(-width / 2, height / 2), m));

            if (widthBuffer != 0 || heightBuffer != 0) 
                if (width + widthBuffer > 0 && height + heightBuffer > 0)
                {
                    LineBatch.DrawLine(b, Color.Blue, pos + Vector2.Transform(new Vector2(-(width + widthBuffer) / 2, -(height + heightBuffer) / 2), m), pos + Vector2.Transform(new Vector2(-(width + widthBuffer) / 2, (height + heightBuffer) / 2), m));
                    LineBatch.DrawLine(b, Color.Blue, pos + Vector2.Transform(new Vector2((width + widthBuffer) / 2, -(height + heightBuffer) / 2), m), pos + Vector2.Transform(new Vector2((width + widthBuffer) / 2, (height + heightBuffer) / 2), m));
                    LineBatch.DrawLine(b, Color.Blue, pos + Vector2.Transform(new Vector2((width + widthBuffer) / 2, -(height + heightBuffer) / 2), m), pos + Vector2.Transform(new Vector2(-(width + widthBuffer) / 2, -(height + heightBuffer) / 2), m));
                    LineBatch.DrawLine(b, Color.Blue, pos + Vector2.Transform(new Vector2((width + widthBuffer) / 2, (height + heightBuffer) / 2), m), pos + Vector2.Transform(new Vector2(-(width + widthBuffer) / 2, (height + heightBuffer) / 2), m));
                }

        }

        // Deserialize
        public override void deSerialize(World w)
        {
            base.deSerialize(w);
            target = WorldControl.game.CurrentLevel.getEntity(targetName);
            world = w;
            body = createBody();
        }

        // Recreates a body in the world
        public virtual void recreateBody()
        {
            Body b = createBody();
            b.Position = body.Position;
            b.Rotation = body.Rotation;
            removeFromWorld();
            body = b;
        }
        // Creates a body for the entity to use
        protected virtual Body createBody()
        {
            // Prevent errors if buffer is too negative
            if (width + widthBuffer <= 0) widthBuffer = 0;
            if (height + heightBuffer <= 0) heightBuffer = 0;

            Body b = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(width + widthBuffer), ConvertUnits.ToSimUnits(height + heightBuffer), density);

            b.BodyType = (m_isStatic ? BodyType.Static : BodyType.Dynamic); 
            b.Position = ConvertUnits.ToSimUnits(deserializedPos);
            b.OnCollision += new OnCollisionEventHandler(onCollide);
            b.OnSeparation += new OnSeparationEventHandler(onSeparate); 

            b.UserData = this;
            b.Rotation = m_rotation;

            b.SleepingAllowed = false;

            b.Friction = 0.5f;
            return b;

        }
        // Removes this PhyscisEntity from the world; Usually for deleting the object
        public virtual void removeFromWorld()
        {
            world.RemoveBody(body);
        }
        // Enable/Disable the PhysicsEntity body
        public virtual void setEnabled(bool enabled)
        {
            body.Enabled = enabled;
        }
    }
}

/*
 * Periodically creates new entities in a level by reflection. The spawnType setter or the
 * constructor picks the class, creationParams lists which of the spawner's settings become
 * constructor arguments and in what order, and update counts calls down to spawnEntity. Each
 * spawned entity takes the spawner's position, world instance and flag; physics entities also get
 * its velocity and behaviour flags before being added to the level. A spawner built by the
 * parameterless constructor spawns nothing until deSerialize supplies the level and resets the
 * countdown.
 */
using System;
using System.ComponentModel;
using System.Linq;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Fenestro;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fenestro.Levels;


namespace Fenestro.Entities
{
    public class EntitySpawner : Entity
    {
        /// <summary>
        /// Class passed to Activator.CreateInstance in spawnEntity; set by the full constructor or
        /// by the spawnType setter.
        /// </summary>
        Type type;
        public enum EntityType
        {
            PhysicsEntity,
            Character
        }
        public enum SpawnType
        {
            PhysEntity = 0,
            Enemy = 1
        }
        [Description("Type of spawned entity")]
        [Category("Spawned Entity Properties")]
        SpawnType mSpawnType;
        public SpawnType spawnType {
            get
            {
                return mSpawnType;
            }
            set
            {
                mSpawnType = value;
                // Setting spawnType replaces type with the class named by an assembly-qualified
                // string, so a spawner loaded without the constructor still learns what to create;
                // Type.GetType returns null when the name cannot be resolved.
                switch(value)
                {
                    case SpawnType.PhysEntity:
                        type = Type.GetType("Fenestro.Entities.PhysicsEntity, Fenestra");
                        break;
                    case SpawnType.Enemy:
                        type = Type.GetType("Fenestro.Entities.EnemyEntity, Fenestra");
                        break;
                }
            }
        }
        [Category("Spawned Entity Properties")]
        [Description("Starting velocity of the spawned entity.")]
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Calls left until the next spawn; it drops by one per update call, whatever dt is.
        /// </summary>
        int spawnCooldown;
        public int spawnInitialDelay { get; set; }
        public int spawnDelay { get; set; }
        [Category("Spawned Entity Properties")]
        [Description("Disable gravity for entity.")]
        public bool disableGravity { get; set; }
        [Category("Spawned Entity Properties")]
        [Description("Width for created entities.")]
        public float newWidth { get; set; }
        [Category("Spawned Entity Properties")]
        [Description("Height for created entities.")]
        public float newHeight { get; set; }
        [Category("Spawned Entity Properties")]
        [Description("Density for created entities.")]
        public float newDensity { get; set; }
        [Description("Path for created entities.")]
        [Category("Spawned Entity Properties")]
        public string newPath { get; set; }
        [Description("Spawned entities are dangerous.")]
        [Category("Spawned Entity Properties")]
        public bool makeDangerous { get; set; }
        [Description("Spawned entities are destroyed on contact with objects.")]
        [Category("Spawned Entity Properties")]
        public bool makeDestroyContact { get; set; }
        [Description("Spawned entities are destroyed on contact with dangerous objects.")]
        [Category("Spawned Entity Properties")]
        public bool makeDestroyDangerous { get; set;}
        /// <summary>
        /// Placeholders in creationParams that spawnEntity swaps for the spawner's own values; once
        /// resolved, their order must match a constructor of type.
        /// </summary>
        public enum SpecialParams
        {
            Width,
            Height,
            Position,
            Sprite,
            Density,
            Path,
            World
        }
        [Category("Spawned Entity Properties")]
        [Description("A list of parameters passed to the constructor of the created object.")]
        public SpecialParams[] creationParams { get; set; }
        /// <summary>
        /// Resolves to (World, Vector2, float, float, float, string), the argument order
        /// LadderEntity's constructor takes.
        /// </summary>
        public static SpecialParams[] physEntityPrototype = { SpecialParams.World, SpecialParams.Position, SpecialParams.Width,
                                                                SpecialParams.Height, SpecialParams.Density, SpecialParams.Path };
        Level level;
        /// <summary>
        /// This is necessary for deserialization from XML, but SHOULD NOT be used!
        /// </summary>
        public EntitySpawner()
        {
        }

        public EntitySpawner(Type t, Vector2 position, int spawnRate, Vector2 vel, string p, Level l, SpecialParams[] creationParameters)
        {
            type = t;
            velocity = vel;
            spawnDelay = spawnRate;
            level = l;
            creationParams = creationParameters;
            pos = position;
            disableGravity = false;
            makeDangerous = false;
            spawnCooldown = spawnInitialDelay;

            // The default values for all values are placeholders!
            newWidth = 50; 
            newHeight = 50; 
            path = "entitySpawnSymbol";
            newPath = p;        
        }
        public override void update(float dt)
        {
            base.update(dt);
            // Example: with spawnDelay 3, a spawn happens on every third call; with spawnDelay 0
            // or below the reset value is already at or under zero, so every call spawns.
            spawnCooldown--;
            if (spawnCooldown <= 0)
            {
                spawnEntity();
                spawnCooldown = spawnDelay;
            }
            
        }

        public void spawnEntity()
        {
            // Level stays null until the full constructor or deSerialize sets it.
            if (level == null)
            {
                return;
            }
            // A fresh object array per spawn, so placeholders are resolved without changing
            // creationParams itself.
            object[] creationObjects = new object[creationParams.Count()];

            creationParams.CopyTo(creationObjects, 0);
            
            //We use a for loop here because will we need to modify the container
            for (int i = 0; i < creationObjects.Count(); i++)
            {
                if (creationObjects[i].GetType().IsEnum) //Should only be a special param
                {
                    SpecialParams sp = (SpecialParams)creationObjects[i];
                    // Example: physEntityPrototype with the constructor defaults becomes [world,
                    // pos, 50f, 50f, newDensity, newPath]. Sprite has no case, so such an entry is
                    // passed on as the enum value.
                    switch (sp)
                    {
                        case SpecialParams.Position:
                            creationObjects[i] = pos;
                            break;
                        case SpecialParams.Width:
                            creationObjects[i] = newWidth;
                            break;
                        case SpecialParams.Height:
                            creationObjects[i] = newHeight;
                            break;
                        case SpecialParams.Path:
                            creationObjects[i] = newPath;
                            break;
                        case SpecialParams.World:
                            creationObjects[i] = WorldControl.game.world; 
                            break;
                        case SpecialParams.Density:
                            creationObjects[i] = newDensity;
                            break;
                    }
                }
            }

                // CreateInstance picks the constructor by the runtime types of the resolved
                // arguments and throws if none matches.
                Entity casted = (Entity)Activator.CreateInstance(type, creationObjects); //Constructing our object
                casted.worldInstance = worldInstance;
                casted.loadContent(WorldControl.game.Content, graphics);
                // Gives the spawned entity the spawn position the same way a loaded entity carries
                // its position.
                casted.deserializedPos = pos; // This bridges the gap in deserialization
                casted.transcedentalFlag = transcedentalFlag; //Works for entity spawned by spawners too!
                casted.isSpawned = true;
                // Velocity and the optional flags apply only to PhysicsEntity and its subclasses;
                // other entities keep their constructor defaults.
                if (casted is PhysicsEntity)
                {
                    ((PhysicsEntity)(casted)).body.LinearVelocity = velocity;
                    if (disableGravity) { ((PhysicsEntity)(casted)).body.IgnoreGravity = true; }
                    if (makeDangerous) { ((PhysicsEntity)(casted)).isDangerous = true; }
                    if (makeDestroyContact) { ((PhysicsEntity)(casted)).destroyOnContact = true; }
                    if (makeDestroyDangerous) { ((PhysicsEntity)(casted)).destroyOnDangerousContact = true; }

                }
                    level.addEntity(casted);
        }
        public override void deSerialize(World w)
        {
            base.deSerialize(w);
            level = WorldControl.game.CurrentLevel;
            // After loading, the first spawn waits spawnInitialDelay update calls.
            spawnCooldown = spawnInitialDelay;
        }
    }
}

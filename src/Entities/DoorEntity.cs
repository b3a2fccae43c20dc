using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using System.ComponentModel;
using FarseerPhysics.Dynamics.Contacts;
using System.Xml.Serialization;

namespace Fenestro.Entities
{
    public class DoorEntity : PhysicsEntity
    {
        [Category("Locked"), Description("Boolean flag indicating whether the door is locked.")]
        public bool locked {get; set;} // Flag for if its locked or not, follows unlockGlobal when that is set

        [Category("Unlocked Sprite Path"), Description("Path of the unlocked 2D sprite.")]
        public string unlockedPath { get; set; } // Path to unlocked sprite 
        [XmlIgnore]
        public Sprite2D unlockedSprite = new Sprite2D(); // Unlocked sprite data

        [Category("Next Level"), Description("Next level to load.")]
        public string nextLevel { get; set; }
        [Category("Unlock Global"), Description("Global variable that unlocks the door.")]
        public string unlockGlobal { get; set; } // Name of the variable that the player unlocks by touching the door

        [Category("Trigger Credits"), Description("Overrides the level changing behavior of the door to display the credits screen instead.")]
        public bool triggerCredits { get; set; }

        public DoorEntity() { } // Deserialize constructor

        // On collide behavior
        protected override bool onCollide(Fixture f1, Fixture f2, Contact c)
        {
            if (scriptObject != null)
                return scriptObject.onCollide(f1, f2);
            else
                return false; // door logic moved to script so doors can display text if locked
        }

        // Constructor
        public DoorEntity(string unlockedPath, World w, Vector2 position, float width, float height, float density, string path) : base(w, position, width, height, density, path)
        {
            this.spriteRotationRate = 0; // No automatic sprite rotation by default on physics entities

            this.unlockedPath = unlockedPath; // Unlocked sprite path
            locked = true; // Starts off locked
            triggerCredits = false; // Doesn't trigger credits
        }

        // Update
        public override void update(float dt)
        {
            base.update(dt);

            // Animate the unlocked sprite to keep it in sync with the 2d sprite of the door (in the case of a faster unlock animation)
            unlockedSprite.setFrameDimensions(frameWidth, frameHeight);
            unlockedSprite.playAnimation(animation, frameRate, numAnimatedFrames);
            unlockedSprite.update(dt);

            // Unlocks the door via the global unlock variable
            if (unlockGlobal != null && unlockGlobal != "")
                locked = (!WorldControl.game.CurrentLevel.lookupGlobal(unlockGlobal)); // opens via global            
        }

        // Draw
        public override void draw(SpriteBatch b)
        {
            if (spriteOffScreen())
                return;

            // Centers the sprite
            Vector2 offset = new Vector2(sprite.width / 2f, sprite.height / 2f);
            Vector2 scalar = new Vector2(width / sprite.width, height / sprite.height);

            // Change sprite based on locked or unlocked state
            if (locked)
                b.Draw(sprite.getTexture(), pos, new Rectangle?(sprite.getCurrentFrameRectangle()), Color.White, rotation + spriteRotation, offset, scalar, SpriteEffects.None, layerDepth);
            else
                b.Draw(unlockedSprite.getTexture(), pos, new Rectangle?(unlockedSprite.getCurrentFrameRectangle()), Color.White, rotation + spriteRotation, offset, scalar, SpriteEffects.None, layerDepth);


            if (drawBoundingBoxFlag)
                drawBoundingBox(b);
        }

        // Loads both sprites
        public override void loadContent(ContentManager content, GraphicsDevice g)
        {
            graphics = g;
            sprite = new Sprite2D(path, content, g);           
            unlockedSprite = new Sprite2D(unlockedPath, content, g);

            if (width == 0 && height == 0)
            {
                width = sprite.width;
                height = sprite.height;
            }
        }
    }
}

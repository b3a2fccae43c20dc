/*
 * A carryable physics item, a key or a poison, that latches onto the player on its first contact.
 * Collision with that player is then ignored and rotation is locked, and each update pins the item
 * to the carrier's position. A key touching a locked door unlocks it and removes itself from the
 * level. While a poison is carried, holding P destroys both the poison and its carrier. Disabling
 * the entity drops the carrier and restores collision and rotation.
 */
using System;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
namespace Fenestro.Entities
{
    public class CarryEntity : PhysicsEntity
    {
        Player carrier = null;
        public enum CarryItemType { Key, Poison };

        [Description("Enum specifying the type of carryable item")]
        [Category("Item Type")]
        public CarryItemType itemType { get; set; }

        /// <summary>
        /// Checks run in order: pickup, then key on door, then the carried case, and only after
        /// that the base handler.
        /// </summary>
        protected override bool onCollide(Fixture f1, Fixture f2, Contact c)
        {
            // Only the first player contact picks the item up; while it is carried, further player
            // contacts fall through to the later checks.
            if (f2.Body.UserData is Player && carrier == null)
            {
                carrier = (Player)f2.Body.UserData;
                SoundManager.Play(SoundManager.SFXSelection.keySound);
                // The item stops colliding with its carrier and is kept upright while held.
                body.IgnoreCollisionWith(carrier.body);
                body.Rotation = 0;
                body.AngularVelocity = 0;
                body.FixedRotation = true;

                return false;
            }

            // This check does not depend on being carried, so a loose key that touches a locked
            // door also unlocks it.
            if (itemType == CarryItemType.Key && f2.Body.UserData is DoorEntity && ((DoorEntity)f2.Body.UserData).locked == true)
            {
                ((DoorEntity)f2.Body.UserData).locked = false;
                SoundManager.Play(SoundManager.SFXSelection.unlockSound);
                WorldControl.game.CurrentLevel.deleteEntity(this);
                return false;
            }

            if (carrier != null) // Don't collide with anything if being carried!
                return false;

            return base.onCollide(f1, f2, c);
        }


        public CarryEntity()
            : base()
        { }


        /// <summary>
        /// The base receives "key", and the switch then sets path by type so poison loads its own
        /// sprite.
        /// </summary>
        public CarryEntity(World w, Vector2 position, float width, float height, float density, CarryItemType type)
            : base(w, position, width, height, density, "key")
        {
            itemType = type;
            switch(type)
            {
                case CarryItemType.Key:
                    path = "key";
                    break;
                case CarryItemType.Poison:
                    path = "poison";
                    break;
            }
        }


        //load the content of the object
        public override void loadContent(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice g)
        {
            this.graphics = g;
            sprite = new Sprite2D(path, content, g);

            // When both sizes are 0, the sprite's own dimensions are used.
            if (width == 0 && height == 0)
            {
                width = sprite.width;
                height = sprite.height;
            }
        }


        public override void update(float dt)
        {
            if (carrier != null)
            {
                // Velocity is zeroed and position copied each frame, so the item moves with the
                // carrier instead of under physics.
                body.LinearVelocity = new Vector2(0, 0);
                pos = carrier.pos;
            }

            if (itemType == CarryItemType.Poison)
            {
                if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P) && carrier != null)
                {
                    this.destroy();

                    carrier.destroy();
                }
            }

            isContacting = false;
            isSliding = false;

            base.update(dt);
        }

        /// <summary>
        /// Dropping the carrier restores collision with it and frees rotation before the base
        /// disables the body.
        /// </summary>
        public override void setEnabled(bool enabled)
        {
            if (!enabled)
            {
                if (carrier != null)
                    body.RestoreCollisionWith(carrier.body);
                carrier = null;
                body.FixedRotation = false;
            }

            base.setEnabled(enabled);
        }


        public override void draw(SpriteBatch b)
        {
            if (spriteOffScreen())
                return;

            Vector2 origin = new Vector2(sprite.width / 2, sprite.height / 2);
            Vector2 scale = new Vector2(width / sprite.width, height / sprite.height);

            b.Draw(sprite.getTexture(), pos, sprite.getCurrentFrameRectangle(), Color.White, body.Rotation, origin, scale, SpriteEffects.None, layerDepth);

            if (drawBoundingBoxFlag)
                drawBoundingBox(b);
            
        }
    }
}

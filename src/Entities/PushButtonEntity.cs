/*
 * Builds a pressable button from two physics bodies: the base body from PhysicsEntity, and a
 * smaller dynamic plunger body tied to it by a prismatic joint that has a motor and translation
 * limits. The constructor, deSerialize and recreateBody each size the plunger from the entity's
 * width and height, create it, and then create the joint, which needs both bodies to exist. Each
 * update reads the joint translation. When the plunger is driven near zero translation, the button
 * fires onTrigger once and plays the button sound. When the plunger returns to the upper limit, it
 * fires onUnTrigger. The plunger ignores collisions with static entities.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fenestro.Levels;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using FarseerPhysics;

namespace Fenestro.Entities
{
    public class PushButtonEntity : PhysicsEntity
    {
        [Category("Mass")]
        [Description("Mass of the button.")]
        public float buttonMass { get; set; }
        [Category("Prismatic Axis")]
        [Description("Normalized vector axis of the prismatic joint used by this button.")]
        public Vector2 buttonPrismaticAxis { get; set; }
        [Category("Motor Speed")]
        [Description("Motor speed of the prismatic joint used by this button.")]
        public float buttonMotorSpeed { get; set; }
        [Category("Max Motor Force")]
        [Description("Maximum motor force of the prismatic joint used by this button.")]
        public float buttonMaxMotorForce { get; set; }
        [Category("Upper Limit")]
        [Description("Upper translational limit of the prismatic joint used by this button.")]
        public float buttonUpperLimit { get; set; }
        [Category("Lower Limit")]
        [Description("Lower translational limit of the prismatic joint used by this button.")]
        public float buttonLowerLimit { get; set; }

        /// <summary>
        /// Plunger body. Whenever the body is rebuilt or deserialized, the old one is removed from
        /// the world before a new one is made.
        /// </summary>
        private PrismaticJoint buttonJoint;
        private Body buttonBody;
        private float buttonBodyWidth;
        private float buttonBodyHeight;
        private Sprite2D buttonSprite;
        /// <summary>
        /// Seconds since creation. It is never reset, so it only delays the first press check until
        /// COOLDOWN_TIME has passed.
        /// </summary>
        private float timer;
        private readonly float COOLDOWN_TIME = .1f;
        /// <summary>
        /// Between the two translation thresholds this flag stays unchanged, so a half-pressed
        /// button neither fires nor releases.
        /// </summary>
        public bool pressed;

        public PushButtonEntity()
        {

        }
        public PushButtonEntity(World w, Vector2 position, float width, float height, float density, string path)
            : base(w, position, width, height, density, path)
        {
            spriteRotationRate = 0;

            buttonPrismaticAxis = new Vector2(0.0f, 1f);
            buttonMotorSpeed = 20f;
            buttonMaxMotorForce = 3.0f;

            // The plunger is 20 px narrower and 10 px shorter than the base. Example: a 100 x 40
            // px button gives an 80 x 30 px plunger, an upper limit of ToSimUnits(20) and a lower
            // limit of ToSimUnits(15).
            buttonBodyWidth = width - 20;
            buttonBodyHeight = height - 10;
            buttonUpperLimit = ConvertUnits.ToSimUnits((height - buttonBodyHeight) * 2.0f);
            buttonLowerLimit = ConvertUnits.ToSimUnits(buttonBodyHeight / 2);

            createButtonBody();
            createButtonJoint();
        }
        public override void update(float dt)
        {
            base.update(dt);
            buttonSprite.setFrameDimensions(frameWidth, frameHeight);
            buttonSprite.playAnimation(animation, frameRate, numAnimatedFrames);
            buttonSprite.update(dt);
            timer += dt;
            if (timer < COOLDOWN_TIME)
                return;
            // A translation within 0.1 of zero counts as pressed. onTrigger and the sound run only
            // on the change from released to pressed, not on every frame the button is held.
            if (Math.Abs(buttonJoint.JointTranslation) < .1)
            {
                if (pressed == false)
                {
                    onTrigger();
                    SoundManager.Play(SoundManager.SFXSelection.buttonSound);
                }

                pressed = true;
            }
            // Release needs the plunger within 0.01 of the upper limit, a much tighter band than
            // the press check.
            if (Math.Abs(buttonJoint.JointTranslation - buttonJoint.UpperLimit) < .01)
            {
                if (pressed == true)
                    onUnTrigger();
                pressed = false;
            }
        }
        public override void recreateBody()
        {
            base.recreateBody();
            // The edited mass applies to the base body only; the plunger keeps the density it was
            // created with.
            body.Mass = buttonMass;
            buttonBodyWidth = width - 20;
            buttonBodyHeight = height - 10;
            // The old plunger and joint are removed before their replacements are made. The limit
            // properties are reused as they stand and are not recomputed from the new size.
            world.RemoveBody(buttonBody);
            createButtonBody();
            world.RemoveJoint(buttonJoint);
            createButtonJoint();
        }
        public override void loadContent(ContentManager content, GraphicsDevice g)
        {
            base.loadContent(content, g);
            buttonSprite = new Sprite2D("buttonPresser", content, g);
        }
        public override void draw(SpriteBatch b)
        {
            // The plunger sprite is centred on its body, stretched to the plunger's pixel size and
            // turned with the body's rotation.
            Vector2 buttonSpriteOrigin = new Vector2(buttonSprite.width / 2f, buttonSprite.height / 2f);
            Vector2 scale = new Vector2(buttonBodyWidth / buttonSprite.width, buttonBodyHeight / buttonSprite.height);

            if (!spriteOffScreen(ConvertUnits.ToDisplayUnits(buttonBody.Position), buttonBodyWidth, buttonBodyHeight))
            {
                b.Draw(buttonSprite.getTexture(), ConvertUnits.ToDisplayUnits(buttonBody.Position), buttonSprite.getCurrentFrameRectangle(),
                    color, buttonBody.Rotation, buttonSpriteOrigin, scale, spriteEffects, layerDepth);
            }
            if (!spriteOffScreen())
            {
                base.draw(b);
            }
        }
	public override void removeFromWorld()
        {
            base.removeFromWorld();
            world.RemoveBody(buttonBody);
        }
        public override void deSerialize(World w)
        {
            base.deSerialize(w);
            // Resolves the trigger target by name, so the target entity must already be in the
            // current level when this runs.
            target = WorldControl.game.CurrentLevel.getEntity(targetName);
            // world is set before the plunger and joint are built, because both are created in it.
            // Dimensions and limits are then recomputed from width and height, replacing any
            // edited limit values.
            world = w;
            buttonBodyWidth = width - 20;
            buttonBodyHeight = height - 10;
            buttonUpperLimit = ConvertUnits.ToSimUnits((height - buttonBodyHeight) * 2.0f);
            buttonLowerLimit = ConvertUnits.ToSimUnits(buttonBodyHeight / 2);
            createButtonBody();
            createButtonJoint();
        }
        public void createButtonJoint()
        {
            // Derives the axis from the base's rotation, overwriting any value set on
            // buttonPrismaticAxis. Rotation 0 gives (0, 1), so the plunger slides along the base's
            // local vertical.
            buttonPrismaticAxis = new Vector2((float)Math.Sin(body.Rotation), (float)Math.Cos(body.Rotation));
            // Zero anchors put the joint at both bodies' origins, so JointTranslation measures the
            // plunger's offset from the base centre along the axis.
            buttonJoint = new PrismaticJoint(buttonBody, body, Vector2.Zero, Vector2.Zero, buttonPrismaticAxis);
            // The motor drives at buttonMotorSpeed with at most buttonMaxMotorForce, so a body
            // pushing harder than that force can move the plunger between the limits.
            buttonJoint.MotorEnabled = true;
            buttonJoint.MotorSpeed = buttonMotorSpeed;
            buttonJoint.MaxMotorForce = buttonMaxMotorForce;
            buttonJoint.LimitEnabled = true;
            buttonJoint.UpperLimit = buttonUpperLimit;
            buttonJoint.LowerLimit = buttonLowerLimit;
            world.AddJoint(buttonJoint);
        }
        public void createButtonBody()
        {
            // Starts the plunger one upper-limit length above the base centre in simulation units,
            // because screen Y grows downward.
            Vector2 buttonPosition = ConvertUnits.ToSimUnits(pos) - new Vector2(0.0f, buttonUpperLimit);
            buttonBody = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(buttonBodyWidth),
                    ConvertUnits.ToSimUnits(buttonBodyHeight), 1.0f, buttonPosition);
            buttonBody.BodyType = BodyType.Dynamic;
            buttonBody.UserData = this;
            // The plunger matches the base's rotation. Sleeping is disabled so the joint motor
            // keeps acting on the plunger even while nothing touches it.
            buttonBody.Rotation = body.Rotation;
            buttonBody.SleepingAllowed = false;
            buttonBody.OnCollision += onCollideButton;
        }
        public override void setEnabled(bool enabled)
        {
            base.setEnabled(enabled);
            // Keeps the plunger's enabled state in step with the base body.
            buttonBody.Enabled = enabled;
        }
        public bool onCollideButton(Fixture f1, Fixture f2, Contact c)
        {
            // Returning false cancels the contact, so the plunger passes through static entities
            // and bodies that belong to no entity.
            if (f2.Body.UserData == null || ((PhysicsEntity)f2.Body.UserData).isStatic)
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Runs the player character, which is driven by keyboard, gamepad and Kinect flags. Each frame it
 * probes for ground, tracks the ladder and door it last touched, turns input into forces or climb
 * velocities, picks animations and walking sounds, and opens doors with fade transitions. Two
 * sprite sets follow the level's current world instance. onCollide records ladder and door
 * contacts and calls destroy on dangerous entities. destroy does not remove the body; it swaps the
 * level instance, plays a red fade and rumbles the pad. The public game field must be set before
 * update or destroy run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Input;
using Fenestra;

namespace Fenestro
{
    public class Player : Fenestro.Entities.Character
    {
        /// <summary>
        /// The cooldown is counted in update calls, not seconds, because update decrements it once
        /// per call.
        /// </summary>
        private Int32 jumpCooldownTime = 50;


        /// <summary>
        /// onGround comes from point probes under the sprite in update, not from collision
        /// callbacks.
        /// </summary>
        private bool onGround { get; set; }
        private bool flipSprite { get; set; }
        private bool isWalking { get; set; }
        private bool wasWalking { get; set; }

        public Engine game;
        public Fenestro.Entities.Sprite2D presentSprite;
        public Fenestro.Entities.Sprite2D pastSprite;

        public String pastSpritePath;
        public String presentSpritePath;

        private Fenestro.Entities.LadderEntity myLadder;
        private Fenestro.Entities.DoorEntity myDoor;
        private String doorLevel;

        private readonly float PRESENT_WALK_FORCE = 5f;
        private readonly float PAST_WALK_FORCE = 5f;
        private readonly float CLIMB_SPEED = 2f;
        private readonly float PLAYER_JUMP_FORCE = 75f;

        private readonly float DAMPING_COEFFICIENT = 0.7f;

        private readonly float pastAnimationRate = 0.04f;
        private readonly float presentAnimationRate = 0.1f;

        private int jumpCooldown;

        /// <summary>
        /// Set to 2 on landing and decremented each update, so a jump is refused for two updates
        /// after touching down.
        /// </summary>
        private int onGroundTimer;
        /// <summary>
        /// Counted in seconds, since update subtracts dt from it, and armed to 0.5 by destroy.
        /// </summary>
        public float vibrationTimer;

        private bool onLadder;
        private bool inDoor;

        // hacky yet nice way to go to credits from script
        public static bool goToCredits = false;

        // First binding
        public static Keys KEY_UP = Keys.Up;
        /// <summary>
        /// The bindings are static, so changing one affects every Player.
        /// </summary>
        public static Keys KEY_DOWN = Keys.Down;
        public static Keys KEY_LEFT = Keys.Left;
        public static Keys KEY_RIGHT = Keys.Right;
        public static Keys KEY_JUMP = Keys.Space;

        public Player(World w, Vector2 position, float width, float height, float density, String pastSpritePath, String presentSpritePath)
            : base(w, position, width, height, density, "")
        {
            onGround = false;
            this.pastSpritePath = pastSpritePath;
            this.presentSpritePath = presentSpritePath;

            // The base constructor is given an empty sprite path, and removeFromWorld is called
            // before createBody so the body in use is the diamond shape built in this class.
            removeFromWorld();
            body = createBody();
        }

        public override void loadContent(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice g)
        {
            // Each sprite sheet gets its own start table and dimension arguments. update decides
            // which of the two is drawn.
            int[] pastStartLocations = { 1, 12, 1, 8 };
            int[] presentStartLocations = { 1, 8, 1, 6 };

            pastSprite = new Fenestro.Entities.Sprite2D(pastSpritePath, content, g, 100, 110, pastStartLocations);
            presentSprite = new Fenestro.Entities.Sprite2D(presentSpritePath, content, g, 100, 100, presentStartLocations);
        }

        protected override bool onCollide(Fixture f1, Fixture f2, FarseerPhysics.Dynamics.Contacts.Contact c)
        {
            base.onCollide(f1, f2, c);

            // Returning false cancels the Farseer contact, so bodies without UserData, ladders,
            // doors and levers are passed through, not collided with.
            if (f2.Body.UserData == null)
            {
                return false;
            }

            // Every tagged body is assumed to hold a PhysicsEntity. A dangerous hit runs destroy
            // and the other entity's onSeparate, then falls through to the type checks and the
            // default solid contact.
            if (((Fenestro.Entities.PhysicsEntity)(f2.Body.UserData)).isDangerous)
            {
                destroy();
                ((Fenestro.Entities.PhysicsEntity)(f2.Body.UserData)).onSeparate(f2, f1);
            }
            if (f2.Body.UserData is Fenestro.Entities.LadderEntity)
            {
                myLadder = (Fenestro.Entities.LadderEntity)(f2.Body.UserData);

                return false;
            }
            if (f2.Body.UserData is Fenestro.Entities.DoorEntity)
            {
                myDoor = (Fenestro.Entities.DoorEntity)(f2.Body.UserData);

                return false;
            }
            if (f2.Body.UserData is Fenestro.Entities.LeverEntity)
            {
                return false;
            }

            return true;
        }

        public override void destroy()
        {
            // The ladder is cleared so the player does not stay stuck in climbing state after the
            // instance swap.
            myLadder = null;
            game.CurrentLevel.swapInstance();
            game.startFadeIn(Color.DarkRed, 0.001f, false);

            // The volume is raised only around the heartbeat, so other effects keep their level.
            SoundManager.IncreaseSFXVolume(0.5f);
            SoundManager.Play(SoundManager.SFXSelection.heartBeatSound);
            SoundManager.DecreaseSFXVolume(0.5f);

            GamePad.SetVibration(PlayerIndex.One, 1f, 1f);
            vibrationTimer = .5f;
        }

        public override void update(float dt)
        {
            // Counts the rumble down and switches it off on the update where it reaches zero or
            // below.
            if (vibrationTimer > 0)
            {
                vibrationTimer -= dt;
                if (vibrationTimer <= 0)
                {
                    GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
                    vibrationTimer = 0f;
                }
            }

            // Instance 1 uses the past walking force and every other instance the present one. The
            // sprite shown is the present one only for instance 0. Both sprites are updated so the
            // hidden one stays in step.
            float cur_walking_force = (game.CurrentLevel.getInstance() == 1) ? PAST_WALK_FORCE : PRESENT_WALK_FORCE;
            sprite = (game.CurrentLevel.getInstance() == 0) ? presentSprite : pastSprite;

            presentSprite.update(dt);
            pastSprite.update(dt);
            
            // These are axis-aligned extents in the same units as the ladder's and door's pos,
            // used for the containment tests below.
            float leftPlayer = pos.X - width / 2;
            float rightPlayer = pos.X + width / 2;
            float topPlayer = pos.Y - height / 2;
            float botPlayer = pos.Y + height / 2;

            // The zero defaults are only read while the matching ladder or door is non-null.
            float leftLadder = 0;
            float rightLadder = 0;
            float topLadder = 0;
            float botLadder = 0;
            if (myLadder != null)
            {
                leftLadder = myLadder.pos.X - myLadder.width / 2;
                rightLadder = myLadder.pos.X + myLadder.width / 2;
                topLadder = myLadder.pos.Y - myLadder.height / 2;
                botLadder = myLadder.pos.Y + myLadder.height / 2;
            }

            float leftDoor = 0;
            float rightDoor = 0;
            if (myDoor != null)
            {
                leftDoor = myDoor.pos.X - myDoor.width / 2;
                rightDoor = myDoor.pos.X + myDoor.width / 2;
            }

            // The ground probes sit 1 pixel below the sprite's bottom edge, not the body's,
            // converted to sim units around body.Position. The side probes are inset 30 pixels
            // from the sprite edges, for example ±20 px for a 100 px sprite. They are tried in the
            // order center, left, right, and the first non-empty hit list wins.
            Vector2 bottomCenter = ConvertUnits.ToSimUnits(new Vector2(0f, sprite.height / 2f + 1)) + body.Position;
            Vector2 bottomLeft = bottomCenter - ConvertUnits.ToSimUnits(new Vector2(sprite.width / 2f - 30, 0));
            Vector2 bottomRight = bottomCenter + ConvertUnits.ToSimUnits(new Vector2(sprite.width / 2f - 30, 0));

            List<Fixture> f = world.TestPointAll(bottomCenter);
            if (f.Count == 0)
                f = world.TestPointAll(bottomLeft);
            if (f.Count == 0)
                f = world.TestPointAll(bottomRight);

            if (f.Count != 0)
            {
                // A fixture counts as ground only if it belongs to the current world instance or
                // has the transcendental flag. Untagged, ladder, door, narrative and dangerous
                // bodies are skipped.
                bool anyWork = false;
                foreach (Fixture fix in f)
                {
                    if (fix.Body.UserData == null)
                        continue;

                    if (fix.Body.UserData is Fenestro.Entities.LadderEntity)
                        continue;

                    if (fix.Body.UserData is Fenestro.Entities.DoorEntity)
                        continue;

                    if (fix.Body.UserData is Fenestro.Entities.NarrativeEntity)
                        continue;

                    if (((Fenestro.Entities.PhysicsEntity)(fix.Body.UserData)).isDangerous)
                        continue;

                    if ((((Fenestro.Entities.PhysicsEntity)(fix.Body.UserData)).worldInstance ==
                        (game.CurrentLevel.currentInstance)) ||
                        ((Fenestro.Entities.PhysicsEntity)(fix.Body.UserData)).transcedentalFlag)
                    {
                        anyWork = true;
                    }
                }

                if (anyWork)
                {
                    // onGroundTimer is armed only on the airborne-to-grounded transition, so
                    // standing still does not keep blocking jumps.
                    if (!onGround)
                        onGroundTimer = 2;

                    onGround = true;
                }
                else
                {
                    onGround = false;
                }
            }
            else
            {
                onGround = false;
            }

            // Walking off the ladder's span, or the ladder being in another instance, ends
            // climbing and restores gravity.
            if (myLadder != null)
            {
                if (rightPlayer < leftLadder || leftPlayer > rightLadder || myLadder.worldInstance != game.CurrentLevel.currentInstance)
                {
                    myLadder = null;
                    onLadder = false;
                    body.IgnoreGravity = false;
                }
            }

            if (myDoor != null)
            {
                // The door is dropped by the same horizontal and instance tests as the ladder.
                if (rightPlayer < leftDoor || leftPlayer > rightDoor || myDoor.worldInstance != game.CurrentLevel.currentInstance)
                {
                    myDoor = null;
                    inDoor = false;
                }
            }
            GamePadState gps = GamePad.GetState(PlayerIndex.One);
            GamePadThumbSticks gpts = gps.ThumbSticks;
            // Atan2 gives -π..π, and negatives are shifted to 0..2π. The stick is split into four
            // 90° sectors centered on the axes, with a 0.1 dead zone. For example, the stick at
            // (0.5, 0.5) gives angle π/4, which counts as right, with magnitude about 0.707.
            double angle = Math.Atan2(gpts.Left.Y, gpts.Left.X);
            if (angle < 0)
            {
                angle = angle + 2 * Math.PI;
            }

            // Stick input scales the walking force by this magnitude. Keyboard and D-pad apply
            // full force, and Kinect uses its own left and right factors.
            float magnitude = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Length();

            Boolean triggeredWalkUp = false;
            Boolean triggeredWalkRight = false;
            Boolean triggeredWalkDown = false;
            Boolean triggeredWalkLeft = false;
            if (magnitude > 0.1)
            {
                if (angle <= Math.PI / 4 || angle > Math.PI * 7 / 4)
                    triggeredWalkRight = true;
            }
            if (magnitude > 0.1 && angle > Math.PI / 4 && angle <= Math.PI * 3 / 4)
            {
                triggeredWalkUp = true;
            }
            if (magnitude > 0.1 && angle > Math.PI * 3 / 4 && angle <= 5 * Math.PI / 4)
            {
                triggeredWalkLeft = true;
            }
            if (magnitude > 0.1 && angle > 5 * Math.PI / 4 && angle <= Math.PI * 7 / 4)
            {
                triggeredWalkDown = true;
            }

            // Horizontal walking, door use and jumping are handled only while the player is not
            // climbing.
            if (!onLadder)
            {
                isWalking = false;
                // Left and right are tested independently. If both are held, their forces cancel
                // and flipSprite ends false because right is processed last.
                if ((Keyboard.GetState().IsKeyDown(KEY_LEFT)) || GamePad.GetState(PlayerIndex.One).DPad.Left == ButtonState.Pressed || triggeredWalkLeft || KinectController.kinectLeft)
                {
                    if (!inDoor)
                    {
                        isWalking = true;
                        if (KinectController.kinectLeft)
                            body.ApplyForce(new Vector2(-cur_walking_force * KinectController.leftWalkForce, 0f));
                        else
                            body.ApplyForce(new Vector2(-cur_walking_force * ((triggeredWalkLeft) ? magnitude : 1), 0f));
                        flipSprite = true;
                    }
                }

                if (Keyboard.GetState().IsKeyDown(KEY_RIGHT) || GamePad.GetState(PlayerIndex.One).DPad.Right == ButtonState.Pressed || triggeredWalkRight || KinectController.kinectRight)
                {
                    if (!inDoor)
                    {
                        isWalking = true;
                        if (KinectController.kinectRight)
                            body.ApplyForce(new Vector2(cur_walking_force * KinectController.rightWalkForce, 0f));
                        else
                            body.ApplyForce(new Vector2(cur_walking_force * ((triggeredWalkRight) ? magnitude : 1), 0f));
                        flipSprite = false;
                    }
                }

                // The clip is chosen by state: clip 1 loops while walking on ground, clip 0 while
                // standing, and clip 2 is restarted on every airborne update. The walking loop
                // starts and stops only on changes of wasWalking.
                if (isWalking && onGround)
                {
                    presentSprite.playAnimation(1, presentAnimationRate, -1);
                    pastSprite.playAnimation(1, pastAnimationRate, -1);
                    if (!wasWalking)
                    {
                        SoundManager.StartLoop(SoundManager.SFXSelection.walkingSound);
                    }
                }
                else if (onGround)
                {
                    pastSprite.playAnimation(0, 1.0f, 1);
                    presentSprite.playAnimation(0, 1.0f, 1);
                    if (wasWalking)
                    {
                        SoundManager.StopLoop(SoundManager.SFXSelection.walkingSound);
                    }
                }
                else // Character is in the air, either jumping or falling.
                {
                    pastSprite.playAnimation(2, 1.0f, -1);
                    presentSprite.playAnimation(2, 1.0f, -1);
                    presentSprite.restartAnimation();
                    pastSprite.restartAnimation();

                    if (wasWalking)
                    {
                        SoundManager.StopLoop(SoundManager.SFXSelection.walkingSound);
                    }
                }
                // Only walking on the ground is remembered, so the walking sound restarts after
                // landing.
                wasWalking = isWalking && onGround;

                if (Keyboard.GetState().IsKeyDown(KEY_UP) || GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed || triggeredWalkUp || KinectController.kinectUp)
                {
                    // Pressing up near a ladder pushes the player sideways toward it. Climbing
                    // begins, with gravity off, only once the player's extents lie fully inside
                    // the ladder's.
                    if (myLadder != null)
                    {
                        if (leftPlayer < leftLadder)
                        {
                            body.ApplyForce(new Vector2(cur_walking_force, 0f));
                        }
                        if (rightPlayer > rightLadder)
                        {
                            body.ApplyForce(new Vector2(-cur_walking_force, 0f));
                        }

                        if (rightPlayer <= rightLadder && leftPlayer >= leftLadder)
                        {
                            onLadder = true;
                            body.IgnoreGravity = true;
                        }
                    }

                    if (myDoor != null)
                    {
                        // The target level is copied to doorLevel because the fade callback later
                        // clears myDoor. Credits doors go straight to triggerCredits. Other doors
                        // fade to black, load content root + "/" + doorLevel if it is non-empty,
                        // and then fade back in. inDoor blocks walking and jumping until the
                        // callback resets it.
                        if (!inDoor && onGround && !myDoor.locked)
                        {
                            doorLevel = myDoor.nextLevel;
                            myDoor.onGlobalTrigger();
                            if (myDoor.triggerCredits)
                            {
                                game.triggerCredits();
                                inDoor = false;
                            }
                            else
                            {
                                game.startFadeOut(Color.Black, delegate
                                {
                                    if ((doorLevel != null) && (doorLevel != ""))
                                    {
                                        game.isDrawingCreditsScreen = false;
                                        game.displayTitleScreen = false;
                                        game.loadLevel("" + game.Content.RootDirectory + "/" + doorLevel, true);
                                    }
                                myDoor = null;
                                inDoor = false;
                                game.startFadeIn(Color.Black, 0.001f, true); }
                                , 0.001f, true);
                            }

                            if (myDoor.getScriptObject() != null)
                            {
                                myDoor.getScriptObject().onTrigger();
                            }
                            inDoor = true;
                        }
                    }
                }

                if (Keyboard.GetState().IsKeyDown(KEY_JUMP) || GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed || KinectController.kinectJump)
                {
                    // A jump needs ground, an expired cooldown, the post-landing delay to have
                    // passed, and no door in progress.
                    if (onGround && jumpCooldown == 0 && onGroundTimer == 0 && !inDoor)
                    {
                        SoundManager.Play(SoundManager.SFXSelection.jumpSound);
                        jumpCooldown = jumpCooldownTime;
                        // Vertical velocity is zeroed before the impulse-like force, so jump
                        // height does not depend on current fall speed.
                        body.LinearVelocity = new Vector2(body.LinearVelocity.X, 0);
                        body.ApplyForce(new Vector2(0f, -PLAYER_JUMP_FORCE));
                    }
                }
            }

            // Leaving the ladder's span on either side drops the player off it and restores
            // gravity.
            if (onLadder)
            {
                if (leftPlayer < leftLadder)
                {
                    onLadder = false;
                    body.IgnoreGravity = false;
                }

                if (rightPlayer > rightLadder)
                {
                    onLadder = false;
                    body.IgnoreGravity = false;
                }

                // The y axis points down, so topPlayer > topLadder means the player's top is still
                // below the ladder's top. Climbing stops there, and downward climbing stops at the
                // ladder's bottom.
                if ((Keyboard.GetState().IsKeyDown(KEY_UP) || GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed || triggeredWalkUp || KinectController.kinectUp)
                    && topPlayer > topLadder)
                {
                    body.LinearVelocity = new Vector2(0f, -CLIMB_SPEED);
                    pastSprite.playAnimation(3, pastAnimationRate, -1);
                    presentSprite.playAnimation(3, presentAnimationRate + .05f, -1);
                }
                else if ((Keyboard.GetState().IsKeyDown(KEY_DOWN) || GamePad.GetState(PlayerIndex.One).DPad.Down == ButtonState.Pressed || triggeredWalkDown || KinectController.kinectDown)
                    && botPlayer < botLadder)
                {
                    pastSprite.playAnimation(3, pastAnimationRate, -1, true);
                    presentSprite.playAnimation(3, presentAnimationRate + .05f, -1, true);
                    body.LinearVelocity = new Vector2(0f, CLIMB_SPEED);
                }
                else if (Keyboard.GetState().IsKeyDown(KEY_RIGHT) || GamePad.GetState(PlayerIndex.One).DPad.Right == ButtonState.Pressed || triggeredWalkRight || KinectController.kinectRight)
                {
                    // Sideways input on a ladder sets a fixed velocity instead of a force, so the
                    // player can reach the span edges checked above.
                    body.LinearVelocity = new Vector2(CLIMB_SPEED, 0f);
                }
                else if (Keyboard.GetState().IsKeyDown(KEY_LEFT) || GamePad.GetState(PlayerIndex.One).DPad.Left == ButtonState.Pressed || triggeredWalkLeft || KinectController.kinectLeft)
                {
                    body.LinearVelocity = new Vector2(-CLIMB_SPEED, 0f);
                }
                else
                {
                    // With no input the player hangs in place, since gravity is off, and both
                    // animations freeze.
                    body.LinearVelocity = new Vector2(0f, 0f);
                    pastSprite.stopAnimation();
                    presentSprite.stopAnimation();
                }
            }

            //Mirrors Credits Scene Ending
            if (goToCredits)
            {
                game.triggerCredits();
            }

            // Horizontal drag combines a quadratic term of 0.7·v² with a constant 0.4, both
            // opposing motion. For example, vx = 2 gives -2.8 - 0.4 = -3.2. Math.Sign(0) is 0, so
            // no drag is applied at rest. The body has zero friction, so this is the only
            // horizontal slowdown.
            body.ApplyForce(new Vector2(-Math.Sign(body.LinearVelocity.X) * DAMPING_COEFFICIENT * (body.LinearVelocity.X * body.LinearVelocity.X), 0f));
            body.ApplyForce(new Vector2(-Math.Sign(body.LinearVelocity.X) * .4f, 0f));

            // Both counters tick once per update, so their lengths depend on the update rate.
            if (jumpCooldown > 0)
                jumpCooldown--;
            if (onGroundTimer > 0)
                onGroundTimer--;
        }

        public override void draw(SpriteBatch b)
        {
            // The frame is scaled to the entity's width and height, rotated about its center, and
            // mirrored after leftward movement.
            Vector2 scale = new Vector2(width / sprite.width, height / sprite.height);
            Vector2 origin = new Vector2(sprite.width / 2f, sprite.height / 2f);

            Rectangle frameRect = sprite.getCurrentFrameRectangle();

            SpriteEffects effect = (flipSprite) ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            if (sprite.getTexture() != null)
                b.Draw(sprite.getTexture(), pos, frameRect, Color.White, body.Rotation, origin, scale, effect, 0f);
        }

        protected override Body createBody()
        {
            List<Vertices> vList = new List<Vertices>();
            List<Vector2> vector = new List<Vector2>();

            // The shape is a diamond with one vertex at each side's midpoint. It is inset 13 px
            // horizontally and 6 px vertically from the entity box; for example, width 100 gives a
            // half-width of 37 px.
            float bodyXOffset = 13f;
            float bodyYOffset = 6f;

            vector.Add(new Vector2(0, -ConvertUnits.ToSimUnits(height / 2 - bodyYOffset)));
            vector.Add(new Vector2(ConvertUnits.ToSimUnits(width / 2 - bodyXOffset), 0));
            vector.Add(new Vector2(0, ConvertUnits.ToSimUnits(height / 2 - bodyYOffset)));
            vector.Add(new Vector2(-ConvertUnits.ToSimUnits(width / 2 - bodyXOffset), 0));

            vList.Add(new Vertices(vector));

            Body b = BodyFactory.CreateCompoundPolygon(world, vList, density);

            b.BodyType = m_isStatic ? BodyType.Static : BodyType.Dynamic;

            // The body starts at deserializedPos. OnCollision and OnSeparation are wired here, and
            // UserData points back to this Player so other entities can identify it.
            b.Position = ConvertUnits.ToSimUnits(deserializedPos);
            b.OnCollision += onCollide;
            b.OnSeparation += onSeparate;
            b.UserData = this;
            b.Rotation = m_rotation;
            b.AngularDamping = 0;
            // Sleeping is disabled so forces and ground probes keep acting on a resting player.
            // Fixed rotation with no friction or restitution leaves movement to the forces in
            // update.
            b.SleepingAllowed = false;
            b.Friction = 0f;
            b.Restitution = 0;
            b.FixedRotation = true;

            return b;
        }

        /// <summary>
        /// A new body is built in the given world and then moved to position. onGround is reset so
        /// the next update re-probes the ground.
        /// </summary>
        public void recreateBody(World w, Vector2 position)
        {
            world = w;
            body = createBody();
            pos = position;
            onGround = false;
        }
    }
}

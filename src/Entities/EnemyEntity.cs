/*
 * Pushes an enemy body toward the player along the x axis every update, flips the sprite to face
 * the way it walks, and limits its speed with two drag forces. walkForce and dampingCoefficient
 * get defaults only in the full constructor; the parameterless one used by XmlSerializer leaves
 * them at zero until the XML fills them in.
 */
using System;
using System.ComponentModel;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;

namespace Fenestro.Entities
{
    public class EnemyEntity : Character
    {
        [Category("Walk Force"), Description("Force to apply to enemy while walking.")]
        public float walkForce{get;set;}
        
        [Category("Damping Coefficient"), Description("Damping force to apply to enemy.")]
        public float dampingCoefficient { get; set; }

        public EnemyEntity()
        {
            ; //for serialization
        }
        public EnemyEntity(World w, Vector2 position, float width, float height, float density, string path)
            : base(w, position, width, height, density, path)
        {
            walkForce = 1.0f;
            dampingCoefficient = 0.7f;
        }

        /// <summary>
        /// The base update runs first, so these forces add to whatever it has already applied this
        /// step.
        /// </summary>
        public override void update(float dt)
        {
            base.update(dt);
            // When the x positions are equal the else branch runs and the enemy is pushed right.
            if (WorldControl.game.player.pos.X < pos.X)
            {
                    body.ApplyForce(new Vector2(-walkForce, 0));
                    spriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                }
                else
                {
                    body.ApplyForce(new Vector2(walkForce, 0));
                    spriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
                }

                //Apply damping when the character reaches a certain velocity (so they don't go too fast)
                body.ApplyForce(new Vector2(-Math.Sign(body.LinearVelocity.X) * dampingCoefficient * body.LinearVelocity.X * body.LinearVelocity.X, 0));
                // This adds a constant 0.4 drag against motion on top of the quadratic one;
                // Math.Sign of 0 is 0, so a resting body gets no drag. Top speed is reached where
                // walkForce = dampingCoefficient·v² + 0.4: with the defaults 1.0 and 0.7, v =
                // sqrt(0.6/0.7) ≈ 0.93.
                body.ApplyForce(new Vector2(-Math.Sign(body.LinearVelocity.X) * 0.4f, 0));
        }
    }
}

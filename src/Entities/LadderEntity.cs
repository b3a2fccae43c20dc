/*
 * Static rectangle that other bodies pass through: its body never moves, and onCollide returns
 * false, which in Farseer cancels each contact as it begins.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace Fenestro.Entities
{
    public class LadderEntity : PhysicsEntity
    {
        public LadderEntity(World w, Vector2 position, float width, float height, float density, string path)
            : base(w, position, width, height, density, path)
        {
            body.BodyType = BodyType.Static;

        }

        public LadderEntity()
            : base()
        {

        }

        protected override bool onCollide(Fixture f1, Fixture f2, Contact c)
        {
            return false;
        }

        public override void deSerialize(World w)
        {
            base.deSerialize(w);
            target = WorldControl.game.CurrentLevel.getEntity(targetName);                                        
            // Rebuilds the body from the stored pixel width, height and position converted to
            // simulation units, then rehooks onCollide and UserData so the new body acts like one
            // made by the constructor.
            body = BodyFactory.CreateRectangle(w, ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(height), density);
            body.BodyType = BodyType.Static;
            body.Position = ConvertUnits.ToSimUnits(deserializedPos);
            body.OnCollision += onCollide;
            body.UserData = this;                                                                            
            body.SleepingAllowed = false;                                                                       
            world = w;
        }
    }
}

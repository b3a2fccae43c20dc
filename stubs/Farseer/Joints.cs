// Stand-in for Farseer Physics: joints, handing the work on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;
using APrismaticJoint = nkast.Aether.Physics2D.Dynamics.Joints.PrismaticJoint;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// Exposes none of the members of Farseer's Joint, such as BodyA, BodyB or Enabled.
    /// </summary>
    public abstract class Joint
    {
        internal readonly AJoint Inner;

        internal Joint(AJoint inner)
        {
            Inner = inner;
            Inner.Tag = this;
        }
    }

    public class PrismaticJoint : Joint
    {
        public PrismaticJoint(Body bodyA, Body bodyB, Vector2 anchorA, Vector2 anchorB, Vector2 axis)
            : base(new APrismaticJoint(bodyA.Inner, bodyB.Inner, Vec.ToAether(anchorA), Vec.ToAether(anchorB),
                Vec.ToAether(axis), false))
        {
        }

        private APrismaticJoint Prismatic
        {
            get { return (APrismaticJoint)Inner; }
        }

        public bool MotorEnabled
        {
            get { return Prismatic.MotorEnabled; }
            set { Prismatic.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return Prismatic.MotorSpeed; }
            set { Prismatic.MotorSpeed = value; }
        }

        public float MaxMotorForce
        {
            get { return Prismatic.MaxMotorForce; }
            set { Prismatic.MaxMotorForce = value; }
        }

        public bool LimitEnabled
        {
            get { return Prismatic.LimitEnabled; }
            set { Prismatic.LimitEnabled = value; }
        }

        public float UpperLimit
        {
            get { return Prismatic.UpperLimit; }
            set { Prismatic.UpperLimit = value; }
        }

        public float LowerLimit
        {
            get { return Prismatic.LowerLimit; }
            set { Prismatic.LowerLimit = value; }
        }

        public float JointTranslation
        {
            get { return Prismatic.JointTranslation; }
        }
    }
}

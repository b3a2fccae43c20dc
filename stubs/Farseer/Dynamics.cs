// Stand-in for Farseer Physics: World, Body, Fixture and Contact, handing the work on to Aether.Physics2D.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AAABB = nkast.Aether.Physics2D.Collision.AABB;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;

namespace FarseerPhysics.Dynamics
{
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contacts.Contact contact);

    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public class World
    {
        internal readonly AWorld Inner;

        // Aether refuses changes while it is stepping (e.g. from a collision handler);
        // such changes wait here and are made once the step is over.
        private readonly List<Action> _pending = new List<Action>();

        public World(Vector2 gravity)
        {
            Inner = new AWorld(Vec.ToAether(gravity));
            Inner.Tag = this;
        }

        public void Step(float dt)
        {
            Inner.Step(dt);
            while (_pending.Count > 0)
            {
                Action action = _pending[0];
                _pending.RemoveAt(0);
                action();
            }
        }

        public void Clear()
        {
            Run(() => Inner.Clear());
        }

        public void RemoveBody(Body body)
        {
            Run(() =>
            {
                if (body.Inner.World == Inner)
                {
                    Inner.Remove(body.Inner);
                }
            });
        }

        public void AddJoint(Joints.Joint joint)
        {
            Run(() => Inner.Add(joint.Inner));
        }

        public void RemoveJoint(Joints.Joint joint)
        {
            Run(() =>
            {
                // Removing a body already removes its joints.
                if (joint.Inner.World == Inner)
                {
                    Inner.Remove(joint.Inner);
                }
            });
        }

        public List<Fixture> TestPointAll(Vector2 point)
        {
            List<Fixture> found = new List<Fixture>();
            AVector2 p = Vec.ToAether(point);
            AVector2 d = new AVector2(0.001f, 0.001f);
            Inner.QueryAABB(f =>
            {
                if (f.TestPoint(ref p))
                {
                    found.Add(Fixture.Wrap(f));
                }
                return true;
            }, new AAABB(p - d, p + d));
            return found;
        }

        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            Inner.RayCast((f, point, normal, fraction) =>
                callback(Fixture.Wrap(f), Vec.ToXna(point), Vec.ToXna(normal), fraction),
                Vec.ToAether(point1), Vec.ToAether(point2));
        }

        internal void Run(Action action)
        {
            if (Inner.IsLocked)
            {
                _pending.Add(action);
            }
            else
            {
                action();
            }
        }
    }

    public class Body
    {
        internal readonly ABody Inner;
        private HashSet<Body> _ignored;

        internal Body(ABody inner)
        {
            Inner = inner;
            Inner.Tag = this;
            foreach (AFixture f in Inner.FixtureList)
            {
                Fixture.Wrap(f);
            }
            Inner.OnCollision += HandleCollision;
            Inner.OnSeparation += HandleSeparation;
        }

        public event OnCollisionEventHandler OnCollision;

        public event OnSeparationEventHandler OnSeparation;

        public object UserData { get; set; }

        public Vector2 Position
        {
            get { return Vec.ToXna(Inner.Position); }
            set { Run(() => Inner.Position = Vec.ToAether(value)); }
        }

        public float Rotation
        {
            get { return Inner.Rotation; }
            set { Run(() => Inner.Rotation = value); }
        }

        public Vector2 LinearVelocity
        {
            get { return Vec.ToXna(Inner.LinearVelocity); }
            set { Inner.LinearVelocity = Vec.ToAether(value); }
        }

        public float AngularVelocity
        {
            get { return Inner.AngularVelocity; }
            set { Inner.AngularVelocity = value; }
        }

        public BodyType BodyType
        {
            get { return (BodyType)Inner.BodyType; }
            set { Run(() => Inner.BodyType = (ABodyType)value); }
        }

        public bool SleepingAllowed
        {
            get { return Inner.SleepingAllowed; }
            set { Inner.SleepingAllowed = value; }
        }

        public bool Enabled
        {
            get { return Inner.Enabled; }
            set { Run(() => Inner.Enabled = value); }
        }

        public bool IgnoreGravity
        {
            get { return Inner.IgnoreGravity; }
            set { Inner.IgnoreGravity = value; }
        }

        public bool FixedRotation
        {
            get { return Inner.FixedRotation; }
            set { Inner.FixedRotation = value; }
        }

        public float AngularDamping
        {
            get { return Inner.AngularDamping; }
            set { Inner.AngularDamping = value; }
        }

        public float Mass
        {
            get { return Inner.Mass; }
            set { Run(() => Inner.Mass = value); }
        }

        public float Friction
        {
            set
            {
                foreach (AFixture f in Inner.FixtureList)
                {
                    f.Friction = value;
                }
            }
        }

        public float Restitution
        {
            set
            {
                foreach (AFixture f in Inner.FixtureList)
                {
                    f.Restitution = value;
                }
            }
        }

        public void ApplyForce(Vector2 force)
        {
            Inner.ApplyForce(Vec.ToAether(force));
        }

        public void IgnoreCollisionWith(Body other)
        {
            if (_ignored == null)
            {
                _ignored = new HashSet<Body>();
            }
            _ignored.Add(other);

            // A contact that is already touching would otherwise hold until the bodies part;
            // marking it untouched (and waking both) sends it through HandleCollision next step.
            for (var edge = Inner.ContactList; edge != null; edge = edge.Next)
            {
                if (edge.Other == other.Inner && edge.Contact.IsTouching)
                {
                    edge.Contact.IsTouching = false;
                    Inner.Awake = true;
                    other.Inner.Awake = true;
                }
            }
        }

        public void RestoreCollisionWith(Body other)
        {
            if (_ignored != null)
            {
                _ignored.Remove(other);
            }
        }

        internal static Body Wrap(ABody body)
        {
            return body.Tag as Body ?? new Body(body);
        }

        private bool Ignores(Body other)
        {
            return _ignored != null && _ignored.Contains(other);
        }

        private bool IgnoresEitherWay(AFixture other)
        {
            Body otherBody = Wrap(other.Body);
            return Ignores(otherBody) || otherBody.Ignores(this);
        }

        private bool HandleCollision(AFixture own, AFixture other, AContact contact)
        {
            if (IgnoresEitherWay(other))
            {
                return false;
            }
            OnCollisionEventHandler handlers = OnCollision;
            if (handlers == null)
            {
                return true;
            }
            Fixture a = Fixture.Wrap(own);
            Fixture b = Fixture.Wrap(other);
            Contacts.Contact c = new Contacts.Contact(contact);
            bool enabled = true;
            foreach (OnCollisionEventHandler handler in handlers.GetInvocationList())
            {
                enabled = handler(a, b, c) && enabled;
            }
            return enabled;
        }

        private void HandleSeparation(AFixture own, AFixture other, AContact contact)
        {
            OnSeparationEventHandler handlers = OnSeparation;
            if (handlers != null && !IgnoresEitherWay(other))
            {
                handlers(Fixture.Wrap(own), Fixture.Wrap(other));
            }
        }

        private void Run(Action action)
        {
            World world = Inner.World == null ? null : Inner.World.Tag as World;
            if (world == null)
            {
                action();
            }
            else
            {
                world.Run(action);
            }
        }
    }

    /// <summary>
    /// Exposes only Body. Farseer's Fixture also has members such as UserData, Friction and its own
    /// OnCollision event, and none of these exist here.
    /// </summary>
    public class Fixture
    {
        internal readonly AFixture Inner;

        private Fixture(AFixture inner)
        {
            Inner = inner;
            Inner.Tag = this;
        }

        public Body Body
        {
            get { return Inner.Body == null ? null : Body.Wrap(Inner.Body); }
        }

        internal static Fixture Wrap(AFixture fixture)
        {
            return fixture.Tag as Fixture ?? new Fixture(fixture);
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// Holds the Aether contact but exposes none of Farseer's Contact members, such as Enabled or
    /// GetWorldManifold.
    /// </summary>
    public class Contact
    {
        internal readonly AContact Inner;

        internal Contact(AContact inner)
        {
            Inner = inner;
        }
    }
}

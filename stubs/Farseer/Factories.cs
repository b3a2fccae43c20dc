// Stand-in for Farseer Physics: body factory, vertex lists and vector conversion, handing the work on to Aether.Physics2D.
using System.Collections.Generic;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;

namespace FarseerPhysics
{
    // Converts between XNA's and Aether's vector types at the edge of the stand-in.
    internal static class Vec
    {
        public static AVector2 ToAether(Vector2 v)
        {
            return new AVector2(v.X, v.Y);
        }

        public static Vector2 ToXna(AVector2 v)
        {
            return new Vector2(v.X, v.Y);
        }
    }
}

namespace FarseerPhysics.Common
{
    /// <summary>
    /// Has only a copying constructor. Farseer's Vertices also has a parameterless constructor and
    /// geometry helpers such as GetArea.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices(IList<Vector2> vertices)
            : base(vertices)
        {
        }
    }
}

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateRectangle(World world, float width, float height, float density)
        {
            return CreateRectangle(world, width, height, density, Vector2.Zero);
        }

        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position)
        {
            return new Body(world.Inner.CreateRectangle(width, height, density, Vec.ToAether(position), 0f,
                ABodyType.Static));
        }

        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density)
        {
            List<AVertices> converted = new List<AVertices>();
            foreach (Vertices vertices in list)
            {
                converted.Add(new AVertices(vertices.ConvertAll(Vec.ToAether)));
            }
            return new Body(world.Inner.CreateCompoundPolygon(converted, density, AVector2.Zero, 0f,
                ABodyType.Static));
        }
    }
}

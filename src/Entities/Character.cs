/*
 * A PhysicsEntity subclass that adds nothing of its own: the full constructor passes everything to
 * the base, and the empty one lets XmlSerializer create it.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;

namespace Fenestro.Entities
{
    public class Character : PhysicsEntity
    {
        public Character()
        {
            ;
        }
        public Character(World w, Vector2 position, float width, float height, float density, string path)
            : base(w, position, width, height, density, path)
        {
            ;
        }

    }
}

/*
 * Converts between display units (pixels) and the physics simulation's units (metres), at 100
 * pixels to the metre.
 */
using Microsoft.Xna.Framework;

namespace Fenestro
{
    public static class ConvertUnits
    {
        private const float displayUnitsPerSimUnit = 100f;

        public static float ToSimUnits(float displayUnits)
        {
            return displayUnits / displayUnitsPerSimUnit;
        }

        public static Vector2 ToSimUnits(Vector2 displayUnits)
        {
            return displayUnits / displayUnitsPerSimUnit;
        }

        public static float ToDisplayUnits(float simUnits)
        {
            return simUnits * displayUnitsPerSimUnit;
        }

        public static Vector2 ToDisplayUnits(Vector2 simUnits)
        {
            return simUnits * displayUnitsPerSimUnit;
        }
    }
}

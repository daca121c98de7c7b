/*
 * Ring sides in four directions, with None at -1.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public enum RingSide
    {
        None = -1,
        Up,
        Down,
        Left,
        Right
    }
}

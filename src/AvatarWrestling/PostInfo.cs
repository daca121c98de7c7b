/*
 * Key enums: a value key, Damage, and two vector keys, Position and Velocity.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public enum PostInfoValueKey
    {
        Damage
    }

    public enum PostInfoVectorKey
    {
        Position,
        Velocity
    }
}

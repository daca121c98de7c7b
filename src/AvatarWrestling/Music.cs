/*
 * Music track identifiers, with None at -1 ahead of Menu and Fight.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace AvatarWrestling
{
    public enum Music
    {
        None = -1,
        Menu,
        Fight
    }
}

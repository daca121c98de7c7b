/*
 * Callback taking an avatar; Avatar's elimination handler uses this signature.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public delegate void PinnedEventHandler(Avatar in_av);
}

using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
}

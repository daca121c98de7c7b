using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    /// <summary>
    /// A tag-team partner waiting outside the ring on its side.
    /// </summary>
    public class WaitingTag : WS_Single
    {
        public WaitingTag(Avatar in_avatar, RingSide in_side) : base(in_avatar)
        {
            if (aborted) return;
            waitTag = this;
            SetAnimation(AnimationType.Idle);
            in_avatar.outOfRing = true;
            in_avatar.position = new Vector3(in_side == RingSide.Left ? -Mockup.OUT_RINGSIZE_WALK_X : Mockup.OUT_RINGSIZE_WALK_X,
                Avatar.OUTOFRING_HEIGHT, in_avatar.position.Z);
        }
    }
}

using System;
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    /// <summary>
    /// Climbs over the ropes on the side given by its outward direction: Out from the canvas down
    /// to the floor outside the ring, In from the floor back onto the canvas; then Normal again.
    /// </summary>
    public class ClimbInOut : WS_Single
    {
        public enum ClimbState
        {
            In,
            Out
        }

        private const float ROPE_POS = 268.734f;

        private ClimbState climbState;
        private Vector3 startPos;
        private Vector3 ropePos;
        private Vector3 endPos;
        private bool overRope;

        public ClimbInOut(Avatar in_avatar, ClimbState in_state, Vector3 in_direction) : base(in_avatar)
        {
            if (aborted) return;
            climbState = in_state;
            SetAnimation(AnimationType.ClimbTurnbuckle_Up);

            startPos = in_avatar.position;
            ropePos = SidePosition(startPos, in_direction, ROPE_POS, Constants.ROPE_HEIGHT);
            if (in_state == ClimbState.Out)
                endPos = SidePosition(startPos, in_direction, in_direction.X != 0 ? Mockup.OUT_RINGSIZE_WALK_X : Mockup.OUT_RINGSIZE_WALK_Z, Avatar.OUTOFRING_HEIGHT);
            else
                endPos = SidePosition(startPos, in_direction, Mockup.RINGSIZE_WALK, 0);

            velocity = Vector3.Zero;
            in_avatar.ignoreGravity = true;
            if (in_direction.X != 0)
                in_avatar.SetDirection(Math.Sign(in_direction.X) * (in_state == ClimbState.Out ? 1 : -1));
        }

        /// <summary>
        /// The position at in_dist from the ring's centre along the side's outward direction.
        /// </summary>
        private static Vector3 SidePosition(Vector3 in_pos, Vector3 in_direction, float in_dist, float in_height)
        {
            if (in_direction.X != 0)
                in_pos.X = Math.Sign(in_direction.X) * in_dist;
            else
                in_pos.Z = Math.Sign(in_direction.Z) * in_dist;
            in_pos.Y = in_height;
            return in_pos;
        }

        private AnimationType ClimbAnimation
        {
            get { return overRope ? AnimationType.ClimbTurnbuckle_Down : AnimationType.ClimbTurnbuckle_Up; }
        }

        public override void PreProcess()
        {
            if (Avatar.AnimationType != ClimbAnimation || !Avatar.animation.ended)
                return;

            if (!overRope)
            {
                // Over the top rope the avatar changes sides, so its ground height follows.
                overRope = true;
                Avatar.outOfRing = climbState == ClimbState.Out;
                SetAnimation(AnimationType.ClimbTurnbuckle_Down);
            }
            else
            {
                Avatar.postInfo.SetVector(PostInfoVectorKey.Position, endPos);
                new Normal(Avatar);
            }
        }

        public override void PostProcess()
        {
            if (Avatar.AnimationType != ClimbAnimation)
                return;
            float t = MathHelper.Clamp(Avatar.animation.percentDone, 0, 1);
            Avatar.position = overRope ? Vector3.Lerp(ropePos, endPos, t) : Vector3.Lerp(startPos, ropePos, t);
        }

        public override void SetFinished()
        {
            Avatar.ignoreGravity = false;
            base.SetFinished();
        }
    }
}

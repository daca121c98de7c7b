using System.Collections.Generic;
using Xunit;

namespace AvatarWrestling.Tests
{
    public class AnimationDataTests
    {
        /// <summary>
        /// The animation types src/ passes to SetAnimation, SetAnimations, PlayAnimation,
        /// PlayAnim and AnimationInfo.
        /// </summary>
        static readonly AnimationType[] Played =
        {
            AnimationType.Idle, AnimationType.MoveForward, AnimationType.MoveForwardHurt,
            AnimationType.MoveForward_Carry, AnimationType.Running, AnimationType.RopeBounce,
            AnimationType.Victory, AnimationType.Hit_High_R, AnimationType.Hit_High_L,
            AnimationType.Hit_Stun, AnimationType.Attack_Throw, AnimationType.Attack_Punch1,
            AnimationType.Attack_Punch2, AnimationType.Attack_Punch4, AnimationType.Attack_Kick1,
            AnimationType.Attack_Kick2, AnimationType.Attack_Stomp, AnimationType.Attack_DropKick,
            AnimationType.Attack_Lariat, AnimationType.Attack_BodyToss, AnimationType.ElbowDrop,
            AnimationType.ElbowDrop_Landing, AnimationType.Attack_LegDrop,
            AnimationType.Attack_Turnbuckle_LegDrop, AnimationType.PickupOverhead,
            AnimationType.Attack_CarryThrow, AnimationType.EscapeCarry, AnimationType.GrappleWin_2,
            AnimationType.GrappleLose_2, AnimationType.Attack_BodySlam, AnimationType.Thrown_BodySlam,
            AnimationType.Attack_Suplex, AnimationType.Thrown_Suplex, AnimationType.Attack_PileDriver,
            AnimationType.Thrown_PileDriver, AnimationType.Attack_AtomicKnee,
            AnimationType.Thrown_AtomicKnee, AnimationType.Attack_Whip, AnimationType.Thrown_Whip,
            AnimationType.Attack_GrabPunch, AnimationType.Thrown_GrabPunch,
            AnimationType.Attack_FlyingClothesline, AnimationType.Thrown_FlyingClothesline,
            AnimationType.PostClothesline, AnimationType.ClimbTurnbuckle_Up,
            AnimationType.ClimbTurnbuckle_Down, AnimationType.Pinning, AnimationType.Pinned,
            AnimationType.Fall, AnimationType.FallForward, AnimationType.FallThrown,
            AnimationType.FallUpsideDown, AnimationType.OnGround, AnimationType.Roll, AnimationType.GetUp,
        };

        [Fact]
        public void EveryPlayedAnimationHasFramesWithCollisionRectangles()
        {
            List<string> faults = new List<string>();
            foreach (AnimationType type in Played)
            {
                MyAnimation animation = new MyAnimation(type);
                int length;
                try
                {
                    length = animation.AnimFrameLength;
                }
                catch (KeyNotFoundException)
                {
                    length = 0;
                }
                if (length == 0)
                    faults.Add(type + ": no frames");
                for (int frame = 0; frame < length; frame++)
                {
                    animation.CurrFrame = frame;
                    int maya = animation.MayaFrameIdx;
                    if (maya < 0 || maya >= MyAnimation.bounds.Count)
                        faults.Add(type + " frame " + frame + ": Maya frame " + maya + " has no collision rectangle");
                }
            }
            // NearbyStuff reads the punch range of this one.
            Assert.True(MyAnimation.maxHitRanges.ContainsKey(AnimationType.Attack_Punch3));
            Assert.Empty(faults);
        }
    }
}

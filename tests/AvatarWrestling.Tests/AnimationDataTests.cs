/*
 * Checks the animation data MyAnimation loads: every animation type the game plays must have
 * frames, and each of those frames must map through MayaFrameIdx to an entry of
 * MyAnimation.bounds. A second test loads a small hand-written animation file to pin down how a
 * frame line reads HitArea when it comes after Repeat. Afterwards it rebuilds the data with
 * InitAnims, so tests that run later see the data InitAnims builds rather than the one-animation
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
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
            // Faults are gathered rather than asserted one by one, so a single run names every bad
            // animation at once.
            List<string> faults = new List<string>();
            foreach (AnimationType type in Played)
            {
                MyAnimation animation = new MyAnimation(type);
                int length;
                // A type missing from the loaded table makes AnimFrameLength throw
                // KeyNotFoundException; it counts as zero frames, so it is reported rather than
                // ending the test.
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
                // Each frame is visited by setting CurrFrame, and its MayaFrameIdx must lie in 0
                // to bounds.Count - 1.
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

        [Fact]
        public void AFrameLineReadsItsHitAreaAfterARepeatField()
        {
            // The file is written under the test binaries' folder, and ReadAnimations is given
            // only this relative name.
            string name = "Content/hitAreaAfterRepeat.txt";
            // One animation: frame 0 repeated twice with its HitArea after the Repeat field, then
            // frame 1 once.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, name),
                "Attack_Punch1, Frame = 0\n0, Repeat = 2, HitArea = 5:60:68:50\n1, Repeat = 1\n");
            try
            {
                MyAnimation.ReadAnimations(name);
                MyAnimation punch = new MyAnimation(AnimationType.Attack_Punch1);
                // Two repeats plus one give three frames.
                Assert.Equal(3, punch.AnimFrameLength);
                // 5:60:68:50 is read as x, y, width and height.
                Assert.Equal(new Rectangle(5, 60, 68, 50), punch.HitArea);
            }
            finally
            {
                File.Delete(Path.Combine(AppContext.BaseDirectory, name));
                // ReadAnimations replaced the data every MyAnimation reads, so it is rebuilt here.
                MyAnimation.InitAnims();
            }
        }
    }
}

/*
 * Plays matches on the shared game, driving wrestlers only through virtual pad input and frame
 * steps, and checks the outcome through their states, animation types, health, popups and the ring
 * ropes. TwoPlayers sets up most tests: a two-human match run past the countdown, with both
 * wrestlers then moved to chosen spots and facings. StepUntil waits a bounded number of frames for
 * a change. Damage gives the health a move should take, which tests subtract from maxHealth.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarWrestling.Tests
{
    /// <summary>
    /// The match's moves: countdown, walking, strikes, grapples, throws and running, with the
    /// wrestlers driven through their pads.
    /// </summary>
    public class MatchTests : GameTest
    {
        Mockup m;
        Avatar a, b;

        /// <summary>
        /// Two human wrestlers past the countdown: pad 0's at x0 facing right, pad 1's at x1.
        /// </summary>
        void TwoPlayers(float x0, float x1, float z1 = 0, int dir1 = -1)
        {
            m = StartMatch(2, 0);
            PastCountdown();
            a = m.avatars[0];
            b = m.avatars[1];
            // a faces right; b faces dir1, left by default, so the two stand face to face.
            Place(a, x0, 0, 1);
            Place(b, x1, z1, dir1);
            Step(2);
        }

        static void Place(Avatar av, float x, float z, int dir)
        {
            av.position = av.prevPosition = new Vector3(x, 0, z);
            av.SetDirection(dir);
        }

        /// <summary>
        /// The loop stops once done holds, so at most maxFrames frames are stepped, none if it
        /// holds already; the result is done checked once more.
        /// </summary>
        bool StepUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
                Step();
            return done();
        }

        float Damage(Avatar attacker, DamageType type)
        {
            return attacker.stats[type];
        }

        [Fact]
        public void CountdownHoldsEverythingThenTheClockRunsFromTheTimeLimit()
        {
            // A human on pad 0 against one computer wrestler; the asserts show a time limit of 2
            // becoming a clock of 120 seconds.
            m = StartMatch(1, 1, timeLimit: 2);
            a = m.avatars[0];
            b = m.avatars[1];
            Vector3 start = a.position, cpuStart = b.position;
            // Stick right and X during the countdown: neither wrestler may move or leave Normal
            // while it runs.
            VirtualPad.Stick(0, 1, 0);
            Press(0, VirtualPad.X);
            bool ready = false, fight = false;
            // Starts at four, the frames Press has already stepped.
            int frames = 4;
            while (m.countdown > 0)
            {
                // The countdown must pass through both its last seconds and take about 180 frames,
                // three seconds at 60 frames per second, give or take two.
                ready |= m.countdown >= 1 && m.countdown < 2;
                fight |= m.countdown > 0 && m.countdown < 1;
                Step();
                frames++;
                Assert.Equal(start, a.position);
                Assert.Equal(cpuStart, b.position);
                Assert.IsType<Normal>(a.state);
                Assert.Equal(120f, m.clock.time);
            }
            Assert.True(ready && fight);
            Assert.InRange(frames, 3 * 60 - 2, 3 * 60 + 2);

            // The stick is still held, so 30 frames move a over 20 units and take 29 to 31 frames'
            // worth of time off the clock.
            Step(30);
            Assert.True(a.position.X > start.X + 20);
            Assert.InRange(m.clock.time, 120f - 31 / 60f, 120f - 29 / 60f);
        }

        [Fact]
        public void StickAndPadWalkInsideTheRopesAndTurnTheWrestler()
        {
            // b waits at z 200, out of the way; a walks left until the ropes stop it at x -250,
            // where five more frames must leave it.
            TwoPlayers(-180, 100, 200);
            VirtualPad.Stick(0, -1, 0);
            Assert.True(StepUntil(() => a.position.X <= -250, 60));
            Assert.Equal(-1, a.Direction);
            Step(5);
            Assert.Equal(-250f, a.position.X);
            Assert.IsType<Normal>(a.state);
            VirtualPad.Stick(0, 0, 0);
            Step(3);
            Assert.Equal(AnimationType.Idle, a.AnimationType);

            float z = a.position.Z;
            // Up lowers z: 20 frames must take a more than 20 units.
            VirtualPad.Set(0, VirtualPad.Up, true);
            Step(20);
            VirtualPad.Set(0, VirtualPad.Up, false);
            Step();
            Assert.True(a.position.Z < z - 20);

            // Right turns a to face right and walks it back off the ropes, past -230.
            VirtualPad.Set(0, VirtualPad.Right, true);
            Step(20);
            VirtualPad.Set(0, VirtualPad.Right, false);
            Assert.Equal(1, a.Direction);
            Assert.True(a.position.X > -230);

            // Up, then straight to Right on the pad: the walk turns fully sideways.
            VirtualPad.Set(0, VirtualPad.Up, true);
            Step(10);
            VirtualPad.Set(0, VirtualPad.Up, false);
            VirtualPad.Set(0, VirtualPad.Right, true);
            Step(20);
            // z is taken only after 20 frames of Right, so the turn is complete before the check.
            z = a.position.Z;
            Step(20);
            VirtualPad.Set(0, VirtualPad.Right, false);
            Assert.InRange(a.position.Z, z - 1, z + 1);
        }

        /// <summary>
        /// Draws the life bars alone and measures each one's yellow health bar at its widest row.
        /// </summary>
        int[] HealthBarWidths()
        {
            // The bars are drawn alone on black into a 1280 by 720 target, then read back into px.
            GraphicsDevice gd = Game.GraphicsDevice;
            Color[] px = new Color[1280 * 720];
            using (RenderTarget2D rt = new RenderTarget2D(gd, 1280, 720))
            {
                gd.SetRenderTarget(rt);
                gd.Clear(Color.Black);
                Game.SpriteBatch.Begin();
                foreach (Lifebar lb in m.lifebars)
                    lb.Render();
                Game.SpriteBatch.End();
                gd.SetRenderTarget(null);
                rt.GetData(px);
            }
            int[] widths = new int[m.lifebars.Count];
            for (int n = 0; n < widths.Length; n++)
            {
                // Rows 360 to 719 are searched, each bar in its own 253-pixel band from x 139: bar
                // 1 spans 392 to 644.
                for (int y = 360; y < 720; y++)
                {
                    int w = 0;
                    for (int x = 139 + 253 * n; x < 139 + 253 * (n + 1); x++)
                    {
                        Color c = px[y * 1280 + x];
                        // Yellow is red and green above 200 with blue below 50; the widest such
                        // row gives the width.
                        if (c.R > 200 && c.G > 200 && c.B < 50)
                            w++;
                    }
                    widths[n] = Math.Max(widths[n], w);
                }
            }
            return widths;
        }

        [Fact]
        public void LifebarsShowEachWrestlersHealth()
        {
            m = StartMatch(2, 1);
            PastCountdown();
            m.avatars[1].health = m.avatars[1].maxHealth / 2;
            m.avatars[2].health = m.avatars[2].maxHealth / 4;
            // A full bar is 108 pixels, so half and a quarter health give 54 and 27.
            Assert.Equal(new[] { 108, 54, 27 }, HealthBarWidths());
        }

        [Fact]
        public void PunchesAlternateAndEachHitTakesDamageWithPopupAndSpark()
        {
            TwoPlayers(-30, 30);
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => b.state.pain != null, 30));
            Assert.Equal(AnimationType.Attack_Punch1, a.AnimationType);
            Assert.Equal(AnimationType.Hit_High_R, b.AnimationType);
            float punch = Damage(a, DamageType.Punch);
            // One punch takes exactly a's Punch stat, shown as a number popup with a hit spark.
            Assert.Equal(b.maxHealth - punch, b.health);
            Assert.Contains(m.popups, p => p is Popup_HP && ((Popup_HP)p).text == punch.ToString());
            Assert.Contains(m.popups, p => p is Popup_HitSpark);

            // With both back in Normal, b is put back, so the second punch has the first one's
            // reach.
            Assert.True(StepUntil(() => a.state.normal != null && b.state.normal != null, 60));
            Place(b, 30, 0, -1);
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => b.state.pain != null, 30));
            // The second press is Punch2, b reels the other way, and health is down by two
            // punches.
            Assert.Equal(AnimationType.Attack_Punch2, a.AnimationType);
            Assert.Equal(AnimationType.Hit_High_L, b.AnimationType);
            Assert.Equal(b.maxHealth - 2 * punch, b.health);
        }

        [Fact]
        public void HitsBuildStunAndAHeavyPunchKnocksTheStunnedFoeDown()
        {
            TwoPlayers(-30, 30);
            // b is waited for and put back only after the first two punches, so the third one's
            // stun is seen.
            for (int i = 0; i < 3; i++)
            {
                Press(0, VirtualPad.X);
                Assert.True(StepUntil(() => b.state.pain != null, 30));
                Assert.True(StepUntil(() => a.state.normal != null, 30));
                if (i < 2)
                {
                    Assert.True(StepUntil(() => b.state.normal != null, 30));
                    Place(b, 30, 0, -1);
                }
            }
            Assert.True(StepUntil(() => b.state.IsStunned, 30));
            Step();
            Assert.Equal(AnimationType.Hit_Stun, b.AnimationType);

            Place(b, 30, 0, -1);
            Step();
            // A punch at a stunned foe is Punch4, knocking b into Fall and to the ground within 90
            // frames.
            Press(0, VirtualPad.X);
            Assert.Equal(AnimationType.Attack_Punch4, a.AnimationType);
            Assert.True(StepUntil(() => b.state is Fall, 30));
            Assert.True(StepUntil(() => b.state.onGround != null, 90));
        }

        [Fact]
        public void AKickStunsAndTheNextKickKnocksDown()
        {
            TwoPlayers(-30, 30);
            Press(0, VirtualPad.Y);
            Assert.Equal(AnimationType.Attack_Kick1, a.AnimationType);
            Assert.True(StepUntil(() => b.state.pain != null, 30));
            float kick = Damage(a, DamageType.Kick);
            Assert.Equal(b.maxHealth - kick, b.health);
            // One kick alone is enough to stun.
            Assert.True(StepUntil(() => b.state.IsStunned, 60));

            Assert.True(StepUntil(() => a.state.normal != null, 30));
            Place(b, 30, 0, -1);
            Step();
            // A second kick at the stunned foe is Kick2 and knocks b down, for two kicks' damage.
            Press(0, VirtualPad.Y);
            Assert.Equal(AnimationType.Attack_Kick2, a.AnimationType);
            Assert.True(StepUntil(() => b.state is Fall, 30));
            Assert.Equal(b.maxHealth - 2 * kick, b.health);
        }

        [Fact]
        public void APunchFromBehindStuns()
        {
            // b faces away, so the punch lands on its back and sets hitStun to 2.
            TwoPlayers(-30, 30, dir1: 1);
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => b.state.pain != null, 30));
            Assert.Equal(2f, b.hitStun);
            Assert.True(StepUntil(() => b.state.IsStunned, 60));
        }

        /// <summary>
        /// A at close range locks both into one shared Grappling object, which must last 20 more
        /// frames.
        /// </summary>
        void LockUp()
        {
            Press(0, VirtualPad.A);
            Assert.True(StepUntil(() => a.state is Grappling, 30));
            Assert.Same(a.state, b.state);
            Step(20);
            Assert.IsType<Grappling>(a.state);
        }

        [Theory]
        [InlineData(VirtualPad.Right, typeof(Throw_AtomicKnee))]
        [InlineData(VirtualPad.Left, typeof(Throw_Suplex))]
        [InlineData(VirtualPad.Up, typeof(Throw_BodySlam))]
        [InlineData(VirtualPad.Down, typeof(Throw_PileDriver))]
        public void GrabLocksUpAndTheHeldDirectionPicksTheThrow(int direction, Type throwType)
        {
            TwoPlayers(-30, 30);
            LockUp();
            VirtualPad.Set(0, direction, true);
            Press(0, VirtualPad.A);
            // Within 90 frames the lock-up gives way to the throw the held direction picked, again
            // one object shared by both; b lands within 180 frames, down by a's Throw stat.
            Assert.True(StepUntil(() => !(a.state is Grappling), 90));
            VirtualPad.Set(0, direction, false);
            Assert.IsType(throwType, a.state);
            Assert.Same(a.state, b.state);
            Assert.True(StepUntil(() => b.state.onGround != null, 180));
            Assert.Equal(b.maxHealth - Damage(a, DamageType.Throw), b.health);
        }

        [Fact]
        public void ALoserWhoPressesCountersWithAGrabPunch()
        {
            TwoPlayers(-30, 30);
            LockUp();
            // b, on pad 1, presses X in the lock-up: b throws a with a grab punch, shows Counter!
            // and takes b's Throw stat from a.
            Press(1, VirtualPad.X);
            Assert.True(StepUntil(() => a.state is Throw_GrabPunch, 90));
            Assert.Equal(AnimationType.Attack_GrabPunch, b.AnimationType);
            Assert.Contains(m.popups, p => p is Popup_HP && ((Popup_HP)p).text == "Counter!");
            Assert.True(StepUntil(() => a.state.onGround != null, 120));
            Assert.Equal(a.maxHealth - Damage(b, DamageType.Throw), a.health);
        }

        [Fact]
        public void AWhippedFoeRunsTwoForcedBouncesBeforeItCanAct()
        {
            TwoPlayers(-30, 30);
            LockUp();
            // B in the lock-up whips b into a run that must bounce off the ropes twice.
            Press(0, VirtualPad.B);
            Assert.True(StepUntil(() => b.state.running != null, 90));
            Running run = b.state.running;
            Assert.Equal(2f, run.forcedBounces);
            // a moves to z 200, out of the running lane.
            Place(a, a.position.X, 200, 1);

            bool left = false, right = false;
            // X on pad 1 every four frames, up to 120 presses while the run lasts; it must end in
            // a Clothesline with the forced bounces used up and both ropes having played.
            for (int i = 0; i < 120 && b.state == run; i++)
            {
                Press(1, VirtualPad.X);
                left |= m.ropes[(int)Position.Left].playing;
                right |= m.ropes[(int)Position.Right].playing;
            }
            Assert.IsType<Clothesline>(b.state);
            Assert.True(run.forcedBounces <= 0);
            Assert.True(left && right);
        }

        [Fact]
        public void BRunsToTheRopesAndBouncesOffThem()
        {
            TwoPlayers(100, -100, 200);
            Press(0, VirtualPad.B);
            Assert.NotNull(a.state.running);
            Rope rope = m.ropes[(int)Position.Right];
            Assert.True(StepUntil(() => a.AnimationType == AnimationType.RopeBounce, 60));
            Assert.True(rope.playing);
            Assert.False(m.ropes[(int)Position.Left].playing);
            // The rope model's animation time must move on while the bounce plays.
            TimeSpan t = rope.model.animationPlayer.CurrentTimeValue;
            Step(10);
            Assert.True(rope.model.animationPlayer.CurrentTimeValue > t);

            // After the bounce a runs back facing left, covering more than 20 units in five
            // frames.
            Assert.True(StepUntil(() => a.AnimationType == AnimationType.Running, 60));
            Assert.Equal(-1, a.Direction);
            float x = a.position.X;
            Step(5);
            Assert.True(a.position.X < x - 20);
        }

        [Fact]
        public void PressingBackSlowsTheRunToAStop()
        {
            TwoPlayers(-200, 100, 200);
            Press(0, VirtualPad.B);
            Step(16);
            // Left against the run slows a to between 1 and three quarters of RUNSPEED while still
            // running, then into Normal, where it stands still.
            Press(0, VirtualPad.Left);
            Step(8);
            Assert.NotNull(a.state.running);
            Assert.InRange(a.velocity.X, 1f, Avatar.RUNSPEED * 0.75f);
            Assert.True(StepUntil(() => a.state.normal != null, 30));
            float x = a.position.X;
            Step(5);
            Assert.Equal(x, a.position.X);
        }

        [Fact]
        public void XWhileRunningIsAClotheslineThatBecomesAFlyingClotheslineOnAHit()
        {
            TwoPlayers(-200, 0);
            Press(0, VirtualPad.B);
            Step(14);
            // X 14 frames into the run is a Clothesline, which becomes a flying clothesline on
            // reaching b and costs b a's Throw stat.
            Press(0, VirtualPad.X);
            Assert.IsType<Clothesline>(a.state);
            Assert.True(StepUntil(() => a.state is Throw_FlyingClothesline, 60));
            Assert.True(StepUntil(() => b.state.onGround != null, 120));
            Assert.Equal(b.maxHealth - Damage(a, DamageType.Throw), b.health);
        }

        [Fact]
        public void YWhileRunningIsARunningDropKick()
        {
            TwoPlayers(-200, 0);
            Press(0, VirtualPad.B);
            Step(14);
            // Y at the same point is a RunningDropKick, costing b a's Kick stat.
            Press(0, VirtualPad.Y);
            Assert.IsType<RunningDropKick>(a.state);
            Assert.True(StepUntil(() => b.state is Fall, 60));
            Assert.True(StepUntil(() => b.state.onGround != null, 120));
            Assert.Equal(b.maxHealth - Damage(a, DamageType.Kick), b.health);
        }

        [Theory]
        [InlineData(VirtualPad.X, typeof(BodyToss))]
        [InlineData(VirtualPad.Y, typeof(DropKick))]
        public void AFoeMeetsARunnerWithABodyTossOrADropKick(int button, Type counterType)
        {
            TwoPlayers(-200, 0);
            Press(0, VirtualPad.B);
            Step(6);
            // b meets the run six frames in: X is a BodyToss, Y a DropKick, and either knocks a
            // down while b keeps full health.
            Press(1, button);
            Assert.IsType(counterType, b.state);
            Assert.True(StepUntil(() => a.state is Fall, 60));
            Assert.True(StepUntil(() => a.state.onGround != null, 180));
            Assert.Equal(b.maxHealth, b.health);
        }

        [Fact]
        public void ARunnerHittingAFoeKnocksBothDown()
        {
            TwoPlayers(-220, 60);
            Press(0, VirtualPad.B);
            // a runs into a standing b with no button pressed: both fall, and each loses the
            // other's Kick stat.
            Assert.True(StepUntil(() => a.state is Fall && b.state is Fall, 90));
            Assert.True(StepUntil(() => a.state.onGround != null && b.state.onGround != null, 120));
            Assert.Equal(a.maxHealth - Damage(b, DamageType.Kick), a.health);
            Assert.Equal(b.maxHealth - Damage(a, DamageType.Kick), b.health);
        }
    }
}

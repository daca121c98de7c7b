/*
 * Plays matches in the running game through pad presses, frame steps and direct writes to avatar
 * fields, then checks the states, health, positions, popups and scene changes that follow. Match
 * starts a game and waits out the countdown. Av reads avatars from the static Mockup.Instance, so
 * every check refers to the match most recently started. Place, KnockDown and Beside set up a
 * position, and StepUntil then steps frame by frame until a condition holds or a time runs out.
 * The Pointer class moves the real X pointer, so the mouse test needs an X display with the XTest
 * extension.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarWrestling.Tests
{
    /// <summary>
    /// The match past the first blows: downed wrestlers, stomps and coins, carries, pins and the
    /// end, the turnbuckles, the ring and its floor, the clock, computer players, the camera.
    /// </summary>
    public class RingTests : GameTest
    {
        Mockup Match(int humans, int computers = 0, int stage = 0)
        {
            // The countdown is passed before returning, so input reaches the wrestlers at once.
            // The default stage is 0.
            Mockup m = StartMatch(humans, computers, stage);
            PastCountdown();
            return m;
        }

        static Avatar Av(int i)
        {
            return Mockup.Instance.avatars[i];
        }

        bool StepUntil(Func<bool> done, float seconds)
        {
            // Checks before each step and once more after the last, so a condition that turns true
            // on the final frame still counts. For example, with 2 seconds it steps at most 2 *
            // Constants.FPS frames.
            for (int i = 0; i < seconds * Constants.FPS; i++)
            {
                if (done())
                    return true;
                Step();
            }
            return done();
        }

        /// <summary>
        /// Moves an avatar between frames (the match checks that nothing else moved it).
        /// </summary>
        static void Place(Avatar av, Vector3 position)
        {
            av.position = av.prevPosition = position;
        }

        void KnockDown(Avatar av)
        {
            // Creating a Fall on the avatar starts the fall. The helper then waits up to two
            // seconds for it to land in an on-ground state.
            new Fall(av);
            Assert.True(StepUntil(() => av.state.onGround != null, 2));
        }

        /// <summary>
        /// Puts me beside a downed foe: on the side it faces (stomp, pin) or behind it (leg drop,
        /// pick up).
        /// </summary>
        static void Beside(Avatar me, Avatar foe, bool facedSide)
        {
            // The offset is 40 units along X times the foe's Direction. A foe at X -150 facing +1
            // puts me at -110 on the faced side, or at -190 behind it.
            Place(me, foe.position + Vector3.UnitX * foe.Direction * (facedSide ? 40 : -40));
        }

        /// <summary>
        /// A match with player two knocked down at the given share of its health and player one
        /// beside it.
        /// </summary>
        Avatar[] DownedFoeBeside(int humans, int computers, bool facedSide, float health = 1)
        {
            Match(humans, computers);
            Avatar p1 = Av(0), p2 = Av(1);
            // Both are placed 100 apart on the left side, away from the other wrestlers. Health is
            // set before the knockdown because it changes how the downed state plays out. The two
            // steps let the match notice the new spot.
            Place(p1, new Vector3(-250, 0, 0));
            Place(p2, new Vector3(-150, 0, 0));
            p2.health = p2.maxHealth * health;
            KnockDown(p2);
            Beside(p1, p2, facedSide);
            Step(2);
            return new[] { p1, p2 };
        }

        void Mash(int pad, int presses)
        {
            for (int i = 0; i < presses; i++)
                Press(pad, VirtualPad.A);
        }

        static object Private(object owner, string field)
        {
            // Reads a non-public instance field by name. It must be declared on the runtime type
            // itself.
            return owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        float SecondsDown(Avatar av)
        {
            KnockDown(av);
            int frames = 0;
            // Counts frames until the downed state starts getting up, with a cap of 8 seconds, and
            // converts the count to seconds.
            while (av.state.onGround != null && !av.state.onGround.getup && frames < 8 * Constants.FPS)
            {
                Step();
                frames++;
            }
            return frames / (float)Constants.FPS;
        }

        [Fact]
        public void DownedWrestlerStaysDownLongerWithLessHealthThenGetsUp()
        {
            Match(2);
            Avatar p2 = Av(1);
            float healthy = SecondsDown(p2);
            Assert.True(StepUntil(() => p2.state.normal != null, 2));

            // At a quarter of full health the wrestler stays down about 4 s, against about 1 s at
            // full health.
            p2.health = p2.maxHealth / 4;
            float hurt = SecondsDown(p2);
            Assert.True(StepUntil(() => p2.state.normal != null, 2));
            Assert.InRange(healthy, 0.5f, 1.5f);
            Assert.InRange(hurt, 3.5f, 4.5f);
        }

        [Fact]
        public void DownedWrestlerRollsAwayWhileUpOrDownIsHeld()
        {
            Match(2);
            Avatar p2 = Av(1);
            foreach (int button in new[] { VirtualPad.Down, VirtualPad.Up })
            {
                KnockDown(p2);
                float z = p2.position.Z;
                VirtualPad.Set(1, button, true);
                Assert.True(StepUntil(() => p2.AnimationType == AnimationType.Roll, 2));
                VirtualPad.Set(1, button, false);
                Assert.True(StepUntil(() => p2.state.normal != null, 2));
                float moved = p2.position.Z - z;
                // Holding Down rolls toward +Z and Up toward -Z. Each roll moves 80 to 130 units.
                Assert.InRange(moved * (button == VirtualPad.Down ? 1 : -1), 80, 130);
            }
        }

        [Fact]
        public void PromptOverADownedFoeNamesTheButtonAndMoveForTheSideAndHealth()
        {
            Match(2);
            Avatar p1 = Av(0), p2 = Av(1);
            Place(p1, new Vector3(-200, 0, 0));
            Place(p2, Vector3.Zero);
            KnockDown(p2);
            // Gathers each prompt's text and button field. On the faced side the prompt offers
            // STOMP or PIN, behind it LEGDROP or PICKUP. The button is 3 at full health and 2 at a
            // third.
            string seen = "";
            foreach (bool hurt in new[] { false, true })
            {
                p2.health = hurt ? p2.maxHealth / 3 : p2.maxHealth;
                foreach (bool faced in new[] { true, false })
                {
                    // Walking away and back between cases lets the previous prompt finish. Single
                    // then finds exactly one unfinished prompt.
                    Place(p1, new Vector3(-200, 0, 0));
                    Step(2);
                    Beside(p1, p2, faced);
                    Step(2);
                    Popup_Prompt prompt = Mockup.Instance.popups.OfType<Popup_Prompt>().Single(p => !p.finished);
                    seen += " " + prompt.text + Private(prompt, "button");
                }
            }
            Assert.Equal(" STOMP3 LEGDROP3 PIN2 PICKUP2", seen);
        }

        [Fact]
        public void StompBouncesTheFoeAndSpawnsCoinsThatAreDrawnAndCollected()
        {
            Match(2);
            Avatar p1 = Av(0), p2 = Av(1);
            Place(p2, Vector3.Zero);
            KnockDown(p2);
            Beside(p1, p2, true);
            float health = p2.health;
            Step(2);
            // Y on the faced side stomps. The foe bounces into a Fall, loses the stomper's Kick
            // stat in health and releases three coins.
            Press(0, VirtualPad.Y);
            Assert.IsType<Stomp>(p1.state);
            Assert.True(StepUntil(() => Mockup.Instance.coins.Count > 0, 1));
            Assert.IsType<Fall>(p2.state);
            Assert.Equal(3, Mockup.Instance.coins.Count);
            Assert.Equal(health - p1.stats[DamageType.Kick], p2.health);
            Coin coin = Mockup.Instance.coins[0];
            // Waits until the first coin has risen above Y 100.
            Assert.True(StepUntil(() => coin.position.Y > 100, 0.5f));

            // After a drawn frame, the last visible coin's model world matrix sits at the coin's
            // own position.
            Game.RunOneFrame();
            Coin last = Mockup.Instance.coins.Last(c => c.visible);
            Matrix world = ((BasicEffect)last.model.Meshes[0].Effects[0]).World;
            Assert.Equal(last.position, world.Translation);

            // Every coin is collected within three seconds, and the three are shared between the
            // two wrestlers.
            Assert.True(StepUntil(() => Mockup.Instance.coins.Count == 0, 3));
            Assert.Equal(3, p1.coins + p2.coins);
        }

        [Fact]
        public void PickedUpFoeIsCarriedOverheadWhileWalkingAndThrownWithX()
        {
            Avatar[] a = DownedFoeBeside(2, 0, false, 0.4f);
            Avatar p1 = a[0], p2 = a[1];
            // X from behind the downed foe starts a pickup, which becomes Carrying.
            Press(0, VirtualPad.X);
            Assert.IsType<Pickup>(p1.state);
            Assert.True(StepUntil(() => p1.state is Carrying, 1));
            Step(2);
            // The carried foe is held exactly LIFT_HEIGHT above the carrier, and walking keeps it
            // there.
            Assert.Equal(p1.position + Vector3.Up * Carrying.LIFT_HEIGHT, p2.position);

            float x = p1.position.X;
            VirtualPad.Set(0, VirtualPad.Right, true);
            // Twenty frames of Right carry both more than 30 units along X.
            Step(20);
            VirtualPad.Set(0, VirtualPad.Right, false);
            Step(10);
            Assert.True(p1.position.X > x + 30);
            Assert.Equal(p1.position + Vector3.Up * Carrying.LIFT_HEIGHT, p2.position);

            float health = p2.health;
            // X throws the foe. It falls with the thrown animation, lands more than 100 units past
            // the carrier and loses DMG_FALL.
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => p2.state is Fall, 1));
            Assert.Equal(AnimationType.FallThrown, p2.AnimationType);
            Assert.True(StepUntil(() => p2.state.onGround != null, 2));
            Assert.True(p2.position.X > p1.position.X + 100);
            Assert.Equal(health - Constants.DMG_FALL, p2.health);
        }

        [Fact]
        public void CarriedOrPinnedFoeMashesFree()
        {
            Avatar[] a = DownedFoeBeside(2, 0, false);
            Avatar p1 = a[0], p2 = a[1];
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => p1.state is Carrying, 1));
            // Ten A presses from the carried player's pad break the carry. The carrier returns to
            // a normal state and the freed foe lands.
            Mash(1, 10);
            Assert.Equal(AnimationType.EscapeCarry, p2.AnimationType);
            Assert.NotNull(p1.state.normal);
            Assert.True(StepUntil(() => p2.state.normal != null && p2.grounded, 2));

            KnockDown(p2);
            Beside(p1, p2, true);
            Step(2);
            Press(0, VirtualPad.X);
            // From the faced side X pins. Ten presses after 20 frames break the pin: the pinner
            // falls, the foe is not eliminated and Pin.Instance is cleared.
            Assert.IsType<Pin>(p1.state);
            Step(20);
            Mash(1, 10);
            Assert.IsType<Fall>(p1.state);
            Assert.True(StepUntil(() => p2.state.normal != null, 2));
            Assert.False(p2.eliminated);
            Assert.Null(Pin.Instance);
        }

        [Fact]
        public void PinCountsThreeAndTheEliminatedFoeLeavesTheRingUnderComputerControl()
        {
            // Three players, so one elimination leaves two and the match goes on.
            Avatar[] a = DownedFoeBeside(3, 0, true, 0.4f);
            Avatar p1 = a[0], p2 = a[1];
            Press(0, VirtualPad.X);
            Pin pin = Assert.IsType<Pin>(p1.state);
            Assert.Same(pin, p2.state);
            string counts = "";
            // A popup stays on screen for many frames. Its text is appended only when it differs
            // from the end of the string, so the count reads "123".
            for (int i = 0; i < 8 * Constants.FPS && !p2.eliminated; i++)
            {
                Step();
                foreach (Popup_Pin count in Mockup.Instance.popups.OfType<Popup_Pin>())
                    if (!counts.EndsWith(count.text))
                        counts += count.text;
            }
            Assert.Equal("123", counts);
            Assert.True(p2.eliminated);
            Assert.Equal(1, p1.points);
            // The eliminated wrestler is handed to an AIPlayer whose state leads it out of the
            // ring.
            Assert.IsType<AI_LeaveRing>(Assert.IsType<AIPlayer>(p2.Player).state);
            Assert.True(StepUntil(() => p2.outOfRing && p2.state.normal != null, 6));
            // An eliminated wrestler outside the ring does not start the out-of-ring count, and
            // the match stays the current scene.
            Assert.Equal(0, Mockup.Instance.clock.outOfRingTimer);
            Assert.Null(Mockup.Instance.gameOver);
            Assert.Same(Mockup.Instance, Game1.scene);
        }

        [Fact]
        public void LastPinWinsTheMatchAndTheWinnerCelebratesBeforeTheResults()
        {
            Avatar[] a = DownedFoeBeside(2, 0, true, 0.4f);
            Avatar p1 = a[0];
            Mockup m = Mockup.Instance;
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => Pin.Instance != null && Pin.Instance.pinTimer > 0, 1));
            // Setting pinTimer to 2.9 jumps to the end of the count. With only two players this
            // pin wins the match.
            Pin.Instance.pinTimer = 2.9f;
            Assert.True(StepUntil(() => p1.AnimationType == AnimationType.Victory, 1));
            Assert.Same(p1, m.gameOver.winner);
            Assert.Same(m, Game1.scene);
            // The winner's victory plays first, and the results follow within four seconds.
            Assert.True(StepUntil(() => Game1.scene != m, 4));
            Assert.IsType<Menus.Menu_PostFight>(Game1.scene);
        }

        /// <summary>
        /// Player one walks up and right into the corner until it climbs, then lets go.
        /// </summary>
        void ClimbCorner(Avatar p1)
        {
            VirtualPad.Set(0, VirtualPad.Right, true);
            VirtualPad.Set(0, VirtualPad.Up, true);
            // Climbing counts once the state holds a turnbuckle. Just after the release the
            // climber is still below HEIGHT, then it settles exactly at HEIGHT.
            Assert.True(StepUntil(() => p1.state.turnbuckle != null, 3));
            VirtualPad.ReleaseAll();
            Step();
            Assert.True(p1.position.Y < TurnBuckle.HEIGHT);
            Assert.True(StepUntil(() => p1.position.Y == TurnBuckle.HEIGHT, 1));
        }

        [Fact]
        public void PushingIntoACornerClimbsItAndXElbowDropsOntoADownedFoe()
        {
            Match(2);
            Avatar p1 = Av(0), p2 = Av(1);
            Place(p2, new Vector3(150, 0, -200));
            p2.health = p2.maxHealth / 4;
            KnockDown(p2);
            // A second standing near the corner without pushing into it does not climb.
            Place(p1, new Vector3(250, 0, -250));
            Seconds(1);
            Assert.Null(p1.state.turnbuckle);
            ClimbCorner(p1);
            // turnbuckles[1] is the flag for this +X, -Z corner. It is set while the corner is
            // climbed and cleared once the climber is back on its feet.
            Assert.True(Mockup.Instance.turnbuckles[1]);

            float health = p2.health;
            // X from the top elbow-drops. The downed foe falls and loses DMG_TURNBUCKLE_RING.
            Press(0, VirtualPad.X);
            Assert.IsType<ElbowDrop>(p1.state);
            Assert.True(StepUntil(() => p2.state is Fall, 2));
            Assert.Equal(health - Constants.DMG_TURNBUCKLE_RING, p2.health);
            Assert.True(StepUntil(() => p1.state.normal != null, 2));
            Assert.False(Mockup.Instance.turnbuckles[1]);
        }

        [Fact]
        public void FromTheTopYLegDropsDownClimbsDownAndAHitKnocksTheClimberOff()
        {
            Match(3);
            Avatar p1 = Av(0), p2 = Av(1), p3 = Av(2);
            Place(p2, new Vector3(150, 0, -200));
            p2.health = p2.maxHealth / 4;
            KnockDown(p2);
            Place(p1, new Vector3(200, 0, -200));
            ClimbCorner(p1);
            float health = p2.health;
            // Y from the top leg-drops, with the same damage as the elbow drop.
            Press(0, VirtualPad.Y);
            Assert.IsType<LegDrop>(p1.state);
            Assert.True(StepUntil(() => p2.state is Fall, 2));
            Assert.Equal(health - Constants.DMG_TURNBUCKLE_RING, p2.health);
            Assert.True(StepUntil(() => p1.state.normal != null, 2));

            ClimbCorner(p1);
            // Down climbs back down. The climber stands on the floor more than 20 units inside the
            // -Z walking limit.
            VirtualPad.Set(0, VirtualPad.Down, true);
            Assert.True(StepUntil(() => p1.state.normal != null, 1));
            Step(30);
            VirtualPad.Set(0, VirtualPad.Down, false);
            Assert.Equal(0, p1.position.Y);
            Assert.True(p1.position.Z > -Mockup.RINGSIZE_WALK + 20);

            ClimbCorner(p1);
            // The third wrestler stands at the corner itself, facing +X, and its X hit knocks the
            // climber off into a fall and onto the ground.
            Place(p3, new Vector3(Mockup.RINGSIZE_WALK, 0, -Mockup.RINGSIZE_WALK));
            p3.SetDirection(1);
            Press(2, VirtualPad.X);
            Assert.True(StepUntil(() => p1.state is Fall, 1));
            Assert.True(StepUntil(() => p1.state.onGround != null, 2));
        }

        /// <summary>
        /// Player one holds a direction until it has climbed over the ropes, then lets go.
        /// </summary>
        void ClimbOver(Avatar p1, int button)
        {
            VirtualPad.Set(0, button, true);
            // Waits for the climb to start, then releases and waits for it to finish.
            Assert.True(StepUntil(() => p1.state is ClimbInOut, 2));
            VirtualPad.Set(0, button, false);
            Assert.True(StepUntil(() => p1.state.normal != null, 2));
        }

        [Fact]
        public void PushingAgainstTheRopesClimbsOutAndPushingBackClimbsIn()
        {
            Mockup m = Match(2);
            Avatar p1 = Av(0);
            Place(p1, new Vector3(200, 0, 0));
            ClimbOver(p1, VirtualPad.Right);
            Assert.True(p1.outOfRing);
            // Climbing out puts the wrestler at the outer walking edge, raised to
            // OUTOFRING_HEIGHT. The out-of-ring timer then counts.
            Assert.Equal(new Vector3(Mockup.OUT_RINGSIZE_WALK_X, Avatar.OUTOFRING_HEIGHT, 0), p1.position);
            Step(90);
            Assert.InRange(m.clock.outOfRingTimer, 0.5f, 1f);

            ClimbOver(p1, VirtualPad.Left);
            Assert.False(p1.outOfRing);
            // Climbing back in puts it on the inner edge at floor level and sets the timer back to
            // zero.
            Assert.Equal(new Vector3(Mockup.RINGSIZE_WALK, 0, 0), p1.position);
            Assert.Equal(0, m.clock.outOfRingTimer);

            Place(p1, new Vector3(0, 0, -200));
            // The Z sides work the same way, with OUT_RINGSIZE_WALK_Z outside and RINGSIZE_WALK
            // inside.
            ClimbOver(p1, VirtualPad.Up);
            Assert.True(p1.outOfRing);
            Assert.Equal(new Vector3(0, Avatar.OUTOFRING_HEIGHT, -Mockup.OUT_RINGSIZE_WALK_Z), p1.position);
            ClimbOver(p1, VirtualPad.Down);
            Assert.False(p1.outOfRing);
            Assert.Equal(new Vector3(0, 0, -Mockup.RINGSIZE_WALK), p1.position);
        }

        [Fact]
        public void InTheCageStagePushingAgainstTheRopesDoesNotClimbOut()
        {
            // Stage 2 is the cage stage. Pushing right for 90 frames only leaves the wrestler
            // standing at the inner edge.
            Match(2, 0, 2);
            Avatar p1 = Av(0);
            Place(p1, new Vector3(200, 0, 0));
            VirtualPad.Set(0, VirtualPad.Right, true);
            Step(90);
            VirtualPad.Set(0, VirtualPad.Right, false);
            Assert.NotNull(p1.state.normal);
            Assert.False(p1.outOfRing);
            Assert.Equal(Mockup.RINGSIZE_WALK, p1.position.X);
        }

        static void PutOutside(Avatar av, float x)
        {
            // Marks the wrestler as outside at the outer floor height and gives it a fresh Normal
            // state.
            av.outOfRing = true;
            Place(av, new Vector3(x, Avatar.OUTOFRING_HEIGHT, 0));
            new Normal(av);
        }

        [Fact]
        public void OutOfRingCountShowsInsteadOfTheClockAndAtTwentyEndsTheMatch()
        {
            Mockup m = Match(2);
            Step(2);
            // Shortly after the start the display shows the match clock.
            Assert.Equal("09:59", Private(m.clock, "timeStr"));
            PutOutside(Av(0), 400);
            Step(2);
            Assert.True(m.clock.outOfRingTimer > 0);
            // While someone is outside, the display shows the out-of-ring count instead: 19.5
            // shows as "19". Reaching twenty ends the match with the TimeLimit state.
            m.clock.outOfRingTimer = 19.5f;
            Step(2);
            Assert.Equal("19", Private(m.clock, "timeStr"));
            Assert.True(StepUntil(() => m.gameOver != null, 1.5f));
            Assert.Equal(GameOverComponent.State.TimeLimit, m.gameOver.state);
            Assert.True(StepUntil(() => Game1.scene != m, 2.5f));
            Assert.IsType<Menus.Menu_PostFight>(Game1.scene);
        }

        [Fact]
        public void WrestlerThrownIntoTheOuterWallBouncesOffIt()
        {
            Match(2);
            Avatar p2 = Av(1);
            PutOutside(p2, 450);
            Step(2);
            float health = p2.health;
            // Thrown at 400 along X from X 450, the wrestler hits the outer wall. Its X velocity
            // turns negative and it loses DMG_HIT_WALL once.
            new Fall(p2).SetScaledVelocity(new Vector3(400, 100, 0));
            Assert.True(StepUntil(() => p2.velocity.X < 0, 1));
            Assert.Equal(health - Constants.DMG_HIT_WALL, p2.health);
            Assert.True(StepUntil(() => p2.state.onGround != null, 2));
            // It lands back between X 350 and 500.
            Assert.InRange(p2.position.X, 350, 500);
        }

        [Fact]
        public void WhenTheClockRunsOutTheMatchStopsAndTheResultsFollow()
        {
            Mockup m = Match(2);
            // With 0.1 s left the clock runs out within half a second. totalGameTime then stays
            // frozen until the results open.
            m.clock.time = 0.1f;
            Assert.True(StepUntil(() => m.gameOver != null, 0.5f));
            Assert.Equal(GameOverComponent.State.TimeLimit, m.gameOver.state);
            float t = m.totalGameTime;
            Step(30);
            Assert.Equal(t, m.totalGameTime);
            Assert.True(StepUntil(() => Game1.scene != m, 2));
            Assert.IsType<Menus.Menu_PostFight>(Game1.scene);
        }

        [Fact]
        public void ComputerWalksToTheNearestFoeAndStrikesIt()
        {
            Match(2, 1);
            Avatar p1 = Av(0), p2 = Av(1), cpu = Av(2);
            // Player one waits in a far corner. The computer goes for player two, attacks it from
            // 50 to 70 units away and hurts it, and player one stays unhurt.
            Place(p1, new Vector3(-200, 0, -200));
            Place(p2, new Vector3(100, 0, 150));
            Assert.True(StepUntil(() => cpu.state.attack != null, 4));
            Assert.InRange(Vector3.Distance(cpu.position, p2.position), 50, 70);
            Assert.True(StepUntil(() => p2.health < p2.maxHealth, 1));
            Assert.Equal(p1.maxHealth, p1.health);
        }

        [Fact]
        public void ComputerGrapplesAFoeWithinReach()
        {
            Match(1, 1);
            Avatar p1 = Av(0), cpu = Av(1);
            Place(p1, Vector3.Zero);
            // Within 40 units the computer grapples. Both wrestlers then share one Grappling state
            // object.
            Place(cpu, new Vector3(40, 0, 0));
            Step(2);
            Assert.IsType<Grappling>(cpu.state);
            Assert.Same(cpu.state, p1.state);
        }

        [Fact]
        public void ComputerWalksToADownedFoeAndPinsIt()
        {
            Match(1, 1);
            Avatar p1 = Av(0), cpu = Av(1);
            Place(p1, new Vector3(-100, 0, 0));
            Place(cpu, new Vector3(100, 0, 0));
            p1.health = p1.maxHealth / 4;
            p1.SetDirection(1);
            // The downed foe faces +X. The computer reaches it and pins it within three seconds,
            // sharing the pin state with it.
            KnockDown(p1);
            Assert.True(StepUntil(() => cpu.state.pin != null, 3));
            Assert.Same(p1.state, cpu.state);
        }

        [Fact]
        public void ComputerOverADownedFoeStompsIt()
        {
            Match(0, 2);
            Avatar cpu = Av(0), foe = Av(1);
            Place(cpu, new Vector3(200, 0, 200));
            Place(foe, new Vector3(-150, 0, 0));
            foe.health = foe.maxHealth / 4;
            KnockDown(foe);
            Beside(cpu, foe, true);
            // Two computers with no human. The behaviour is built directly against the downed foe.
            AI_DownEnemy behaviour = new AI_DownEnemy((AIPlayer)cpu.Player, foe);
            // one time in five a healthy computer player stomps; this one does
            typeof(AI_DownEnemy).GetField("ignore", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(behaviour, false);
            Assert.True(StepUntil(() => cpu.state is Stomp, 1));
            Assert.True(StepUntil(() => foe.state is Fall, 1));
            // The computer's stomp drops the same three coins as a human's.
            Assert.Equal(3, Mockup.Instance.coins.Count);
        }

        [Fact]
        public void ComputerMashesFreeOfACarryAndOutOfAPin()
        {
            // The downed wrestler is computer-controlled. It breaks a carry and a pin by itself
            // within three seconds each, and it is not eliminated.
            Avatar[] a = DownedFoeBeside(1, 1, false);
            Avatar p1 = a[0], cpu = a[1];
            Press(0, VirtualPad.X);
            Assert.True(StepUntil(() => p1.state is Carrying, 1));
            Assert.True(StepUntil(() => cpu.AnimationType == AnimationType.EscapeCarry, 3));
            Assert.NotNull(p1.state.normal);
            Assert.True(StepUntil(() => cpu.state.normal != null && cpu.grounded, 2));

            KnockDown(cpu);
            Beside(p1, cpu, true);
            Step(2);
            Press(0, VirtualPad.X);
            Assert.IsType<Pin>(p1.state);
            Assert.True(StepUntil(() => p1.state is Fall, 3));
            Assert.False(cpu.eliminated);
        }

        static Vector3 CameraLook(Camera cam)
        {
            // Unit vector from the camera's target to the camera. Its Y grows as the camera looks
            // from higher, and its X shifts as the camera turns.
            return Vector3.Normalize(cam.position - cam.targetPos);
        }

        [Fact]
        public void CameraFollowsTheWrestlersAndPullsBackAsTheySpread()
        {
            Mockup m = Match(2);
            Avatar p1 = Av(0), p2 = Av(1);
            // Two wrestlers 60 apart, then spread to opposite corners. Two seconds later the
            // camera stands more than 150 units farther from its target.
            Place(p1, new Vector3(-30, 0, 0));
            Place(p2, new Vector3(30, 0, 0));
            Seconds(2);
            float near = Vector3.Distance(m.camera.position, m.camera.targetPos);
            Place(p1, new Vector3(-240, 0, -240));
            Place(p2, new Vector3(240, 0, 240));
            Seconds(2);
            float far = Vector3.Distance(m.camera.position, m.camera.targetPos);
            Assert.True(far > near + 150);

            // With both wrestlers on the +X side, the target follows them past X 100.
            Place(p1, new Vector3(150, 0, 0));
            Place(p2, new Vector3(220, 0, 0));
            Seconds(2);
            Assert.True(m.camera.targetPos.X > 100);
        }

        /// <summary>
        /// How often the camera's target turns between rising and falling over some frames.
        /// </summary>
        int TargetWobbles(Camera cam, int frames)
        {
            int turns = 0;
            float last = 0, y = cam.targetPos.Y;
            for (int i = 0; i < frames; i++)
            {
                Step();
                float d = cam.targetPos.Y - y;
                // A turn is a change of sign between this frame's rise or fall and the last
                // nonzero one. Frames without motion are skipped, so Y changes of +1, 0, -1 count
                // as one turn.
                if (d * last < 0)
                    turns++;
                if (d != 0)
                    last = d;
                y = cam.targetPos.Y;
            }
            return turns;
        }

        [Fact]
        public void CameraShakesOnASlamAndLooksFromHigherWhileSomeoneIsOut()
        {
            Mockup m = Match(2);
            Seconds(1);
            int calm = TargetWobbles(m.camera, 60);
            // A fall adds more than three turns over 60 frames, compared with the calm second
            // before it.
            new Fall(Av(1));
            int slam = TargetWobbles(m.camera, 60);
            Assert.True(slam > calm + 3);

            float inRing = CameraLook(m.camera).Y;
            // With a wrestler outside, the look vector's Y rises by more than 0.05, so the camera
            // views from higher.
            PutOutside(Av(0), -400);
            Seconds(2);
            Assert.True(CameraLook(m.camera).Y > inRing + 0.05f);
        }

        /// <summary>
        /// The X server's test extension moves and presses the real pointer; SDL reads it once its
        /// events are pumped.
        /// </summary>
        static class Pointer
        {
            [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
            [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
            [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);
            [DllImport("libSDL2-2.0.so.0")] static extern void SDL_PumpEvents();

            /// <summary>
            /// Opened on first use and kept for later calls. If it cannot be opened the test fails.
            /// </summary>
            static IntPtr display;

            public static void Set(Point at, bool leftDown)
            {
                if (display == IntPtr.Zero)
                    display = XOpenDisplay(IntPtr.Zero);
                Assert.NotEqual(IntPtr.Zero, display);
                // Screen -1 moves the pointer on the current screen. Button 1 is the left button,
                // pressed or released according to leftDown, and delay 0 sends it at once.
                XTestFakeMotionEvent(display, -1, at.X, at.Y, 0);
                XTestFakeButtonEvent(display, 1, leftDown, 0);
                XFlush(display);
                // Gives the server time to deliver the events before SDL pumps its queue.
                System.Threading.Thread.Sleep(20);
                SDL_PumpEvents();
            }
        }

        [Fact]
        public void DraggingWithTheLeftMouseButtonTurnsTheCamera()
        {
            Mockup m = Match(2);
            Seconds(1);
            Point at = Game.Window.ClientBounds.Center;
            // Pressing at the window centre and dragging 100 pixels right turns the look vector's
            // X by more than 0.2. The button is released afterwards.
            Pointer.Set(at, true);
            Step(2);
            float before = CameraLook(m.camera).X;
            Pointer.Set(at + new Point(100, 0), true);
            Step(1);
            float after = CameraLook(m.camera).X;
            Pointer.Set(at, false);
            Step(2);
            Assert.True(Math.Abs(after - before) > 0.2f);
        }

        [Fact]
        public void MatchWithAGapBetweenJoinedSlotsPutsEachWrestlerAtItsSlot()
        {
            EventManager.ClearAll();
            SetupInfo setup = new SetupInfo();
            // Only slots 0 and 3 are joined: slot 0 to pad 0 and slot 3 to a computer, marked -1.
            setup.matchSize = 4;
            setup.teams = new[] { 0, 1, 2, 3 };
            setup.portraits = new Texture2D[4];
            foreach (int i in new[] { 0, 3 })
            {
                setup.joined[i] = true;
                setup.players[i] = i == 0 ? 0 : -1;
                setup.descriptions[i] = Helpers.CreateRandomDescription();
                setup.renderers[i] = Helpers.CreateAvatarRenderer(setup.descriptions[i]);
            }
            Mockup m = StartMatch(setup);
            PastCountdown();
            // The avatar list holds only the joined slots, so slot 3's wrestler is avatars[1]. It
            // still starts at slot 3's spot, (180, 0, 175), facing -1 under computer control.
            Assert.Equal(2, m.avatars.Count);
            Assert.Equal(new Vector3(180, 0, 175), m.avatars[1].position);
            Assert.Equal(-1, m.avatars[1].Direction);
            Assert.IsType<AIPlayer>(m.avatars[1].Player);
        }

        [Fact]
        public void TagTeamMatchStartsWithTheSecondOfEachTeamWaitingOutside()
        {
            // As when the game starts: no state is being built and none is counted.
            WrestleState.firstState = null;
            WrestleState.statesMade = 0;
            // Teams 0, 0, 1, 1. The second wrestler of each team starts outside waiting for a tag,
            // while the first stands in the ring.
            Mockup m = StartMatch(4, 0, type: MatchType.TagTeam, teams: new[] { 0, 0, 1, 1 });
            PastCountdown();
            Assert.NotNull(Av(1).state.waitTag);
            Assert.NotNull(Av(3).state.waitTag);
            Assert.True(Av(1).outOfRing && Av(3).outOfRing);
            Assert.IsType<Normal>(Av(0).state);
        }

        [Fact]
        public void NearbyFoesLeaveOutTheWrestlersOwnTeam()
        {
            // Four on their own teams: the others from nearest to farthest.
            Match(4);
            Place(Av(0), new Vector3(-200, 0, 0));
            Place(Av(1), new Vector3(150, 0, 0));
            Place(Av(2), new Vector3(-100, 0, 0));
            Place(Av(3), new Vector3(0, 0, 0));
            Step();
            // From X -200 the others lie at distances 100, 200 and 350, so ClosestAvatars lists
            // them in that order.
            Assert.Equal(new[] { Av(2), Av(3), Av(1) }, Av(0).nearby.ClosestAvatars(0));

            // A downed partner is no foe to pin: X beside it punches.
            StartMatch(3, 0, type: MatchType.OneOnOne, teams: new[] { 0, 0, 1 });
            PastCountdown();
            Avatar p1 = Av(0), p2 = Av(1);
            Place(p1, new Vector3(-250, 0, 0));
            Place(p2, new Vector3(-150, 0, 0));
            Place(Av(2), new Vector3(200, 0, 150));
            KnockDown(p2);
            Beside(p1, p2, true);
            Step(2);
            // With the partner downed beside it, nearby.downEnemy stays empty, and X does not pin
            // the partner.
            Assert.Null(p1.nearby.downEnemy);
            Press(0, VirtualPad.X);
            Assert.Null(p2.state.pin);

            // Two partners alone have no one to face.
            StartMatch(2, 0, type: MatchType.OneOnOne, teams: new[] { 0, 0 });
            PastCountdown();
            // With only partners in the match, nearby.closest is null.
            Assert.Null(Av(0).nearby.closest);
        }
    }
}

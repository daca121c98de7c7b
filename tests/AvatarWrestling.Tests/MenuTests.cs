/*
 * Drives the game's menus end to end by pressing virtual pad buttons and stepping frames through
 * the GameTest helpers, then checks which scene Game1.scene holds and the state those scenes keep.
 * The path runs from the start screen through character select and stage select into a match and
 * on to the results, with side trips to the credits, how-to-play, tell-friends and more-games
 * screens. Private fields such as joined, lifeScale, avatarDisplay and vp are read and written by
 * reflection through the Field helpers. Console output is captured to check sign-in messages.
 * Where a test changes shared state, such as Guide.IsTrialMode or a handler on Game.Exiting, a
 * finally block puts it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace AvatarWrestling.Tests
{
    public class MenuTests : GameTest
    {
        [Fact]
        public void GameStartsOnTheStartScreen()
        {
            Assert.IsType<Menu_Start>(GameFixture.FirstScene);
            Assert.NotNull(Game1.impactFont);
        }

        /// <summary>
        /// Positions in the start screen list, counted as Down presses from the top item. OpenItem
        /// presses Down this many times, so Play needs none and MoreGames needs three.
        /// </summary>
        const int Play = 0, TellFriends = 2, MoreGames = 3;

        [Fact]
        public void TheListWaitsForStartAndItsHighlightStaysWithinIt()
        {
            Menu_Start start = StartScreen();
            // Before Start is pressed the list is hidden, so A neither opens an item nor shows the
            // list.
            Press(1, VirtualPad.A);
            Assert.Same(start, Game1.scene);
            Assert.False(start.showMenu);

            Press(1, VirtualPad.Start);
            // Six Downs go past the end of the list. The highlight stops on the last item, which
            // opens the credits, so the index is clamped and does not wrap to the top.
            for (int i = 0; i < 6; i++)
                Press(1, VirtualPad.Down);
            Press(1, VirtualPad.A);
            Assert.IsType<Menu_Credits>(Game1.scene);
            Press(1, VirtualPad.A);
            Assert.Same(start, Game1.scene);

            // The Ups likewise stop at the first item. One Down then lands on index 1, the
            // how-to-play screen, which B closes.
            for (int i = 0; i < 6; i++)
                Press(1, VirtualPad.Up);
            Press(1, VirtualPad.Down);
            Press(1, VirtualPad.A);
            Assert.IsType<Menu_HowToPlay>(Game1.scene);
            Press(1, VirtualPad.B);
            Assert.Same(start, Game1.scene);
        }

        [Fact]
        public void HoldingBackForASecondQuits()
        {
            Menu_Start start = StartScreen();
            Press(0, VirtualPad.Start);
            int exits = 0;
            // Counts each exit request and cancels it, so the test host keeps running while the
            // quit is observed.
            EventHandler<ExitingEventArgs> exiting = (s, e) => { exits++; e.Cancel = true; };
            Game.Exiting += exiting;
            try
            {
                // A hold of 0.75 s that is let go must set quitTimer back to zero, so the time
                // only counts while Back stays held.
                VirtualPad.Set(0, VirtualPad.Back, true);
                Seconds(0.75f);
                VirtualPad.Set(0, VirtualPad.Back, false);
                Step(2);
                Assert.Equal(0f, start.quitTimer);
                // The second hold reaches 0.75 s with no exit asked for. After 0.3 s more, 1.05 s
                // in all, an exit has been requested.
                VirtualPad.Set(0, VirtualPad.Back, true);
                Seconds(0.75f);
                Assert.Equal(0, exits);
                Seconds(0.3f);
                VirtualPad.Set(0, VirtualPad.Back, false);
                Step(2);
                Assert.True(exits > 0);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests are not left cancelling exits
                // or holding Back.
                Game.Exiting -= exiting;
                VirtualPad.Set(0, VirtualPad.Back, false);
                Step(2);
            }
        }

        [Fact]
        public void TellFriendsAsksToSignIn()
        {
            string output = CaptureOutput(() =>
            {
                // Tell-friends prints a sign-in message and does not change the scene.
                OpenItem(0, TellFriends);
            });
            Assert.IsType<Menu_Start>(Game1.scene);
            Assert.Contains("Must be signed in with a profile with messaging priviledges.", output);
        }

        [Fact]
        public void CharSelectJoinsRandomizesAndTakesOutPlayers()
        {
            // Opening from pad 2 joins that pad at once, into slot 2, and setupInfo.players maps
            // slot 2 to pad 2.
            Menu_CharSelect charSelect = OpenCharSelect(2);
            // This is the screen's own array, so later reads of joined show each change as it
            // happens.
            bool[] joined = Field<bool[]>(charSelect, "joined");
            Assert.Equal(new[] { false, false, true, false }, joined);
            Assert.Equal(2, charSelect.setupInfo.players[2]);

            // Background colour in slot 1's spot, sampled before anyone stands there.
            Color empty = Pixel(535, 400);
            // Both A and Start join an idle pad. Pad 0 takes slot 0 and pad 1 takes slot 1, so an
            // avatar now exists in slot 1.
            Press(0, VirtualPad.A);
            Press(1, VirtualPad.Start);
            Assert.Equal(new[] { true, true, true, false }, joined);
            Assert.NotNull(Avatars(charSelect)[1]);
            // The new avatar stands in its slot, drawn over the background.
            Assert.NotEqual(empty, Pixel(535, 400));

            AvatarDescription before = Avatars(charSelect)[1].description;
            // Y on a joined pad replaces that slot's avatar with a new random description object.
            Press(1, VirtualPad.Y);
            Assert.NotSame(before, Avatars(charSelect)[1].description);

            // B from a joined pad leaves its slot and clears its avatar. Other players are still
            // joined, so the screen stays open.
            Press(0, VirtualPad.B);
            Assert.False(joined[0]);
            Assert.Null(Avatars(charSelect)[0]);
            Assert.Same(charSelect, Game1.scene);

            // B from pad 3, which never joined, goes back to the start screen with its list
            // already showing.
            Press(3, VirtualPad.B);
            Menu_Start start = Assert.IsType<Menu_Start>(Game1.scene);
            Assert.True(start.showMenu);
        }

        [Fact]
        public void ComputerPlayersComeWithRBAndGoWithLB()
        {
            Menu_CharSelect charSelect = OpenCharSelect(1);
            bool[] joined = Field<bool[]>(charSelect, "joined");
            // RB from any pad fills the lowest free slot with a computer player, which
            // setupInfo.players marks as -1. Slot 1 stays with pad 1's human, so the computers
            // take slots 0 and 2.
            Press(0, VirtualPad.RB);
            Press(1, VirtualPad.RB);
            Assert.Equal(new[] { true, true, true, false }, joined);
            Assert.Equal(new[] { -1, 1, -1 }, charSelect.setupInfo.players[0..3]);
            // LB takes computer players out from the highest slot down. Once no computer is left,
            // further LBs leave the human in slot 1 joined.
            Press(0, VirtualPad.LB);
            Assert.Equal(new[] { true, true, false, false }, joined);
            Press(0, VirtualPad.LB);
            Press(0, VirtualPad.LB);
            Assert.Equal(new[] { false, true, false, false }, joined);
        }

        [Fact]
        public void ReleasingAWithTwoJoinedGoesToStageSelect()
        {
            Menu_CharSelect charSelect = OpenCharSelect(0);
            // One joined player is not enough to leave character select.
            Press(0, VirtualPad.A);
            Assert.Same(charSelect, Game1.scene);

            // With a computer added, holding A keeps the screen open. Stage select opens only when
            // A is let go.
            Press(0, VirtualPad.RB);
            VirtualPad.Set(0, VirtualPad.A, true);
            Step(5);
            Assert.Same(charSelect, Game1.scene);
            VirtualPad.Set(0, VirtualPad.A, false);
            Step(2);
            Assert.IsType<Menu_StageSelect>(Game1.scene);
        }

        [Fact]
        public void XOnCharSelectAsksToSignIn()
        {
            OpenCharSelect(0);
            string output = CaptureOutput(() => Press(1, VirtualPad.X));
            Assert.Contains("Please sign in with a profile that is allowed to purchase content.", output);
        }

        [Fact]
        public void StageSelectStartsTheMatchWithTheChosenSettings()
        {
            // Out of trial mode every stage, time and life setting can be chosen. The finally
            // block sets trial mode back.
            Guide.IsTrialMode = false;
            MovieClip stageSelect = null;
            int life = 100;
            try
            {
                Menu_CharSelect charSelect = OpenStageSelect();
                // Three Rights stop at the last of the three stages, index 2, and one Left brings
                // the choice back to stage 1.
                Press(0, VirtualPad.Right);
                Press(0, VirtualPad.Right);
                Press(0, VirtualPad.Right);
                Press(0, VirtualPad.Left);
                // The time row: after these presses the match's timeLimit is 18.
                Press(0, VirtualPad.Down);
                for (int i = 0; i < 6; i++)
                    Press(0, VirtualPad.Right);
                Press(0, VirtualPad.Left);
                Press(0, VirtualPad.Down);
                stageSelect = Game1.scene;
                // The life setting is saved before it changes and written back in finally, so this
                // stage select object is left with the setting it had.
                life = Field<int>(stageSelect, "lifeScale");
                // The life row: after these presses the match's lifeScale is 0.5.
                for (int i = 0; i < 8; i++)
                    Press(0, VirtualPad.Left);
                Press(0, VirtualPad.Right);
                Press(0, VirtualPad.A);
                // A starts a fade, and the scene changes only after a few more frames.
                Assert.Same(stageSelect, Game1.scene);
                Step(4);

                Mockup match = Assert.IsType<Mockup>(Game1.scene);
                Assert.Equal(1, charSelect.setupInfo.stageIdx);
                Assert.Equal(18, charSelect.setupInfo.timeLimit);
                Assert.Equal(0.5f, charSelect.setupInfo.lifeScale);
                // The match clock starts at timeLimit minutes in seconds: 18 * 60 = 1080.
                Assert.Equal(18 * 60f, match.clock.time);
                Assert.Equal(2, match.avatars.Count);
                // The fade left on the stage select ends on its next update.
                MenuFader fade = Field<MenuFader>(stageSelect, "fade");
                fade.Update();
                Assert.False(fade.active);
            }
            finally
            {
                Guide.IsTrialMode = true;
                if (stageSelect != null)
                    Field<int>(stageSelect, "lifeScale", life);
            }
        }

        [Fact]
        public void TrialLocksStagesTwoAndThreeTimeAndLife()
        {
            Menu_CharSelect charSelect = OpenStageSelect();
            MovieClip stageSelect = Game1.scene;
            int life = Field<int>(stageSelect, "lifeScale");
            string output = CaptureOutput(() =>
            {
                // Trial mode refuses stage 1, refuses to raise the time limit and refuses to
                // change life. Each refusal prints the purchase sign-in message, which gives three
                // messages in all.
                Press(0, VirtualPad.Right);
                Press(0, VirtualPad.A);
                Step(10);
                Assert.Same(stageSelect, Game1.scene);
                Press(0, VirtualPad.Down);
                Press(0, VirtualPad.Right);
                Press(0, VirtualPad.Down);
                Press(0, VirtualPad.Left);
            });
            Assert.Equal(3, output.Split("Please sign in with a profile that is allowed to purchase content.").Length - 1);
            // The time limit stays at its trial value of 10, and life keeps the value read before
            // the presses.
            Assert.Equal(10, Field<int>(stageSelect, "timeLimit"));
            Assert.Equal(life, Field<int>(stageSelect, "lifeScale"));

            // Back on the stage row, Left returns to stage 0, which trial mode allows. A then
            // starts the match.
            Press(0, VirtualPad.Up);
            Press(0, VirtualPad.Up);
            Press(0, VirtualPad.Left);
            Press(0, VirtualPad.A);
            Step(10);
            Assert.IsType<Mockup>(Game1.scene);
            Assert.Equal(0, charSelect.setupInfo.stageIdx);
        }

        [Fact]
        public void BOnStageSelectGoesBackToCharSelectWithThePlayers()
        {
            Menu_CharSelect charSelect = OpenStageSelect();
            // B returns to the same character select object, with pad 0's player and the computer
            // still joined.
            Press(0, VirtualPad.B);
            Step(2);
            Assert.Same(charSelect, Game1.scene);
            Assert.Equal(new[] { true, true, false, false }, Field<bool[]>(charSelect, "joined"));
        }

        [Fact]
        public void StartPausesTheMatchAndAWhilePausedEndsIt()
        {
            // A match with one human and one computer, run past the countdown.
            Mockup match = StartMatch(1, 1);
            PastCountdown();
            // A point of the first life bar, which the pause overlay darkens.
            Color bar = Pixel(270, 615);
            Press(0, VirtualPad.Start);
            Assert.True(match.paused);
            Assert.NotEqual(bar, Pixel(270, 615));
            // While paused, totalGameTime does not advance. Unpausing lets it run again.
            float time = match.totalGameTime;
            Step(10);
            Assert.Equal(time, match.totalGameTime);
            Press(0, VirtualPad.Start);
            Assert.False(match.paused);
            Assert.Equal(bar, Pixel(270, 615));
            Step(10);
            Assert.True(match.totalGameTime > time);

            // A pressed while paused ends the match and opens the results.
            Press(0, VirtualPad.Start);
            Press(0, VirtualPad.A);
            Assert.IsType<Menu_PostFight>(Game1.scene);
        }

        [Fact]
        public void ResultsRankByPinsThenDamageAndAGoesBackToCharSelect()
        {
            Menu_CharSelect charSelect = OpenCharSelect(0);
            // Two computers fill slots 1 and 2. The first A opens stage select and the second
            // starts the match, on stage 0 in trial mode.
            Press(0, VirtualPad.RB);
            Press(0, VirtualPad.RB);
            Press(0, VirtualPad.A);
            Press(0, VirtualPad.A);
            Step(6);
            Mockup match = Assert.IsType<Mockup>(Game1.scene);
            List<Avatar> avatars = match.avatars;
            // Points rank first. Between the two avatars without points, the higher outDamage
            // ranks higher, so the order is avatars 1, 2, 0.
            avatars[0].outDamage = 40;
            avatars[1].points = 1;
            avatars[2].outDamage = 50;
            Press(0, VirtualPad.Start);
            Press(0, VirtualPad.A);

            Menu_PostFight results = Assert.IsType<Menu_PostFight>(Game1.scene);
            Assert.Equal(new[] { avatars[1], avatars[2], avatars[0] }, Field<List<Avatar>>(results, "sortedAvatars"));
            MenuAvatar[] shown = Field<MenuAvatarDisplay>(results, "avatarDisplay").avatars;
            TimeSpan celebrate = TimeSpan.FromSeconds(3), clap = TimeSpan.FromSeconds(2.5);
            // Animations shown on the results follow the sorted order: the winner celebrates for 3
            // s and the others clap for 2.5 s.
            Assert.Equal(new[] { clap, celebrate, clap }, Array.ConvertAll(shown[0..3], a => Field<AvatarAnimation>(a, "anim").Length));

            // A returns to the same character select with all three slots still joined.
            Press(0, VirtualPad.A);
            Assert.Same(charSelect, Game1.scene);
            Assert.Equal(new[] { true, true, true, false }, Field<bool[]>(charSelect, "joined"));
        }

        [Fact]
        public void MoreGamesPlaysTheTrailerAgainAndAReturns()
        {
            Menu_Start start = StartScreen();
            Press(0, VirtualPad.Start);
            for (int i = 0; i < MoreGames; i++)
                Press(0, VirtualPad.Down);
            Press(0, VirtualPad.A);
            Menu_OtherGames games = Assert.IsType<Menu_OtherGames>(Game1.scene);
            // The screen's video player is held as object and read by reflection.
            object player = Field<object>(games, "vp");
            // For the first 0.8 s the player is stopped and the overlay box is not black. By 1.0 s
            // the trailer plays and fills the box with black.
            Seconds(0.8f);
            Assert.Equal(MediaState.Stopped, State(player));
            Assert.NotEqual(Color.Black, Pixel(800, 350));
            Seconds(0.2f);
            Assert.Equal(MediaState.Playing, State(player));
            // The blank trailer fills the box on the overlay.
            Assert.Equal(Color.Black, Pixel(800, 350));

            // The trailer runs four seconds of real time; it starts again once it has stopped.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Capped at 10 s of wall-clock time, so a trailer that never stops fails the test
            // instead of hanging it.
            while (State(player) == MediaState.Playing && clock.Elapsed.TotalSeconds < 10)
                Step();
            Assert.Equal(MediaState.Stopped, State(player));
            // One frame after the trailer stops, the player starts it again.
            Step();
            Assert.Equal(MediaState.Playing, State(player));

            // Leaving with A stops the player.
            Press(0, VirtualPad.A);
            Assert.Same(start, Game1.scene);
            Assert.Equal(MediaState.Stopped, State(player));
        }

        /// <summary>
        /// Reads the State property by name because the player's type is only known at run time.
        /// </summary>
        static MediaState State(object player)
        {
            return (MediaState)player.GetType().GetProperty("State").GetValue(player);
        }

        /// <summary>
        /// All presses come from one pad. This matters on character select, where opening Play
        /// joins that pad.
        /// </summary>
        void OpenItem(int pad, int item)
        {
            StartScreen();
            Press(pad, VirtualPad.Start);
            for (int i = 0; i < item; i++)
                Press(pad, VirtualPad.Down);
            Press(pad, VirtualPad.A);
        }

        Menu_CharSelect OpenCharSelect(int pad)
        {
            OpenItem(pad, Play);
            return Assert.IsType<Menu_CharSelect>(Game1.scene);
        }

        /// <summary>
        /// Pad 0's player and one computer player on stage select.
        /// </summary>
        Menu_CharSelect OpenStageSelect()
        {
            Menu_CharSelect charSelect = OpenCharSelect(0);
            Press(0, VirtualPad.RB);
            Press(0, VirtualPad.A);
            Assert.IsType<Menu_StageSelect>(Game1.scene);
            return charSelect;
        }

        /// <summary>
        /// The colour of one pixel of a frame drawn now.
        /// </summary>
        Color Pixel(int x, int y)
        {
            // Renders a frame first, so the back buffer holds the current scene when the pixel is
            // read.
            Game.RunOneFrame();
            Color[] pixel = new Color[1];
            Game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        static MenuAvatar[] Avatars(Menu_CharSelect charSelect)
        {
            return Field<MenuAvatarDisplay>(charSelect, "avatarDisplay").avatars;
        }

        static string CaptureOutput(Action action)
        {
            // Console.Out is put back even if the action throws, and the text written meanwhile is
            // returned.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        static FieldInfo FieldInfo(object target, string name)
        {
            // Searches public and non-public, instance and static fields on the runtime type.
            // GetField returns null for a name it cannot find there, including private fields
            // declared on a base class.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        }

        static T Field<T>(object target, string name)
        {
            return (T)FieldInfo(target, name).GetValue(target);
        }

        /// <summary>
        /// Writes a field found the same way, for settings a test has to restore.
        /// </summary>
        static void Field<T>(object target, string name, T value)
        {
            FieldInfo(target, name).SetValue(target, value);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Menus;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace AvatarWrestling.Tests
{
    /// <summary>
    /// The XACT cues AudioManager plays on the menus and in a match.
    /// </summary>
    public class SoundTests : GameTest
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>
        /// The music cue AudioManager keeps (it has no public getter).
        /// </summary>
        static Cue Music
        {
            get { return (Cue)typeof(AudioManager).GetField("music", Hidden).GetValue(null); }
        }

        /// <summary>
        /// The cues AudioManager's engine is playing: a cue is listed from Play until the
        /// engine's update finds it stopped.
        /// </summary>
        static List<Cue> ActiveCues()
        {
            object engine = typeof(AudioManager).GetField("engine", Hidden).GetValue(null);
            return new List<Cue>((List<Cue>)typeof(AudioEngine).GetField("ActiveCues", Hidden).GetValue(engine));
        }

        /// <summary>
        /// The names of the cues played since <paramref name="earlier"/> was taken.
        /// </summary>
        static List<string> NewCues(List<Cue> earlier)
        {
            return ActiveCues().Where(c => !earlier.Contains(c)).Select(c => c.Name).ToList();
        }

        /// <summary>
        /// Two human players after the countdown, player 1 walked up to player 2.
        /// </summary>
        Mockup FaceToFace()
        {
            Mockup m = StartMatch(2, 0);
            PastCountdown();
            VirtualPad.Stick(0, 1, 0);
            for (int i = 0; i < 300 && m.avatars[1].position.X - m.avatars[0].position.X > 50; i++)
                Step();
            VirtualPad.Stick(0, 0, 0);
            return m;
        }

        [Fact]
        public void MenusPlayTheMenuMusic()
        {
            StartScreen();
            Assert.Equal("music_menu", Music.Name);
            Assert.True(Music.IsPlaying);
        }

        [Fact]
        public void CountdownIsSilentThenTheBellRingsAndTheFightMusicStarts()
        {
            StartScreen();
            Cue menuMusic = Music;
            Mockup m = StartMatch(0, 2);
            Step();
            Assert.True(menuMusic.IsStopped);
            List<Cue> earlier = ActiveCues();
            while (m.countdown > 0)
            {
                Assert.Null(Music);
                Assert.DoesNotContain("bell_start", NewCues(earlier));
                Step();
            }
            Assert.Contains("bell_start", NewCues(earlier));
            Assert.Equal("music_fight", Music.Name);
            Assert.True(Music.IsPlaying);

            // The engine, pumped every frame, retires the bell once its sound has ended.
            Thread.Sleep(300);
            Step();
            Assert.DoesNotContain(ActiveCues(), c => c.Name == "bell_start");
            Assert.True(Music.IsPlaying);
        }

        [Fact]
        public void APunchThatLandsPlaysTheHitCue()
        {
            Mockup m = FaceToFace();
            Avatar foe = m.avatars[1];
            float health = foe.health;
            List<Cue> earlier = ActiveCues();

            VirtualPad.Set(0, VirtualPad.X, true);
            for (int i = 0; i < 60 && foe.health == health; i++)
                Step();
            VirtualPad.Set(0, VirtualPad.X, false);
            Assert.True(foe.health < health);
            Assert.Contains("hit", NewCues(earlier));
        }

        [Fact]
        public void APinCountsOneTwoThree()
        {
            Mockup m = FaceToFace();
            new OnGround(m.avatars[1]);
            Step(2);
            Press(0, VirtualPad.X);
            Assert.NotNull(Pin.Instance);

            List<Cue> earlier = ActiveCues();
            List<string> counts = new List<string>();
            for (int i = 0; i < 600 && m.gameOver == null; i++)
            {
                Step();
                foreach (string cue in NewCues(earlier))
                    if (cue.StartsWith("count_") && !counts.Contains(cue))
                        counts.Add(cue);
            }
            Assert.Equal(new[] { "count_1", "count_2", "count_3" }, counts);
        }

        [Fact]
        public void LeavingAMatchStopsTheCrowdNoise()
        {
            Mockup m = StartMatch(0, 2);
            Step(2);
            Cue crowd = (Cue)typeof(Mockup).GetField("bgNoise", Hidden).GetValue(m);
            Assert.Equal("crowd_noise", crowd.Name);
            Assert.True(crowd.IsPlaying);

            // Paused, A ends the match.
            Press(0, VirtualPad.Start);
            VirtualPad.Set(0, VirtualPad.A, true);
            Step();
            VirtualPad.Set(0, VirtualPad.A, false);
            Assert.IsType<Menu_PostFight>(Game1.scene);
            Assert.True(crowd.IsStopped);
        }
    }
}

using System;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarWrestling.Tests
{
    /// <summary>
    /// The one game of the test run: four virtual pads, then Game1 started by its first frame.
    /// Each RunOneFrame runs exactly one Update and one Draw.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public static Game1 Game;
        public static MovieClip FirstScene;

        public GameFixture()
        {
            if (Game != null)
                return;
            VirtualPad.Attach(4);
            Game = new Game1();
            Game.IsFixedTimeStep = false;
            Game.RunOneFrame();
            FirstScene = Game1.scene;
        }

        public void Dispose()
        {
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// The base of the tests that play the game: steps frames and presses pad buttons.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        static int frame;

        protected Game1 Game { get { return GameFixture.Game; } }

        protected GameTest()
        {
            VirtualPad.ReleaseAll();
            Step(2);
        }

        protected void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                // Every frame is updated, every fourth one drawn too, to keep the run short.
                if (++frame % 4 != 0)
                    Game.SuppressDraw();
                Game.RunOneFrame();
            }
        }

        protected void Seconds(float seconds)
        {
            Step((int)Math.Ceiling(seconds * Constants.FPS));
        }

        /// <summary>
        /// Presses and releases a button over two frames each.
        /// </summary>
        protected void Press(int pad, int button)
        {
            VirtualPad.Set(pad, button, true);
            Step(2);
            VirtualPad.Set(pad, button, false);
            Step(2);
        }

        /// <summary>
        /// A match set up as Menu_StageSelect sets it up: the first slots for the pads, the next
        /// for computer players, each on its own team unless teams are given, with random avatars.
        /// </summary>
        protected Mockup StartMatch(int humans, int computers, int stage = 0, int timeLimit = 10, float lifeScale = 1,
            MatchType type = MatchType.BattleRoyale, int[] teams = null)
        {
            EventManager.ClearAll();
            SetupInfo setup = new SetupInfo();
            setup.type = type;
            setup.matchSize = 4;
            setup.teams = new int[4];
            setup.portraits = new Texture2D[4];
            for (int i = 0; i < humans + computers; i++)
            {
                setup.joined[i] = true;
                setup.players[i] = i < humans ? i : -1;
                setup.teams[i] = teams == null ? i : teams[i];
                setup.descriptions[i] = Helpers.CreateRandomDescription();
                setup.renderers[i] = Helpers.CreateAvatarRenderer(setup.descriptions[i]);
            }
            setup.stageIdx = stage;
            setup.timeLimit = timeLimit;
            setup.lifeScale = lifeScale;
            return StartMatch(setup);
        }

        protected Mockup StartMatch(SetupInfo setup)
        {
            Mockup mockup = new Mockup(Game, setup);
            IInputDevice[] devices = new IInputDevice[Constants.MAXPLAYERS];
            for (int i = 0; i < devices.Length; i++)
                devices[i] = HumanPlayer.GenerateDevice((PlayerIndex)i);
            mockup.Init(devices);
            Game1.scene = mockup;
            return mockup;
        }

        /// <summary>
        /// Runs the match's READY / FIGHT countdown out.
        /// </summary>
        protected void PastCountdown()
        {
            while (Mockup.Instance.countdown > 0)
                Step();
            Step();
        }

        protected Menu_Start StartScreen()
        {
            Menu_Start start = new Menu_Start(Game);
            Game1.scene = start;
            Step(2);
            return start;
        }
    }
}

using System;
using Menus;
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

        public GameFixture()
        {
            if (Game != null)
                return;
            VirtualPad.Attach(4);
            Game = new Game1();
            Game.IsFixedTimeStep = false;
            Game.RunOneFrame();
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
        protected Game1 Game { get { return GameFixture.Game; } }

        protected GameTest()
        {
            VirtualPad.ReleaseAll();
            Step(2);
        }

        protected void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Game.RunOneFrame();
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

        protected Menu_Start StartScreen()
        {
            Menu_Start start = new Menu_Start(Game);
            Game1.scene = start;
            Step(2);
            return start;
        }
    }
}

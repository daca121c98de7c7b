/*
 * Plays a computer-versus-computer match with a short time limit for at most 12,000 steps,
 * expecting it to end on the post-fight menu.
 */
using Xunit;

namespace AvatarWrestling.Tests
{
    public class SmokeTests : GameTest
    {
        [Fact]
        public void TwoComputerPlayersFightToTheEnd()
        {
            Mockup m = StartMatch(0, 2, timeLimit: 2);
            PastCountdown();
            for (int i = 0; i < 60 * 200 && Game1.scene == m; i++)
                Step();
            Assert.IsType<Menus.Menu_PostFight>(Game1.scene);
        }
    }
}

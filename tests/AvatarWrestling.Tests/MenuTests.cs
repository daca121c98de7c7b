using System;
using System.IO;
using Menus;
using Microsoft.Xna.Framework.GamerServices;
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

        [Fact]
        public void StartShowsTheListAndDownAThenAOpensHowToPlay()
        {
            Menu_Start start = StartScreen();
            Assert.False(start.showMenu);
            Press(0, VirtualPad.Start);
            Assert.True(start.showMenu);
            Press(0, VirtualPad.Down);
            Press(0, VirtualPad.A);
            Assert.IsType<Menu_HowToPlay>(Game1.scene);
            Press(0, VirtualPad.B);
            Assert.Same(start, Game1.scene);
        }
    }
}

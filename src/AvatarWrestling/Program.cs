using System;
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // Not a using block: a game that failed stays undisposed while the crash screen
                // runs, as disposing it quits SDL before its GL context is deleted, and the crash
                // screen's loop would then delete that context on a closed display.
                Game1 game = new Game1();
                game.Run();
                game.Dispose();
            }
            catch (Exception ex)
            {
                using (ExceptionGame eGame = new ExceptionGame(ex))
                {
                    eGame.Run();
                }
            }
        }
    }
#endif
}

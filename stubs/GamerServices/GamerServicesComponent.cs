// Stands in for the console's GamerServicesComponent of Microsoft.Xna.Framework.GamerServices.
// It does no work; it remembers the game that made it, whose device AvatarRenderer draws on.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// The game that created the most recent component.
        /// </summary>
        internal static Game CurrentGame { get; private set; }

        public GamerServicesComponent(Game game) : base(game)
        {
            CurrentGame = game;
        }
    }
}

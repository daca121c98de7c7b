/*
 * Carries the match settings and the per-player avatar data chosen before a match.
 */
namespace AvatarWrestling
{
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;

    public class SetupInfo   
    {
        public MatchType type;
        public int matchSize;
        public int[] teams;
        public int stageIdx;
        public float lifeScale = 1;
        public float timeLimit = 10;

        //Avatar attributes
        public bool[] joined = new bool[Constants.MAXPLAYERS];
        /// <summary>
        /// These arrays take their length from Constants.MAXPLAYERS at creation, while teams and
        /// portraits start null.
        /// </summary>
        public int[] players = new int[Constants.MAXPLAYERS];
        public AvatarDescription[] descriptions = new AvatarDescription[Constants.MAXPLAYERS];
        public AvatarRenderer[] renderers = new AvatarRenderer[Constants.MAXPLAYERS];
        public Texture2D[] portraits;
    }
}

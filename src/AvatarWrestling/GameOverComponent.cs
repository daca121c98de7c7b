/*
 * Decides when to exit a finished match. A time-limit ending exits after two seconds, and other
 * endings wait until the winner's victory animation has played and ended.
 */
namespace AvatarWrestling
{
    using Microsoft.Xna.Framework;

    public class GameOverComponent : IUpdateable
    {
        public State state;
        public Mockup mockup;
        private float timer = 0;
        public Avatar winner;
        private bool ready = false;
        public bool finished { get; private set; }

        public GameOverComponent(Mockup in_m)
        {
            mockup = in_m;
        }

        public void Update()
        {
            switch (state)
            {
                // Covers Normal and Pinned and needs winner to be set. ready becomes true while
                // the winner plays Victory, and the first update after it leaves that animation
                // calls Exit.
                default:
                    timer += Time.fixedDeltaTime;
                    if (winner.AnimationType == AnimationType.Victory)
                    {
                        ready = true;
                    }
                    else if (ready)
                    {
                        mockup.Exit();
                    }
                    break;
                case State.TimeLimit:
                    int end = 2;
                    timer += Time.fixedDeltaTime;
                    if (timer > end)
                    {
                        mockup.Exit();
                    }
                    break;
            }
        }

        public enum State
        {
            Normal,
            Pinned,
            TimeLimit,
        }
    }
}

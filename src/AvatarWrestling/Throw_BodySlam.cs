using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Throw_BodySlam :
        Throw_NoInterrupt
    {
        // specific physics stuff
        public Vector3 velocity;
        public Vector3 position;
        public Vector3[] endPosition;
        private Avatar a1;
        private Avatar a2;
        PlayAnim finishAnim;

        public Throw_BodySlam(Avatar in_thrower, Avatar in_thrown) :
            base(in_thrower, in_thrown)
        {
            if (aborted) return;

            a1 = avatars[0];
            a2 = avatars[1];

            SetAnimations(new AnimationType[] { AnimationType.Attack_BodySlam, AnimationType.Thrown_BodySlam });

            // init positions
            position = in_thrower.position;

            // set the end positions
            endPosition = new Vector3[2];
            endPosition[0] = position;
            endPosition[0].X += 22.6f * a1.Direction;
            endPosition[1] = position;
            endPosition[1].X += 138.101f * a1.Direction;

        }

        /// <summary>
        /// The function that updates the position of this avatar
        /// if it's not its last frame
        /// </summary>
        public override void PostProcess()
        {
            // set the avatars' directions
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];

                if (justAdded)
                {
                    a.position = position;
                    a.SetDirection(a1.Direction);
                }
            }

            // check for the end of the state
            if (a2.animation.ended)
            {
                EventManager.OnInterrupt -= OnInterrupt;

                // take damage for a throw
                a2.TakeDamage(a1, DamageType.Throw);

                a2.postInfo.SetVector(PostInfoVectorKey.Position, endPosition[1]);

                // create a fall animation
                new Fall(a2).DoBounce();

                // create a new state object on the first avatar
                // so that it can finish the attack as well

                finishAnim = new PlayAnim(a1, typeof(Normal));

                EventManager.OnFinish += OnFinish;
            }
        }

        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != finishAnim) return;

            a1.postInfo.SetVector(PostInfoVectorKey.Position, endPosition[0]);

            EventManager.OnFinish -= OnFinish;
        }
    }
}

using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Throw_Suplex :
        Throw_NoInterrupt
    {
        // specific physics stuff
        public Vector3 velocity;
        public Vector3 position;
        public Vector3[] endPosition;
        private Avatar thrower;

        public Throw_Suplex(Avatar in_thrower, Avatar in_thrown) :
            base(in_thrower, in_thrown)
        {
            if (aborted) return;

            thrower = in_thrower;

            // this specific state type needs to set 
            // which avatars are required
            // the state type should know!!!
            SetAvatars(in_thrower.avatarNum, in_thrown.avatarNum);

            // set the animations to be played
            SetAnimations(new AnimationType[] { AnimationType.Attack_Suplex, AnimationType.Thrown_Suplex });

            // init positions
            position = in_thrower.position;

            // set the end positions
            endPosition = new Vector3[2];
            endPosition[0] = position;
            endPosition[1] = position;
            endPosition[1].X += -95f * thrower.Direction;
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
                if (a != null)
                {
                    if (justAdded)
                    {
                        a.position = position;
                        a.SetDirection(thrower.Direction);
                    }
                }
            }

            Avatar attacker = avatars[0];
            Avatar thrown = avatars[1];

            // check for the end of the state
            if (thrown.animation.ended)
            {
                EventManager.OnInterrupt -= OnInterrupt;

                // set the final position of the thrown avatar
                thrown.postInfo.SetVector(PostInfoVectorKey.Position, endPosition[1]);

                // take damage for a throw
                thrown.TakeDamage(thrower, DamageType.Throw);

                // create a fall animation
                new Fall(thrown).DoBounce();

                // create a new state object on the first avatar
                // so that it can finish the attack as well
                new PlayAnim(attacker, typeof(Normal));
                attacker.postInfo.SetVector(PostInfoVectorKey.Position, position);
            }
        }
    }
}

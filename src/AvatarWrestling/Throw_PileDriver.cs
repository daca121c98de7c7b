using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Throw_PileDriver :
        Throw_NoInterrupt
    {
        // specific physics stuff
        public Vector3 velocity;
        public Vector3 position;
        public Vector3[] endPosition;
        private Avatar thrower;

        private int AIRFRAME = 10;
        private bool inAir = false;
        private bool landed = false;

        public Throw_PileDriver(Avatar in_thrower, Avatar in_thrown) :
            base(in_thrower, in_thrown)
        {
            if (aborted) return;

            thrower = in_thrower;

            // this specific state type needs to set 
            // which avatars are required
            // the state type should know!!!
            SetAvatars(in_thrower.avatarNum, in_thrown.avatarNum);

            // set the animations to be played
            SetAnimations(new AnimationType[] { AnimationType.Attack_PileDriver, AnimationType.Thrown_PileDriver });

            // init positions
            position = in_thrower.position;

            // set the end positions
            endPosition = new Vector3[2];
            endPosition[0] = position;
            endPosition[1] = position;
            endPosition[1].X += 44 * thrower.Direction;

            // initial velocity
            velocity = Helpers.SetScaledVelocity(Vector3.Up * 250);
        }

        /// <summary>
        /// The function that updates the position of this avatar
        /// if it's not its last frame
        /// </summary>
        public override void PostProcess()
        {
            Avatar attacker = avatars[0];
            Avatar thrown = avatars[1];

            // check for the end of the state
            landed = false;

            // if we're not in the air and the avatar is at the right
            // frame, we move into the air!
            if (!inAir && thrower.animation.CurrFrame == AIRFRAME)
            {
                position.Y = thrower.GroundHeight + 10;
                inAir = true;
            }

            // if we're in the air, update position and velocity
            if (inAir)
            {
                if (position.Y > attacker.GroundHeight)
                {
                    position += velocity * Time.fixedDeltaTime;
                    velocity += Constants.GRAVITY * Time.fixedDeltaTime;

                    attacker.animation.CurrFrame = AIRFRAME;
                    thrown.animation.CurrFrame = AIRFRAME;
                }
                else
                {
                    // are we about to land??
                    inAir = false;
                    landed = true;
                }
            }

            // set the avatars' positions and direction
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];
                if (a != null)
                {
                    a.position = position;
                    a.SetDirection(thrower.Direction);

                    // finished landing
                    if (landed)
                    {
                        a.animation.CurrFrame = 12;
                    }
                }
            }

            // if the thrown avatar is ending the state...
            if (thrown.animation.ended)
            {
                EventManager.OnInterrupt -= OnInterrupt;

                thrown.position = endPosition[1];
                thrown.SetDirection(-thrower.Direction);

                // take damage for a throw
                thrown.TakeDamage(thrower, DamageType.Throw);

                // create a fall animation
                new Fall(thrown).DoBounce();

                // create a new state object on the first avatar
                // so that it can finish the attack as well
                new PlayAnim(attacker, typeof(Normal));
            }
        }
    }
}

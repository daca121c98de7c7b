using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Throw_FlyingClothesline :
        Throw_NoInterrupt
    {
        // specific physics stuff
        public Vector3 velocity;
        public Vector3 position;
        private Avatar thrower;

        bool landed = false;

        public Throw_FlyingClothesline(Avatar in_thrower, Avatar in_thrown) :
            base(in_thrower, in_thrown)
        {
            if (aborted) return;

            thrower = in_thrower;

            // this specific state type needs to set 
            // which avatars are required
            // the state type should know!!!
            SetAvatars(in_thrower.avatarNum, in_thrown.avatarNum);

            // set the animations to be played
            SetAnimations(new AnimationType[] { AnimationType.Attack_FlyingClothesline, AnimationType.Thrown_FlyingClothesline });

            // init positions
            position = (in_thrown.position + in_thrower.position) / 2 + Vector3.Up * 75f;

            // initial velocity
            velocity = new Vector3(in_thrower.Direction * 200, 225, 0);

            // set the thrown avatar to face the throwing avatar
            in_thrown.SetDirection(-in_thrower.Direction);
        }

        public override void PostProcess()
        {
            // physics
            position += velocity * Time.fixedDeltaTime;
            velocity += Constants.GRAVITY * Time.fixedDeltaTime;

            // set positions and handle falling
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];
                if (a != null)
                {
                    if (position.Y <= a.GroundHeight)
                    {
                        position.Y = a.GroundHeight;
                        landed = true;
                    }

                    a.position = position;
                }
            }

            Avatar attacker = avatars[0];
            Avatar thrown = avatars[1];

            if (landed)
            {
                EventManager.OnInterrupt -= OnInterrupt;

                // take damage for a throw
                thrown.TakeDamage(thrower, DamageType.Throw);

                thrown.position.X += attacker.Direction * -57;
                thrown.SetVelocity(Vector3.Zero);

                // create a fall animation
                new Fall(thrown).DoBounce();
                // create a new state object on the first avatar
                // so that it can finish the attack as well
                new PlayAnim(attacker, AnimationType.PostClothesline, typeof(Normal));
            }
        }
    }
}

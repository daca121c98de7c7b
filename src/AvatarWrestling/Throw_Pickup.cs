using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    /// <summary>
    /// When an avatar is being thrown, another avatar will
    /// pickup the ragdoll avatar and rotate it through the air
    /// </summary>
    public class Throw_Pickup :
        WS_Double
    {
        public Vector3 position;
        public int[] dir = new int[2];

        public Throw_Pickup(Avatar in_thrower, Avatar in_thrown) :
            base(in_thrower, in_thrown)
        {
            if (aborted) return;

            SetAnimations(new AnimationType[] { AnimationType.GetUp, AnimationType.GetUp });

            position = in_thrown.position + new Vector3(in_thrown.Direction * -50, 0, 0);
            dir[0] = in_thrown.Direction;
            dir[1] = -in_thrown.Direction;
        }
        
        /// <summary>
        /// set the avatars to the positions and direction to the appropriate values
        /// </summary>
        public override void PostProcess()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];
                if (a != null)
                {
                    // get up avatar doesn't move
                    if (i == 0)
                    {
                        a.position = position;
                    }

                    a.SetDirection(dir[i]);

                    // end the state when the animation is over
                    if (a.animation.ended)
                    {
                        new Normal(a);
                    }
                }
            }
        }
    }
}

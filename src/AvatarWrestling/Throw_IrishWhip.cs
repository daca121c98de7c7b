using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Throw_IrishWhip : 
        Throw_NoInterrupt
    {
        private Vector3[] positions;

        public Throw_IrishWhip(Avatar in_thrower, Avatar in_thrown) :
            base(in_thrower, in_thrown)
        {
            if (aborted) return;

            // set the avatars in the order we want, thrower.avatarnum, thrown.avatarnum
            SetAvatars(in_thrower.avatarNum, in_thrown.avatarNum);

            in_thrower.UpdateDirection();
            in_thrown.SetDirection(in_thrower.Direction);

            // set the animations
            SetAnimations(new AnimationType[] { AnimationType.Attack_Whip, AnimationType.Thrown_Whip });

            Vector3 middle = (in_thrower.position + in_thrown.position) / 2f;

            positions = new Vector3[] { middle, middle};
        }
        
        public override void PostProcess()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];
                if (a != null)
                {
                    if (justAdded)
                    {
                        a.position = positions[0];
                    }
                }
            }
            
            //                       the thrower      the thrown
            Avatar thrower = avatars[0];
            Avatar thrown = avatars[1];

            // when thrown's animation ends
            // start the running state on thrown
            if (thrown.animation.ended)
            {
                Running run = new Running(thrown, new Vector3(thrown.Direction * Avatar.RUNSPEED, 0, 0));

                run.forcedBounces = 2;

                // mark who threw the avatar
                run.thrownBy = thrower.avatarNum;

                // change the state of thrower to just play the last animation
                new PlayAnim(thrower, typeof(Normal));
            }
        }
    }
}

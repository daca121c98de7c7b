/*
 * Holds two avatars through a throw and aborts any other state that tries to take either one. It
 * sets a camera offset from the thrower's facing, which OnFinish clears. Throw_GrabPunch keeps the
 * thrown avatar on the thrower until its animation ends. It then launches that avatar into a Fall
 * with throw damage and returns the thrower to Normal.
 */
using Microsoft.Xna.Framework;
namespace AvatarWrestling
{
    public class Throw_NoInterrupt : WS_Double
    {

        public Throw_NoInterrupt(Avatar in_thrower, Avatar in_thrown)
            : base(in_thrower, in_thrown)
        {
            if (aborted) { return; }

            Game.camera.directionOffs = new Vector3(-350 * in_thrower.Direction, -200, 0);
            
            EventManager.OnInterrupt += OnInterrupt;
            EventManager.OnFinish += OnFinish;
        }

        protected void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this) return;
            Game.camera.directionOffs = Vector3.Zero;
            EventManager.OnFinish -= OnFinish;
            EventManager.OnInterrupt -= OnInterrupt;
        }

        /// <summary>
        /// Ignores its own interrupts and those of unrelated avatars. Once finished it
        /// unsubscribes; before that it cancels the new state.
        /// </summary>
        protected void OnInterrupt(WrestleState in_senderState,Avatar in_avatar)
        {
            if (in_senderState == this) return;
            if (in_avatar != avatars[0] && in_avatar != avatars[1]) return;
            
            if (finished)
            {
                EventManager.OnInterrupt -= OnInterrupt;
                return;
            }
            in_senderState.Abort();
        }
    }

    public class Throw_GrabPunch : Throw_NoInterrupt
    {

        Avatar a1, a2;
        public Throw_GrabPunch(Avatar in_a1, Avatar in_a2)
            : base(in_a1, in_a2)
        {
            if (aborted) { return; }
            a1 = in_a1;
            a2 = in_a2;
            SetAnimations(AnimationType.Attack_GrabPunch, AnimationType.Thrown_GrabPunch); 
        }

        public override void PostProcess()
        {
            // The thrown avatar is kept at the thrower's position and facing until its animation
            // ends.
            a2.position = a1.position;
            a2.SetDirection(a1.Direction);
            if (a2.animation.ended)
            {
                // Unsubscribing first keeps this state from aborting the Fall and PlayAnim created
                // next.
                EventManager.OnInterrupt -= OnInterrupt;
                new Fall(a2);
                // Starts 58 ahead and 15 up, moving 150 forward and 100 up, turned back toward the
                // thrower.
                a2.postInfo.SetVector(PostInfoVectorKey.Position,a2.position +new Vector3(a1.Direction*58,15,0));
                a2.postInfo.SetVector(PostInfoVectorKey.Velocity,new Vector3(a1.Direction * 150, 100, 0));
                a2.SetDirection(-a1.Direction);
                a2.TakeDamage(a1, DamageType.Throw);
                new PlayAnim(a1,typeof(Normal));
            }
            
        }
    }
}

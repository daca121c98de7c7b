/*
 * Lifts the second avatar from where it stands to the carry height above the first as the first
 * plays PickupOverhead. The lift follows the animation's progress with SmoothStep easing. The
 * state then passes both avatars to Carrying. An interruption of either avatar ends the lift.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Pickup : WS_Double
    {
        public Pickup(Avatar in_a1, Avatar in_a2)
            : base(in_a1, in_a2)
        {

            if (aborted) { return; }

            in_a2.ignoreGravity = true;
   
            checkRingCollision = false;

            // Start and end are fixed at construction, so the lift targets where the lifter stood
            // at that moment.
            startPos = in_a2.position;
            endPos = in_a1.position + Vector3.Up * Carrying.LIFT_HEIGHT;

            in_a1.SetVelocity(Vector3.Zero);
            in_a2.SetVelocity(Vector3.Zero);
            SetAnimation(AnimationType.PickupOverhead, 0);

            EventManager.OnInterrupt += Interrupted;
            EventManager.OnFinish += OnFinish;

            
        }

        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this) return;

            EventManager.OnFinish -= OnFinish;
            EventManager.OnInterrupt -= Interrupted;
        }

        /// <summary>
        /// If the lifter is interrupted, the lifted avatar falls with gravity restored. If the
        /// lifted avatar is interrupted, the lifter plays out into Normal.
        /// </summary>
        void Interrupted(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_avatar == avatars[0])
            {
                new Fall(avatars[1]);
                avatars[1].ignoreGravity = false;
            }

            if (in_avatar == avatars[1])
            {

                new PlayAnim(avatars[0],typeof(Normal));
            }
        }

        Vector3 startPos;
        Vector3 endPos;
        public override void PostProcess()
        {
            avatars[1].position = Vector3.SmoothStep(startPos, endPos, avatars[0].animation.percentDone);
        }


        public override void PreProcess()
        {

            if (avatars[0].animation.ended) //pickup animation is done
            {
                // Carrying's base constructor can trigger interrupts on both avatars.
                // Unsubscribing first keeps that from dropping the lifted avatar.
                EventManager.OnInterrupt -= Interrupted; //stop watching for interrupts
                new Carrying(avatars[0],avatars[1]);
            }


        }
    }
}

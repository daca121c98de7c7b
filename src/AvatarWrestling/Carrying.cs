/*
 * Holds one avatar overhead while the other walks with it, and ends in a throw or an escape. The
 * constructor takes both avatars, queues the carry-walk animation and starts a button masher for
 * the carried avatar. Each tick, PreProcess watches for a punch and later releases the throw, and
 * PostProcess updates the masher, walks the carrier and pins the carried avatar above it. The
 * carried avatar leaves through DoThrow or through DropAvatar, and OnFinish removes the event
 * handlers.
 */
using Microsoft.Xna.Framework;
using System;
namespace AvatarWrestling
{
    public class Carrying : WS_Double
    {
        /// <summary>
        /// Height above the carrier where the carried avatar is held; Pickup lifts to the same
        /// point, so the hand-off lines up.
        /// </summary>
        public static float LIFT_HEIGHT = 150;

        Vector3 walkVelocity = Vector3.Zero;
        Vector3 velocity;

        /// <summary>
        /// Escape meter driven by the carried avatar's mashing; set to null once OnFinish has
        /// closed its popup.
        /// </summary>
        private ButtonMasher mash;

        private Avatar a1 { get { return avatars[0]; } }
        private Avatar a2 { get { return avatars[1]; } }

        /// <summary>
        /// Called when Avatar1 is picked up by Avatar0
        /// </summary>
        public Carrying(Avatar in_a1, Avatar in_a2)
            : base(in_a1, in_a2)
        {
            // The base constructor sets aborted when an interrupt handler cancels the take-over;
            // nothing may be set up or subscribed then.
            if (aborted) { return; }
            // HandleRingCollision is skipped; the carrier's steps are limited by Game.CheckSpot in
            // UpdatePosition instead.
            checkRingCollision = false;
            anims = new AnimationType[2];
            SetAnimation(AnimationType.MoveForward_Carry, 0);
            mash = new ButtonMasher(a2, a2.stats.mashStrength_Grapple,a2.position);
            

            // These stay registered until OnFinish for this state removes both.
            EventManager.OnInterrupt += DropAvatar;
            EventManager.OnFinish += OnFinish;
        }



        private ThrowState throwState;

        private bool moving;

        Vector2 lStick;

        /// <summary>
        /// Walks the carrier from its smoothed left stick, with depth (Z) speed 1.33 times the side
        /// speed, tilts its body toward the depth direction, and moves it only while on the ground.
        /// </summary>
        private void UpdatePosition()
        {
            var speed = Avatar.WALKSPEED;

            var depthSpeed = Avatar.WALKSPEED * 1.33f;

            walkVelocity = Vector3.Zero;
            // Uses the raw stick, so moving drops at once on release while lStick only eases back
            // toward zero.
            moving = a1.Input.L_Stick.Length() > 0;
            // A SmoothStep weight of 0.33 moves lStick about a quarter of the way each tick
            // (0.33²·(3−2·0.33) ≈ 0.25).
            lStick = Vector2.SmoothStep(lStick, a1.Input.L_Stick, .33f);
            if (moving)
            {
                if (a1.avatarNum == 0) moving = true;

                Vector2 d = lStick;
                walkVelocity.X = d.X * speed;
                walkVelocity.Y = 0;
                walkVelocity.Z = d.Y * depthSpeed;
                // Only non-AI input is rotated about Y by the camera's changeX.
                if(!(a1.Player is AIPlayer))walkVelocity = Vector3.Transform(walkVelocity, Matrix.CreateRotationY(Game.camera.changeX));
            }
            // Lean of pi/8 (22.5°), with its sign set by both the depth direction and facing; no
            // depth movement clears it.
            float angle = (float)Math.PI / 8;
            if (walkVelocity.Z > 0)
            {
               
                if (a1.Direction == 1) a1.rotationOffset.Y = -angle;
                else a1.rotationOffset.Y = angle;
            }
            else if (walkVelocity.Z < 0)
            { //not moving back
                if (a1.Direction == 1) a1.rotationOffset.Y = angle;
                else a1.rotationOffset.Y = -angle;
            }
            else
            {
                a1.rotationOffset.Y = 0;
            }

            

            if (a1.position.Y <= a1.GroundHeight)
            {
                velocity = Vector3.Zero;

                a1.position.Y = a1.GroundHeight;
                Vector2 oldSpot = new Vector2(a1.position.X, a1.position.Z);
                // Step = direction × stats.walkSpeed × fixedDeltaTime; CheckSpot may then rewrite
                // newSpot through ref.
                Vector2 newSpot = oldSpot + new Vector2(walkVelocity.X, walkVelocity.Z) * a1.stats.walkSpeed * Time.fixedDeltaTime;
                Game.CheckSpot(a1.outOfRing, oldSpot, ref newSpot);
                a1.position.X = newSpot.X;
                a1.position.Z = newSpot.Y;
            }
        }


        /// <summary>
        /// Gives the carried avatar to a Fall from 90 units above the carrier, with fall damage
        /// credited to the carrier. It launches 250 forward and 200 up through SetScaledVelocity,
        /// and the carrier plays out into Normal.
        /// </summary>
        private void DoThrow()
        {
            a2.ignoreGravity = false;
            a2.postInfo.SetVector(PostInfoVectorKey.Position,a1.position+Vector3.Up*90);
            var f=new Fall(a2);
            f.FallDamage(Constants.DMG_FALL, a1.avatarNum);
            f.SetAnimation(AnimationType.FallThrown);
            a2.postInfo.SetVector(PostInfoVectorKey.Velocity, Helpers.SetScaledVelocity(new Vector3(a1.Direction * 250, 200, 0)));
            f.useStartPos = true;
            // Thrown stops both PreProcess branches and all walking in PostProcess.
            throwState = ThrowState.Thrown;

            new PlayAnim(a1,typeof(Normal));
        }
        public override void PreProcess()
        {
            if (throwState == ThrowState.Throwing)
            {
                // Release comes at frame 7, about 0.23 s into the throw at 30 FPS and speed 1.
                if (a1.animation.CurrFrame > 6)
                {
                    DoThrow();
                    return;
                }
            }
            else if (throwState == ThrowState.None && !justAdded && a1 !=null && a1.NewPunch)
            {
                // Not on the tick the state was added.
                throwState = ThrowState.Throwing;
                SetAnimation(AnimationType.Attack_CarryThrow, 0);
                // PostProcess may have left the speed at zero or negative while walking.
                a1.animation.animSpeed = 1;
            }



        }

        /// <summary>
        /// Every finishing state raises this event, so it first filters to this one.
        /// </summary>
        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this) return;

            EventManager.OnFinish -= OnFinish;
            EventManager.OnInterrupt -= DropAvatar;

            if (mash != null)
            {
                mash.popup.finished = true;
                mash = null;
            }
        }

        /// <summary>
        /// Acts only when the carrier is interrupted: the carried avatar plays EscapeCarry then
        /// Normal and regains gravity. It is pushed 125 sideways and 100 up, toward its facing or a
        /// held direction, with right winning if both are held.
        /// </summary>
        void DropAvatar(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_avatar != a1) return;
            var escapeDir = a2.Direction;
            if (a2.Input[Input.LEFT]) escapeDir = -1;
            if (a2.Input[Input.RIGHT]) escapeDir = 1;
            var p=new PlayAnim(a2, AnimationType.EscapeCarry, typeof(Normal));

            a2.ignoreGravity = false;


            p.SetScaledVelocity(new Vector3(125 * escapeDir, 100, 0));
        }

        public override void PostProcess()
        {
            var avatar=a1;

            // The masher updates even during a throw, because the throwState check comes after it.
            if (mash != null) 
            {
                mash.popup.position = a2.position;
            
                if (mash.completed)
                {   DropAvatar(this, a1);
                    
                    // The rest of this tick is skipped, since the carry is over.
                    new Normal(a1);
                    return;
                }
                mash.Update();
            }
            if (throwState!=ThrowState.None || avatar == null) return;
            UpdatePosition();

            // For example, half stick tilt with walkSpeed 1 plays at 0.5; this is forced to zero
            // below when not moving.
            avatar.animation.animSpeed = ((moving) ? lStick.Length() : 1) * avatar.stats.walkSpeed;

            if (avatar.Input[Input.LEFT]) avatar.SetDirection(-1);
            if (avatar.Input[Input.RIGHT]) avatar.SetDirection(1);
            if (a2 != null)
            {
                a2.ignoreGravity = true;
                // Re-pinned every tick, so the carried avatar follows the carrier exactly.
                a2.position = a1.position + Vector3.Up * Carrying.LIFT_HEIGHT;
                a2.SetDirection(avatar.Direction);
            }

            int dir=0;
            if (lStick.X < 0) dir=-1; else if(lStick.X>0)dir=1;
            if (!moving)
            {
                avatar.animation.animSpeed = 0;
            }
            if (dir != 0)
            {
                // Walking against facing negates the speed so the animation runs backward;
                // MyAnimation.Update wraps negative time for looping types.
                if (dir != avatar.Direction)
                {
                    avatar.animation.animSpeed *= -1;
                }
                else
                {
                    if (avatar.animation.animSpeed < 0)
                        avatar.animation.animSpeed *= -1;
                }
            }

            // UpdateDirection runs only when input bits in mask 12 are set.
            if ((avatar.Input.toInt & 12) == 0) return;
            
            avatar.UpdateDirection();

        }
        enum ThrowState { None, Throwing, Thrown }
    }
}

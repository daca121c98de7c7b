/*
 * Holds the hurt states. Pain waits for its animation to end, optionally plays one stun animation,
 * then returns to Normal, and applies pending damage on its first step. PlayAnim plays one
 * animation and then builds a state of the given type. Fall extends Pain for airborne knockdowns:
 * it subscribes to wall, rope and finish events and knocks down enemies its body hits. On landing
 * it bounces once with damage and camera shake, then hands over to OnGround when it comes down
 * again.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;

namespace AvatarWrestling
{
    public class Pain : WS_Single
    {
        public DamageType damageType;
        public Avatar attacker;
        public bool canGrapple;
        public bool stun;
        public Pain(Avatar in_av) : base(in_av)
        {
            checkRingCollision = true;

            pain = this;

            canGrapple = true;
        }
        public override void PreProcess()
        {
            if (Avatar.animation.ended)
            {
                // With hitStun at 1 or more, the first ended animation is followed by one
                // Hit_Stun; the stun flag sends the next end straight to Normal.
                if (Avatar.hitStun >= 1 && !stun)
                {
                    Avatar.hitStun = 2;
                    stun = true;
                    SetAnimation(AnimationType.Hit_Stun);
                }
                else
                    new Normal(Avatar);
            }
        }
        public override void PostProcess()
        {
            // Callers set attacker and damageType after construction, as Fall.ProcessHit does, so
            // damage is applied in the first PostProcess; resetting to None keeps it from being
            // applied again.
            if (this.justAdded && this.attacker != null && damageType > DamageType.None)
            {
                Avatar.TakeDamage(this.attacker, damageType);
                damageType = DamageType.None;
            }
        }
    }
    public class PlayAnim : WS_Single
    {
        private Type postState;
        /// <summary>
        /// Stays zero with the shorter constructors, so PostProcess then clears any lean every
        /// step.
        /// </summary>
        private Vector3 rotOffs;
        public PlayAnim(Avatar in_av, AnimationType in_anim, Vector3 in_rot, Type in_postState) : base(in_av)
        {
            postState = in_postState;
            rotOffs = in_rot;
            SetAnimation(in_anim);
        }
        public PlayAnim(Avatar in_av, AnimationType in_anim, Type in_postState) : base(in_av)
        {
            postState = in_postState;
            SetAnimation(in_anim);
        }
        public PlayAnim(Avatar in_av, Type in_postState) : base(in_av)
        {
            postState = in_postState;
        }
        public override void PreProcess()
        {
            if (Avatar.animation.ended)
            {
                // postState is a type, so a fresh state of it is built once the animation ends,
                // such as typeof(Normal) after a taunt.
                CreateState(postState, this.Avatar);
            }
        }
        public override void PostProcess()
        {
            Avatar.rotationOffset = rotOffs;
            base.PostProcess();
        }
    }
    public class Fall : Pain
    {
        private bool bouncing;
        private bool doBounce;
        private bool onBounce;
        private bool fromBehind;
        private int fallDamage;
        private int thrownBy = -1;
        public bool useStartPos;

        public Fall(Avatar in_av) : base(in_av)
        {
            // When the base constructor aborts the state, no animation or event subscription is
            // set up.
            if (aborted) return;

            checkRingCollision = true;
            canGrapple = false;

            SetAnimation(AnimationType.Fall);

            // These events are shared by all states, so each handler filters on its own avatar,
            // and OnFinish removes them when this state ends.
            EventManager.OnHitWall += new StateEventHandler(HitWallHandler);
            EventManager.OnHitRopes += new StateEventHandler(HitRopesHandler);

            EventManager.OnFinish += new FinishEventHandler(OnFinish);
        }

        private void HitWallHandler(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_avatar != Avatar) return;

            // Only impacts of at least 100 on X rebound.
            if (Math.Abs(velocity.X) < 100)
                return;

            Game.popups.Add(new Popup_HitSpark { position = Avatar.position, spriteBatch = Game.SpriteBatch });

            var tempVel = velocity;

            // The rebound reverses and halves X and drops Y: velocity (300, 80, 0) becomes (−150,
            // 0, 0), which is passed through postInfo after a new Fall is created with
            // useStartPos.
            tempVel.X *= -0.5f;
            tempVel.Y = 0.0f;

            new Fall(Avatar).useStartPos = true;

            Avatar.postInfo.SetVector(PostInfoVectorKey.Velocity, tempVel);

            AudioManager.Play(Sounds.Hit);

            // Wall damage is also credited to the thrower's outDamage when FallDamage recorded
            // one.
            if (thrownBy != -1)
                Game.avatars[thrownBy].outDamage += Constants.DMG_HIT_WALL;

            Avatar.TakeDamage(Constants.DMG_HIT_WALL);
        }
        private void HitRopesHandler(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_avatar != Avatar) return;

            if (Math.Abs(velocity.X) < 100)
                return;

            var tempVel = velocity;

            tempVel.X *= -0.5f;
            tempVel.Y = 0.0f;

            new Fall(Avatar).useStartPos = true;

            Avatar.postInfo.SetVector(PostInfoVectorKey.Velocity, tempVel);

            // Only the rope on the avatar's side vibrates; at X exactly 0, neither does.
            if (in_avatar.position.X < 0)
                Game.ropes[(int)Position.Left].Play(RopeAnim.Vibrate);
            if (in_avatar.position.X > 0)
                Game.ropes[(int)Position.Right].Play(RopeAnim.Vibrate);
        }
        /// <summary>
        /// Damage taken on the landing bounce, credited to avatar index in_thrower; −1 means no
        /// thrower.
        /// </summary>
        public void FallDamage(int in_dmg, int in_thrower)
        {
            thrownBy = in_thrower;
            fallDamage = in_dmg;
        }

        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this)
                return;

            // Removing with new delegate instances works because delegates compare equal by target
            // and method.
            EventManager.OnFinish -= new FinishEventHandler(OnFinish);
            EventManager.OnHitWall -= new StateEventHandler(HitWallHandler);
            EventManager.OnHitRopes -= new StateEventHandler(HitRopesHandler);
        }
        /// <summary>
        /// Forces a bounce on the next PreProcess wherever the avatar is, without camera shake;
        /// returns this for chaining.
        /// </summary>
        public Fall DoBounce()
        {
            doBounce = true;
            return this;
        }
        private void BouncePostProcess()
        {
            // The bounce lifted the avatar 10 above ground, so this waits for it to come back
            // down, falling and grounded, before OnGround takes over.
            if (Avatar.position.Y > Avatar.GroundHeight)
                return;

            if (velocity.Y <= 0 && Avatar.grounded)
            {
                Avatar.position.Y = Avatar.GroundHeight;
                new OnGround(Avatar);
            }
        }
        public void DetectHits()
        {
            HitType hitType = HitType.KnockDown;
            Avatar Avatar1 = Avatar;

            foreach (var Avatar2 in Game.avatars)
            {
                // The shared Attacking hit list keeps an enemy from being hit twice; teammates and
                // eliminated avatars are skipped, and targets farther than Z_TOLERANCE in depth
                // are ignored.
                if (Avatar2 != null && Avatar1 != Avatar2 && Avatar1.team != Avatar2.team && !Attacking.HitListContains(Avatar2))
                {
                    if (Avatar2.AnimationType < AnimationType.CANNOT_BE_HIT || hitType.IsStomp())
                    {
                        if (!Avatar2.eliminated)
                        {
                            Vector3 dist = Mockup.Distance(Avatar1, Avatar2);

                            if (dist.Z > Mockup.Z_TOLERANCE)
                                continue;

                            Rectangle intersect = Rectangle.Intersect(Avatar1.HitArea, Avatar2.CollisionRect);
                            // Rectangle.Intersect returns Empty when the areas do not overlap.
                            bool notEmptyVolume = intersect != Rectangle.Empty;

                            if (notEmptyVolume)
                            {
                                Vector3 pos3 = new Vector3(intersect.Center.X, intersect.Center.Y, (Avatar1.position.Z + Avatar2.position.Z) / 2);

                                Game.popups.Add(new Popup_HitSpark
                                {
                                    position = pos3,
                                    spriteBatch = Game.SpriteBatch
                                });

                                ProcessHit(Avatar1, Avatar2);

                                Attacking.AddToHitList(Avatar2);
                            }
                        }
                    }
                }
            }
        }

        public void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            bool backTorward = !Avatar2.FacingTorward(Avatar1);

            Avatar2.hitStun = 0;
            var state = new Fall(Avatar2);

            // The target is thrown with half the faller's velocity, plus 50 in the faller's facing
            // and 150 up; a target facing away falls forward.
            state.SetScaledVelocity(velocity / 2 + Vector3.Right * Avatar1.Direction * 50 + Vector3.Up * 150);

            if (backTorward)
                state.SetAnimation(AnimationType.FallForward);
            else
                state.SetAnimation(AnimationType.Fall);

            state.attacker = Avatar1;
            state.damageType = Avatar1.animation.DamageType;
        }

        public override void PreProcess()
        {
            if (Avatar.animation.HitArea != Rectangle.Empty)
                DetectHits();

            // The first landing is detected once the avatar reaches ground height after its first
            // step and before bouncing; DoBounce forces it anywhere.
            if (doBounce || (Avatar.position.Y <= Avatar.GroundHeight && !justAdded && !bouncing))
            {
                fromBehind = Avatar.AnimationType == AnimationType.FallForward;
                onBounce = true;

                if (fallDamage != 0)
                {
                    if (thrownBy != -1)
                        Game.avatars[thrownBy].outDamage += fallDamage;

                    Avatar.TakeDamage(fallDamage);
                }
            }
        }
        public override void PostProcess()
        {
            if (onBounce)
            {
                // Bounces up at 100 and lifts 10 above ground, so the landing check in
                // BouncePostProcess does not fire on the same step.
                SetScaledVelocity(new Vector3(velocity.X, 100, velocity.Z));
                Avatar.position.Y = Avatar.GroundHeight + 10;

                // A forward fall flips the facing.
                if (fromBehind)
                    Avatar.SetDirection(Avatar.Direction * -1);

                Avatar.PlayAnimation(AnimationType.Fall);
                bouncing = true;

                if (!doBounce)
                    Game.camera.Shake(0.66f);
                doBounce = false;

                // The other avatars are each told to Bounce.
                foreach (var other in Game.avatars)
                    if (other != this.Avatar)
                        other.Bounce();

                onBounce = false;

                AudioManager.Play(Sounds.Mat_Slam);
            }

            base.PostProcess();

            if (bouncing)
                BouncePostProcess();
            else if (justAdded)
            {
                // The first step starts 20 above ground unless useStartPos is set, and gets an
                // upward 100 if no velocity was set.
                if (!useStartPos)
                    Avatar.position.Y = Avatar.GroundHeight + 20;

                if (this.velocity == Vector3.Zero)
                    SetScaledVelocity(new Vector3(velocity.X, 100, velocity.Z));
            }
        }
    }
}

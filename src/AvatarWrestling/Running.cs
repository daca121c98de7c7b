/*
 * Moves an avatar at RUNSPEED with gravity off. In the ring it listens for rope hits and eases
 * through a timed reversal bounce; outside it listens for the wall, where the runner falls and
 * takes damage. PreProcess checks collisions with enemies after a short run and turns punch, kick
 * or a reverse press into a run attack or a gradual stop. PostProcess advances the timers, eases
 * velocity during a bounce or stop, and runs the in-ring logic. OnFinish removes the handlers and
 * restores gravity.
 */
using System;
using Microsoft.Xna.Framework;
using AvatarWrestling;

namespace AvatarWrestling
{
    public class Running : WS_Single
    {
        /// <summary>
        /// bStart_vX and bEnd_vX are the velocity end points eased between during a rope bounce or
        /// a stop.
        /// </summary>
        private float bounceTimer, bStart_vX, bEnd_vX;
        private bool stopping;
        private PROCESSFUNC ringLogic;
        private float stopTimer, runTime;
        /// <summary>
        /// Stays false until a step passes with no overlap, so a run that starts touching an enemy
        /// does not hit it until they separate.
        /// </summary>
        private bool notColliding;

        /// <summary>
        /// Bounces still to take before run attacks or stopping are allowed; each rope bounce
        /// subtracts one.
        /// </summary>
        public float forcedBounces;
        private float MIN_RUN_TIME = 0.25f;
        private float stopLength = 0.4f;
        private float BOUNCETIME = 0.66f;
        public int thrownBy = -1;

        public Running(Avatar in_avatar, Vector3 in_velocity) : base(in_avatar)
        {
            if (aborted) return;

            running = this;

            velocity = in_velocity;
            SetAnimation(AnimationType.Running);
            in_avatar.SetDirection(Math.Sign(in_velocity.X));
            checkRingCollision = true;

            // ringLogic is only set in the ring, so out of the ring PostProcess skips it.
            if (in_avatar.outOfRing == false)
            {
                ringLogic = InRingLogic;
                EventManager.OnHitRopes += new StateEventHandler(OnHitRopesHandler);
            }
            else
            {
                EventManager.OnHitWall += new StateEventHandler(OnHitWallHandler);
            }

            EventManager.OnFinish += new FinishEventHandler(OnFinish);
        }

        private void OnHitRopesHandler(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_avatar != Avatar) return;

            if (bounceTimer > 0)
                return;

            // Ignores rope contacts while moving away from that rope, such as at X < 0 with
            // positive velocity.
            if (this.Avatar.position.X < 0 && velocity.X > 0)
                return;
            if (this.Avatar.position.X > 0 && velocity.X < 0)
                return;

            velocityX = Avatar.Direction * Avatar.RUNSPEED;
            // Bounce velocity eases from 1/1.66 of run speed toward the rope to the same speed
            // away: with velocityX 166, it goes from 100 to −100 over BOUNCETIME.
            bStart_vX = velocityX / 1.66f;
            bEnd_vX = -velocityX / 1.66f;

            bounceTimer = BOUNCETIME;
            forcedBounces = forcedBounces - 1;
            SetAnimation(AnimationType.RopeBounce);
            // Ring collision is off during the bounce; InRingLogic turns it back on once
            // bounceTimer runs out.
            checkRingCollision = false;

            if (in_avatar.position.X < 0)
                Game.ropes[(int)Position.Left].Play(RopeAnim.Bounce);
            if (in_avatar.position.X > 0)
                Game.ropes[(int)Position.Right].Play(RopeAnim.Bounce);
        }

        private void OnHitWallHandler(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_avatar != Avatar) return;

            AudioManager.Play(Sounds.Hit);

            Game.popups.Add(new Popup_HitSpark
            {
                position = in_avatar.position + Vector3.Up * 70,
                spriteBatch = Game.SpriteBatch
            });

            // The runner rebounds with a third of its velocity reversed, plus 200 up.
            new Fall(Avatar).SetScaledVelocity((-velocity / 3) + Vector3.Up * 200);

            if (thrownBy != -1)
                Game.avatars[thrownBy].outDamage += Constants.DMG_HIT_WALL;

            Avatar.TakeDamage(Constants.DMG_HIT_WALL);
        }

        public void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            bool backTorward = !Avatar2.FacingTorward(Avatar1);
            var tempVelocity = velocity;

            // A collision knocks down both: the runner is thrown back with half its X velocity
            // reversed and the target forward with half. Each is credited to the other with Kick
            // damage.
            Pain fall = new Fall(Avatar1);

            fall.SetScaledVelocity(new Vector3(-tempVelocity.X / 2, 150, 0)); 
            Avatar1.hitStun = 0;
            fall.SetAnimation(AnimationType.Fall);
            fall.attacker = Avatar2;
            fall.damageType = DamageType.Kick;

            Avatar2.hitStun = 0;
            fall = new Fall(Avatar2);
            fall.SetScaledVelocity(new Vector3(tempVelocity.X / 2, 150, 0));

            if (backTorward)
                fall.SetAnimation(AnimationType.FallForward);
            else
                fall.SetAnimation(AnimationType.Hit_High_L);

            fall.attacker = Avatar1;
            fall.damageType = DamageType.Kick;
        }
        public void DetectHits(Rectangle in_hitArea)
        {
            bool noHit = true;

            HitType hitType = HitType.KnockDown;
            Avatar Avatar1 = Avatar;

            foreach (var Avatar2 in Game.avatars)
            {
                if (Avatar2 != null && Avatar1 != Avatar2 && Avatar1.team != Avatar2.team && !Attacking.HitListContains(Avatar2) && Avatar2.state.attack == null)
                {
                    if (Avatar2.AnimationType < AnimationType.CANNOT_BE_HIT || hitType.IsStomp())
                    {
                        if (!Avatar2.eliminated)
                        {
                            Vector3 dist = Mockup.Distance(Avatar1, Avatar2);

                            if (dist.Z > Mockup.Z_TOLERANCE)
                                continue;

                            Rectangle intersect = Rectangle.Intersect(in_hitArea, Avatar2.CollisionRect);
                            bool notEmptyVolume = intersect != Rectangle.Empty;

                            if (notEmptyVolume)
                            {
                                Vector3 pos3 = new Vector3(intersect.Center.X, intersect.Center.Y, (Avatar1.position.Z + Avatar2.position.Z) / 2);

                                if (notColliding)
                                {
                                    Game.popups.Add(new Popup_HitSpark
                                    {
                                        position = pos3,
                                        spriteBatch = Game.SpriteBatch
                                    });

                                    ProcessHit(Avatar1, Avatar2);
                                    Attacking.AddToHitList(Avatar2);
                                }

                                noHit = false;
                            }
                        }
                    }
                }
            }

            if (noHit)
                notColliding = true;
        }
        public override void PreProcess()
        {
            if (runTime > MIN_RUN_TIME * 2)
            {
                // The body box is checked only after twice MIN_RUN_TIME, which is 0.5 s of
                // running.
                DetectHits(Avatar.Transform(new Rectangle(-22, 36, 58, 110)));
            }

            // No input is read during a rope bounce.
            if (bounceTimer > 0)
                return;

            if (!justAdded)
            {
                // Attacks and stopping wait until the forced bounces are used up and at least
                // MIN_RUN_TIME has passed.
                if (forcedBounces <= 0 && runTime > MIN_RUN_TIME)
                {
                    if (Avatar.NewPunch)
                    {
                        CreateState(Avatar.stateDefs.runPunch, this.Avatar);
                    }
                    else if (Avatar.NewKick)
                    {
                        CreateState(Avatar.stateDefs.runKick, this.Avatar);
                    }

                    // Pressing against the run direction starts a stop that eases from the current
                    // X speed to zero.
                    if (((Avatar.NewPress(Input.LEFT) && Avatar.Direction == 1)) || ((Avatar.NewPress(Input.RIGHT) && Avatar.Direction == -1)))
                    {
                        stopping = true;
                        bEnd_vX = 0;
                        bStart_vX = this.velocity.X;
                    }
                }
            }
        }


        private void InRingLogic()
        {
            if (stopping)
            {
                // While stopping in the ring, X is clamped to the walk area.
                Avatar.position.X = MathHelper.Clamp(Avatar.position.X, -Mockup.RINGSIZE_WALK, Mockup.RINGSIZE_WALK);
            }
            else if (bounceTimer <= 0)
            {
                checkRingCollision = true;

                if (Avatar.AnimationType != AnimationType.Running)
                    SetAnimation(AnimationType.Running);

                velocityX = Avatar.Direction * Avatar.RUNSPEED;
            }
            else
            {
                // During a bounce, the avatar faces the ring centre, such as −1 at positive X.
                Avatar.SetDirection(Math.Sign(Avatar.position.X) * -1);
            }
        }

        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this)
                return;

            EventManager.OnFinish -= new FinishEventHandler(OnFinish);
            EventManager.OnHitWall -= new StateEventHandler(OnHitWallHandler);
            EventManager.OnHitRopes -= new StateEventHandler(OnHitRopesHandler);

            // Gravity is restored only if this state was not aborted.
            if (!aborted)
                Avatar.ignoreGravity = false;
        }

        public override void PostProcess()
        {
            runTime += Time.fixedDeltaTime;

            // Gravity is suspended on every step of the run.
            this.Avatar.ignoreGravity = true;

            if (stopping)
            {
                stopTimer += Time.fixedDeltaTime;

                Avatar.animation.animSpeed = 0.1f;

                // Stop progress: after 0.2 s of the 0.4 s stopLength, speed is halfway to zero; at
                // 1, a Normal state replaces this one.
                float each = stopTimer / stopLength;
                each = MathHelper.Clamp(each, 0, 1);

                velocityX = MathHelper.Lerp(bStart_vX, bEnd_vX, each);

                if (each >= 1)
                {
                    new Normal(this.Avatar);
                }
            }

            if (bounceTimer > 0)
            {
                bounceTimer -= Time.fixedDeltaTime;
                // bounceTimer/BOUNCETIME falls from 1 to 0, so velocity moves from bStart_vX to
                // bEnd_vX, passing zero halfway.
                velocityX = MathHelper.Lerp(bEnd_vX, bStart_vX, bounceTimer / BOUNCETIME);
            }

            if (ringLogic != null)
                ringLogic();
        }
    }
}

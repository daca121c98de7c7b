/*
 * Defines the concrete attack states a wrestler can enter, each built on Attacking. A constructor
 * picks an animation and a hit type, and often a starting velocity or a jump aimed at the nearest
 * avatar. The overridden hooks then steer the move frame by frame. The aerial drops look for hits
 * in PreProcess only while the animation has a hit area. ProcessHit turns a connection into a
 * Fall, a Grappling or a throw state for the victim, and PostProcess checks landing and animation
 * end before creating a Normal state for the attacker. DropKick and Clothesline subscribe to
 * EventManager events in their constructors and unsubscribe in OnFinish when their own state ends.
 */
using System;
using Microsoft.Xna.Framework;
using CustomModelAnimation;

namespace AvatarWrestling
{
    /// <summary>
    /// Launches upward at DROPKICK_VEL_Y with a knock-down hit and listens for rope contact while
    /// the kick lasts.
    /// </summary>
    public class DropKick : Attacking
    {
        public DropKick(Avatar in_avatar)
            : base(in_avatar)
        {
            SetAnimation(AnimationType.Attack_DropKick);

            hitType = HitType.KnockDown;

            SetScaledVelocity(Vector3.Up * Constants.DROPKICK_VEL_Y);

            // OnFinish removes both subscriptions, so each constructed DropKick must receive its
            // own finish event or the handlers stay attached to EventManager.
            EventManager.OnFinish += OnFinish;
            EventManager.OnHitRopes += HitRopesHandler;
        }

        private void OnFinish(WrestleState in_oldState)
        {
            // OnFinish fires for any state that ends; only the end of this instance detaches the
            // handlers.
            if (in_oldState != this)
                return;

            EventManager.OnFinish -= OnFinish;
            EventManager.OnHitRopes -= HitRopesHandler;
        }

        private void HitRopesHandler(WrestleState in_senderState, Avatar in_avatar)
        {
            // Rope events arrive for every avatar; only this kick's own wrestler is handled.
            if (in_avatar != this.Avatar)
                return;

            // Reacts only when the wrestler faces the ropes on its own side of the ring: X > 0
            // while facing +1, or X < 0 while facing -1.
            if ((this.Avatar.position.X > 0 && this.Avatar.Direction == 1) || (this.Avatar.position.X < 0 && this.Avatar.Direction == -1))
            {
                // Contacts with horizontal speed under 100 are ignored, so a kick that has lost
                // its speed does not rebound.
                if (Math.Abs(velocity.X) < 100)
                    return;

                // The rebound reverses and halves horizontal speed and clears vertical speed:
                // velocity (400, 120, 0) becomes (-200, 0, 0), which is stored in postInfo for the
                // new Fall.
                Vector3 vel = velocity;
                vel.X *= -0.5f;
                vel.Y = 0;

                Fall fall = new Fall(this.Avatar);
                fall.useStartPos = true;

                this.Avatar.postInfo.SetVector(PostInfoVectorKey.Velocity, vel);

                // The rope on the side the wrestler is on vibrates.
                if (in_avatar.position.X < 0)
                    Game.ropes[(int)Position.Left].Play(RopeAnim.Vibrate);

                if (in_avatar.position.X > 0)
                    Game.ropes[(int)Position.Right].Play(RopeAnim.Vibrate);                
            }
        }

        public override void PostProcess()
        {
            // On the first processed frame the position written back is lifted 30 units above the
            // current one.
            if (justAdded)
            {
                this.Avatar.postInfo.SetVector(PostInfoVectorKey.Position, this.Avatar.position + Vector3.Up * 30);
            }

            timer += Time.fixedDeltaTime;
            // Once grounded, the wrestler is pinned to the ground height each frame. It returns to
            // Normal only after the animation has also ended, so an early landing just holds on
            // the ground.
            if (this.Avatar.grounded)
            {
                this.Avatar.position.Y = this.Avatar.GroundHeight;
                if (this.Avatar.animation.ended)
                {
                    new Normal(this.Avatar);
                }
            }
        }
    }

    /// <summary>
    /// Drop kick thrown from a run: horizontal speed is 0.8 of RUNSPEED along the facing direction,
    /// ring collision is checked, and a hit makes the kicker bounce back.
    /// </summary>
    public class RunningDropKick : DropKick
	{
        bool bounced = false;

        public RunningDropKick(Avatar in_avatar)
            : base(in_avatar)
        {
            checkRingCollision = true;
            // toPlay is assigned after the base constructor has already called SetAnimation with
            // the same animation type, here with speed 1.
            toPlay = new AvatarWrestling.AnimationInfo()
            {
                type = AvatarWrestling.AnimationType.Attack_DropKick,
                speed = 1f
            };

            hitType = HitType.KnockDown;
            // Replaces the straight-up velocity set by the DropKick constructor; the rope handlers
            // subscribed there stay in place.
            SetScaledVelocity(new Vector3(Avatar.RUNSPEED * .8f * in_avatar.Direction, Constants.DROPKICK_VEL_Y, 0));
        }

        public override void PostProcess()
        {
            // The first connection reverses horizontal motion at a third of its speed, so X 320
            // becomes about -105.6. bounced keeps later frames from flipping it again.
            if (!bounced && connected.Count > 0)
            {
                bounced = true;
                velocityX *= -.33f;
                velocityZ *= -.33f;
            }

            // At or below the ground, downward motion is cancelled by zeroing the whole velocity,
            // horizontal part included; upward velocity at takeoff is left alone.
            if (this.Avatar.position.Y <= this.Avatar.GroundHeight)
            {
                if (velocity.Y < 0)
                    velocity = Vector3.Zero;
            }

            // Ring collision runs before the base PostProcess, which then grounds the avatar and
            // ends the state.
            base.HandleRingCollision();


            base.PostProcess();
        }
    }

	/// <summary>
	/// Counter against a running opponent: the attacker holds the first animation frame until a
	/// connection comes, then tosses the victim upside down.
	/// </summary>
	public class BodyToss : AvatarWrestling.Attacking
	{
        public BodyToss(Avatar in_avatar)
            : base(in_avatar)
        {
            suppressSpark = true;
            SetAnimation(AnimationType.Attack_BodyToss);
        }

        /// <summary>
        /// Reports the move as usable only when the avatar being checked is in a running state.
        /// </summary>
        public override bool CustomCheck(Avatar in_av)
        {
            if (in_av.state.running != null)
                return true;

            return false;
        }

        /// <summary>
        /// How long the toss waits for a connection, summed from fixedDeltaTime steps: 0.75 is 45
        /// steps at 1/60 s.
        /// </summary>
        float bodyTossLength = .75f;

        public override void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            // Only a running victim is thrown; any other connection has no effect here.
            if (Avatar2.state.running == null)
                return;

            // The victim falls upside down, with the fall damage credited to this attacker's
            // avatarNum. It is launched 250 along its own direction and 400 up, then placed 20
            // above the attacker.
            Fall fall = new Fall(Avatar2);
            fall.SetAnimation(AnimationType.FallUpsideDown);
            fall.FallDamage(Constants.DMG_FALL, this.Avatar.avatarNum);
            fall.SetScaledVelocity(new Vector3(Avatar2.Direction * 250, 400, 0));

            Avatar2.position = Avatar1.position + Vector3.Up * 20;
        }       

        public override void PostProcess()
        {
            // Before any connection, the animation is held on frame 0 while the timer counts, and
            // past bodyTossLength the attacker gives up into Normal. After a connection, the
            // animation plays out and then returns to Normal.
            if (connected.Count == 0)
            {
                timer += Time.fixedDeltaTime;

                this.Avatar.animation.CurrFrame = 0;

                if (timer > bodyTossLength)
                    new Normal(this.Avatar);
            }
            else
            {
                if (this.Avatar.animation.ended)
                    new Normal(this.Avatar);
            }
        }
	}

    /// <summary>
    /// Jump attack on the nearest avatar: the constructor solves a jump toward it, and PostProcess
    /// resolves the landing as a hit or a miss.
    /// </summary>
    public class ElbowDrop : Attacking
    {
        public ElbowDrop(Avatar in_avatar)
            : base(in_avatar)
        {
            // Targets nearby.closest and takes on its outOfRing flag, which later selects the
            // damage constant.
            Avatar other = in_avatar.nearby.closest;
            SetAnimation(AnimationType.ElbowDrop);
            this.Avatar.outOfRing = other.outOfRing;
            hitType = HitType.TurnBuckleDrop;

            // The offset to the target is clamped to 400 in length. Airtime is simulated for a
            // jump at testVel from the current height down to the target's ground, and the speed
            // toward the target is the clamped length over that airtime. A target 600 away with
            // 0.8 s of airtime gives 400 / 0.8 = 500, plus testVel upward.
            Vector3 dist = other.position - this.Avatar.position;

            float maxLength = 400;
            float dlen = MathHelper.Clamp(dist.Length(), 0, maxLength);
            dist.Normalize();

            float testVel = 300 * Constants.GRAVITY_SCALE;

            float timeTilGround = Helpers.TimeTilGround(in_avatar.position.Y, other.GroundHeight, testVel, Constants.GRAVITY.Y);

            Vector3 jumpVelocity = dist * (dlen) / (timeTilGround) + Vector3.Up * testVel;
            // The velocity is passed through postInfo, and facing turns toward the horizontal
            // direction of travel.
            in_avatar.postInfo.SetVector(PostInfoVectorKey.Velocity, jumpVelocity);

            this.Avatar.SetDirection(Math.Sign(jumpVelocity.X));
        }

        public override void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            // If EventManager.TriggerHurt returns true, the hit stops here: no fall and no damage.
            if (EventManager.TriggerHurt(this, Avatar1, Avatar2))
                return;

            Pain pain;
            // A victim whose animation type is at or past CANNOT_BE_HIT gets a bouncing Fall and
            // one less knockDownTime. Any other victim gets a fresh Fall launched with half the
            // attacker's velocity, plus 50 along the attacker's facing and 150 up. That victim
            // falls forward when not facing the attacker.
            if (Avatar2.AnimationType >= AnimationType.CANNOT_BE_HIT)
            {
                pain = new Fall(Avatar2).DoBounce();
                Avatar2.knockDownTime--;
                pain.attacker = Avatar1;
                pain.damageType = DamageType.None;
            }
            else
            {
                bool faceTorward = !Avatar2.FacingTorward(Avatar1);

                Avatar2.hitStun = 0;
                pain = new Fall(Avatar2);
                pain.SetScaledVelocity(velocity / 2 + Vector3.Right * Avatar1.Direction * 50 + Vector3.Up * 150);

                if (faceTorward)
                    pain.SetAnimation(AnimationType.FallForward);
                else
                    pain.SetAnimation(AnimationType.Fall);
            }

            // Damage depends on the attacker's outOfRing flag, copied from the target in the
            // constructor. In both branches it is added to the attacker's outDamage and posted to
            // the victim.
            float dmg = Avatar1.outOfRing ? Constants.DMG_TURNBUCKLE_OUTRING : Constants.DMG_TURNBUCKLE_RING;
            Avatar1.outDamage += dmg;
            Avatar2.postInfo.SetValue(PostInfoValueKey.Damage, dmg);
        }        

        /// <summary>
        /// start guards the one-time 50-unit lift, landed limits the stomp scan to the first
        /// grounded frame, and goToNormal marks that the landing animation has begun.
        /// </summary>
        bool start = false;
        bool goToNormal = false;
        bool landed = false;

        public override void PreProcess()
        {
            // Hits are looked for only on frames whose animation defines a hit area.
            if (this.Avatar.animation.HitArea != Rectangle.Empty)
                DetectHits();
        }

        public override void PostProcess()
        {
            // Nothing is resolved before frame 4; the first time that frame is reached, the
            // wrestler is raised 50 units once.
            if (this.Avatar.animation.CurrFrame >= 4)
            {
                if (!start)
                {
                    this.Avatar.position.Y += 50;
                    start = true;
                }


                // At or below ground height, the wrestler is snapped to the ground. On the first
                // such frame, each stompable avatar within Mockup.Distance 100 is tried through
                // the current attack state. The connected.Count == 0 guard lets only one victim be
                // hit.
                if (this.Avatar.position.Y <= this.Avatar.GroundHeight)
                {
                    this.Avatar.position.Y = this.Avatar.GroundHeight;

                    if (!landed)
                    {
                        foreach (var av in Game.avatars)
                        {
                            Vector3 dist = Mockup.Distance(this.Avatar, av);

                            if (av.stompable && dist.Length() < 100)
                            {
                                Attacking attack = this.Avatar.state.attack;
                                if (attack != null && attack.connected.Count == 0)
                                {
                                    attack.connected.Add(av);
                                    attack.ProcessHit(this.Avatar, av);
                                    velocity = Vector3.Zero;
                                }
                            }
                        }
                    }
                    landed = true;

                    // With no connection after landing, the attacker takes the miss: a bouncing
                    // Fall with DMG_DROPATTACK_MISS and -1 as the attacker number. On a hit, the
                    // landing animation starts on the first grounded frame, and once it has ended
                    // on a later frame, GetUp plays before Normal.
                    if (connected.Count == 0)
                    {
                        new Fall(this.Avatar).DoBounce().FallDamage(Constants.DMG_DROPATTACK_MISS, -1);
                    }
                    else
                    {
                        if (!goToNormal)
                        {
                            SetAnimation(AnimationType.ElbowDrop_Landing);
                            goToNormal = true;
                        }
                        else if (goToNormal)
                        {
                            if (this.Avatar.animation.ended)
                            {
                                new PlayAnim(this.Avatar, AnimationType.GetUp, typeof(Normal));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leg drop toward the nearest avatar. It comes from the turnbuckle when starting at or above
    /// TurnBuckle.HEIGHT, and otherwise from standing height with a lower jump.
    /// </summary>
    public class LegDrop : Attacking
    {
        /// <summary>
        /// fromTurnBuckle selects the animation, the jump strength and the damage handling; vel
        /// holds the launch velocity until the first PostProcess applies it.
        /// </summary>
        bool fromTurnBuckle;
        Vector3 vel;

        public LegDrop(Avatar in_avatar)
            : base(in_avatar)
        {
            Avatar other = this.Avatar.nearby.closest;

            fromTurnBuckle = this.Avatar.position.Y >= TurnBuckle.HEIGHT;

            SetAnimation(fromTurnBuckle ? AnimationType.Attack_Turnbuckle_LegDrop : AnimationType.Attack_LegDrop);
            hitType = HitType.TurnBuckleDrop;
            this.Avatar.outOfRing = other.outOfRing;
            Vector3 dist = other.position - this.Avatar.position;

            float maxLength = 400;
            float dlen = MathHelper.Clamp(dist.Length(), 0, maxLength);
            dist.Normalize();

            // Same launch solve as ElbowDrop, with testVel of 300 or 260 times GRAVITY_SCALE and
            // airtime simulated from 50 units above the current height.
            float testVel = fromTurnBuckle ? 300 * Constants.GRAVITY_SCALE : 260 * Constants.GRAVITY_SCALE;
            float timeTilGround = Helpers.TimeTilGround(in_avatar.position.Y + 50, other.GroundHeight, testVel, Constants.GRAVITY.Y);
            vel = dist * (dlen) / (timeTilGround) + Vector3.Up * testVel;

            this.Avatar.SetDirection(Math.Sign(vel.X));
        }

        public override void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            if (EventManager.TriggerHurt(this, Avatar1, Avatar2))
                return;

            Pain pain;
            if (Avatar2.AnimationType >= AnimationType.CANNOT_BE_HIT)
            {
                pain = new Fall(Avatar2).DoBounce();
                Avatar2.knockDownTime--;
                pain.attacker = Avatar1;
            }
            else
            {
                bool faceTorward = !Avatar2.FacingTorward(Avatar1);

                Avatar2.hitStun = 0;
                pain = new Fall(Avatar2);
                pain.SetScaledVelocity(velocity / 2 + Vector3.Right * Avatar1.Direction * 50 + Vector3.Up * 150);

                if (faceTorward)
                    pain.SetAnimation(AnimationType.FallForward);
                else
                    pain.SetAnimation(AnimationType.Fall);
            }

            // Only the turnbuckle version applies fixed damage through outDamage and postInfo; the
            // ground version marks the pain as DamageType.Drop instead.
            if (fromTurnBuckle)
            {
                float dmg = Avatar1.outOfRing ? Constants.DMG_TURNBUCKLE_OUTRING : Constants.DMG_TURNBUCKLE_RING;
                Avatar1.outDamage += dmg;
                pain.damageType = DamageType.None;
                Avatar2.postInfo.SetValue(PostInfoValueKey.Damage, dmg);
            }
            else
            {
                pain.damageType = DamageType.Drop;
            }
        }


        public override void PreProcess()
        {
            if (this.Avatar.animation.HitArea != Rectangle.Empty)
                DetectHits();
        }

        public override void PostProcess()
        {
            int animFrameLength = this.Avatar.animation.AnimFrameLength;

            // While still airborne, the animation is held 7 frames before its end: with 30 frames,
            // any frame from 24 on resets to 23 until the ground is reached.
            if (this.Avatar.animation.CurrFrame >= animFrameLength - 6)
            {
                if (this.Avatar.position.Y > this.Avatar.GroundHeight)
                    this.Avatar.animation.CurrFrame = animFrameLength - 7;
            }

            // The stored launch velocity is applied on the first PostProcess, then cleared so it
            // is not applied again.
            if (vel != Vector3.Zero)
            {
                this.Avatar.SetVelocity(vel);
                vel = Vector3.Zero;
            }

            // From frame 6, every grounded frame scans for a stompable avatar within 100. There is
            // no landed flag here, so only the connected.Count == 0 guard limits the scan to one
            // victim.
            if (this.Avatar.animation.CurrFrame >= 6)
            {
                if (this.Avatar.position.Y <= this.Avatar.GroundHeight)
                {
                    this.Avatar.position.Y = this.Avatar.GroundHeight;
                   
                    foreach (var av in Game.avatars)
                    {
                        Vector3 dist = Mockup.Distance(this.Avatar, av);

                        if (av.stompable && dist.Length() < 100)
                        {
                            Attacking attack = this.Avatar.state.attack;
                            if (attack != null && attack.connected.Count == 0)
                            {
                                attack.connected.Add(av);
                                attack.ProcessHit(this.Avatar, av);
                                SetScaledVelocity(Vector3.Zero);
                                // On a hit, velocity is zeroed and the animation jumps to 5 frames
                                // before its end, past the airborne hold point.
                                this.Avatar.animation.CurrFrame = animFrameLength - 5;
                            }
                        }
                    }

                    // No victim by the time of landing means a miss, and the attacker falls with
                    // miss damage. With a victim, the rest of the animation plays, then GetUp
                    // leads into Normal.
                    if (connected.Count == 0)
                    {
                        new Fall(this.Avatar).DoBounce().FallDamage(Constants.DMG_DROPATTACK_MISS, -1);
                    }
                    else
                    {
                        if (this.Avatar.animation.ended)
                        {
                            new PlayAnim(this.Avatar, AnimationType.GetUp, typeof(Normal));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Knock-down punch that moves 300 along the facing direction; everything after setup is left
    /// to the base Attacking behaviour.
    /// </summary>
    public class RunPunch : Attacking
    {
        public RunPunch(Avatar in_avatar)
            : base(in_avatar)
        {
            SetAnimation(AnimationType.Attack_Punch1);

            hitType = HitType.KnockDown;
            SetScaledVelocity(Vector3.UnitX * in_avatar.Direction * 300);
        }
    }

    public class Stomp : Attacking
    {
        public Stomp(Avatar in_avatar)
            : base(in_avatar)
        {
            SetAnimation(AnimationType.Attack_Stomp);
            // Helpers.IsStomp counts HitType.Stomp as a stomp, and IsAttack does not count it as
            // an attack.
            hitType = HitType.Stomp;
        }
    }

    public class Kick : Attacking
    {
        public Kick(Avatar in_avatar)
            : base(in_avatar)
        {
            // Against a stunned nearby enemy, the kick becomes the knock-down Kick2; otherwise
            // Kick1 stuns.
            if (in_avatar.nearby.stunEnemy != null)
            {
                hitType = HitType.KnockDown;
                SetAnimation(AnimationType.Attack_Kick2);
            }
            else
            {
                SetAnimation(AnimationType.Attack_Kick1);
                hitType = HitType.Stun;
            }
        }
    }

    public class Grab : Attacking
    {
        public Grab(Avatar in_avatar)
            : base(in_avatar)
        {
            SetAnimation(new AnimationInfo()
            {
                type = AnimationType.Attack_Throw,
                speed = in_avatar.stats.attackSpeed
            });
            hitType = HitType.Throw;
        }


        /// <summary>
        /// A connection starts a grapple between attacker and victim in place of the usual hit.
        /// </summary>
        public override void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            Grappling.Create(Avatar1, Avatar2);
        }
    }

    public class Punch : Attacking
    {
        public Punch(Avatar in_avatar)
            : base(in_avatar)
        {
            // A stunned nearby enemy takes the knock-down Punch4, which leaves alternatePunch
            // unchanged. Otherwise the flag is flipped before it is read, so successive punches
            // alternate between Punch1 with Hit_R and Punch2 with Hit_L.
            if (in_avatar.nearby.stunEnemy != null)
            {
                hitType = HitType.KnockDown;
                SetAnimation(new AnimationInfo()
                {
                    type = AnimationType.Attack_Punch4,
                    speed = in_avatar.stats.attackSpeed
                });
            }
            else
            {
                in_avatar.alternatePunch = !in_avatar.alternatePunch;

                if (in_avatar.alternatePunch)
                {
                    SetAnimation(new AnimationInfo()
                    {
                        type = AnimationType.Attack_Punch1,
                        speed = in_avatar.stats.attackSpeed
                    });
                    hitType = HitType.Hit_R;
                }
                else
                {
                    SetAnimation(new AnimationInfo()
                    {
                        type = AnimationType.Attack_Punch2,
                        speed = in_avatar.stats.attackSpeed
                    });
                    hitType = HitType.Hit_L;
                }
            }
        }
    }

    /// <summary>
    /// Running lariat that moves at RUNSPEED along the facing direction, floats without gravity
    /// while it lasts, and turns a hit into a flying clothesline throw.
    /// </summary>
    public class Clothesline : Attacking
    {
        public Clothesline(Avatar in_avatar)
            : base(in_avatar)
        {
            hitType = HitType.KnockDown;
            SetAnimation(AnimationType.Attack_Lariat);
            velocity = Avatar.RUNSPEED * Vector3.Right * this.Avatar.Direction;
            EventManager.OnFinish += OnFinish;
            checkRingCollision = true;
        }

        public override void PreProcess()
        {
            // ignoreGravity is set on every PreProcess and cleared only by OnFinish when this
            // state ends.
            this.Avatar.ignoreGravity = true;

            // Slows by 12 units per second and never goes past zero. At 1/60 s steps that is 0.2
            // per frame, and once the speed is 0.2 or less it stays there.
            float dec = 12 * Time.fixedDeltaTime;
            if (Math.Abs(velocity.X) > dec)
            {
                velocityX -= Math.Sign(velocity.X) * dec;
            }
            base.PreProcess();
        }

        void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this)
                return;

            EventManager.OnFinish -= OnFinish;

            this.Avatar.ignoreGravity = false;
        }

        public override void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            // A hit hands both wrestlers to a Throw_FlyingClothesline state.
            new Throw_FlyingClothesline(Avatar1, Avatar2);
        }
    }
}

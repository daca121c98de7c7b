/*
 * Runs each wrestler's behaviour as a chain of state objects. Constructing a WS_Single subclass is
 * what switches an avatar to it. The constructor raises an interrupt, finishes the avatar's
 * previous state, queues the new one in the game's nextStates and makes it the avatar's state, so
 * code such as new Normal(Avatar) needs no further call. A state marks its kind by pointing the
 * matching field (attack, wsSingle and so on) at itself, and other code tests those fields. An
 * Attacking state checks for hits while its animation has a hit area, turns each hit into a Pain
 * or Fall state on the victim, and hands back to Normal when its animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections;

namespace AvatarWrestling
{
    public abstract class WrestleState
    {
        /// <summary>
        /// Set only through SetFinished.
        /// </summary>
        public bool finished { get; private set; }
        public bool justAdded = true;
        public bool preproccessed = false;
        public bool checkRingCollision;

        /// <summary>
        /// True only for a Pain state whose stun flag is set; every other state reports false.
        /// </summary>
        public bool IsStunned
        {
            get
            {
                return pain != null ? pain.stun : false;
            }
        }

        public bool IsNormal
        {
            get
            {
                return normal != null;
            }
        }

        /// <summary>
        /// Always the Mockup singleton, not the game of the avatar passed to SetAvatar.
        /// </summary>
        protected Mockup Game
        {
            get
            {
                return Mockup.Instance;
            }
        }

        #region states
        /// <summary>
        /// Each field is null unless this object is that kind of state; a subclass constructor
        /// assigns itself to its own field, as Attacking does with attack.
        /// </summary>
        public Normal normal;
        public Attacking attack;
        public WaitingTag waitTag;
        public OnGround onGround;
        public Pin pin;
        public Running running;
        public TurnBuckle turnbuckle;
        public WS_Double wsDouble;
        public Pain pain;
        public WS_Single wsSingle;
        #endregion

        /// <summary>
        /// Debug bookkeeping: firstState is the outermost state being constructed, so states
        /// created while it is built, for example by interrupt handlers, don't take its place;
        /// statesMade counts up in constructors and down in SetFinished only when debugStates is
        /// set; an aborted state takes its count back.
        /// </summary>
        public static bool debugStates = false;
        public static WrestleState firstState = null;
        public static int statesMade = 0;

        public virtual void UpdateAnimation()
        {

        }

        public virtual void PreProcess()
        {

        }

        public virtual void PostProcess()
        {

        }

        /// <summary>
        /// The count drops, finished is set and finish listeners are told; SetAvatar calls this on
        /// the state being replaced.
        /// </summary>
        public virtual void SetFinished()
        {
            if (debugStates)
                statesMade--;
            finished = true;
            EventManager.TriggerFinish(this);
        }

        //make sure nothing weird happens
        public bool aborted;

        /// <summary>
        /// Only raises a flag; a WS_Single constructor that sees it after the interrupt returns
        /// without attaching itself to any avatar.
        /// </summary>
        public void Abort()
        {
            aborted = true;
        }

        /// <summary>
        /// Yields every avatar number of a two-avatar state, otherwise the single avatar's number;
        /// wsSingle must be set, which every WS_Single constructor does first.
        /// </summary>
        public IEnumerable<int> Avatars()
        {
            if (wsDouble != null)
            {
                foreach (int i in wsDouble.avatarNums)
                {
                    yield return i;
                }
            }
            else
            {
                yield return wsSingle.Avatar.avatarNum;
            }
        }

        /// <summary>
        /// Construction alone switches the avatars' state, so the created object is not kept.
        /// </summary>
        protected void CreateState(Type in_type, params Object[] in_avatars)
        {
            Activator.CreateInstance(in_type, in_avatars);
        }

        /// <summary>
        /// The base state ignores the ropes and walls.
        /// </summary>
        public virtual void HandleRingCollision()
        {
        }
    }

    /// <summary>
    /// Created for a single avatar.
    /// </summary>
    public class WS_Single : WrestleState
    {
        /// <summary>
        /// Index into Game.avatars; it stays 0 until SetAvatar runs.
        /// </summary>
        protected int avatarNum;
        /// <summary>
        /// An animation request picked up by the next UpdateAnimation and then reset to Default, so
        /// each request plays once.
        /// </summary>
        public AnimationInfo toPlay;

        #region velocity props
        /// <summary>
        /// All velocity writes go through Avatar.SetVelocity; the single-axis setters rebuild the
        /// vector from the other two current components.
        /// </summary>
        public Vector3 velocity
        {
            get
            {
                return Avatar.velocity;
            }

            set
            {
                Avatar.SetVelocity(value);
            }
        }

        public float velocityX
        {
            get
            {
                return Avatar.velocity.X;
            }

            set
            {
                Avatar.SetVelocity(new Vector3(value, Avatar.velocity.Y, Avatar.velocity.Z));
            }
        }

        public float velocityY
        {
            get
            {
                return Avatar.velocity.Y;
            }

            set
            {
                Avatar.SetVelocity(new Vector3(Avatar.velocity.X, value, Avatar.velocity.Z));
            }
        }

        public float velocityZ
        {
            get
            {
                return Avatar.velocity.Z;
            }

            set
            {
                Avatar.SetVelocity(new Vector3(Avatar.velocity.X, Avatar.velocity.Y, value));
            }
        }
        #endregion

        public Avatar Avatar
        {
            get
            {
                return Game.avatars[avatarNum];
            }
        }

        public override void SetFinished()
        {
            Game1.Log("finished " + this + "," + avatarNum);
            base.SetFinished();
        }

        public WS_Single SetAnimation(AnimationInfo in_info)
        {
            toPlay = in_info;
            return this;
        }

        /// <summary>
        /// Only the vertical part is scaled: passing (100, 150, 0) sets (100, 150 × GRAVITY_SCALE,
        /// 0). It returns this so calls can chain.
        /// </summary>
        public WS_Single SetScaledVelocity(Vector3 in_v)
        {
            in_v.Y *= Constants.GRAVITY_SCALE;
            velocity = in_v;
            return this;
        }

        public WS_Single SetAnimation(AnimationType in_type)
        {
            toPlay.type = in_type;
            toPlay.speed = 1f;
            return this;
        }

        /// <summary>
        /// Order matters here: wsSingle is set before interrupt listeners run, so Avatars() works
        /// for them; a handler may call Abort to stop this state; otherwise SetAvatar makes it the
        /// avatar's state. Subclass constructor bodies, such as Attacking setting attack, run only
        /// after all of this.
        /// </summary>
        public WS_Single(Avatar in_avatar)
        {
            if (firstState == null)
            {
                firstState = this;
            }

            if (debugStates)
            {
                statesMade++;
            }

            Game1.Log("new " + this + " " + in_avatar.avatarNum);
            wsSingle = this;
            //make sure nothing weird happens
            if (Helpers.CallInterrupt(this))
            {
                EventManager.TriggerInterrupt(this, in_avatar);
            }
            if (aborted)
            {
                Game1.Log("ABORT!\n");
                if (debugStates)
                    statesMade--;
                if (this == firstState)
                    firstState = null;
                return;
            }
            if (in_avatar != null)
            {
                SetAvatar(in_avatar);
            }

            // Only the outermost state checks the debug count, after any states built during its
            // own construction have been made.
            if (this == firstState)
            {
                if (statesMade != 0)
                {
                    throw new Exception("uhoh");
                }
                Game1.Log("\n");
                firstState = null;
            }
        }

        /// <summary>
        /// The previous state is finished before OnStateChange and before the avatar points at this
        /// one; nextStates never gets the same state twice.
        /// </summary>
        public virtual void SetAvatar(Avatar in_avatar)
        {
            Mockup game = in_avatar.game;
            avatarNum = in_avatar.avatarNum;
            if (this != in_avatar.state && in_avatar.state != null)
            {
                in_avatar.state.SetFinished();
            }
            in_avatar.OnStateChange();
            if (!game.nextStates.Contains(this))
            {
                game.nextStates.Add(this);
            }
            in_avatar.state = this;
        }

        public override void HandleRingCollision()
        {
            if (!checkRingCollision)
            {
                return;
            }
            // ropeZ starts 32 below the avatar's Z, giving a 64-deep band around its feet for the
            // ring-edge test.
            int ropeZ = (int)(Avatar.position.Z - 32);
            int top = Avatar.CollisionRect.Top;
            int footZ = (int)Avatar.position.Z;
            int bottom = Avatar.CollisionRect.Bottom;

            Vector3 positionChange = Vector3.Zero;
            // Outside the ring, the band is intersected with the ring square ±RING_SIZE, and while
            // top is under ROPE_HEIGHT the avatar is pushed away by the overlap width.
            // positionChange is subtracted at the end, so an overlap whose Left is negative moves
            // the avatar further negative. With no overlap, Intersect gives Rectangle.Empty, whose
            // Left is 0, and nothing moves.
            if (Avatar.outOfRing)
            {
                Rectangle ropeRec = new Rectangle(
                    Avatar.CollisionRect.Left,
                    ropeZ,
                    Avatar.CollisionRect.Width,
                    64);

                Rectangle ringRec = new Rectangle(
                    -Constants.RING_SIZE,
                    -Constants.RING_SIZE,
                    Constants.RING_SIZE * 2,
                    Constants.RING_SIZE * 2);

                Rectangle overlap = Rectangle.Empty;
                Rectangle.Intersect(ref ropeRec, ref ringRec, out overlap);

                if (top < Constants.ROPE_HEIGHT)
                {
                    if (overlap.Left < 0)
                    {
                        positionChange.X = overlap.Width;
                    }
                    if (overlap.Left > 0)
                    {
                        positionChange.X = -overlap.Width;
                    }
                }

                // The outer walls at ±525 override the rope push: a Left of -530 gives
                // positionChange.X = -5, which moves the avatar 5 to the right.
                if (Avatar.CollisionRect.Left < -Mockup.OUT_FENCESIZE_COL)
                    positionChange.X = Avatar.CollisionRect.Left + Mockup.OUT_FENCESIZE_COL;

                if (Avatar.CollisionRect.Right > Mockup.OUT_FENCESIZE_COL)
                    positionChange.X = Avatar.CollisionRect.Right - Mockup.OUT_FENCESIZE_COL;

                // A wall hit is reported only when the avatar was moving toward the wall it was
                // pushed off: a Left of -530 with velocity.X of -100 gives sign -1 for both.
                if (positionChange.X != 0 && Math.Sign(Avatar.velocity.X) == Math.Sign(positionChange.X))
                {
                    EventManager.TriggerHitWall(this, Avatar);
                }
            }
            else
            {
                // Inside the ring, the ropes at ±265 apply while top is under ROPE_HEIGHT, and
                // every push reports a rope hit whatever the velocity.
                if (top < Constants.ROPE_HEIGHT)
                {
                    if (Avatar.CollisionRect.Left < -Mockup.RINGSIZE_COL)
                        positionChange.X = Avatar.CollisionRect.Left + Mockup.RINGSIZE_COL;

                    if (Avatar.CollisionRect.Right > Mockup.RINGSIZE_COL)
                        positionChange.X = Avatar.CollisionRect.Right - Mockup.RINGSIZE_COL;

                    if (positionChange.X != 0)
                    {
                        EventManager.TriggerHitRopes(this, Avatar);
                    }
                }
            }
            // With top above ROPE_HEIGHT, moving outward past ±325 either counts as a wall hit or,
            // when leaving is allowed, marks the avatar out of the ring; any other motion puts it
            // back in. When top equals ROPE_HEIGHT, outOfRing is left as it was.
            if (top > Constants.ROPE_HEIGHT)
            {
                if (Avatar.velocity.X < 0 && Avatar.position.X < -Mockup.OUT_RINGSIZE_WALK_X ||
                    Avatar.velocity.X > 0 && Avatar.position.X > Mockup.OUT_RINGSIZE_WALK_X)
                {
                    // only POST players can choose to leave the ring, otherwise, bounce back in
                    if (!Game.canLeaveRing)
                    {
                        EventManager.TriggerHitWall(this, Avatar);
                    }
                    else
                    {
                        Avatar.outOfRing = true;
                    }
                }
                else
                {
                    Avatar.outOfRing = false;
                }
            }
            // All pushes are applied together, once, at the end.
            Avatar.position -= positionChange;
        }

        public override void UpdateAnimation()
        {
            MyAnimation anim = Avatar.animation;
            // A request for the animation already playing is dropped, so that animation continues
            // rather than restarting.
            if (toPlay.type == Avatar.AnimationType)
            {
                toPlay.type = AnimationType.Default;
            }
            if (toPlay.type == AnimationType.Default)
            {
                // With no new request, the current animation advances by one fixed step scaled by
                // its speed.
                Avatar.animation.Update(Time.fixedDeltaTime * Avatar.animation.animSpeed);
            }
            else
            {
                Avatar.PlayAnimation(toPlay.type);
                anim = Avatar.animation;
                anim.animSpeed = toPlay.speed;
            }

            // Frame sounds and position offsets fire only on the update where the frame number
            // changes, not on every tick the frame is held; the offset is stored in postInfo
            // relative to the avatar's current position.
            if (anim.prevFrame != anim.CurrFrame && anim.Sound != Sounds.Nothing)
            {
                AudioManager.Play(anim.Sound);
            }
            if (anim.prevFrame != anim.CurrFrame && anim.Position != Vector3.Zero)
            {
                Avatar.postInfo.SetVector(PostInfoVectorKey.Position, Avatar.position + anim.Position);
            }

            toPlay.type = AnimationType.Default;
        }
    }

    public class Attacking : WS_Single
    {
        /// <summary>
        /// Avatars this attack has already struck; a stomp lands only while this list is empty.
        /// </summary>
        public List<Avatar> connected = new List<Avatar>();
        public HitType hitType;
        protected bool suppressSpark;
        protected float timer;

        public Attacking(Avatar in_avatar) : base(in_avatar)
        {
            attack = this;
        }

        /// <summary>
        /// Shared by all attacks: an avatar in this list is skipped by every DetectHits until
        /// ClearHitList runs.
        /// </summary>
        static List<Avatar> beenHit = new List<Avatar>();
        public static bool HitListContains(Avatar in_av)
        {
            return beenHit.Contains(in_av);
        }
        public static void AddToHitList(Avatar in_av)
        {
            beenHit.Add(in_av);
        }
        public static void ClearHitList()
        {
            beenHit.Clear();
        }

        /// <summary>
        /// Subclasses override this to exclude targets; the base accepts everyone.
        /// </summary>
        public virtual bool CustomCheck(Avatar in_av)
        {
            return true;
        }

        public void DetectHits()
        {
            Avatar A = Avatar;

            // A target must be on the other team, not eliminated, not yet in the hit list and
            // accepted by CustomCheck, and diff.Z from Mockup.Distance must not exceed 32.
            foreach (Avatar B in Game.avatars)
            {
                if (B == null)
                    continue;
                if (A == B)
                    continue;
                if (A.team == B.team)
                    continue;
                if (beenHit.Contains(B))
                    continue;
                if (B.eliminated)
                    continue;
                if (!CustomCheck(B))
                    continue;

                Vector3 diff = Mockup.Distance(A, B);
                if (diff.Z > Mockup.Z_TOLERANCE)
                    continue;

                Rectangle overlap = Rectangle.Intersect(A.HitArea, B.CollisionRect);
                bool collides = overlap != Rectangle.Empty;

                // Targets at or after CANNOT_BE_HIT in AnimationType order can only be stomped.
                // They must be A's nearby down enemy, stompable and within 100 units, but their
                // rectangles need not overlap.
                if (B.AnimationType >= AnimationType.CANNOT_BE_HIT && Helpers.IsStomp(hitType))
                {
                    if (B == A.nearby.downEnemy && B.stompable && diff.Length() < 100)
                    {
                        Attacking attack = A.state.attack;
                        if (attack != null && attack.connected.Count == 0)
                        {
                            attack.connected.Add(B);
                            attack.ProcessHit(A, B);
                            AddToHitList(B);
                        }
                    }
                }
                // Targets before CANNOT_BE_HIT are hit when A's hit area overlaps their collision
                // rect. A throw only takes a target still before CANNOT_GRAPPLE and
                // draws no spark; other hits put the spark at the overlap's centre, midway between
                // the two in Z.
                if (B.AnimationType < AnimationType.CANNOT_BE_HIT && Helpers.IsAttack(hitType))
                {
                    if (collides)
                    {
                        Vector3 sparkPos = new Vector3(overlap.Center.X, overlap.Center.Y, (A.position.Z + B.position.Z) / 2);

                        Attacking attack = A.state.attack;
                        if (attack != null && !attack.connected.Contains(B))
                        {
                            if (attack.hitType != HitType.Throw || B.AnimationType < AnimationType.CANNOT_GRAPPLE)
                            {
                                if (!suppressSpark && attack.hitType != HitType.Throw)
                                {
                                    Game.popups.Add(new Popup_HitSpark() { position = sparkPos, spriteBatch = Game.SpriteBatch });
                                }
                                attack.connected.Add(B);
                                attack.ProcessHit(A, B);
                                AddToHitList(B);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A hurt listener returning true cancels the whole reaction. Otherwise the hit type picks
        /// the outcome for Avatar2: a Pain, a stun Pain or a Fall, each created as a new state that
        /// replaces Avatar2's current one.
        /// </summary>
        public virtual void ProcessHit(Avatar Avatar1, Avatar Avatar2)
        {
            if (EventManager.TriggerHurt(this, Avatar1, Avatar2))
            {
                return;
            }

            Pain pain = null;

            // facingTorward is true when FacingTorward reports false; it decides both the stun and
            // the fall animation.
            bool facingTorward = !Avatar2.FacingTorward(Avatar1);

            bool overrideFace = facingTorward;

            bool stunHit = false;
            bool knockDown = false;

            switch (hitType)
            {
                case HitType.Stun:
                    stunHit = true;
                    break;
                case HitType.Stomp:
                case HitType.TurnBuckleDrop:
                    // Stomps and turnbuckle drops go straight to a bouncing Fall and spawn coins.
                    pain = new Fall(Avatar2).DoBounce();
                    // decrease knockdown for landed on
                    Avatar2.knockDownTime--;
                    Game.SpawnCoins(Avatar2);
                    break;
                case HitType.KnockDown:
                    knockDown = true;
                    break;
                case HitType.Throw:
                default:
                    // For ordinary hits, a true overrideFace makes the hit a stun; otherwise each
                    // hit adds 0.34 to hitStun, so from zero five hits reach 1.70 and the sixth,
                    // at 2.04, knocks down.
                    if (overrideFace)
                    {
                        stunHit = true;
                    }
                    else
                    {
                        Avatar2.gotHit = 2f;
                        Avatar2.hitStun += 0.34f;
                        if (Avatar2.hitStun >= 2f)
                        {
                            knockDown = true;
                        }
                        else
                        {
                            pain = new Pain(Avatar2);
                            if (hitType == HitType.Hit_L)
                            {
                                pain.SetAnimation(AnimationType.Hit_High_L);
                            }
                            else
                            {
                                pain.SetAnimation(AnimationType.Hit_High_R);
                            }
                            Avatar2.SetVelocity(new Vector3(Avatar1.Direction * 50, 200, 0));
                        }
                    }
                    break;
            }

            // A stun sets hitStun to 2, so the next stun or ordinary hit knocks down; a stun
            // arriving at 2 or more knocks down at once.
            if (stunHit)
            {
                if (Avatar2.hitStun >= 2f)
                {
                    knockDown = true;
                }
                else
                {
                    Avatar2.gotHit = 3f;
                    Avatar2.hitStun = 2f;
                    pain = new Pain(Avatar2);
                    pain.SetAnimation(AnimationType.Hit_High_L);
                    Avatar2.SetVelocity(new Vector3(Avatar1.Direction * 50, 200, 0));
                }
            }

            // A knockdown clears hitStun and launches a Fall from half the attacker's velocity,
            // plus 50 in the attacker's direction and 150 up. An attacker velocity of (100, 0, 0)
            // with Direction 1 gives (100, 150, 0) before Y is scaled.
            if (knockDown)
            {
                Avatar2.hitStun = 0;
                pain = new Fall(Avatar2);
                pain.SetScaledVelocity((velocity / 2) + Vector3.Right * Avatar1.Direction * 50 + Vector3.Up * 150);
                if (facingTorward)
                {
                    pain.SetAnimation(AnimationType.FallForward);
                }
                else
                {
                    pain.SetAnimation(AnimationType.Fall);
                }
            }

            // Whichever branch ran, the new state records who hit and the damage type of the
            // attacker's current animation.
            pain.attacker = Avatar1;
            pain.damageType = Avatar1.animation.DamageType;
        }

        public override void PreProcess()
        {
            // Hit detection runs only on animation frames that define a hit area.
            if (Avatar.animation.HitArea != Rectangle.Empty)
            {
                DetectHits();
            }
            if (Avatar.animation.ended)
            {
                // The new Normal state replaces this one through SetAvatar, which finishes it.
                new Normal(Avatar);
            }
        }

        public override void PostProcess()
        {
        }
    }
}

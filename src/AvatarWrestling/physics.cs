/*
 * Two wrestling states built on WS_Single. TurnBuckle perches an avatar on the nearest of four
 * corner posts. OnGround keeps a knocked-down avatar down until a delay passes, then lets it roll
 * or stand up. Each constructor returns early when aborted is set; otherwise it subscribes to
 * EventManager, and the matching OnFinish unsubscribes only when the state being finished is
 * itself. Each frame, PreProcess updates flags from animation and input, and PostProcess places
 * the avatar and constructs follow-up states such as Normal, ElbowDrop or LegDrop.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
         #region TurnBuckle

    public class TurnBuckle : WS_Single{
        /// <summary>
        /// Picks the corner in pos nearest to in_pos by full 3D distance, so height counts too, and
        /// ties keep the lower index. The idx==-1 test accepts the first corner even if its
        /// distance does not compare below float.MaxValue. Example: in_pos (300, 0, 240) is nearest
        /// to corner 2 at (325, 90, 250), so the result is 2.
        /// </summary>
        public static int GetCornerIdx(Vector3 in_pos)
        {
            int idx = -1;
            float dist = float.MaxValue;
            for (int i=0;i<pos.Length;i++)
            {
                Vector3 point = pos[i];
                float currDist = Vector3.Distance(in_pos, point);
                if(currDist<dist || idx==-1)
                {
                    dist = currDist;
                    idx = i;
                }
            }
            return idx;
        }

        /// <summary>
        /// ClimbUp lasts until the climb animation ends, Ready is the perched phase, and ClimbDown
        /// lasts until the descent animation ends.
        /// </summary>
        private enum State
        {
            ClimbUp,
            Ready,
            ClimbDown
        }

        /// <summary>
        /// pos is built from these values once, when the type initializes, so later writes to
        /// HEIGHT or CLIMBPOS do not move the corners.
        /// </summary>
        public static float HEIGHT = 90;
        public static float CLIMBPOS = 325;

        /// <summary>
        /// Corners in order around the ring: (-325,90,-250), (325,90,-250), (325,90,250),
        /// (-325,90,250); the index also selects the slot in Game.turnbuckles.
        /// </summary>
        private static Vector3[] pos = new Vector3[] {
                new Vector3(-CLIMBPOS, HEIGHT, -250),
                new Vector3(CLIMBPOS, HEIGHT, -250 ),
                new Vector3(CLIMBPOS, HEIGHT, 250),
                new Vector3(-CLIMBPOS, HEIGHT, 250)
            };

        private State state = State.ClimbUp;

        private Vector3 startPos;
        private Vector3 endPos;

        private int direction;
        private int cornerIdx=-1;

        public TurnBuckle(Avatar in_avatar) : base(in_avatar)
        {
            if (aborted) return;
            SetAnimation(AnimationType.ClimbTurnbuckle_Up);
            turnbuckle = this;

            // startPos is the same corner dropped to ground height, and PostProcess places the
            // avatar there on its first frame. The avatar faces inward: corner 0 has X = -325, so
            // direction becomes 1.
            cornerIdx = GetCornerIdx(in_avatar.position);
            endPos = pos[cornerIdx];

            startPos = endPos;
            startPos.Y = in_avatar.GroundHeight;
            if (startPos.X < 0)
                direction = 1;
            else
                direction = -1;

            // Game.turnbuckles marks this corner as occupied until OnFinish clears it.
            EventManager.OnHurt += HurtHandler;
            EventManager.OnFinish += OnFinish;
            Game.turnbuckles[cornerIdx] = true;
        }
        /// <summary>
        /// Reacts only when this state's avatar is the victim. It knocks the avatar off the post
        /// with a Fall whose velocity is half the current velocity, plus 50 sideways in the
        /// hurter's facing direction and 150 up. The damage type comes from the hurter's animation,
        /// and the event args are flagged as intercepted.
        /// </summary>
        private void HurtHandler(WrestleState in_senderState, EventArgs_Hurt in_eventArgs)
        {
            Avatar hurter = in_eventArgs.in_avatar1;
            Avatar victim = in_eventArgs.in_avatar2;

            if (victim != Avatar)
                return;
            Fall fall = new Fall(victim);
            fall.SetScaledVelocity(velocity/2.0f + Vector3.Right * hurter.Direction * 50 + Vector3.Up*150);
            fall.SetAnimation(AnimationType.Fall);
            fall.useStartPos = true; 
            fall.attacker = hurter;
            fall.damageType = hurter.animation.DamageType;
            in_eventArgs.intercepted = true;

        }

        /// <summary>
        /// Gravity is switched off again on every frame while this state runs. The ClimbDown check
        /// comes first, so a finished descent hands off to Normal before anything else. ClimbUp
        /// becomes Ready in the same frame its animation ends.
        /// </summary>
        public override void PreProcess()
        {
            Avatar.ignoreGravity = true;

            if(state == State.ClimbDown && Avatar.animation.ended)
            {
                new Normal(Avatar);
                return;
            }
            if (state == State.ClimbUp && Avatar.animation.ended)
                state = State.Ready;
            // Uses the held state of DOWN, not a new press, so keeping DOWN held as the climb ends
            // starts the descent at once.
            if (state == State.Ready && Avatar.Input[Input.DOWN])
            {
                SetAnimation(AnimationType.ClimbTurnbuckle_Down);
                state = State.ClimbDown;
            }
        }
        /// <summary>
        /// Gravity and the corner slot are restored only when the state was not aborted.
        /// </summary>
        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this)
                return;
            EventManager.OnFinish -= OnFinish;
            EventManager.OnHurt -= HurtHandler;
            if (!aborted)
            {
                Avatar.ignoreGravity = false;
                Game.turnbuckles[cornerIdx] = false;
            }
        }
        /// <summary>
        /// Facing is reapplied every frame. During ClimbUp and ClimbDown only the first frame's
        /// startPos is set here. In Ready the avatar is snapped to the corner top, and a new punch
        /// or kick starts ElbowDrop or LegDrop; both can be constructed in the same frame.
        /// </summary>
        public override void PostProcess()
        {
            Avatar.SetDirection(direction);
            if (justAdded)
                Avatar.position = startPos;
            if(state == State.Ready)
            {
                Avatar.position = pos[cornerIdx];
            }
            if (state == State.Ready)
            {
                if (Avatar.NewPunch)
                    new ElbowDrop(Avatar);
                if (Avatar.NewKick)
                    new LegDrop(Avatar);
            }
        }
    }
    #endregion
     #region OnGround

    public class OnGround : WS_Single
    {
        //Used for rolling
        private float rollTimer;
        /// <summary>
        /// 0 means not rolling; -1 (UP) moves toward negative Z and 1 (DOWN) toward positive Z.
        /// </summary>
        private int rollDirection;
        /// <summary>
        /// Roll speed in units per fixed tick second: at a fixedDeltaTime of 1/60 the avatar moves
        /// about 2.17 per tick.
        /// </summary>
        private readonly float rollDistance = 130;

        /// <summary>
        /// Once true, input is ignored and the state only waits for the get-up animation to end.
        /// </summary>
        public bool getup=false;
        //The time (in seconds) the avatar waits before having the chance to stand up
        public float getupTime = 1;
        /// <summary>
        /// knockDownTime is recorded only when it is -1, so re-entering OnGround keeps the earlier
        /// time until ResetKnockdownTime is called. The default getupTime of 1 is replaced here by
        /// the avatar's stats.
        /// </summary>
        public OnGround(Avatar in_avatar) : base(in_avatar)
        {
            if (aborted) return;

            in_avatar.stompable = true;
            onGround = this;

            //First knock down
            if(in_avatar.knockDownTime == -1)
            {
                in_avatar.knockDownTime = Mockup.Instance.totalGameTime;
            }
            getupTime = in_avatar.stats.getUpTime;

            EventManager.OnFinish += OnFinish ;
        }


        /// <summary>
        /// While set, it is updated every PreProcess. On completion getupTime drops to 0, so the
        /// next PostProcess passes the time check as soon as any time has elapsed.
        /// </summary>
        private ButtonMasher mash;

        public override void PreProcess()
        {
            if(mash!=null)
            {
                mash.Update();
                if(mash.completed)
                {
                    getupTime = 0;
                    mash.popup.finished = true;
                    mash = null;
                }
            }
        }
        /// <summary>
        /// Closes any pending mash popup so it does not outlive the state.
        /// </summary>
        private void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this)
                return;
            EventManager.OnFinish -= OnFinish;
            if (mash != null)
                mash.popup.finished = true;
            mash = null;
        }

        public override void PostProcess()
        {
            // Seconds on the ground, measured from knockDownTime.
            float time = Mockup.Instance.totalGameTime - Avatar.knockDownTime;

            // While rolling, the avatar slides each tick until the roll animation ends and then
            // returns to Normal. The return skips the get-up logic below.
            if(rollDirection!=0)
            {
                rollTimer += Time.fixedDeltaTime;
                Avatar.position += Vector3.UnitZ * rollDirection * rollDistance * Time.fixedDeltaTime;
                if (Avatar.animation.ended)
                {
                    new Normal(Avatar);
                }
                return;
            }

            // The comparison is strict, so with getupTime 1 a time of exactly 1.0 still waits.
            if (time > getupTime) //Determines the time the avatar is on the ground
            {
                // The choice is made once. UP rolls, DOWN rolls, and anything else starts getting
                // up. Every branch clears stompable and resets the knockdown time.
                if (!getup)
                {
                    Avatar.stompable = false;
                    if (Avatar.Input[Input.UP])
                    {
                        rollDirection = -1;
                        SetAnimation(AnimationType.Roll);
                    }
                    else if (Avatar.Input[Input.DOWN])
                    {
                        rollDirection = 1;
                        SetAnimation(AnimationType.Roll);
                    }
                    else
                    {
                        getup = true;
                        Avatar.PlayAnimation(AnimationType.GetUp);
                    }
                    Avatar.ResetKnockdownTime();
                }
                else//Getup=true --> He's already going to stand up, so nothing we can do
                {
                    //Need to wait until the avatar has stood up before going to Normal
                    if (Avatar.animation.ended)
                    {
                        // Normal is entered only after the get-up animation finishes, so the
                        // avatar is not released mid-animation.
                        new Normal (Avatar);
                    }
                }
            }
        }
    }
    #endregion
}

/*
 * Defines dropped coins that fly, bounce and expire, plus a static hub of game events. A coin
 * moves under gravity, becomes collectable once it has hit the ground, locks onto an avatar in the
 * Normal state that is nearby, and flies into it to add to its coin count. EventManager holds
 * static event delegates; each Trigger method invokes its event only when something is subscribed,
 * and TriggerHurt lets handlers veto the hurt through a shared args object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling
{
    /// <summary>
    /// Plain position and Euler-style rotation shared by coin-like objects.
    /// </summary>
    public class Transform
    {
        public Vector3 position, rotation;
    }

    public class Coin : Transform
    {
        /// <summary>
        /// RANGE is how close an avatar must be to attract a landed coin; TOUCH_RANGE is the
        /// distance that counts as collected.
        /// </summary>
        static float RANGE = 100, TOUCH_RANGE = 25;
        /// <summary>
        /// Visibility toggles four times per second, expressed as a per-frame interval; with FPS 60
        /// that is 1/15 s.
        /// </summary>
        static float FLICKER_RATE = 4f / Constants.FPS;

        private Avatar target;
        public Vector3 velocity;
        public float spin;
        public Model model;
        public bool visible = true;
        private float gravTime;
        private float lifeTime, flickerTime;
        public bool delete;
        private Avatar owner;
        private Mockup game;
        private bool landed;

        public Coin(Mockup in_game, Avatar in_owner, Vector3 in_pos, Vector3 in_vel)
        {
            game = in_game;
            owner = in_owner;
            position = in_pos;
            velocity = in_vel;
            spin = 2;
            model = Game1.Instance.Content.Load<Model>("coin");
            lifeTime = 7;
            // A random extra amount on top of 7 s means coins dropped together do not all vanish
            // at once.
            lifeTime += MyRandom.NextDouble();
        }

        public void Update()
        {
            lifeTime -= Time.fixedDeltaTime;

            // During the final second the coin blinks, toggling visibility each time flickerTime
            // runs out.
            if (lifeTime < 1)
            {
                flickerTime -= Time.fixedDeltaTime;

                if(flickerTime<0)
                {
                    flickerTime = FLICKER_RATE;
                    visible = !visible;
                }
            }

            if(lifeTime <= 0)
            {
                delete = true;
            }

            position += velocity * Time.fixedDeltaTime;

            // Hitting the ground stops horizontal motion, reflects the depth back above zero and
            // keeps 75% of the vertical speed, so a fall at -100 rebounds at 75.
            if (position.Y < 0)
            {
                landed = true;
                velocity.X = velocity.Z = 0;
                velocity.Y *= -0.75f;
                position.Y *= -1;
            }

            // Gravity is applied after the move, so the new velocity first affects the next step.
            velocity += Constants.GRAVITY * Time.fixedDeltaTime;

            rotation.Y += spin * Time.fixedDeltaTime;

            if (target != null)
            {
                gravTime += Time.fixedDeltaTime;
                // The weight grows as gravTime squared, reaching 1 after one second, so the pull
                // starts gently and finishes exactly on the target.
                position = Vector3.Lerp(position, target.position, gravTime * gravTime);

                // Whichever comes first, one second of pull or touching range, completes
                // collection.
                if (gravTime > 1 || Vector3.Distance(position, target.position) < TOUCH_RANGE)
                {
                    delete = true;
                    target.coins++;
                }
            }
            else if (landed)
            {
                // Only landed coins without a target scan; the last avatar in the list that is in
                // range and in the Normal state wins.
                foreach (Avatar av in game.avatars)
                {
                    if (av.state is Normal)
                    {
                        if (Vector3.Distance(position, av.position) < RANGE)
                            target = av;
                    }
                }
            }
        }
    }

    public class EventArgs_Hurt : EventArgs
    {
        // After applying a 'hurt' move, allows actions to change their state
        // so that the defender takes no damage or no state change
        public Avatar in_avatar1;
        public Avatar in_avatar2;
        public bool intercepted; // when true, nothing happens
    }

    public static class EventManager
    {
        /// <summary>
        /// Static events outlive any single match, so ClearAll must be called to drop old
        /// subscribers.
        /// </summary>
        public static event StateEventHandler OnInterrupt;
        public static event StateEventHandler OnHitWall;
        public static event StateEventHandler OnLanding;
        public static event StateEventHandler OnHitRopes;
        public static event HurtEventHandler OnHurt;
        public static event FinishEventHandler OnFinish;
        public static event PinnedEventHandler OnElimination;
        public static event DamageEventHandler OnDamage;
        /// <summary>
        /// A plain delegate rather than an event, so code outside this class can also invoke or
        /// replace it.
        /// </summary>
        public static RenderEventHandler PostAvatarRender;


        public static void ClearAll()
        {
            OnInterrupt = null;
            OnHitWall = null;
            OnHitRopes = null;
            OnLanding = null;
            OnHurt = null;
            OnFinish = null;
            OnElimination = null;
            OnDamage = null;
            PostAvatarRender = null;
        }

        /// <summary>
        /// Totals subscribers across the eight events; PostAvatarRender is not counted.
        /// </summary>
        public static int Count()
        {
            int c = 0;

            c += OnInterrupt == null ? 0 : OnInterrupt.GetInvocationList().Length;
            c += OnHitWall == null ? 0 : OnHitWall.GetInvocationList().Length;
            c += OnHitRopes == null ? 0 : OnHitRopes.GetInvocationList().Length;
            c += OnLanding == null ? 0 : OnLanding.GetInvocationList().Length;
            c += OnHurt == null ? 0 : OnHurt.GetInvocationList().Length;
            c += OnFinish == null ? 0 : OnFinish.GetInvocationList().Length;
            c += OnElimination == null ? 0 : OnElimination.GetInvocationList().Length;
            c += OnDamage == null ? 0 : OnDamage.GetInvocationList().Length;

            return c;
        }

        public static void TriggerDamage(Avatar in_av)
        {
            if(OnDamage!=null)
                OnDamage(in_av);
        }

        public static void TriggerElimination(Avatar in_av)
        {
            if (OnElimination != null)
                OnElimination(in_av);
        }

        public static void TriggerFinish(WrestleState in_oldState)
        {
            if (OnFinish != null)
                OnFinish(in_oldState);
        }

        /// <summary>
        /// Every handler receives the same args object, so any one can set intercepted, and later
        /// handlers see it set. Returns false when there are no subscribers.
        /// </summary>
        public static bool TriggerHurt(WrestleState in_state, Avatar in_av1, Avatar in_av2)
        {
            if (OnHurt != null)
            {
                EventArgs_Hurt e = new EventArgs_Hurt();

                e.in_avatar1 = in_av1;
                e.in_avatar2 = in_av2;
                e.intercepted = false;

                OnHurt(in_state, e);

                return e.intercepted;
            }

            return false;
        }

        public static void TriggerInterrupt(WrestleState in_state, Avatar in_av)
        {
            if (OnInterrupt != null)
                OnInterrupt(in_state, in_av);
        }

        public static void TriggerLanding(WrestleState in_state, Avatar in_av)
        {

            if (OnLanding != null)
                OnLanding(in_state, in_av);
        }

        public static void TriggerHitWall(WrestleState in_state, Avatar in_av)
        {
            if (OnHitWall != null)
                OnHitWall(in_state, in_av);
        }

        public static void TriggerHitRopes(WrestleState in_state, Avatar in_av)
        {
            if (OnHitRopes != null)
                OnHitRopes(in_state, in_av);
        }
    }
}

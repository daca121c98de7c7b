/*
 * Computer-opponent behaviours. Each AIBehaviour makes itself its player's current state when
 * constructed, so changing behaviour just means creating the next one, and AIPlayer.UpdateInput
 * then calls Update on whichever behaviour is current. Behaviours never move the avatar directly.
 * Instead they fill the AiInput's buttons and stick each step, and the avatar reacts as it would
 * to a pad. AI_Walk does the steering and is reused inside AI_Attack and AI_DownEnemy.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class AIBehaviour
    {
        protected Avatar avatar;
        protected AiInput input;
        protected AIPlayer player;
        public bool done = false;
        public float delay = 0f;
        
        public AIBehaviour(AIPlayer in_player)
        {
            this.player = in_player;
            this.input = player.inputDevice as AiInput;
            this.avatar = player.avatar;

            // Any new behaviour becomes current at once. Behaviours that build a helper AI_Walk
            // must reassign player.state afterwards, because the helper's constructor takes over
            // this slot.
            in_player.state = this;
        }

        public void UpdateDelay()
        {
            this.delay -= Time.fixedDeltaTime;
            // The clamp at zero makes the delay > 0 check in AIPlayer end exactly when the delay
            // runs out.
            if (this.delay < 0f)
                this.delay = 0f;
        }

        public virtual void Update()
        {
        }

        AIBehaviour Create(Type t)
        {
            AIBehaviour behaviour = (AIBehaviour)Activator.CreateInstance(t);
            return behaviour;
        }
    }

    public sealed class AI_Walk : AIBehaviour
    {
        public enum State
        {
            Nothing,
            Forward,
            Backward,
            Left,
            Right,
            Partner,
            Corner
        }

        public State state;
        public Avatar target = null;
        public Avatar specialTarget = null;

        public AI_Walk(AIPlayer in_player) :
            base(in_player)
        {
            this.state = State.Forward;
        }

        public override void Update()
        {
            float walkAngle = 0f;
            Vector3 diff;

            // Partner mode walks toward the partner, and every other mode measures against
            // nearby.aiEnemy. A specialTarget, when set, overrides both.
            if (this.state == State.Partner)
                target = avatar.nearby.partner;
            else
                target = avatar.nearby.aiEnemy;

            if (this.specialTarget != null)
                target = specialTarget;

            if (target == null)
                return;

            diff = target.position - avatar.position;
            Vector3 v = Helpers.Normalize(diff);

            // Nothing returns before writing any input. Corner has no case, so it keeps the 0
            // rotation.
            switch (this.state)
            {
                case State.Nothing:
                    return;
                case State.Forward:
                    walkAngle = 0f;
                    break;
                case State.Backward:
                    walkAngle = MathHelper.ToRadians(180f);
                    break;
                case State.Left:
                    walkAngle = MathHelper.ToRadians(90f);
                    break;
                case State.Right:
                    walkAngle = MathHelper.ToRadians(-90f);
                    break;
                case State.Partner:
                    walkAngle = 0f;
                    break;
            }

            float tol = 66f;

            // The direction is rotated about Y by the mode's angle, so Backward points away from
            // the target and Left/Right walk at right angles to it. Partner rotates by 0, which
            // leaves the direction unchanged.
            if(this.state != State.Forward)
                v = Vector3.Transform(v, Matrix.CreateRotationY(walkAngle));
            
            // Inside the stop zone (under 66 on X and under 32 on Z) the stick is zeroed and no
            // direction button is pressed.
            if (Math.Abs(diff.X) < tol && Math.Abs(diff.Z) < Mockup.Z_TOLERANCE)
            {
                input.L_Stick = Vector2.Zero;
                return;
            }

            // The stick takes the direction's X and Z, and their signs also set the digital
            // buttons. For example, diff (100, 0, -50) normalizes to about (0.894, 0, -0.447),
            // giving stick (0.894, -0.447), so UP and RIGHT are pressed.
            input.L_Stick = new Vector2(v.X, v.Z);

            if (input.L_Stick.Y < 0)
            {
                input.buttons[Input.UP] = true;
            }
            else if (input.L_Stick.Y > 0)
            {
                input.buttons[Input.DOWN] = true;
            }

            if (input.L_Stick.X < 0)
            {
                input.buttons[Input.LEFT] = true;
            }
            else if (input.L_Stick.X > 0)
            {
                input.buttons[Input.RIGHT] = true;
            }
        }
    }

    public sealed class AI_DownEnemy : AIBehaviour
    {
        Avatar target;
        AI_Walk walk;
        bool ignore = false;

        public AI_DownEnemy(AIPlayer in_player, Avatar in_target)
            : base(in_player)
        {
            walk = new AI_Walk(in_player);
            // The target is also the walker's special target, so the walk always heads for this
            // foe rather than the nearest enemy.
            target = walk.specialTarget = in_target;
            // This reclaims the state slot that the AI_Walk constructor just took.
            in_player.state = this;

            // When ignore is set, a healthy avatar holds back its RB press on the downed foe.
            if (MyRandom.Next(5) > 0)
                ignore = true;
        }

        public override void Update()
        {
            // The avatar counts as weak at a quarter of max health or less, for example 25 or
            // under when maxHealth is 100.
            bool weak = avatar.health <= avatar.maxHealth / 4f;

            // Once the avatar is in a LegDrop or Stomp, ignore stays set for the rest of this
            // behaviour.
            if (avatar.state is LegDrop || avatar.state is Stomp)
                ignore = true;

            // When the target is the nearby downed enemy, a weak avatar presses LB; otherwise it
            // presses RB unless ignoring. AiInput turns LB into X and RB into Y.
            if(avatar.nearby.downEnemy == target)
            {
                if (weak)
                {
                    input.buttons[Input.LB] = true;
                 }
                else
                {
                    
                    if (ignore)
                        return;   

                    input.buttons[Input.RB] = true;
                }
            }
            else
            {
                // If the target is no longer on the ground, creating AI_Attack replaces this
                // behaviour. Otherwise the avatar keeps walking toward the target.
                if (target.state.onGround == null)
                {
                    new AI_Attack(player);
                }
                else
                {
                    walk.state = AI_Walk.State.Forward;
                    walk.Update();
                }
            }
        }
    }

    public sealed class AI_LeaveRing : AIBehaviour
    {
        public AI_LeaveRing(AIPlayer in_player) : base(in_player)
        {
        }

        public override void Update()
        {
            // The avatar walks out on the side it is already on along X. An avatar at exactly 0
            // goes right.
            if (avatar.position.X < 0f)
            {
                input.L_Stick = new Vector2(-1, 0);
                input.buttons[Input.LEFT] = true;
            }
            else
            {
                input.L_Stick = new Vector2(1, 0);
                input.buttons[Input.RIGHT] = true;
            }
        }
    }

    public sealed class AI_Grounded : AIBehaviour
    {
        float timer = 0f;
        private float buttonPushRate = 2f / 15f;

        public AI_Grounded(AIPlayer in_player) :
            base(in_player)
        {
        }

        public override void Update()
        {
            if (avatar.state.normal != null)
            {
                new AI_Attack(player);
                return;
            }
            
            input.buttons[Input.DOWN] = true;

            if (avatar.state is Pin)
            {
                // Step time accumulates until it exceeds 2/15 s, then A is tapped and the timer
                // restarts, so a pinned avatar presses A at a steady rate.
                timer += Time.fixedDeltaTime;

                if (timer > this.buttonPushRate)
                {
                    input.buttons[Input.A] = true;
                    timer = 00f;
                }
            }

            base.Update();
        }
    }

    public sealed class AI_Attack : AIBehaviour
    {
        AI_Walk walk;

        public AI_Attack(AIPlayer in_player) : base(in_player)
        {
            walk = new AI_Walk(in_player);
            // This reclaims the state slot from the helper walk.
            player.state = this;
        }

        Avatar enemy
        {
            get
            {
                return avatar.nearby.aiEnemy;
            }
        }

        public override void Update()
        {
            if (enemy == null)
                return;

            Vector3 diff = enemy.position - avatar.position;
            float tol = 66;

            walk.state = AI_Walk.State.Forward;

            // This uses the same 66 by 32 box as AI_Walk. Inside it the AI presses LB plus the
            // direction button toward the enemy on X. The walk.Update call then zeroes the stick
            // but leaves these buttons set.
            if (Math.Abs(diff.X) < tol && Math.Abs(diff.Z) < Mockup.Z_TOLERANCE)
            {
                input.buttons[Input.LB] = true;
                if (diff.X < 0)
                    input.buttons[Input.LEFT] = true;
                if (diff.X > 0)
                    input.buttons[Input.RIGHT] = true;
            }

            walk.Update();
        }
    }
}

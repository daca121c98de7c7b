/*
 * Drives a wrestler's free-walking state. Each step, PreProcess reads new button presses and may
 * hand control to a stomp, leg drop, pickup, pin, run, taunt or attack state. PostProcess moves
 * the avatar from the smoothed left stick, picks the idle or walk animation, runs the in-ring or
 * out-of-ring edge logic and updates facing. UpdatePosition must run before the edge logic,
 * because that logic reads the fresh walkVelocity and position. climbTimer is shared by both edge
 * routines and counts how long a push past a boundary is held before a climb or turnbuckle state
 * starts.
 */
#pragma warning disable CS0108 // new keyword missing
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AvatarWrestling;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.Audio;

namespace AvatarWrestling
{
    public class Normal : WS_Single
    {
        /// <summary>
        /// Seconds a push at a ring edge or corner must be held; the timer has to exceed it before
        /// a climb starts.
        /// </summary>
        private float CLIMB_TIME = 0.5f;
        private bool moving;
        private float climbTimer;
        /// <summary>
        /// Chosen once in the constructor from outOfRing, so this Normal keeps the same edge
        /// routine until another state replaces it.
        /// </summary>
        private PROCESSFUNC ringLogic;
        /// <summary>
        /// Smoothed copy of the raw stick, eased toward it every step; it drives walk velocity,
        /// animation speed and the wanted facing.
        /// </summary>
        private Vector2 lStick;
        private Vector3 walkVelocity;
        /// <summary>
        /// Downed enemy from the previous step, compared so the prompt is rebuilt only when it
        /// changes.
        /// </summary>
        private Avatar prevDownEnemy;
        private Popup_Prompt popup;
        private AnimationType walkAnimType;

        public Normal(Avatar in_avatar) : base(in_avatar)
        {
            checkRingCollision = false;
            in_avatar.ResetKnockdownTime();

            this.normal = this;

            // The hurt walk is used here when in pain or eliminated, while PostProcess later
            // recomputes it from inPain alone.
            walkAnimType = (in_avatar.inPain || in_avatar.eliminated) ? AnimationType.MoveForwardHurt : AnimationType.MoveForward;
            SetAnimation(walkAnimType);

            if (in_avatar.outOfRing)
                ringLogic = OutOfRingLogic;
            else
                ringLogic = InRingLogic;
        }
        /// <summary>
        /// Builds walkVelocity from the smoothed stick and sets a lean, but moves the avatar only
        /// while it is at or below ground height.
        /// </summary>
        private void UpdatePosition()
        {
            walkVelocity = Vector3.Zero;

            float WALKSPEED = Avatar.WALKSPEED;
            float depthSpeed = Avatar.WALKSPEED * 1.33f;

            // moving comes from the raw stick, so it turns false at once on release even while
            // lStick is still easing down.
            moving = this.Avatar.Input.L_Stick.Length() > 0.0f;
            // SmoothStep with amount 0.33 moves each component about a quarter of the way: from 0
            // toward a raw 1, the first step gives 0.33²·(3−2·0.33) ≈ 0.255.
            lStick = Vector2.SmoothStep(lStick, this.Avatar.Input.L_Stick, 0.33f);

            if (moving)
            {
                if (this.Avatar.avatarNum == 0)
                    moving = true;

                Vector2 L = lStick;
                walkVelocity.X = L.X * WALKSPEED;
                walkVelocity.Y = 0;
                // Depth moves 1.33 times faster than sideways: stick (0,1) gives Z =
                // 1.33·WALKSPEED, while stick (1,0) gives X = WALKSPEED.
                walkVelocity.Z = L.Y * depthSpeed;

                // Human input is rotated by the camera's Y angle so the stick stays
                // camera-relative; AI players move along world axes.
                if (!(this.Avatar.Player is AIPlayer))
                    walkVelocity = Vector3.Transform(walkVelocity, Matrix.CreateRotationY(Game.camera.changeX));
            }

            // A yaw lean of π/8 (22.5°) while moving in depth; its sign depends on both the Z
            // direction and the facing.
            float leanAngle = (float)(Math.PI / 8);

            if (walkVelocity.Z > 0)
            {
                if (this.Avatar.Direction == 1)
                    this.Avatar.rotationOffset.Y = -leanAngle;
                else
                    this.Avatar.rotationOffset.Y = leanAngle;
            }
            else if (walkVelocity.Z < 0)
            {
                if (this.Avatar.Direction == 1)
                    this.Avatar.rotationOffset.Y = leanAngle;
                else
                    this.Avatar.rotationOffset.Y = -leanAngle;
            }
            else
                this.Avatar.rotationOffset.Y = 0;




            // On the ground, velocity is zeroed and Y is snapped to the floor before the walk
            // step.
            if (this.Avatar.position.Y <= this.Avatar.GroundHeight)
            {
                velocity = Vector3.Zero;
                this.Avatar.position.Y = this.Avatar.GroundHeight;

                // The step scales walkVelocity by the walkSpeed stat and the fixed step. CheckSpot
                // gets the old and proposed spots plus the ring side, and may change the proposed
                // spot through ref before it is written back.
                Vector2 newwPosition = new Vector2(this.Avatar.position.X, this.Avatar.position.Z) + new Vector2(walkVelocity.X, walkVelocity.Z) * this.Avatar.stats.walkSpeed * Time.fixedDeltaTime;
                Game.CheckSpot(this.Avatar.outOfRing, new Vector2(this.Avatar.position.X, this.Avatar.position.Z), ref newwPosition);
                this.Avatar.position.X = newwPosition.X;
                this.Avatar.position.Z = newwPosition.Y;
            }
        }
        /// <summary>
        /// Checks fresh presses in a fixed priority (run, taunt, punch, kick, grab) and starts at
        /// most one state; it returns true when one started, so PreProcess can clear the lean.
        /// </summary>
        private bool RegularAttackInput()
        {
            if (this.Avatar.NewRun && this.Avatar.grounded)
            {
                // Runs default to the facing direction; a held Right overrides a held Left because
                // it is checked last.
                Vector3 dir = Vector3.Right * this.Avatar.Direction;

                if (this.Avatar.Input[(int)Direction.Left])
                    dir = Vector3.Left;
                if (this.Avatar.Input[(int)Direction.Right])
                    dir = Vector3.Right;

                new Running(this.Avatar, dir * Avatar.RUNSPEED);
                return true;
            }
            else if (this.Avatar.NewTaunt)
            {
                // The taunt plays Victory turned a quarter pi against the facing, then returns to
                // a new Normal.
                new PlayAnim(this.Avatar, AnimationType.Victory, new Vector3(0, -this.Avatar.Direction * MathHelper.PiOver4, 0), typeof(Normal));
                return true;
            }
            else if (this.Avatar.NewPunch)
            {
                // A running enemy within 265 on X turns a punch into a body toss, and likewise a
                // kick below into a drop kick.
                if(this.Avatar.nearby.runEnemy != null && Mockup.Distance(this.Avatar, this.Avatar.nearby.runEnemy).X < 265)
                    CreateState(this.Avatar.stateDefs.bodyToss, this.Avatar);
                else
                    CreateState(this.Avatar.stateDefs.punch, this.Avatar);
                return true;
            }
            else if (this.Avatar.NewKick)
            {
                if(this.Avatar.nearby.runEnemy != null && Mockup.Distance(this.Avatar, this.Avatar.nearby.runEnemy).X < 265)
                    CreateState(this.Avatar.stateDefs.dropKick, this.Avatar);
                else
                    CreateState(this.Avatar.stateDefs.kick, this.Avatar);
                return true;
            }
            else if (this.Avatar.NewGrab)
            {
                CreateState(this.Avatar.stateDefs.grab, this.Avatar);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returning early after a downed-enemy action keeps the same press from also starting a
        /// normal attack in RegularAttackInput.
        /// </summary>
        public override void PreProcess()
        {
            Avatar downEnemy = this.Avatar.nearby.downEnemy;

            // Prompts are only shown for non-AI input, but prevDownEnemy is tracked for every
            // avatar below.
            if (!(this.Avatar.Player.inputDevice is AiInput))
            {
                if (prevDownEnemy != downEnemy)
                {
                    // Whenever the nearby downed enemy changes, including to null, the old prompt
                    // is retired by marking it finished and dropping the reference.
                    if (popup != null)
                    {
                        popup.finished = true;
                        popup = null;
                    }

                    if (downEnemy != null && downEnemy.stompable)
                    {
                        popup = new Popup_Prompt()
                        {
                            position = this.Avatar.position + Vector3.Down * 20, 
                            ownerState = this, 
                            spriteBatch = Game.SpriteBatch,
                        };

                        // New prompts start on the Back button; the branches below set the real
                        // button and text each step.
                        popup.SetButton((int)Direction.Back);
                        Game.popups.Add(popup);
                    }
                }
            }

            prevDownEnemy = downEnemy;

            if (downEnemy != null)
            {
                // While the downed enemy is being pinned, only a new kick gets through; any other
                // step just shows STOMP and falls through to RegularAttackInput.
                bool preventStomp = downEnemy.state.pin != null && !this.Avatar.NewKick;

                if (downEnemy.stompable)
                {
                    if (preventStomp)
                    {
                        if (popup != null)
                        {
                            popup.SetButton((int)Direction.Right);
                            popup.text = "STOMP";
                        }
                    }
                    else
                    {
                        // Which end of the body the avatar stands at, judged from the enemy's
                        // facing: with enemy Direction 1, an avatar at smaller X counts as true.
                        bool knockedDownEnemyOnrRight = downEnemy.Direction == 1 ? this.Avatar.position.X < downEnemy.position.X : this.Avatar.position.X >= downEnemy.position.X;

                        if (popup != null)
                        {
                            // Under half health the prompt offers the punch moves, otherwise the
                            // kick moves; the presses below act the same regardless of health.
                            if (downEnemy.health < downEnemy.maxHealth / 2f)
                            {
                                popup.SetButton((int)Direction.Left);

                                if (knockedDownEnemyOnrRight)
                                    popup.text = "PICKUP";
                                else
                                    popup.text = "PIN";
                            }
                            else
                            {
                                popup.SetButton((int)Direction.Right);

                                if (knockedDownEnemyOnrRight)
                                    popup.text = "LEGDROP";
                                else
                                    popup.text = "STOMP";
                            }
                        }

                        if (this.Avatar.NewKick)
                        {
                            if (knockedDownEnemyOnrRight)
                                CreateState(this.Avatar.stateDefs.legDrop, this.Avatar);
                            else
                                CreateState(this.Avatar.stateDefs.stomp, this.Avatar);

                            // The lean is cleared so the new state does not inherit the walk tilt.
                            this.Avatar.rotationOffset = Vector3.Zero;
                            return;
                        }
                        else if (this.Avatar.NewPunch)
                        {
                            if (knockedDownEnemyOnrRight)
                                CreateState(this.Avatar.stateDefs.pickUp, this.Avatar, downEnemy);
                            else if (!this.Avatar.outOfRing && Pin.Instance == null)
                            {
                                // A pin needs the ring and no existing Pin instance; otherwise the
                                // press is still consumed by the return below, with no state
                                // change.
                                new Pin(this.Avatar, downEnemy);
                                this.Avatar.rotationOffset = Vector3.Zero;
                            }
                            return;
                        }
                    }
                }
            }

            if (RegularAttackInput())
            {
                this.Avatar.rotationOffset = Vector3.Zero;
            }
        }
        /// <summary>
        /// Outside the ring, direction is set opposite to the way the avatar pushes against an
        /// outer boundary, so the climb test below wants the stick pointing against it, toward the
        /// ring.
        /// </summary>
        private void OutOfRingLogic()
        {
            Vector3 direction = Vector3.Zero;

            // Boundaries are compared with ==, so these tests hold only while the position sits
            // exactly on the boundary value.
            if (this.Avatar.Input[(int)Direction.Right] && this.Avatar.position.X == -Mockup.OUT_RINGSIZE_WALK_X && walkVelocity.X > 0)
                direction = Vector3.Left;
            if (this.Avatar.Input[(int)Direction.Left] && this.Avatar.position.X == Mockup.OUT_RINGSIZE_WALK_X && walkVelocity.X < 0)
                direction = Vector3.Right;
            if (this.Avatar.Input[(int)Direction.Forward] && this.Avatar.position.Z == -Mockup.OUT_RINGSIZE_WALK_Z && walkVelocity.Z > 0)
                direction = Vector3.Forward;
            if (this.Avatar.Input[(int)Direction.Back] && this.Avatar.position.Z == Mockup.OUT_RINGSIZE_WALK_Z && walkVelocity.Z < 0)
                direction = Vector3.Backward;

            if (direction != Vector3.Zero)
            {
                Vector3 stick = new Vector3(this.Avatar.Input.L_Stick.X, 0, this.Avatar.Input.L_Stick.Y);
                // 0.75 of the stick length acts as a cosine bound, so the stick must lie within
                // about 41° of the required way; diagonal pushes still count.
                float threshold = 0.75f * stick.Length();

                // The timer grows only on steps that pass the angle test and resets only when no
                // boundary push is found, so a brief stick wobble keeps the time gathered.
                if (Vector3.Dot(stick, direction) <= -threshold)
                {
                    climbTimer += Time.fixedDeltaTime;
                }

                if (climbTimer > CLIMB_TIME)
                    new ClimbInOut(this.Avatar, ClimbInOut.ClimbState.In, direction);
            }
            else climbTimer = 0;
        }
        /// <summary>
        /// Inside the ring, a push past a side limit climbs out when Game.canLeaveRing is set, and
        /// an outward push at a corner climbs the turnbuckle.
        /// </summary>
        private void InRingLogic()
        {
            // A corner means being at the front or back walk limit with |X| at least 240.
            bool isNearCorner = (this.Avatar.position.Z <= -Mockup.RINGSIZE_WALK && Math.Abs(this.Avatar.position.X) >= 240)
                             || this.Avatar.position.Z >= Mockup.RINGSIZE_WALK && Math.Abs(this.Avatar.position.X) >= 240;

            Vector3 direction = Vector3.Zero;

            if (Game.canLeaveRing)
            {
                if (this.Avatar.Input[(int)Direction.Left] && this.Avatar.position.X == -Mockup.RINGSIZE_WALK && walkVelocity.X < 0)
                    direction = Vector3.Left;
                if (this.Avatar.Input[(int)Direction.Right] && this.Avatar.position.X == Mockup.RINGSIZE_WALK && walkVelocity.X > 0)
                    direction = Vector3.Right;
                // In XNA, Vector3.Forward points to −Z, so direction always points out through the
                // edge being pushed.
                if (this.Avatar.Input[(int)Direction.Back] && this.Avatar.position.Z == -Mockup.RINGSIZE_WALK && walkVelocity.Z < 0)
                    direction = Vector3.Forward;
                if (this.Avatar.Input[(int)Direction.Forward] && this.Avatar.position.Z == Mockup.RINGSIZE_WALK && walkVelocity.Z > 0)
                    direction = Vector3.Backward;
            }

            if (!isNearCorner)
            {
                if (direction != Vector3.Zero)
                {
                    Vector3 stick = new Vector3(this.Avatar.Input.L_Stick.X, 0, this.Avatar.Input.L_Stick.Y);
                    float threshold = 0.75f * stick.Length();

                    // Unlike the outside check, the stick must point along direction here, because
                    // direction already points out of the ring.
                    if (Vector3.Dot(stick, direction) >= threshold)
                    {
                        climbTimer += Time.fixedDeltaTime;
                    }

                    if (climbTimer > CLIMB_TIME)
                        new ClimbInOut(this.Avatar, ClimbInOut.ClimbState.Out, direction);
                }
                else
                    climbTimer = 0;
            }
            else if (walkVelocity.X * this.Avatar.position.X > 0 || walkVelocity.Z * this.Avatar.position.Z > 0)
            {
                // At a corner, the timer grows while walking outward on either axis, meaning
                // velocity and position share a sign, as with X = 250 and walkVelocity.X > 0.
                climbTimer += Time.fixedDeltaTime;

                if (climbTimer > CLIMB_TIME)
                {
                    int cornerIdx = TurnBuckle.GetCornerIdx(this.Avatar.position);

                    // A turnbuckle climb starts only if that corner's entry in Game.turnbuckles is
                    // not already set.
                    if (!(Game.turnbuckles[cornerIdx]))
                        new TurnBuckle(this.Avatar);
                }
            }
            else
                climbTimer = 0;
        }
        /// <summary>
        /// Order matters: the walk animation is chosen, then position is updated so moving and
        /// lStick are current, then edge logic reads the new walkVelocity, and facing is applied
        /// last.
        /// </summary>
        public override void PostProcess()
        {
            walkAnimType = this.Avatar.inPain ? AnimationType.MoveForwardHurt : AnimationType.MoveForward;

            UpdatePosition();

            // Animation speed follows the smoothed stick: lStick length 0.5 with walkSpeed 1 gives
            // 0.5, while standing still uses 1 times walkSpeed.
            this.Avatar.animation.animSpeed = (moving ? lStick.Length() : 1) * this.Avatar.stats.walkSpeed;

            float lxmove = lStick.X;
            Avatar closestEnemy = this.Avatar.nearby.closest;

            int wantedDirection = 0;

            if (lxmove < 0)
                wantedDirection = -1;
            else if (lxmove > 0)
                wantedDirection = 1;

            if (!moving)
            {
                if (this.Avatar.AnimationType != AnimationType.Idle)
                {
                    SetAnimation(AnimationType.Idle);
                    this.Avatar.animation.animSpeed = 1.0f;
                }
            }
            else
            {
                if (wantedDirection != 0)
                {
                    // Walking against the facing plays the walk backwards: facing 1 with lStick.X
                    // −0.5 turns 0.5 into −0.5. The else branch restores a positive speed when
                    // walking with the facing.
                    if (wantedDirection != this.Avatar.Direction)
                    {
                        this.Avatar.animation.animSpeed *= -1;
                    }
                    else if(this.Avatar.animation.animSpeed < 0)
                    {
                        this.Avatar.animation.animSpeed *= -1;
                    }
                }

                if (this.Avatar.AnimationType != walkAnimType)
                {
                    SetAnimation(walkAnimType);
                }
            }

            ringLogic();

            bool NotPressingHorizontal = (this.Avatar.Input.toInt & 12) == 0;

            // Facing follows the held Right or Left button; eliminated avatars call
            // UpdateDirection instead.
            if (!NotPressingHorizontal && !this.Avatar.eliminated)
            {
                if (this.Avatar.Input.buttons[(int)Direction.Right])
                {
                    this.Avatar.SetDirection(1);
                }
                else if (this.Avatar.Input.buttons[(int)Direction.Left])
                {
                    this.Avatar.SetDirection(-1);
                }
            }
            else if (!NotPressingHorizontal && this.Avatar.eliminated)
                this.Avatar.UpdateDirection();
        }
    }
}

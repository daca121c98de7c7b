/*
 * Avatar keeps one wrestler's live state and advances it in two per-frame passes. PreProcess
 * advances the elimination blink counter, pulls the owning player's device state into _input so
 * the NewPress-based properties see fresh edges, and refreshes nearby. PostProcess integrates
 * velocity, applies gravity and ground friction, rebuilds the two bounding boxes from the current
 * animation's rectangles, advances the cosmetic bounce and sets the final rotation. Transform maps
 * animation-space rectangles into world space using facing and model height. When an avatar with a
 * non-AI player is eliminated, the static OnElimination event hands its player slot to a new
 * AIPlayer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarWrestling.Inputs;

namespace AvatarWrestling
{
    public enum AIButton
    {
        UP,
        DOWN,
        LEFT,
        RIGHT,
        A,
        B,
        X,
        Y,
        NEW_X,
        NEW_Y,
        /// <summary>
        /// END is pinned to 10, one past NEW_Y, so it equals the number of buttons before it.
        /// </summary>
        END = 10
    }

    public struct Attributes
    {
        /// <summary>
        /// The constructor copies this into both health and maxHealth; from then on the float
        /// health is clamped to 0–999.
        /// </summary>
        public short health;
        public byte strength;
        public byte agility;
    }

    public class Avatar
    {
        public const float MaxAvatarHeight = 1.6665109f;

        public const float MinAvatarHeight = 1.4120882f;

        /// <summary>
        /// Divisor in HeightScale, HeightScaleDif and Transform, so a model of exactly this height
        /// gets no scaling.
        /// </summary>
        public const float DefaultAvatarHeight = 1.432f;

        Input _input;

        public bool isHidden
        {
            get 
            {
                // The avatar stays hidden once elimCounter reaches BLINK_TIME. Before that it
                // blinks: it is hidden whenever the whole-frame counter's remainder by BLINK_RATE
                // exceeds 60% of the rate. For example, with a rate of 10, remainders 7–9 hide the
                // avatar and 0–6 show it.
                return eliminated && ((elimCounter < Constants.BLINK_TIME && ((int)elimCounter % Constants.BLINK_RATE) > Constants.BLINK_RATE * 0.6f) || elimCounter >= Constants.BLINK_TIME);
            }
        }

        /// <summary>
        /// Rebuilt on each PostProcess, with index 0 from HitArea and index 1 from CollisionRect.
        /// </summary>
        public List<BoundingBox> bounds = new List<BoundingBox>();
        public string name;
        public int team;
        
        //-- reference
        public Mockup game;
        public int avatarNum;
        public int playerNum;

        public int points;
        public int coins;

        public float outDamage;

        public bool eliminated;
        public float elimCounter;

        public bool stompable;

        public Vector3 prevPosition;
        public Vector3 position;
        public Vector3 rotationOffset;
        public Vector3 rotation;
        private float scale = 1.0f;
        /// <summary>
        /// Facing sign, 1 or -1; when it is -1, Transform flips rectangles and PostProcess turns
        /// the model half a turn.
        /// </summary>
        private int direction = 1;
        public void SetDirection(int in_dir)
        {
            direction = in_dir;
        }
        public int Direction { get { return direction; } }

        public float health;
        public float health_pinAllowed; // when health is lower than this amount, pinner can pin
        public float damage;
        public float maxHealth;

        public MyAnimation animation;
        public WrestleState state;
        

        public bool grounded;
        public bool ignoreGravity;

        public float gotHit;
        public float hitStun;

        public AvatarModel model;

        public bool alternatePunch;

        public Attributes attributes;
        public Stats stats;
        public NearbyStuff nearby;

        public void UpdateDirection()
        {
            // Facing is left unchanged when neither direction is held; when both are held, LEFT
            // wins.
            if (Input[(int)AIButton.LEFT] || Input[(int)AIButton.RIGHT])
            {
                SetDirection(Input[(int)AIButton.LEFT] ? -1 : 1);
            }
        }

        /// <summary>
        /// These are true only on the frame a button goes from up to down, judged from _input's
        /// current and previous states, which PreProcess shifts.
        /// </summary>
        public bool NewRun { get { if (_input.NewPress((int)AIButton.B)) return true; return false; } }
        public bool NewPunch { get { if (_input.NewPress((int)AIButton.X)) return true; return false; } }
        public bool NewKick { get { if (_input.NewPress((int)AIButton.Y)) return true; return false; } }
        public bool NewGrab { get { if (_input.NewPress((int)AIButton.A)) return true; return false; } }
        public bool NewTaunt { get { if (_input.NewPress((int)AIButton.NEW_X) || _input.NewPress((int)AIButton.NEW_Y)) return true; return false; } }


        public static int WALKSPEED = 250;
        public static int RUNSPEED = 400;

        public Player Player
        {
            // Looked up by playerNum on each access, so after SetToAI replaces the slot this
            // returns the AIPlayer.
            get { return game.players[playerNum]; }
        }

        public bool NewPress(int btn)
        {
            return _input.NewPress(btn);
        }

        public Input Input { get { return _input; } }

        public float HeightScale
        {
            get
            {
                // Height ratio times scale; for example, a model 1.6665109 tall gives 1.6665109 /
                // 1.432 ≈ 1.164 at scale 1.
                return ((this.model.DescriptionHeight / DefaultAvatarHeight) * scale);
            }
        }
        public float HeightScaleDif
        {
            get
            {
                // Zero exactly when the model is DefaultAvatarHeight tall, and Transform skips
                // scaling in that case.
                return ((this.model.DescriptionHeight / DefaultAvatarHeight) - 1);
            }
        }

        public Vector3 velocity
        {
            get;
            // The private setter means outside code can change velocity only through SetVelocity.
            private set;
        }

        public void SetVelocity(Vector3 in_v)
        {
            velocity = in_v;
        }
        public Vector3 RenderPos
        {
            // bounceOffs only moves the drawn position; bounds, ground checks and Transform all
            // use position.
            get { return position + bounceOffs; }
        }
        public static readonly float OUTOFRING_HEIGHT = -90.0f;
        public float GroundHeight
        {
            get
            {
                // Outside the ring the floor is 90 units lower, and both SimpleMove and
                // PostProcess clamp against this value.
                return outOfRing ? Avatar.OUTOFRING_HEIGHT : 0;
            }
        }

        public AnimationType AnimationType
        {
            get { return animation.type; }
        }

        public PostProcessInfo postInfo = new PostProcessInfo();

        public bool outOfRing = false;
        public float knockDownTime = -1.0f;
        public Rectangle Transform(Rectangle in_rect)
        {
            // Flip and scale act on the animation's local rectangle before the offset, so both
            // work about the avatar's origin; position is truncated to int for the offset.
            Rectangle rect = in_rect;

            if (Direction == -1)
            {
                rect = RectangleFuncs.FlipX(rect);
            }

            if (HeightScaleDif != 0.0f)
            {
                rect = RectangleFuncs.Scale(rect, model.DescriptionHeight / DefaultAvatarHeight);
            }

            rect.Offset((int)position.X, (int)position.Y);

            return rect;
        }

        public Rectangle CollisionRect
        {
            get
            {
                // A zero-width animation rectangle means there is none, so Rectangle.Empty is
                // returned instead of a transformed rectangle.
                return animation.Collision.Width == 0 ? Rectangle.Empty : Transform(animation.Collision);
            }
        }

        public Rectangle HitArea
        {
            get
            {
                // Eliminated avatars also get an empty hit area.
                return eliminated || animation.HitArea.Width == 0 ? Rectangle.Empty : Transform(animation.HitArea);
            }
        }

        public StateDefinitions stateDefs = new StateDefinitions();

        public Avatar(Mockup g, int in_playerNum, Vector3 in_pos, Attributes in_attr)
        {
            this.game = g;

            this.nearby = new NearbyStuff(this);

            this.attributes = in_attr;

            this.name = "P" + (in_playerNum + 1);

            this.health = this.attributes.health;
            // Pinning becomes allowed below half the starting health; for example, 100 gives 50.
            this.health_pinAllowed = health / 2;
            this.maxHealth = this.attributes.health;

            // Set to the number of avatars already in g.avatars when this one is built.
            this.avatarNum = g.avatars.Count;
            this.model = AvatarModel.Generate();
            this.position = in_pos;

            this.stats = new Stats(this);


            // Must be set before the Player property is used below, because that property indexes
            // game.players by playerNum.
            this.playerNum = in_playerNum;

            this.PlayAnimation(AnimationType.MoveForward);

            this._input = new Input();

            Player.SetAvatar(this);
            new Normal(this);


            // The event is static, so every avatar hears every elimination, and SetToAI filters
            // for itself.
            EventManager.OnElimination += new PinnedEventHandler(SetToAI);
        }

        public void ResetKnockdownTime()
        {
            knockDownTime = -1;
        }

        public void SetToAI(Avatar in_av)
        {
            // Eliminations of other avatars are ignored, as are avatars already under AI, so the
            // swap happens at most once.
            if (in_av != this || this.Player is AIPlayer)
                return;

            // The AIPlayer is built from the current player and takes over its slot, then
            // AI_LeaveRing is created for it.
            AIPlayer aiPlayer = new AIPlayer(this.Player);
            aiPlayer.SetAvatar(in_av);

            game.players[playerNum] = aiPlayer;
            new AI_LeaveRing(aiPlayer);
        }

        public void PlayAnimation(AnimationType type)
        {
            // Replaces the animation with a fresh object on each call, even for the same type.
            this.animation = new MyAnimation(type);
        }

        public void Render()
        {
            if(isHidden ==false) 
                model.Render(game.camera, this);
        }

        public void SimpleMove(Vector3 in_vel)
        {
            // Plain Euler step: for example, a Y velocity of -300 with a step of 1/60 s moves 5
            // units down, and the result is then clamped to the floor.
            position += in_vel * Time.fixedDeltaTime;
            if (position.Y < this.GroundHeight)
                position.Y = this.GroundHeight;
        }

        public static int SortByScore(Avatar a1, Avatar a2)
        {
            // Comparison for descending order: more points sort first, ties go to more outDamage,
            // and 0 is returned only when both values match.
            if (a1.points > a2.points)
                return -1;
            else if (a1.points < a2.points)
                return 1;
            else
            {
                if (a1.outDamage > a2.outDamage)
                    return -1;
                else if (a1.outDamage < a2.outDamage)
                    return 1;
                else
                    return 0;
            }
        }

        public bool FacingTorward(Avatar in_targ)
        {
            // Math.Sign gives 0 when both avatars share an X, which never equals the ±1 direction,
            // so that case returns false.
            int dir = Math.Sign(in_targ.position.X - position.X);
            if (dir == Direction)
                return true;

            return false;
        }

        Vector3 bounceVel;
        Vector3 bounceOffs;
        bool bouncing = false;
        public void Bounce()
        {
            // A bounce starts only when the avatar is exactly on the floor: 10 units up at 120
            // units per second, then advanced in PostProcess.
            if(position.Y == GroundHeight)
            {
                bounceVel = Vector3.Up * 120;
                bounceOffs = Vector3.Up * 10;
                bouncing = true;
            }
        }

        public void TakeDamage(Avatar in_attacker, DamageType in_type)
        {
            EventManager.TriggerDamage(this);

            // The amount comes from the attacker's stats for this damage type and is also credited
            // to the attacker's outDamage, the tie-breaker in SortByScore.
            float dmg = in_attacker.stats[in_type];
            // Health never goes below 0 or above 999, but damage still accumulates the full
            // amount.
            this.health = MathHelper.Clamp(this.health - dmg, 0, 999);
            game.popups.Add(new Popup_HP() { spriteBatch = game.SpriteBatch, position = position + Vector3.Up * 50, velocity = Vector3.Up * 30, text = dmg.ToString() });
            damage += dmg;
            AudioManager.Play(Sounds.Hit);
            in_attacker.outDamage += dmg;
        }

        public void TakeDamage(float in_dmg)
        {
            // Works like the attacker overload but credits no attacker's outDamage.
            EventManager.TriggerDamage(this);

            this.health = MathHelper.Clamp(this.health - in_dmg, 0, 999);
            game.popups.Add(new Popup_HP() { spriteBatch = game.SpriteBatch, position = position + Vector3.Up * 50, velocity = Vector3.Up * 30, text = in_dmg.ToString() });
            damage += in_dmg;
            AudioManager.Play(Sounds.Hit);
        }

        public void PreProcess()
        {
            if (eliminated)
            {
                // Counts in frames rather than seconds, to match BLINK_TIME and BLINK_RATE in
                // isHidden.
                elimCounter += Constants.FPS * Time.fixedDeltaTime;
            }
            // The device copies its buttons into _input and moves the old values to prevButtons,
            // which is what the NewPress checks compare.
            this.Player.inputDevice.Update(_input);
           
            nearby.Update();
        }

        public Rectangle FlipRectY(Rectangle in_rect)
        {
            Rectangle result = Rectangle.Empty;
            result.X = in_rect.X;
            result.Width = in_rect.Width;
            // Moves Y to the bottom edge; PostProcess subtracts Height again, so the box spans the
            // original Y to Y + Height.
            result.Y = in_rect.Y + in_rect.Height;
            result.Height = in_rect.Height;
            return result;
        }

        public void OnStateChange()
        {
            // Clears per-state values so the new state starts without the previous state's stomp
            // flag or tilt.
            stompable = false;

            rotationOffset = Vector3.Zero;
        }

        public bool inPain = false;
        public void PostProcess()
        {
            // Set once health falls below a third of maxHealth, and never cleared here.
            if (health < maxHealth / 3)
                inPain = true;

            // Moves with the current velocity first, so gravity added below only takes effect on
            // the next step.
            this.SimpleMove(velocity);

            if (!ignoreGravity)
            {
                if (position.Y > GroundHeight)
                {
                    grounded = false;
                    velocity += Constants.GRAVITY * Time.fixedDeltaTime;
                }
                else
                {
                    grounded = true;
                    position.Y = GroundHeight;
                    Vector3 groundVelocity = velocity;
                    groundVelocity.Y = 0;
                    // Horizontal speed drops by GROUNDFRICTION on each grounded step while keeping
                    // its direction, and stops once it falls below that amount; vertical velocity
                    // is zeroed on the floor.
                    float frictionalForce = groundVelocity.Length();
                    if (frictionalForce < Constants.GROUNDFRICTION)
                        groundVelocity = Vector3.Zero;
                    else
                    {
                        groundVelocity.Normalize();
                        groundVelocity *= (frictionalForce - Constants.GROUNDFRICTION);
                    }
                    velocity = groundVelocity;
                }
            }

            bounds.Clear();
            Rectangle rect = FlipRectY(this.HitArea);
            // Boxes are 64 units deep in Z, centred on position.Z.
            bounds.Add(new BoundingBox(new Vector3(rect.X, rect.Y - rect.Height, this.position.Z - 32), new Vector3(rect.X + rect.Width, rect.Y, this.position.Z + 32)));
            rect = FlipRectY(this.CollisionRect);
            bounds.Add(new BoundingBox(new Vector3(rect.X, rect.Y - rect.Height, this.position.Z - 32), new Vector3(rect.X + rect.Width, rect.Y, this.position.Z + 32)));
           
            if (bouncing)
            {
                bounceVel += Constants.GRAVITY * Time.fixedDeltaTime;
                bounceOffs += bounceVel * Time.fixedDeltaTime;

                // The bounce ends when the offset dips below zero, which resets both offset and
                // velocity.
                if (bounceOffs.Y < 0)
                {
                    bouncing = false;
                    bounceOffs = bounceVel = Vector3.Zero;
                }
            }

            if (gotHit > 0)
                gotHit -= Time.fixedDeltaTime;

            // hitStun lasts only while gotHit is counting down above zero.
            if (gotHit <= 0)
            {
                hitStun = 0;
            }

           
            if(this.state.pain != null)
            {
                // Stats are recalculated only while the current state has a pain value.
                stats.UpdateStats();
            }

            prevPosition = position;
            // Facing left turns the model by -π about Y, and the animation's rotation and
            // rotationOffset are then added.
            rotation = Direction == 1 ? new Vector3(0, 0, 0) : new Vector3(0, -MathHelper.Pi, 0);
            rotation += this.animation.Rotation;

            rotation += rotationOffset;
        }
    }
}

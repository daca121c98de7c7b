/*
 * Player input plumbing. A Player pairs an avatar with an IInputDevice. An AIPlayer uses an
 * AiInput, which each step clears its buttons and asks the AIPlayer to pick a behaviour and refill
 * them, and can then copy the result into a regular Input with LB and RB turned into fresh X and Y
 * presses. Input holds one frame of button state plus the previous frame, indexed by its
 * constants, and offers new-press tests and bit-packed forms of that state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling
{
    public class Player
    {
        public IInputDevice inputDevice;
        public Avatar avatar { get; private set; }

        public Player()
        {
        }

        public Player(Player in_p)
        {
            avatar = in_p.avatar;
            inputDevice = in_p.inputDevice;
        }

        public virtual void SetAvatar(Avatar in_avatar)
        {
            avatar = in_avatar;
        }

        public void Update()
        {
            inputDevice.Update();
        }
    }

    public class AIPlayer : Player
    {
        /// <summary>
        /// While a mash popup targets this avatar, LB is tapped each time more than this many
        /// seconds have built up.
        /// </summary>
        float AI_MASH_RATE = .1f;

        public AIBehaviour state;
        float mashTimer = 0f;
        AiInput aiInput;
        
        public AIPlayer(Player in_p) : base(in_p)
        {
            EventManager.OnElimination += new PinnedEventHandler(Eliminated);
            inputDevice = aiInput = new AiInput(this);
        }

        public AIPlayer() : base()
        {
            EventManager.OnElimination += new PinnedEventHandler(Eliminated);
        }

        void Eliminated(Avatar in_av)
        {
            // The event fires for every avatar, so other avatars' eliminations are ignored. After
            // its own elimination the handler unsubscribes and the AI switches to leaving the
            // ring.
            if (in_av != avatar)
                return;
            EventManager.OnElimination -= Eliminated;
            new AI_LeaveRing(this);
        }

        public override void SetAvatar(Avatar in_avatar)
        {
            base.SetAvatar(in_avatar);
            
            // Both fields get the same device, and UpdateInput sends mash taps through aiInput.
            inputDevice = aiInput = new AiInput(this);

            // The starting behaviour waits a delay of 1, counted down by Time.fixedDeltaTime,
            // before its first Update.
            AI_Attack a = new AI_Attack(this);
            a.delay = 1f;
        }

        public void UpdateInput()
        {
            // An eliminated avatar only runs its current behaviour, which is the AI_LeaveRing set
            // by Eliminated.
            if (avatar.eliminated)
            {
                state.Update();
                return;
            }

            // A mash contest for this avatar takes over the whole step: LB is tapped on schedule
            // and no behaviour runs.
            foreach (IPopup p in avatar.game.popups)
            {
                if (p is Popup_Mash)
                {
                    Popup_Mash mash = (Popup_Mash)p;
                    if (mash.avatarNum == avatar.avatarNum)
                    {
                        this.mashTimer += Time.fixedDeltaTime;
                        if (this.mashTimer > this.AI_MASH_RATE)
                        {
                            aiInput.buttons[Input.LB] = true;
                            this.mashTimer = 0f;
                        }

                        return;
                    }
                }
            }

            if (avatar.state.onGround != null)
            {
                if (!(this.state is AI_Grounded))
                    new AI_Grounded(this);
            }

            // Unless it is already handling a downed foe, a nearby downEnemy that is on the ground
            // and is not this avatar starts AI_DownEnemy. Otherwise any behaviour other than
            // AI_Attack is replaced by AI_Attack.
            if (!avatar.eliminated && !(this.state is AI_DownEnemy))
            {
                bool startedDownEnemy = false;

                Avatar downEnemy = avatar.nearby.downEnemy;

                if (downEnemy != null 
                    && downEnemy != avatar
                    && downEnemy.state.onGround != null)
                {
                    new AI_DownEnemy(this, downEnemy);
                    startedDownEnemy = true;
                }

                if (!(this.state is AI_Attack)    
                    && !startedDownEnemy)
                    new AI_Attack(this);
            }

            // While the avatar's state has a pin, no behaviour runs this step.
            if (avatar.state.pin != null)
                return;

            // Do work.
            if (!this.state.done)
            {
                // A waiting behaviour only counts down. Its Update first runs on the step after
                // the delay reaches zero.
                if (this.state.delay > 0f)
                {
                    this.state.UpdateDelay();
                    return;
                }
                this.state.Update();
            }
        }
    }

    public class AiInput : IInputDevice
    {
        public bool[] buttons;
        public bool[] prevButtons;

        public Vector2 L_Stick;

        AIPlayer player;

        public AiInput(AIPlayer in_player)
        {
            player = in_player;

            // The arrays are sized RB + 1, so they cover UP through RB only. BACK and START never
            // come from the AI.
            buttons = new bool[Input.RB + 1];
            prevButtons = new bool[Input.RB + 1];
        }

        public bool HeldPress(int btn)
        {
            // AI presses are never reported as held. Only LB counts as a new press, and only while
            // it is set this step.
            return false;
        }

        public bool NewPress(int btn)
        {
            return btn == Input.LB
                && this.buttons[Input.LB];
        }

        public void Update(Input in_input)
        {
            // This copies UP through Y (the indices below LB) and shifts the target's previous
            // state, so NewPress works on the copied buttons.
            for (int i = 0; i < Input.LB; i++)
            {
                in_input.prevButtons[i] = in_input.buttons[i];
                in_input.buttons[i] = buttons[i];
            }
            
            // RB and LB are not copied as themselves. They force Y and X on and clear the previous
            // state, so each reads as a new press on every step it is set.
            if (this.buttons[Input.RB])
            {
                in_input.buttons[Input.Y] = true;
                in_input.prevButtons[Input.Y] = false;
            }

            if (this.buttons[Input.LB])
            {
                in_input.buttons[Input.X] = true;
                in_input.prevButtons[Input.X] = false;
            }

            in_input.L_Stick = this.L_Stick;
        }

        public void Update()
        {
            // The order matters: the previous state is saved and everything cleared before the
            // AIPlayer refills the buttons, so a press lasts one step unless the behaviour sets it
            // again.
            L_Stick = Vector2.Zero;
            for (int i = 0; i < buttons.Length; i++)
                prevButtons[i] = buttons[i];
            for (int i = 0; i < buttons.Length; i++)
                buttons[i] = false;

            player.UpdateInput();
        }
    }

    public class Input
    {
        public const int UP = 0,
            DOWN = 1,
            LEFT = 2,
            RIGHT = 3,
            A = 4,
            B = 5,
            X = 6,
            Y = 7,
            LB = 8,
            RB = 9,
            BACK = 10,
            START = 11,
            END = 12;

        /// <summary>
        /// END is one past the last constant, so these arrays cover UP through START.
        /// </summary>
        public bool[] buttons = new bool[END];
        public bool[] prevButtons = new bool[END];

        public Vector2 L_Stick;

        public bool this[int index]
        {
            get { return buttons[index]; }
            set { buttons[index] = value; }
        }

        public int toInt
        {
            get
            {
                // Bit x is set for each pressed button x. For example, UP and A give 1 + 16 = 17.
                // The setter unpacks the same layout and clears the buttons whose bits are unset.
                int i = 0;

                for (int x = 0; x < END; x++)
                    if (buttons[x])
                        i += (1 << x);

                return i;
            }
            set
            {
                int i = value;

                for (int x = 0; x < END; x++)
                    buttons[x] = ((i & (1 << x)) != 0);
            }
        }

        public int dirToInt
        {
            get
            {
                // Only the four direction bits are packed, so DOWN and RIGHT give 2 + 8 = 10.
                int i = 0;

                for (int x = UP; x <= RIGHT; x++)
                    if (buttons[x])
                        i += (1 << x);

                return i;
            }
        }

        public int InputPresses
        {
            get
            {
                int result = 0;
                for (int i = 0; i < Input.END; i++)
                    if (buttons[i])
                        result++;

                return result;
            }
        }

        public int AnyButton
        {
            get
            {
                // Returns the highest pressed index among A through Y; for example, A and X give
                // 6. A result of 0 means no face button is pressed, since none of them has index
                // 0.
                int result = 0;
                for (int i = A; i <= Y; i++)
                    if (buttons[i])
                        result = i;

                return result;
            }
        }

        public bool AnyDirection
        {
            get
            {
                for (int i = 0; i <= RIGHT; i++)
                    if (buttons[i])
                        return true;

                return false;
            }
        }

        public bool NewPress(int btn)
        {
            // True only on the first frame a button is down.
            if (buttons[btn] && !prevButtons[btn])
                return true;

            return false;
        }
    }
}

using System;
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class Grappling :
        WS_Double
    {
        // state variables
        private bool whip = false;
        protected float timer = 0f;
        protected float MAX_GRAPPLETIME = 1.33f;
        protected Vector3 middle;
        protected ButtonMasher[] buttonMash;
        private bool tryCounter = false;

        private Avatar loser;
        private Avatar winner;
        private int winnerIdx = -1;
        private int dirPressed = -1;

        public Grappling(Avatar in_a1, Avatar in_a2, int in_winner) :
            base(in_a1, in_a2)
        {
            if (aborted) return;
            winnerIdx = in_winner;
            winner = avatars[winnerIdx];
            loser = winnerIdx == 0 ? avatars[1] : avatars[0];

            Init(in_a1, in_a2);

            // events
            EventManager.OnInterrupt += OnInterrupt;
            EventManager.OnFinish += OnFinish;

            // if the winner of the current state
            // is an AI, then let's set the "tryCounter" flag
            // so that we can give them the CHANCE to counter
            if (winner.Player is AIPlayer)
            {
                tryCounter = true;
                dirPressed = MyRandom.Next(4);
            }
        }

        private void OnInterrupt(WrestleState in_senderState, Avatar in_avatar)
        {
            if (in_senderState == this) return;
            if (in_avatar != winner && in_avatar != loser) return;

            EventManager.OnInterrupt -= OnInterrupt;

            // a avatar was interrupted during a grapple
            // finish the grapple "interrupted" state, since eitherway this
            // state should be destroyed
            // change the "interrupted" avatar to the most appropriate state

            if(in_avatar == loser) // Just go back to normal
                new Normal(winner);
            else // sending the loser into the air
            {
                new Fall(loser);
                loser.postInfo.SetVector(PostInfoVectorKey.Velocity, (Vector3.Up * 50) + (Vector3.Right * 90 * -loser.Direction));
            }
        }

        /// <summary>
        /// Uses in_a1's x posiiton and in_a2's x position to determine winner index,
        /// which is then used to create the state
        /// </summary>
        /// <param name="in_a1">avatar 1</param>
        /// <param name="in_a2">avatar 2</param>
        /// <returns></returns>
        public static Grappling Create(Avatar in_a1, Avatar in_a2)
        {
            Grappling newGrapple;

            if (in_a1.position.X <= in_a2.position.X)
            {
                newGrapple = new Grappling(in_a1, in_a2, 0);
            }
            else
            {
                newGrapple = new Grappling(in_a2, in_a1, 1);
            }

            return newGrapple;
        }

        protected void OnFinish(WrestleState in_oldState)
        {
            if (in_oldState != this) return;

            EventManager.OnFinish -= OnFinish;
            EventManager.OnInterrupt -= OnInterrupt;
        }

        protected void Init(Avatar in_a1, Avatar in_a2)
        {
            middle = (in_a1.position + in_a2.position) / 2;
           
            // only the winner effects the animations on this state
            if (winnerIdx == 0)
            {
                SetAnimations(new AnimationType[] { AnimationType.GrappleWin_2, AnimationType.GrappleLose_2 });
            }
            else
            {
                SetAnimations(new AnimationType[] { AnimationType.GrappleLose_2, AnimationType.GrappleWin_2 });
            }
        }
        
        /// <summary>
        /// Sets each avatar into the grapple pose
        /// </summary>
        public override void PostProcess()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];
                
                // first frame of grapple!
                if (justAdded)
                {
                    // set the avatar velocity to zero, and the direction appropriately
                    a.SetVelocity(Vector3.Zero);
                    a.SetDirection(i == 0 ? 1 : -1);

                    // now we need to set the position
                    a.position = middle + (Vector3.Right * (i == 0 ? -20 : 20));
                }
            }

            // check once to see which animations we need
            if (avatars[0].animation.ended)
            {
                if (winnerIdx == 0)
                {
                    SetAnimations(new AnimationType[] { AnimationType.GrappleWin_2, AnimationType.GrappleLose_2 });
                }
                else
                {
                    SetAnimations(new AnimationType[] { AnimationType.GrappleLose_2, AnimationType.GrappleWin_2 });
                }
            }
        }

        public override void PreProcess()
        {
            // increment the grapple timer
            timer += Time.fixedDeltaTime;
            if(winner.NewPunch || winner.NewGrab) whip = false;
            if (winner.NewKick || winner.NewRun) whip = true;

            int awayButton = winner.Direction == 1 ? Input.LEFT : Input.RIGHT;
            int towardButton = winner.Direction == -1 ? Input.LEFT : Input.RIGHT;

            if (loser.Input.NewPress(Input.A) || loser.Input.NewPress(Input.B) 
                || loser.Input.NewPress(Input.X) || loser.Input.NewPress(Input.Y))
            {
                tryCounter = true;
            }

            // if direction not yet pressed, check winner input
            if (dirPressed == -1)
            {
                if (winner.Input.NewPress(Input.A) || winner.Input.NewPress(Input.B)
                    || winner.Input.NewPress(Input.X) || winner.Input.NewPress(Input.Y))
                {
                    dirPressed = MyRandom.Next(4);
                }
            }
            else // keep determining direction pressed
            {
                if (winner.Input[towardButton]) dirPressed = 0;
                if (winner.Input[awayButton]) dirPressed = 1;
                if (winner.Input[Input.UP]) dirPressed = 2;
                if (winner.Input[Input.DOWN]) dirPressed = 3;
            }

            // add the throw when it's time
            if (timer >= MAX_GRAPPLETIME)
            {
                for (int i = 0; i < avatars.Length; i++)
                {
                    var a = avatars[i];
                    var a_other = avatars[1 - i];

                    if (winnerIdx == i)
                    {
                        OnFinish(this);

                        // if counter
                        if (tryCounter && (dirPressed == -1 || MyRandom.Next(4) == 0))
                        {
                            // check the chance to TRY and counter
                            Game.popups.Add(new Popup_HP()
                            {
                                spriteBatch = Game.SpriteBatch,
                                position = middle + new Vector3(0, 50, 0),
                                velocity = Vector3.Up * 30f,
                                text = "Counter!"
                            });

                            new Throw_GrabPunch(a_other, a);
                        }
                        else
                        // else regular throw
                        {
                            if (whip)
                            {
                                CreateState(a.stateDefs.irishWhip, a, a_other);
                            }
                            else
                            {
                                // if the dirPressed is not yet determined
                                // randomly determine the dirPressed
                                if (dirPressed == -1) dirPressed = MyRandom.Next(4);

                                // check their last direction pressed
                                // and throw
                                Type regThrowType = null;
                                switch (dirPressed)
                                {
                                    case 0:
                                        regThrowType = a.stateDefs.towardThrow;
                                        break;
                                    case 1:
                                        regThrowType = a.stateDefs.awayThrow;
                                        break;
                                    case 2:
                                        regThrowType = a.stateDefs.upThrow;
                                        break;
                                    case 3:
                                        regThrowType = a.stateDefs.downThrow;
                                        break;
                                }
                                CreateState(regThrowType, a, a_other);
                            }
                        }
                        break;
                    }
                }
            }
        }
    }
}

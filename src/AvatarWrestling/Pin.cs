/*
 * Runs a pin between avatars[0], the pinner, and avatars[1], the pinned avatar. The constructor
 * launches the pinner in an arc onto the other avatar, and PostProcess, run each step, lands it,
 * advances a count and lets the pinned avatar escape through a ButtonMasher. At a count of 3 an
 * elimination event fires and a short delay runs; then FinishPin eliminates the pinned avatar and
 * scores a point. Handlers subscribed in the constructor are removed in OnFinish, which also
 * clears the static Instance. The popup classes below draw the mash meter, floating text, count
 * digits and hit sparks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarWrestling
{
    public class Pin :
        WS_Double
    {
        /// <summary>
        /// Set to the newest pin on construction and cleared in OnFinish only while it still refers
        /// to that pin.
        /// </summary>
        public static Pin Instance;
        public float pinTimer = 0f;
        bool landed = false;
        float postPinTimer = 0f;
        float DELAY_POST_PIN = 0.5f;

        ButtonMasher mash;

        /// <summary>
        /// Shows nothing before the first whole count, then the truncated count; for example, a
        /// pinTimer of 2.7 gives "2".
        /// </summary>
        public string CountString
        {
            get
            {
                if (pinTimer < 1f) return "";
                return ((int)pinTimer).ToString();
            }
        }

        public Pin(Avatar in_a1, Avatar in_a2) :
            base(in_a1, in_a2)
        {
            if (aborted) return;

            // Only the pinner's animation is chosen here; the pinned avatar is switched to Pinned
            // when the pinner first touches the ground.
            SetAnimations(new AnimationType[] { AnimationType.Pinning, default(AnimationType) });

            Instance = this;
            this.pin = this;

            float jumpVelY = 100f * Constants.GRAVITY_SCALE;

            // The jump starts 15 units above the pinner, and the helper returns how long the arc
            // takes from there to the pinner's ground height.
            Vector3 pos = in_a1.position + Vector3.Up * 15f;
            float timeTilGround = Helpers.TimeTilGround(pos.Y,  in_a1.GroundHeight, jumpVelY, Constants.GRAVITY.Y);

            in_a1.postInfo.SetVector(PostInfoVectorKey.Position, pos);

            // Dividing the whole offset to in_a2 by that time makes the pinner cover exactly that
            // offset by landing, on top of the upward jump speed.
            in_a1.postInfo.SetVector(PostInfoVectorKey.Velocity,
                    ((in_a2.position - in_a1.position) / timeTilGround) + Vector3.Up * jumpVelY);

            // event handling
            EventManager.OnInterrupt += Interrupted;
            EventManager.OnFinish += OnFinish;
        }

        private void Interrupted(WrestleState in_senderState, Avatar in_avatar)
        {
            // Interrupts of other avatars are ignored. Once the count has reached 3, an interrupt
            // of either avatar completes the pin at once. Before that, only an interrupt of the
            // pinner ends it, leaving the pinned avatar in OnGround.
            if (in_avatar != avatars[0] && in_avatar != avatars[1]) return;

            // if we got interrupted after the count of 3, it's a pin success!!!!
            if (pinTimer >= 3f)
            {
                FinishPin();
                return;
            }

            // interrupted by damage, just change the pinning state off
            if (in_avatar == avatars[0])
            {
                new OnGround(avatars[1]);
                SetAnimation(AnimationType.OnGround, 1);
                return;
            }
        }

        private void OnFinish(WrestleState in_oldState)
        {
            // OnFinish fires for every finishing state, so it acts only when this pin is the one
            // ending.
            if (in_oldState != this) return;

            EventManager.OnFinish -= OnFinish;
            EventManager.OnInterrupt -= Interrupted;

            // The masher exists only once the pinner has landed against a pinned avatar with
            // health, so it may still be null here.
            if(mash != null)
                mash.popup.finished = true;

            if (this == Instance)
            {
                Instance = null;
            }

            // Resetting the count makes CountString empty again after the pin ends.
            pinTimer = 0f;
        }

        private void FinishPin()
        {
            Avatar a1 = avatars[0];
            Avatar a2 = avatars[1];

            // eliminate the avatar
            a2.eliminated = true;
            // The pinned avatar is flagged as eliminated, while the pinner plays GetUp before
            // returning to Normal.
            new Normal(a2);
            new PlayAnim(a1, AnimationType.GetUp, typeof(Normal));

            // +1 point
            a1.points++;

            // game over?
            if (Game.CheckGameOver(a1))
            {
                // play the bell sound!!!
                AudioManager.Play(Sounds.Bell_Start);

                // On game over, the victory animation is played with a quarter turn about the
                // vertical axis, signed opposite to the pinner's Direction.
                new PlayAnim(a1, AnimationType.Victory,
                    new Vector3(0f, -a1.Direction * MathHelper.PiOver2, 0f),
                    typeof(Normal));
            }
        }

        // can only be interrupted by running into them
        public override void PostProcess()
        {
            Avatar a1 = avatars[0];
            Avatar a2 = avatars[1];

            // After a successful count, each step only counts the delay down. Once it is used up,
            // the next step falls through to the FinishPin check at the end.
            if (postPinTimer > 0)
            {
                postPinTimer -= Time.fixedDeltaTime;
                return;
            }

            // after the count of three only the post-pin delay runs out
            if (mash != null && pinTimer < 3f)
            {
                // Escape is possible only before the count reaches 3. If the pinned avatar fills
                // the meter, the pinner is knocked back away from its facing direction and the
                // pinned avatar gets up. Returning skips counting on that step.
                mash.Update();
                if (mash.completed)
                {
                    new Fall(a1)
                        .SetScaledVelocity(new Vector3(a1.Direction * -250, 270, 0))
                        .SetAnimation(AnimationType.Fall);
                    
                    new PlayAnim(a2, AnimationType.GetUp, typeof(Normal));
                    return;
                }
            }

            // pin victory
            int oldTimer = (int)pinTimer;

            // initialize the mash party
            if (justAdded == false)
            {
                // set mash
                if (a1.grounded && mash == null)
                {
                    // At zero health no masher is made, so the pinned avatar cannot escape. The
                    // pinner becomes stompable either way.
                    if (a2.health > 0)
                    {
                        // The meter popup is placed 50 up and 50 behind the pinned avatar's facing
                        // direction.
                        mash = new ButtonMasher(a2, a2.stats.mashStrength_Pinned,
                            a2.position + new Vector3(a2.Direction * -50, 50, 0));
                    }
                    a1.stompable = true;
                }
            }

            // update the avatars
            for (int i = 0; i < avatars.Length; i++)
            {
                var a = avatars[i];
                if (a != null)
                {
                    // Positions and counting are handled only before the count of 3; afterwards
                    // the loop leaves both avatars alone.
                    if(pinTimer < 3)
                    {
                        if (i == 0)
                        {
                            // A pinner facing left is turned half a turn about the vertical axis.
                            if (a.Direction == -1)
                            {
                                a.rotationOffset = new Vector3(0, MathHelper.Pi, 0);
                            }

                            if (a.position.Y <= a.GroundHeight)
                            {
                                a.position.Y = a.GroundHeight;
                                // The landed flag makes the ring-wide bounce and the switch to the
                                // Pinned animation happen only on first contact.
                                if (!landed)
                                {
                                    foreach (Avatar av in Game.avatars)
                                    {
                                        av.Bounce();
                                    }
                                    SetAnimation(AnimationType.Pinned, 1);
                                }
                                    
                                landed = true;
                            }

                            // frozen
                            if (landed)
                            {
                                a.position.Y = a.GroundHeight;
                                // While held down, the pinner stays on frame 1 and the count grows
                                // by a fixed amount per step, not per second. A count of 3
                                // therefore takes 3 / SLOW_COUNT_SPEED steps.
                                a.animation.CurrFrame = 1;
                                // increment the timer
                                pinTimer += Constants.SLOW_COUNT_SPEED;

                                // for a pin, play a count sound every second
                                if (oldTimer != (int)pinTimer)
                                {
                                    // Checking the whole part against its value from before this
                                    // step fires the sound and the popup once per count. The sound
                                    // is picked by its offset from Count_1 and capped at Count_3:
                                    // reaching 1 plays Count_1, reaching 2 plays the next sound,
                                    // and reaching 3 or more plays Count_3.
                                    Sounds sfx = (Sounds)((int)Sounds.Count_1 + ((int)pinTimer - 1));
                                    if (sfx > Sounds.Count_3)
                                    {
                                        sfx = Sounds.Count_3;
                                    }
                                    AudioManager.Play(sfx);

                                    Game.popups.Add(new Popup_Pin()
                                    {
                                        spriteBatch = a.game.SpriteBatch,
                                        position = a.position + Vector3.Up * 75,
                                        text = ((int)(pinTimer)).ToString()
                                    });
                                }

                                // the pin was a success!!!
                                if (pinTimer >= 3f)
                                {
                                    // Breaking out skips the pinned avatar's ground snap for this
                                    // step, and the started delay keeps FinishPin from running
                                    // right away.
                                    EventManager.TriggerElimination(avatars[1]); // avatars[1] is the eliminated avatar
                                    a.stompable = false;
                                    postPinTimer = DELAY_POST_PIN;
                                    break;
                                }
                            }
                            // on the ground
                            else
                            {
                                // While airborne, the pinner is held on the first frame of its
                                // animation.
                                a.animation.CurrFrame = 0;
                            }
                        }

                        if (i == 1)
                        {
                            // The pinned avatar is held at ground height for the whole count.
                            a.position.Y = a.GroundHeight;
                        }
                    }
                }
            }

            // this will trigger the finished state of the pin once the post-pin delay has run out
            if (pinTimer >= 3f && postPinTimer <= 0)
            {
                // FinishPin is reached only once the post-pin delay has fully run out.
                FinishPin();
                return;
            }
        }
    }

    // MASH IT POPUP
    public class Popup_Mash : IPopup
    {
        public Vector3 position;
        public float meter;

        /// <summary>
        /// The texture is shared by all instances. XNA's ContentManager returns the same loaded
        /// asset for repeat loads of one name.
        /// </summary>
        private static Texture2D texture;

        /// <summary>
        /// Pin.OnFinish sets finished, which is the only way this popup reports itself done.
        /// </summary>
        public bool Finished { get { return finished; } }
        public bool finished = false;
        int flicker = 0;

        public void Update()
        {
            // The post-increment comparison cycles flicker through 0 to 6. Render shows the label
            // white for 3 to 6 and yellow for 0 to 2.
            if (flicker++ > 5) flicker = 0;
        }

        public int avatarNum = -1;

        // rectangles
        Rectangle greenRect = new Rectangle(0, 0, 64, 128);
        /// <summary>
        /// Regions of the texture: a 64x128 green fill on the left, a 64x128 background beside it,
        /// and a 64x16 strip below them for the level line.
        /// </summary>
        Rectangle bgRect = new Rectangle(64, 0, 64, 128);
        Rectangle lineRect = new Rectangle(0, 128, 64, 16);

        public Popup_Mash(int in_avNum)
        {
            avatarNum = in_avNum;
            texture = Game1.Instance.Content.Load<Texture2D>("gfx/ui_mash");
        }

        public void Render(Camera cam)
        {
            SpriteBatch sb = Game1.Instance.SpriteBatch;

            // The bar is 128 pixels tall, and its left edge is 32 pixels left of the projected
            // point so the bar is centered on it.
            int height = 128;

            // get the screen position of the popup
            Vector2 spos = Helpers.ScreenCoords(position, ref cam.view, ref cam.projection);

            // full green bar background
            Rectangle GreenBg = new Rectangle((int)spos.X - 32, (int)spos.Y,  64, height);

            // moving vertical bar
            Rectangle bar = new Rectangle((int)spos.X - 32, (int)spos.Y + height - (int)(meter * height), 64, (int)(meter * height));

            // srcrect
            Rectangle greenSrc = greenRect;
            // The fill grows up from the bottom by cropping the source rather than stretching it.
            // For example, a meter of 0.25 draws 32 pixels taken from source Y 96, with its top at
            // spos.Y + 96.
            greenSrc.Y = height - (int)(meter * height);
            greenSrc.Height = (int)(meter * height);

            // mash line
            Rectangle line = new Rectangle((int)spos.X - 32, (int)spos.Y
                + height - (int)(meter * height) - 8, 64, 16);

            // determine the "meter color"
            Color meterColor;
            // The fill color blends red to yellow over the first half and yellow to green over the
            // second. For example, 0.75 lands halfway between yellow and green.
            if (meter < 0.5f)
            {
                meterColor = Color.Lerp(Color.Red, Color.Yellow, meter * 2f);
            }
            else
            {
                meterColor = Color.Lerp(Color.Yellow, new Color(0, 255, 0), (meter - 0.5f) * 2f);
            }
            
            // draw stuff

            sb.Draw(texture, GreenBg, bgRect, Color.White);
            sb.Draw(texture, bar, greenSrc, meterColor);
            // The 16-pixel line is drawn 8 pixels above the top of the fill, so it is centered on
            // the fill's top edge.
            sb.Draw(texture, line, lineRect, Color.White);

            // The label sits just below the bar, and its color follows the flicker cycle.
            MovieClip.MyDrawString(Game1.impactFont, "MASH!", spos + Vector2.UnitY * height,
                FontAlignment.CenterWidth, flicker > 2 ? Color.White : Color.Yellow);
        }
    }
    
    // HP DRAINAGE POPUP
    public class Popup_HP : IPopup
    {
        public Vector3 startPosition;
        public Vector3 position;
        public Vector3 velocity;
        public string text;

        public bool Finished { get { return finished; } }
        public bool finished = false;

        protected float timer = 0f;
        /// <summary>
        /// The creator must assign spriteBatch, since Render draws with it.
        /// </summary>
        public SpriteBatch spriteBatch;

        /// <summary>
        /// The text moves at a constant velocity with no gravity and reports finished once it is
        /// more than half a second old.
        /// </summary>
        public virtual void Update()
        {
            timer += Time.fixedDeltaTime;
            // end
            if (timer > 0.5f)
            {
                finished = true;
            }

            position += velocity * Time.fixedDeltaTime;
        }

        public virtual void Render(Camera cam)
        {
            // get the screen position of the popup
            Vector2 spos = Helpers.ScreenCoords(position, ref cam.view, ref cam.projection);
            Vector2 size = Game1.impactFont.MeasureString(text);
            // Shifting left by half the measured width centers the text on the projected point.
            spos.X -= size.X / 2;

            // draw stuff
            spriteBatch.DrawString(Game1.impactFont, text, spos, Color.White);
        }
    }

    // Pin Popup
    public class Popup_Pin : Popup_HP
    {
        /// <summary>
        /// The popup moves at its starting velocity, falls under gravity after 0.75 seconds and
        /// finishes at 1 second. Pin's count digits start with zero velocity, so they hang still
        /// before dropping.
        /// </summary>
        public override void Update()
        {
            timer += Time.fixedDeltaTime;
            // end
            if (timer > 0.75f)
            {
                velocity += Constants.GRAVITY * Time.fixedDeltaTime;
            }

            position += velocity * Time.fixedDeltaTime;

            if (timer >= 1)
            {
                finished = true;
            }
        }

        public override void Render(Camera cam)
        {
            // get the screen position of the popup
            Vector2 spos = Helpers.ScreenCoords(position, ref cam.view, ref cam.projection);
            // The blend amount is timer minus 0.5, which reaches 0.5 at the 1-second finish. The
            // digit therefore ends about halfway from white to black.
            Color color = Color.Lerp(Color.White, Color.Black, timer - 0.5f);

            // draw stuff
            MovieClip.MyDrawString(Game1.impactFont_big, text, spos, FontAlignment.Center, color);
        }
    }

    public class Popup_HitSpark : IPopup
    {
        public Vector3 position;
        public Texture2D texture;
        public SpriteBatch spriteBatch;

        /// <summary>
        /// The spark is done once it is more than 0.15 seconds old.
        /// </summary>
        public bool Finished { get { return timer > LIFETIME; } }
        float timer = 0f;
        float LIFETIME = 0.15f;

        Rectangle[] srcRect = new Rectangle[]
        {
            new Rectangle(0, 0, 90, 90),
            new Rectangle(90, 0, 90, 90)
        };

        public Popup_HitSpark()
        {
            // Each spark loads the texture itself, while spriteBatch and position come from the
            // creator.
            texture = Game1.Instance.Content.Load<Texture2D>("gfx/hitSpark");
        }

        public void Update()
        {
            timer += Time.fixedDeltaTime;
        }
        
        public void Render(Camera cam)
        {
            // The first 90x90 frame is shown up to half the lifetime, and the second frame after
            // that.
            int srcIdx = timer > LIFETIME / 2 ? 1 : 0;

            // draw stuff
            Vector2 spos = Helpers.ScreenCoords(position, ref cam.view, ref cam.projection)
                - new Vector2(srcRect[srcIdx].Width, srcRect[srcIdx].Height) / 2;

            // Subtracting half the frame size before this draw centers the spark on the projected
            // point.
            spriteBatch.Draw(texture, spos, srcRect[srcIdx], Color.White);
        }
    }
}

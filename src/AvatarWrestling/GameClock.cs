/*
 * Runs the match clock and the out-of-ring count, ends the match when either limit is reached, and
 * draws whichever of the two is active. The constructor registers the clock with the game for both
 * updates and draws. Each Update advances both timers, rebuilds the cached display string and, on
 * the first limit hit, creates a time-limit GameOverComponent. Render only draws that cached
 * string.
 */
namespace AvatarWrestling
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GameClock : IUpdateable, IDrawable
    {
        public float time = 600; //10 minutes
        private Mockup game;
        private string timeStr;

        public float outOfRingTimer = 0;

        private int flicker = 0;

        public GameClock(Mockup in_g, float in_time)
        {
            time = in_time;
            game = in_g;
            in_g.AddUpdatable(this);
            in_g.AddDrawable(this);
            UpdateTimeString();
        }

        public void Update()
        {
            time -= Time.fixedDeltaTime;
            if (time < 0)
                time = 0;
            bool outOfRing = false;
            // The count runs while any avatar is outside the ring, not climbing in or out, and not
            // eliminated; otherwise it drops straight back to zero.
            foreach (var a in game.avatars)
            {
                if (a.outOfRing && !(a.state is ClimbInOut) && !a.eliminated)
                    outOfRing = true;
            }
            if (outOfRing)
                outOfRingTimer = MathHelper.Clamp(outOfRingTimer + Constants.SLOW_COUNT_SPEED, 0, Constants.MAX_OUTOFRING_TIME);
            else
                outOfRingTimer = 0;

            UpdateTimeString();
            if (time <= 0 || outOfRingTimer >= Constants.MAX_OUTOFRING_TIME)
            {
                // This guard makes the bell play and the game-over component get created only on
                // the first limit hit.
                if (game.gameOver == null)
                {
                    AudioManager.Play(Sounds.Bell_Start);
                    game.gameOver = new GameOverComponent(game);
                    game.gameOver.state = GameOverComponent.State.TimeLimit;
                }
            }
        }

        private void UpdateTimeString()
        {
            if (outOfRingTimer <= 0)
            {
                // Uses the minutes and seconds components, so 75.4 s shows as 01:15, while 3600 s
                // would show 00:00.
                TimeSpan t = TimeSpan.FromSeconds(time);
                timeStr = string.Format("{0}:{1}",
                    t.Minutes.ToString("d2"),
                    t.Seconds.ToString("d2"));
            }
            else
            {
                TimeSpan t = TimeSpan.FromSeconds(outOfRingTimer);
                timeStr = t.Seconds.ToString("d");
                // Under one second of count the text is blank; Render also keeps the match-time
                // style until the count reaches 1.
                if (outOfRingTimer < 1)
                    timeStr = string.Empty;
            }

            // Above 15 the counter cycles through 0 to 30. Render hides the text from 15 upward,
            // so the count blinks.
            if (outOfRingTimer > 15)
                flicker++;
            else
                flicker = 0;

            if (flicker > 30)
                flicker = 0;
        }

        public void Render(SpriteBatch sb)
        {
            Vector2 pos = new Vector2(640, 100);
            Color color = Color.Orange;
            float scale = 1.0f;

            float t = time;
            if (outOfRingTimer >= 1)
            {
                t = outOfRingTimer;
                pos = new Vector2(640, 150);
                scale = 1.5f;
                color = Color.Yellow;
            }
            else
            {
                // Match time shows yellow from 10 seconds up and orange below.
                if (t >= 10)
                    color = Color.Yellow;
            }

            if (flicker < 15)
                MovieClip.MyDrawString(Game1.impactFont_big, timeStr, pos, FontAlignment.Center, color, Vector2.One * scale, Constants.SHADOW_OFFSET);
        }
    }
}

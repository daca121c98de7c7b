/*
 * Timed fade to black. While active, Update adds fixed time until timer exceeds length, then calls
 * onFinish once, clears it and deactivates. Render darkens the screen in proportion to
 * timer/length.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AvatarWrestling;

namespace Menus
{
    public class MenuFader
    {
        public float timer;
        public float length;
        public bool active;
        public EXEC_FUNC onFinish;


        public void Update()
        {
            if (active)
            {
                timer += Time.fixedDeltaTime;
                if(timer>length)
                {
                    // onFinish must be set before activation, because invoking a null delegate
                    // throws.
                    onFinish();
                    onFinish = null;
                    active = false;
                }
            }
        }
        public void Render(SpriteBatch in_sb)
        {
            if (!active)
                return;
            // Example: with timer 0.5 and length 1 the overlay is half black.
            Color col = Color.Lerp(Color.Transparent, Color.Black, timer / length);
            in_sb.Draw(Game1.pixel, Constants.screenRect, col);
        }
    }
}

/*
 * Shows the credits image over the dark background and returns to the scene it was opened from
 * when any pad presses A. It reuses the input devices and input states it was given instead of
 * creating new ones.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class Menu_Credits : InputMenu
    {
        MovieClip prev;
        public Menu_Credits(Game1 in_game, IInputDevice[] in_dev, Input[] in_inp, MovieClip in_prev)
            : base(in_game)
        {
            prev = in_prev;
            inputDevices = in_dev;
            inputs = in_inp;
            tOverlay = game.Content.Load<Texture2D>("gfx/menu_credits");
        }
        public override void Update()
        {
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i].Update();
                inputDevices[i].Update(inputs[i]);
                Input input = inputs[i];

                if (input.NewPress(Input.A))
                {
                    Game1.scene = prev;
                    // Returning stops any further pads from being polled after the scene switch.
                    return;
                }
            }
        }
        public override void Render()
        {
            SpriteBatch.Draw(tBackgroundDark, Vector2.Zero, Color.White);
            // Centres the overlay horizontally by subtracting half its width from x 640, the
            // centre the other menus use for their text.
            SpriteBatch.Draw(tOverlay, new Vector2(640 - tOverlay.Width/2, 0), Color.White);

        }
    }
}

/*
 * Shows the how-to-play image and goes back to the start menu it came from when any pad presses A
 * or B. The input devices and states are passed in from that menu, so both screens share the same
 * input objects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus {
    public class Menu_HowToPlay : InputMenu
    {
        Menu_Start startMenu;
        public Menu_HowToPlay(Game1 game, IInputDevice[] in_devices, Input[] in_inputs, Menu_Start in_startMenu)
            : base(game)
        {
            startMenu = in_startMenu;
            inputDevices = in_devices;
            inputs = in_inputs;
            tOverlay = game.Content.Load<Texture2D>("gfx/menu_howToPlay");
        }
        public override void Update()
        {
            for (int j = 0; j < Constants.MAXPLAYERS; j++)
            {
                inputDevices[j].Update();
                inputDevices[j].Update(inputs[j]);
                Input input = inputs[j];

                // There is no return after the switch, so the remaining pads are still polled this
                // frame and can only set the same scene again.
                if (input.NewPress(Input.A))
                {
                    Game1.scene = startMenu;
                }

                if (input.NewPress(Input.B))
                {
                    Game1.scene = startMenu;
                }
            }
        }
        public override void Render()
        {
            SpriteBatch.Draw(tBackgroundDark, Vector2.Zero, Color.White);
            SpriteBatch.Draw(tOverlay, Vector2.Zero, Color.White);
            base.Render();
        }
    }
}

/*
 * XboxInput polls one gamepad into a button array indexed by the Input constants and keeps the
 * previous poll for edge detection. Update() saves the old states, reads the pad without a
 * built-in dead zone, and fills the direction buttons and L_Stick from the D-pad, or from the left
 * stick when no D-pad direction is held. The buttons and shoulders are copied directly.
 * Update(Input) then passes the buttons and L_Stick on to an Input object that keeps its own
 * previous states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling.Inputs
{
    public class XboxInput : IInputDevice
    {
        PlayerIndex playerIndex;
        public bool[] buttons;
        public bool[] prevButtons;

        public float L_Trigger;
        public float R_Trigger;

        public Vector2 L_Stick;
        public Vector2 R_Stick;

        public XboxInput(PlayerIndex plyr)
        {
            playerIndex = plyr;
            // Both arrays are sized Input.END and indexed by the Input button constants.
            buttons = new bool[Input.END];
            prevButtons = new bool[Input.END];
        }

        public XboxInput()
        {
            playerIndex = PlayerIndex.One;
            buttons = new bool[Input.END];
            prevButtons = new bool[Input.END];
        }


        public bool NewPress(int btn)
        {
            // START and BACK are tested the same way as other buttons: true only on the poll where
            // the button goes from released to pressed.
            switch (btn)
            {
                case Input.START:
                    if (buttons[Input.START] && !prevButtons[Input.START])
                        return true;
                    else
                        return false;
                case Input.BACK:
                    if (buttons[Input.BACK] && !prevButtons[Input.BACK])
                        return true;
                    else
                        return false;
            }
            if (buttons[btn] && !prevButtons[btn])
                return true;
            else
                return false;
        }

        /// <summary>
        /// Shifts in_input's current buttons into its previous ones before copying, so calling this
        /// once per frame gives in_input its own edge detection; of the analog values, only L_Stick
        /// is copied.
        /// </summary>
        public void Update(Input in_input)
        {
            for (int i = 0; i < Input.END; i++)
            {
                in_input.prevButtons[i] = in_input.buttons[i];
                in_input.buttons[i] = buttons[i];
            }
            in_input.L_Stick = L_Stick;
        }

        public void Update()
        {
            float tol = 0.25f;
            if ((int)playerIndex == -1) return;


            // Previous states are saved before polling, so NewPress compares this poll with the
            // last one.
            for (int i = 0; i < Input.END; i++)
            {
                prevButtons[i] = buttons[i];
            }
            // No built-in dead zone is used; a per-axis tolerance of 0.25 is applied below
            // instead.
            GamePadState state = GamePad.GetState(playerIndex, GamePadDeadZone.None);

            bool useDPad = state.DPad.Up == ButtonState.Pressed || state.DPad.Down == ButtonState.Pressed ||
                                state.DPad.Left == ButtonState.Pressed || state.DPad.Right == ButtonState.Pressed;

            buttons[Input.UP] = state.DPad.Up == ButtonState.Pressed;
            buttons[Input.DOWN] = state.DPad.Down == ButtonState.Pressed;
            buttons[Input.LEFT] = state.DPad.Left == ButtonState.Pressed;
            buttons[Input.RIGHT] = state.DPad.Right == ButtonState.Pressed;

            if (buttons[Input.UP] || buttons[Input.DOWN] || buttons[Input.LEFT] || buttons[Input.RIGHT])
            {
                useDPad = true;
                // The D-pad overrides the stick: L_Stick is rebuilt from the pressed directions
                // with up as -1 Y and then normalised, so up plus right gives about (0.707,
                // -0.707).
                L_Stick = Vector2.Zero;

                if (buttons[Input.LEFT])
                    L_Stick.X = -1;
                if (buttons[Input.RIGHT])
                    L_Stick.X = 1;

                if (buttons[Input.UP])
                {
                    L_Stick.Y = -1;
                }
                if (buttons[Input.DOWN])
                {
                    L_Stick.Y = 1;
                }
                if (L_Stick.Length() > 0)
                    L_Stick.Normalize();


            }

            buttons[Input.A] = state.Buttons.A == ButtonState.Pressed;
            buttons[Input.B] = state.Buttons.B == ButtonState.Pressed;
            buttons[Input.X] = state.Buttons.X == ButtonState.Pressed;
            buttons[Input.Y] = state.Buttons.Y == ButtonState.Pressed;
            buttons[Input.LB] = state.Buttons.LeftShoulder == ButtonState.Pressed;
            buttons[Input.RB] = state.Buttons.RightShoulder == ButtonState.Pressed;
            buttons[Input.BACK] = state.Buttons.Back == ButtonState.Pressed;
            buttons[Input.START] = state.Buttons.Start == ButtonState.Pressed;

            if (!useDPad)
            {
                // Y is negated so that stick up matches the D-pad's -1 Y.
                Vector2 controller = state.ThumbSticks.Left * new Vector2(1,-1);
                // Per-axis dead zone: for example, a stick at (0.2, 0.9) becomes (0, -0.9) and
                // sets only UP.
                if (state.ThumbSticks.Left.X >= -tol && state.ThumbSticks.Left.X <= tol)
                {
                    controller.X = 0;
                }

                if (state.ThumbSticks.Left.Y >= -tol && state.ThumbSticks.Left.Y <= tol)
                {
                    controller.Y = 0;
                }

                // Beyond the tolerance the stick also sets the direction buttons, so they work
                // without the D-pad.
                if (state.ThumbSticks.Left.Y > tol)
                    buttons[Input.UP] = true;
                if (state.ThumbSticks.Left.Y < -tol)
                    buttons[Input.DOWN] = true;
                if (state.ThumbSticks.Left.X < -tol)
                    buttons[Input.LEFT] = true;
                if (state.ThumbSticks.Left.X > tol)
                    buttons[Input.RIGHT] = true;

                L_Stick = controller;

            }


        }
    }
}

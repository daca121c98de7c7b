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
            buttons = new bool[(int)TWButton.END];
            prevButtons = new bool[(int)TWButton.END];
        }

        public XboxInput()
        {
            playerIndex = PlayerIndex.One;
            buttons = new bool[(int)TWButton.END];
            prevButtons = new bool[(int)TWButton.END];
        }


        public bool NewPress(int btn)
        {
            switch (btn)
            {
                case (int)TWButton.START:
                    if (buttons[(int)TWButton.START] && !prevButtons[(int)TWButton.START])
                        return true;
                    else
                        return false;
                case (int)TWButton.BACK:
                    if (buttons[(int)TWButton.BACK] && !prevButtons[(int)TWButton.BACK])
                        return true;
                    else
                        return false;
            }
            if (buttons[btn] && !prevButtons[btn])
                return true;
            else
                return false;
        }

        public void Update(Input in_input)
        {
            bool[] temp = new bool[ 12 ];
            for (int i = 0; i < 12; i++)
            {
                temp[i] = buttons[i];
            }
            for (int i = 0; i < temp.Length; i++)
            {
                in_input.prevButtons[i] = in_input.buttons[i];
                in_input.buttons[i] = temp[i];
            }
            in_input.L_Stick = L_Stick;
        }

        public void Update()
        {
            float tol = 0.25f;
            if ((int)playerIndex == -1) return;


            for (int i = 0; i < (int)TWButton.END; i++)
            {
                prevButtons[i] = buttons[i];
            }
            GamePadState state = GamePad.GetState(playerIndex, GamePadDeadZone.None);
            KeyboardState ks = Keyboard.GetState();

            bool useKeyboard = state.DPad.Up == ButtonState.Pressed || state.DPad.Down == ButtonState.Pressed ||
                                state.DPad.Left == ButtonState.Pressed || state.DPad.Right == ButtonState.Pressed;

            buttons[(int)TWButton.UP] = state.DPad.Up == ButtonState.Pressed;
            buttons[(int)TWButton.DOWN] = state.DPad.Down == ButtonState.Pressed;
            buttons[(int)TWButton.LEFT] = state.DPad.Left == ButtonState.Pressed;
            buttons[(int)TWButton.RIGHT] = state.DPad.Right == ButtonState.Pressed;

            if (buttons[(int)TWButton.UP] || buttons[(int)TWButton.DOWN] || buttons[(int)TWButton.LEFT] || buttons[(int)TWButton.RIGHT])
            {
                useKeyboard = true;

                if (buttons[(int)TWButton.LEFT])
                    L_Stick.X = -1;
                if (buttons[(int)TWButton.RIGHT])
                    L_Stick.X = 1;

                if (buttons[(int)TWButton.UP])
                {
                    L_Stick.Y = -1;
                }
                if (buttons[(int)TWButton.DOWN])
                {
                    L_Stick.Y = 1;
                }
                if (L_Stick.Length() > 0)
                    L_Stick.Normalize();


            }

            buttons[(int)TWButton.Z] = state.Buttons.A == ButtonState.Pressed;
            buttons[(int)TWButton.X] = state.Buttons.B == ButtonState.Pressed;
            buttons[(int)TWButton.A] = state.Buttons.X == ButtonState.Pressed;
            buttons[(int)TWButton.S] = state.Buttons.Y == ButtonState.Pressed;
            buttons[(int)TWButton.SHIFT_L] = state.Buttons.LeftShoulder == ButtonState.Pressed;
            buttons[(int)TWButton.SHIFT_R] = state.Buttons.RightShoulder == ButtonState.Pressed;
            buttons[(int)TWButton.BACK] = state.Buttons.Back == ButtonState.Pressed;
            buttons[(int)TWButton.START] = state.Buttons.Start == ButtonState.Pressed;

            if (!useKeyboard)
            {
                Vector2 controller = state.ThumbSticks.Left * new Vector2(1,-1);
                if (state.ThumbSticks.Left.X >= -tol && state.ThumbSticks.Left.X <= tol)
                {
                    controller.X = 0;
                }

                if (state.ThumbSticks.Left.Y >= -tol && state.ThumbSticks.Left.Y <= tol)
                {
                    controller.Y = 0;
                }

                if (state.ThumbSticks.Left.Y > tol)
                    buttons[(int)TWButton.UP] = true;
                if (state.ThumbSticks.Left.Y < -tol)
                    buttons[(int)TWButton.DOWN] = true;
                if (state.ThumbSticks.Left.X < -tol)
                    buttons[(int)TWButton.LEFT] = true;
                if (state.ThumbSticks.Left.X > tol)
                    buttons[(int)TWButton.RIGHT] = true;

                L_Stick = controller;

            }


        }
    }
}

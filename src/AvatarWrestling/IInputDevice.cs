/*
 * Contract for a polled input device that reports new presses and copies its state into an Input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling
{
    public interface IInputDevice
    {
        bool NewPress(int btn);
        void Update(Input in_input);
        void Update();
    }
}

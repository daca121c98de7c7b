using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    /// <summary>
    /// A player driven by the gamepad of its PlayerIndex.
    /// </summary>
    public class HumanPlayer : Player
    {
        public HumanPlayer(PlayerIndex in_idx)
        {
            inputDevice = GenerateDevice(in_idx);
        }

        public static IInputDevice GenerateDevice(PlayerIndex in_idx)
        {
            return new Inputs.XboxInput(in_idx);
        }
    }
}

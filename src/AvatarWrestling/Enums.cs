using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Menus;

namespace AvatarWrestling
{
    public enum HitType
    {
        Regular,
        Hit_L,
        Hit_R,
        Stun,
        Throw,
        Stomp,
        TurnBuckleDrop,
        KnockDown
    }

    /// <summary>
    /// Pad directions, as Input indices and Popup_Prompt button indices.
    /// </summary>
    public enum Direction
    {
        Back = Input.UP,
        Forward = Input.DOWN,
        Left = Input.LEFT,
        Right = Input.RIGHT
    }

    /// <summary>
    /// Indices into Mockup.ropes of the ropes on the ring's left (x &lt; 0) and right sides.
    /// </summary>
    public enum Position
    {
        Left = 0,
        Right = 2
    }

    public enum FontAlignment
    {
        Left,
        Right,
        Center,
        CenterWidth,
    }

    public enum Sounds
    {
        Nothing = -1,
        Hit,
        Woosh_Light,
        Woosh_Heavy,
        Coin_Drop,
        Bell_Start,
        Mat_Slam,
        Mat_Stomp,
        Rope_Bounce,
        Crowd_Noise,
        Backyard_Noise,
        Count_1,
        Count_2,
        Count_3,
    }

    public enum RopeAnim
    {
        Bounce,
        Vibrate
    }

    public enum MatchType
    {
        BattleRoyale,
        TagTeam,
        OneOnOne
    }    
}

/*
 * Holds one keyframe of a move: its frame number, damage type, a rotation about the Y axis and
 * mayaFrameIdx, which is the frame number shifted by an animation offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
// format: [framenum, damagetype, hitarea, cachearea, animstate offset]

namespace AvatarWrestling
{
    public class Frame
    {
        public int frameNum;
        public Rectangle hitArea;
        public DamageType damageType;
        public Vector3 rotation;
        public Vector3 position;
        public Sounds sound = Sounds.Nothing;
        public int mayaFrameIdx;

        public Frame()
        {
        }

        /// <summary>
        /// Passes an empty rectangle for the second area to the full constructor; the int rotation
        /// widens to float there.
        /// </summary>
        public Frame(int t, DamageType dmg, Rectangle ha, Rectangle c, int animOffset, int in_rotation) : this(t, dmg, ha, c, Rectangle.Empty, animOffset, in_rotation) {}
        public Frame(int t, DamageType in_damageType, Rectangle ha, Rectangle c, Rectangle c2, int animOffset, float in_rotation)
        {
            damageType = in_damageType;
            rotation = new Vector3(0, in_rotation, 0);
            // For example, t = 5 with animOffset = 120 gives mayaFrameIdx 125.
            mayaFrameIdx = t + animOffset; 
            frameNum = t;
        }
        /// <summary>
        /// Shortest form: a Punch frame with zero offset and zero rotation.
        /// </summary>
        public Frame(int t, Rectangle c) : this(t, DamageType.Punch, Rectangle.Empty, c, Rectangle.Empty, 0, 0) {}
    }
}

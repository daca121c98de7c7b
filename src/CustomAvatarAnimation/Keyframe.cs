/*
 * One key of an avatar clip: the transform a bone takes from Time on, until that bone's next
 * key. Bone is an index into the avatar's bones.
 */
using System;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }
}

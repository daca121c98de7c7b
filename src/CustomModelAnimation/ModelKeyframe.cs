/*
 * One key of a model clip: the transform, relative to its parent, that a bone takes from Time on,
 * until that bone's next key. Bone is an index into the skeleton.
 */
using System;
using Microsoft.Xna.Framework;

namespace CustomModelAnimation
{
    public class ModelKeyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }
}

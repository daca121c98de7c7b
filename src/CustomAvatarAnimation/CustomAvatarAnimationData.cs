/*
 * An avatar clip as content stores it: its name, its length, the bone keys and the facial keys.
 * The fields are public and in this order because the content reader fills them by reflection,
 * one after another.
 */
using System;
using System.Collections.Generic;

namespace CustomAvatarAnimation
{
    public class CustomAvatarAnimationData
    {
        public string Name;
        public TimeSpan Length;
        public List<Keyframe> Keyframes;
        public List<ExpressionKeyframe> ExpressionKeyframes;
    }
}

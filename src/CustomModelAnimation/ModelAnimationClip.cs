/*
 * A model clip as content stores it: its duration and its keys, all bones together, earliest
 * first. The fields are public and in this order because the content reader fills them by
 * reflection, one after another.
 */
using System;
using System.Collections.Generic;

namespace CustomModelAnimation
{
    public class ModelAnimationClip
    {
        public TimeSpan Duration;
        public List<ModelKeyframe> Keyframes;
    }
}

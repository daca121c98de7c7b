/*
 * What a skinned model carries in its Tag: for every bone its bind pose relative to its parent,
 * the inverse of its bind pose in model space, and its parent's index (-1 for the root, and a
 * parent always comes before its children); and the model's clips by name. The fields are public
 * and in this order because the content reader fills them by reflection, one after another.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CustomModelAnimation
{
    public class ModelData
    {
        public List<Matrix> BindPose;
        public List<Matrix> InverseBindPose;
        public List<int> SkeletonHierarchy;
        public Dictionary<string, ModelAnimationClip> ModelAnimationClips;
    }
}

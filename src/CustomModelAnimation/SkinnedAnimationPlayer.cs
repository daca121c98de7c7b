/*
 * Plays a clip on a skinned model's skeleton. Every Update moves the time on by the elapsed game
 * time, looping at the clip's duration, and then works out three sets of matrices in turn: each
 * bone's own transform (its latest key at or before the time, or its bind pose while it has none),
 * each bone's model-space transform (its own, then its parent's, and so on up to the root), and
 * each bone's skin transform (its inverse bind pose, then its model-space transform), which is
 * what a skinning effect takes.
 *
 * Keys are applied in their stored order, which is time order, and the player remembers how far
 * it has gone; when the time is set back before a key already applied, it starts again from the
 * bind pose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CustomModelAnimation
{
    public class SkinnedAnimationPlayer
    {
        Matrix[] bindPose;
        Matrix[] inverseBindPose;
        int[] skeletonHierarchy;

        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        ModelAnimationClip currentClip;
        TimeSpan currentTime;
        // The number of the clip's keys that boneTransforms holds, counted from the first.
        int currentKeyframe;

        public SkinnedAnimationPlayer(IList<Matrix> bindPose, IList<Matrix> inverseBindPose,
            IList<int> skeletonHierarchy)
        {
            int boneCount = bindPose.Count;

            this.bindPose = new Matrix[boneCount];
            this.inverseBindPose = new Matrix[boneCount];
            this.skeletonHierarchy = new int[boneCount];
            bindPose.CopyTo(this.bindPose, 0);
            inverseBindPose.CopyTo(this.inverseBindPose, 0);
            skeletonHierarchy.CopyTo(this.skeletonHierarchy, 0);

            boneTransforms = new Matrix[boneCount];
            worldTransforms = new Matrix[boneCount];
            skinTransforms = new Matrix[boneCount];

            this.bindPose.CopyTo(boneTransforms, 0);
            UpdateWorldTransforms();
            UpdateSkinTransforms();
        }

        public ModelAnimationClip CurrentClip
        {
            get { return currentClip; }
        }

        /// <summary>
        /// Setting this only moves the time; the bones follow at the next Update.
        /// </summary>
        public TimeSpan CurrentTimeValue
        {
            get { return currentTime; }
            set { currentTime = value; }
        }

        /// <summary>
        /// Plays the clip from its start, with the bones posed as they are at time zero.
        /// </summary>
        public void StartClip(ModelAnimationClip clip)
        {
            currentClip = clip;
            currentTime = TimeSpan.Zero;
            currentKeyframe = 0;
            bindPose.CopyTo(boneTransforms, 0);

            UpdateBoneTransforms();
            UpdateWorldTransforms();
            UpdateSkinTransforms();
        }

        public void Update(GameTime gameTime)
        {
            TimeSpan time = currentTime + gameTime.ElapsedGameTime;

            if (currentClip != null && currentClip.Duration > TimeSpan.Zero)
            {
                long ticks = time.Ticks % currentClip.Duration.Ticks;
                if (ticks < 0)
                {
                    ticks += currentClip.Duration.Ticks;
                }
                time = TimeSpan.FromTicks(ticks);
            }
            else if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            currentTime = time;

            UpdateBoneTransforms();
            UpdateWorldTransforms();
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Each bone's skin transform as the last Update left it. The same array is returned
        /// every time and is overwritten by later updates.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }

        void UpdateBoneTransforms()
        {
            if (currentClip == null)
            {
                return;
            }

            IList<ModelKeyframe> keyframes = currentClip.Keyframes;

            // A key already applied lies after the time: every bone goes back to its bind pose and
            // the keys are applied again from the first.
            if (currentKeyframe > 0 && keyframes[currentKeyframe - 1].Time > currentTime)
            {
                currentKeyframe = 0;
                bindPose.CopyTo(boneTransforms, 0);
            }

            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentTime)
            {
                ModelKeyframe keyframe = keyframes[currentKeyframe];
                boneTransforms[keyframe.Bone] = keyframe.Transform;
                currentKeyframe++;
            }
        }

        void UpdateWorldTransforms()
        {
            for (int bone = 0; bone < worldTransforms.Length; bone++)
            {
                int parent = skeletonHierarchy[bone];
                if (parent < 0)
                {
                    worldTransforms[bone] = boneTransforms[bone];
                }
                else
                {
                    worldTransforms[bone] = boneTransforms[bone] * worldTransforms[parent];
                }
            }
        }

        void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                skinTransforms[bone] = inverseBindPose[bone] * worldTransforms[bone];
            }
        }
    }
}

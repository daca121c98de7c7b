/*
 * Poses the avatar's bones from a clip's keys. CurrentPosition only seeks; Update moves the
 * position on by the elapsed time, wrapping at the clip's length when looping and stopping there
 * otherwise, and then sets every bone to the transform of its latest key at or before the
 * position. A bone with no such key stays at identity. Seeking backwards is as cheap as forwards:
 * each bone's keys are kept apart, in time order, and searched by halving.
 *
 * The clip's name and facial track are accepted with it but not kept: callers choose the face
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    public class CustomAvatarAnimationPlayer
    {
        const int BoneCount = 71;

        TimeSpan length;
        TimeSpan currentPosition;

        // boneKeyTimes[b] and boneKeyTransforms[b] hold bone b's keys, earliest first.
        TimeSpan[][] boneKeyTimes = new TimeSpan[BoneCount][];
        Matrix[][] boneKeyTransforms = new Matrix[BoneCount][];

        Matrix[] boneTransforms = new Matrix[BoneCount];
        ReadOnlyCollection<Matrix> boneTransformsView;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes,
            IList<ExpressionKeyframe> expressionKeyframes)
        {
            this.length = length;

            // OrderBy is stable, so keys of one bone that share a time keep their stored order and
            // the later one wins; the lookup keeps that order within each bone.
            ILookup<int, Keyframe> keysByBone = keyframes.OrderBy(k => k.Time).ToLookup(k => k.Bone);

            for (int bone = 0; bone < BoneCount; bone++)
            {
                Keyframe[] keys = keysByBone[bone].ToArray();
                boneKeyTimes[bone] = new TimeSpan[keys.Length];
                boneKeyTransforms[bone] = new Matrix[keys.Length];
                for (int i = 0; i < keys.Length; i++)
                {
                    boneKeyTimes[bone][i] = keys[i].Time;
                    boneKeyTransforms[bone][i] = keys[i].Transform;
                }
                boneTransforms[bone] = Matrix.Identity;
            }

            boneTransformsView = new ReadOnlyCollection<Matrix>(boneTransforms);
        }

        /// <summary>
        /// Setting this only seeks; the bones follow at the next Update.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        /// <summary>
        /// One transform per avatar bone, as the last Update left them. The collection is the same
        /// object for the player's whole life, so a reference kept to it follows later updates.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsView; }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;

            if (loop && length > TimeSpan.Zero)
            {
                long ticks = position.Ticks % length.Ticks;
                if (ticks < 0)
                {
                    ticks += length.Ticks;
                }
                position = TimeSpan.FromTicks(ticks);
            }
            else if (position > length)
            {
                position = length;
            }

            if (position < TimeSpan.Zero)
            {
                position = TimeSpan.Zero;
            }

            currentPosition = position;

            for (int bone = 0; bone < BoneCount; bone++)
            {
                int key = LatestKeyAtOrBefore(boneKeyTimes[bone], position);
                boneTransforms[bone] = key >= 0 ? boneKeyTransforms[bone][key] : Matrix.Identity;
            }
        }

        /// <summary>
        /// The index of the last time not after position, or -1 when every time is after it.
        /// </summary>
        static int LatestKeyAtOrBefore(TimeSpan[] times, TimeSpan position)
        {
            int low = 0;
            int high = times.Length - 1;
            int found = -1;
            while (low <= high)
            {
                int mid = (low + high) / 2;
                if (times[mid] <= position)
                {
                    found = mid;
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return found;
        }
    }
}

// Stands in for the console's avatar animation and expression types of
// Microsoft.Xna.Framework.GamerServices. An animation holds the rest pose (an identity matrix for
// each avatar bone) and only moves its position through a fixed length per preset.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarMouth
    {
        Neutral,
        Happy,
        Sad,
        Angry,
    }

    public enum AvatarEye
    {
        Neutral,
        Happy,
        Angry,
        Squint,
    }

    public enum AvatarEyebrow
    {
        Neutral,
        Raised,
        Angry,
    }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth { get; set; }

        public AvatarEye LeftEye { get; set; }

        public AvatarEye RightEye { get; set; }

        public AvatarEyebrow LeftEyebrow { get; set; }

        public AvatarEyebrow RightEyebrow { get; set; }
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Celebrate,
        Clap,
    }

    public class AvatarAnimation
    {
        /// <summary>
        /// The number of bones of a console avatar.
        /// </summary>
        const int BoneCount = 71;

        static readonly ReadOnlyCollection<Matrix> restPose = CreateRestPose();

        TimeSpan currentPosition;

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            switch (preset)
            {
                case AvatarAnimationPreset.Celebrate:
                    Length = TimeSpan.FromSeconds(3.0);
                    break;
                case AvatarAnimationPreset.Clap:
                    Length = TimeSpan.FromSeconds(2.5);
                    break;
                default:
                    Length = TimeSpan.FromSeconds(5.0);
                    break;
            }
        }

        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Kept between zero and Length.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                if (value < TimeSpan.Zero)
                    value = TimeSpan.Zero;
                if (value > Length)
                    value = Length;
                currentPosition = value;
            }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return restPose; }
        }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        /// <summary>
        /// Moves the position on by elapsedAnimationTime; past the end it wraps round when loop is
        /// true and stops at Length otherwise.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (loop && position >= Length)
            {
                position = TimeSpan.FromTicks(position.Ticks % Length.Ticks);
            }
            CurrentPosition = position;
        }

        static ReadOnlyCollection<Matrix> CreateRestPose()
        {
            Matrix[] bones = new Matrix[BoneCount];
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = Matrix.Identity;
            }
            return new ReadOnlyCollection<Matrix>(bones);
        }
    }
}

/*
 * Draws one avatar with the XNA avatar renderer, posed from a custom animation clip and given a
 * facial expression that follows the wrestler's state. Each Render call first runs Update(Avatar),
 * which picks the expression and then calls the positional Update. That Update builds the world
 * matrix and, only when the animation frame number changes, seeks the animation player to that
 * frame and caches its bone transforms. Render(Camera) draws nothing until both the renderer and
 * those cached transforms exist. The shadow pass in XboxRenderer reads world,
 * currentBoneTransforms and customExpression directly, so they always hold what the last update
 * left.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;

namespace AvatarWrestling.Renderers
{
    public class XboxAvatarModel : AvatarModel
    {
        /// <summary>
        /// Built by InitAnims from the "anims/avatar" clip; each model constructs its own player,
        /// so seeking one model's player never moves another's.
        /// </summary>
        public CustomAvatarAnimationPlayer customAnimations;

        // Avatar components
        public AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;

        // Animation and expressions
        public IList<Matrix> currentBoneTransforms;
        public AvatarAnimation[] idleAnimations = new AvatarAnimation[4];
        public AvatarExpression customExpression;

        // Render state
        int prevFrameIdx = -1;
        private Vector3 lightColor = new Vector3(0.75f, 0.75f, 0.65f) * 1.65f;
        private Vector3 lightDir = Vector3.Down;
        float Scale = 100f;
        
        public override float DescriptionHeight
        {
            get { return avatarDescription.Height; }
        }

        /// <summary>
        /// The global loaded count is decremented only when a live renderer is released, and
        /// nulling the field makes repeat calls do nothing; Render then skips drawing.
        /// </summary>
        public void UnloadAvatar()
        {
            if (avatarRenderer != null && !avatarRenderer.IsDisposed)
            {
                Game1.avatarsLoaded--;
                Helpers.DisposeAvatarRenderer(avatarRenderer);
                avatarRenderer = null;
            }
        }

        /// <summary>
        /// Animation frames are counted at 24 per second, so frame 36 maps to 1.5 seconds into the
        /// clip.
        /// </summary>
        TimeSpan FrameToTimeSpan(int frame)
        {
            return TimeSpan.FromSeconds(frame / 24f);
        }

        /// <summary>
        /// Retrieves the position and rotation for the specified avatar,
        /// and updates its animation appropriately.
        /// </summary>
        public void Update(Avatar in_avatar)
        {
            // Hurt or grounded wrestlers, and any in the Fall animation, squint with a sad mouth;
            // attacking wrestlers look angry, those in Victory happy; everyone else is neutral. The
            // expression is rebuilt on every call, so it never outlives the state that chose it.
            if (in_avatar.state.pain != null || in_avatar.state.onGround != null || in_avatar.AnimationType == AnimationType.Fall)
            {
                customExpression.Mouth = AvatarMouth.Sad;
                customExpression.LeftEye = AvatarEye.Squint;
                customExpression.RightEye = AvatarEye.Squint;
                customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                customExpression.RightEyebrow = AvatarEyebrow.Angry;
            }
            else if (in_avatar.state.attack != null && in_avatar.AnimationType != AnimationType.Victory)
            {
                customExpression.Mouth = AvatarMouth.Angry;
                customExpression.LeftEye = AvatarEye.Angry;
                customExpression.RightEye = AvatarEye.Angry;
                customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                customExpression.RightEyebrow = AvatarEyebrow.Angry;
            }
            else if (in_avatar.AnimationType == AnimationType.Victory)
            {
                customExpression.Mouth = AvatarMouth.Happy;
                customExpression.LeftEye = AvatarEye.Happy;
                customExpression.RightEye = AvatarEye.Happy;
                customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                customExpression.RightEyebrow = AvatarEyebrow.Raised;
            }
            else
            {
                customExpression.Mouth = AvatarMouth.Neutral;
                customExpression.LeftEye = AvatarEye.Neutral;
                customExpression.RightEye = AvatarEye.Neutral;
                customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                customExpression.RightEyebrow = AvatarEyebrow.Neutral;
            }

            // The pose comes from the avatar's own animation frame number, so the clip is only
            // ever seeked, not advanced by elapsed time.
            Update(in_avatar.position, in_avatar.rotation, in_avatar.animation.MayaFrameIdx);
        }

        public void Update(Vector3 in_pos, Vector3 in_rot, int in_frameIdx)
        {
            Vector3 pos = in_pos;
            Vector3 rot = in_rot;
            // Scale, then rotate, then move: the model is enlarged 100 times about its own origin,
            // turned with its yaw offset by a quarter turn, and placed at pos. For example rot.Y =
            // π/2 gives a yaw of 0.
            world = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(rot.Y - MathHelper.PiOver2, rot.X, rot.Z) * Matrix.CreateTranslation(pos);

            int frame = in_frameIdx;
            // Seeks and resamples only when the frame changes; a repeated frame reuses the cached
            // bone transforms.
            if (prevFrameIdx != frame)
            {
                customAnimations.CurrentPosition = FrameToTimeSpan(frame);
                // The player is updated with zero elapsed time after the seek, and its
                // BoneTransforms are then cached for Render and for the shadow pass.
                CustomAnimation.Update(TimeSpan.Zero, false);
                currentBoneTransforms = CustomAnimation.BoneTransforms;
            }
            prevFrameIdx = frame;
        }

        static TimeSpan ANIM_START_TIME = TimeSpan.FromSeconds(1 / 30.0);
        public AvatarDescription Description
        {
            get
            {
                return avatarDescription;
            }
        }

        public Vector3 AmbientLightColor
        {
            get { return avatarRenderer.AmbientLightColor; }
            set { avatarRenderer.AmbientLightColor = value; }
        }

        public Vector3 LightColor
        {
            get { return avatarRenderer.LightColor; }
            set { avatarRenderer.LightColor = value; }
        }

        public Vector3 LightDirection
        {
            get { return avatarRenderer.LightDirection; }
            set { avatarRenderer.LightDirection = value; }
        }

        /// <summary>
        /// Logs the description bytes as a C# array initializer, 32 values per line, with the last
        /// line holding whatever remains.
        /// </summary>
        public void PrintAvatar()
        {
            Game1.Log("byte[] description = new byte[" + avatarDescription.Description.Length + "] {");
            int offset = 0;
            while (offset < avatarDescription.Description.Length)
            {
                int i;
                string s = "";
                for (i = 0; offset + i < avatarDescription.Description.Length && i < 32; i++)
                {
                    s += String.Format("{0},", avatarDescription.Description[offset + i]);
                }
                offset += i;
                Game1.Log(String.Format("{0}", s));
            }
            Game1.Log("};");
        }

        public CustomAvatarAnimationPlayer CustomAnimation
        {
            get { return customAnimations; }
        }

        /// <summary>
        /// The AmbientLightColor setter writes through to rend, so rend must be non-null here.
        /// Setting xboxModel to this lets code holding the base AvatarModel reach this renderer, as
        /// the shadow pass does.
        /// </summary>
        public XboxAvatarModel(AvatarDescription desc, AvatarRenderer rend)
        {
            avatarDescription = desc;
            avatarRenderer = rend;

            AmbientLightColor = Constants.regAmbientLightColor;

            // customAnimations is always null on a new object, so every new model loads the clip
            // here.
            if (customAnimations == null)
                InitAnims();

            xboxModel = this;
        }

        public void InitAnims()
        {
            ContentManager cm = Game1.Instance.Content;

            CustomAvatarAnimationData data
                   = cm.Load<CustomAvatarAnimationData>("anims/avatar");

            customAnimations = new CustomAvatarAnimationPlayer(data.Name,
                                                               data.Length,
                                                               data.Keyframes,
                                                               data.ExpressionKeyframes);
        }

        /// <summary>
        /// Only seeks: prevFrameIdx and the currentBoneTransforms reference are left unchanged
        /// here.
        /// </summary>
        public CustomAvatarAnimationPlayer PlayOtherAnimation(int frameIdx)
        {
            customAnimations.CurrentPosition = FrameToTimeSpan(frameIdx);

            return customAnimations;
        }

        /// <summary>
        /// Update runs first so the expression, world matrix and bone transforms belong to this
        /// avatar before drawing.
        /// </summary>
        public override void Render(Camera camera, Avatar in_avatar)
        {
            Update(in_avatar);
            Render(camera);
        }

        public void Render(Camera camera)
        {
            // currentBoneTransforms stays null until the first frame is sampled, so a new model is
            // skipped rather than drawn unposed.
            if (avatarRenderer != null && currentBoneTransforms != null)
            {
                avatarRenderer.Projection = camera.projection;
                // World is set on every draw because the shadow pass leaves its flattened matrix
                // on the same renderer.
                avatarRenderer.World = world;
                avatarRenderer.View = camera.view;

                avatarRenderer.Draw(currentBoneTransforms, customExpression);
            }
        }
    }
}

/*
 * Draws an animated, skinned rope mesh for the ring. SetRopeModel loads one model that every
 * RopeModel shares, and each instance keeps its own placement and its own animation player running
 * the "Take 001" clip. Callers advance the rope with Update, restart it with Rewind and draw it
 * with Render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;

using CustomModelAnimation;

namespace AvatarWrestling
{
    public class RopeModel
    {
        /// <summary>
        /// This field is static, so SetRopeModel must run before any rope is constructed, because
        /// the constructor reads the model's Tag.
        /// </summary>
        static Model ropeModel;
        public SkinnedAnimationPlayer animationPlayer;
        Matrix world;

        public static void SetRopeModel(string in_path)
        {
            ropeModel = Game1.Instance.Content.Load<Model>(in_path);
        }

        public RopeModel(Rope in_rope)
        {
            // In row-vector order this rotates about Y first and then moves to the rope's
            // position.
            world = Matrix.CreateRotationY(in_rope.transform.rotation.Y)
                * Matrix.CreateTranslation(in_rope.transform.position);

            // Set up the animation player
            ModelData modelData = ropeModel.Tag as ModelData;
            // The model's Tag must be a ModelData. If it is not, modelData is null and this line
            // throws.
            animationPlayer = new SkinnedAnimationPlayer(modelData.BindPose,
                modelData.InverseBindPose, modelData.SkeletonHierarchy);

            // The lookup throws if the model has no clip with this name.
            ModelAnimationClip clip = modelData.ModelAnimationClips["Take 001"];
            animationPlayer.StartClip(clip);
        }

        public float GetAnimationLength()
        {
            return (float)animationPlayer.CurrentClip.Duration.TotalSeconds;
        }

        public void Rewind()
        {
            animationPlayer.CurrentTimeValue = TimeSpan.Zero;
            // A zero-length update recomputes the bone transforms at time zero, so the next Render
            // shows the first frame rather than the pose from before the rewind.
            Update(0f);
        }

        public void Update(float elapsedTime)
        {
            // Only the elapsed part of the GameTime is filled in, and total time is passed as
            // zero.
            animationPlayer.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(elapsedTime)));
        }

        public void Render(Camera camera)
        {
            Matrix[] transforms = animationPlayer.GetSkinTransforms();

            foreach (ModelMesh mesh in ropeModel.Meshes)
            {
                // The loop casts each mesh effect to SkinnedEffect, so a mesh with any other
                // effect type throws here.
                foreach (SkinnedEffect effect in mesh.Effects)
                {
                    // The effects belong to the shared static model, so every rope must set its
                    // own bones and world on them before its meshes draw.
                    effect.SetBoneTransforms(transforms);
                    effect.World = world;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    effect.EnableDefaultLighting(); // without default lighting the rope is unlit
                    effect.AmbientLightColor = Constants.regAmbientLightColor;
                    effect.SpecularColor = new Vector3(0.25f);
                    effect.SpecularPower = 16f;
                }

                mesh.Draw();
            }
        }
    }
}

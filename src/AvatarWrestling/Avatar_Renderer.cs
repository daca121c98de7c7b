/*
 * Declares the IDrawable and IUpdateable interfaces and MyModel, which draws an XNA Model at a
 * position with a yaw. Each draw copies the model's absolute bone transforms, then sets up every
 * mesh effect with default lighting, half-strength ambient light and the camera's view and
 * projection. Each mesh's world matrix places it by its bone, then by yaw, then by position. The
 * first overload skips meshes named "canvas"; the second can swap in a texture on every effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarWrestling
{
    public interface IDrawable
    {
        void Render(SpriteBatch sb);
    }

    public interface IUpdateable
    {
        void Update();
    }

    public class MyModel
    {
        private static string ignoreName = "canvas";

        public static void DrawModel(Camera camera, Microsoft.Xna.Framework.Graphics.Model m, Vector3 Position, Vector3 Rotation)
        {
            // Copy any parent transforms.
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model.
            foreach (ModelMesh mesh in m.Meshes)
            {
                if (mesh.Name == MyModel.ignoreName) continue;

                // The foreach casts every effect to BasicEffect, so any other effect type would
                // throw an InvalidCastException.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.AmbientLightColor = Vector3.One / 2;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    // The world matrix applies the bone's absolute transform, then yaw only
                    // (Rotation.X and Z are ignored), then translation.
                    effect.World = transforms[mesh.ParentBone.Index]  * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateTranslation(Position);
                }

                mesh.Draw();
            }
        }

        public static void DrawModel(Camera camera, Model m, Vector3 Position, Vector3 Rotation, Texture2D in_texture)
        {
            // Copy any parent transforms.
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model.
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.AmbientLightColor = Vector3.One / 2;
                    effect.View = camera.view;

                    // A null texture leaves each effect's own texture in place.
                    if (in_texture != null)
                        effect.Texture = in_texture;
                    effect.Projection = camera.projection;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateTranslation(Position);

                }
                mesh.Draw();
            }
        }
    }
}

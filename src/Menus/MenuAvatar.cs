/*
 * Wraps one avatar for the menus, keeping its description and renderer, advancing an animation
 * each fixed tick and drawing it with a world matrix built from its transform. An avatar built
 * from a description plays Celebrate once and then switches to a looping Stand0. Update must run
 * before Render, because Render uses the world matrix that Update builds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class MenuAvatar
    {
        public Transform transform = new Transform();
        private Matrix world;
        AvatarAnimation anim;
        public AvatarDescription description;
        public AvatarRenderer renderer;
        bool helloAnim = true;

        /// <summary>
        /// Shares the in-game avatar's description and renderer; anim stays null until Play assigns
        /// one, so Play must come before Update.
        /// </summary>
        public MenuAvatar(Avatar in_a)
        {
            this.description = in_a.model.xboxModel.Description;
            this.renderer = in_a.model.xboxModel.avatarRenderer;
        }

        public AvatarAnimation Play(AvatarAnimationPreset in_anim)
        {
            anim = new AvatarAnimation(in_anim);
            return anim;
        }

        public MenuAvatar(AvatarDescription in_desc)
        {
            description = in_desc;
            renderer = Helpers.CreateAvatarRenderer(in_desc);
            anim = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
        }

        public void Dispose()
        {
            Helpers.DisposeAvatarRenderer(renderer);
        }
        public void Update()
        {
            // The loop flag is false during the greeting so the animation reaches its end and the
            // check below can swap in Stand0.
            anim.Update(TimeSpan.FromSeconds(Time.fixedDeltaTime), helloAnim ? false : true);

            if (anim.CurrentPosition >= anim.Length)
            {
                anim = new AvatarAnimation(AvatarAnimationPreset.Stand0);
                helloAnim = false;
            }

            // Scale by 0.9, then rotate by the transform's Y rotation plus a half turn, then
            // translate to the slot position.
            world = Matrix.CreateScale(0.9f) *
                    Matrix.CreateRotationY(transform.rotation.Y + MathHelper.Pi) *
                    Matrix.CreateTranslation(transform.position);
        }
        public void Render(Matrix in_view, Matrix in_proj)
        {
            renderer.World = world;

            renderer.View = in_view;
            renderer.Projection = in_proj;
            renderer.Draw(anim.BoneTransforms, anim.Expression);
        }

    }
}

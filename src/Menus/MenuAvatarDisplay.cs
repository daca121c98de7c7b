/*
 * Keeps one menu avatar per player slot and draws them in a row through one fixed camera and
 * projection. A null slot means no avatar; Update, Render and Dispose skip such slots, so callers
 * can loop over every index. Rendering ends the caller's sprite batch around each 3D draw and
 * begins it again afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using AvatarWrestling;
using System.Collections.Generic;

namespace Menus
{
    public class MenuAvatarDisplay
    {
        /// <summary>
        /// X positions of the slots from left to right, about 0.95 apart and indexed by slot
        /// number.
        /// </summary>
        Vector3[] avatarPositions = new Vector3[]{
            new Vector3(-1.4f, 0, 0),
            new Vector3(-0.45f, 0, 0),
            new Vector3(0.5f, 0, 0),
            new Vector3(1.45f, 0, 0),
        };
        private Matrix projection;
        private Matrix view;
        public MenuAvatar[] avatars = new MenuAvatar[Constants.MAXPLAYERS];

        /// <summary>
        /// Fills slots 0 to Count-1 in list order; these avatars start on Stand0 and skip the
        /// Celebrate greeting.
        /// </summary>
        public MenuAvatarDisplay(Game1 game, List<Avatar> in_avatars) : this(game)
        {
            for (int i = 0; i < in_avatars.Count; i++)
            {
                avatars[i] = new MenuAvatar(in_avatars[i]);
                avatars[i].transform.position = avatarPositions[i];
                avatars[i].Play(AvatarAnimationPreset.Stand0);
            }
        }

        public MenuAvatarDisplay(Game1 game)
        {
            // Vertical field of view of 22.5 degrees, with the near plane at 0.01 and the far
            // plane at 200.
            projection = Matrix.CreatePerspectiveFieldOfView(
			    MathHelper.ToRadians(22.5f), 
			    game.GraphicsDevice.Viewport.AspectRatio,
			    0.01f, 200);
            
            // The camera sits 7.5 units back and 1.6 up and looks at a point 0.6 high, so the view
            // tilts slightly down onto the avatars.
            Vector3 cameraPosition = new Vector3(0.0f, 1.60f, 7.50f);
            Vector3 cameraLookat = new Vector3(0.0f, 0.6f, 0.0f);
            view = Matrix.CreateLookAt(cameraPosition, cameraLookat, Vector3.Up);
        }

        public void Dispose(int idx)
        {
            // On an empty slot only the assignment of null runs.
            if (avatars[idx] != null) avatars[idx].Dispose();
            avatars[idx] = null;
        }
        public void Add(int idx, AvatarDescription in_desc)
        {
            // The new avatar starts with the Celebrate greeting and takes the slot's fixed
            // position.
            avatars[idx] = new MenuAvatar(in_desc);
            avatars[idx].transform.position = avatarPositions[idx];
        }

        public void Update(int idx)
        {
            if (avatars[idx] != null)
            {
                avatars[idx].Update();
            }
        }
        public void Render(int i)
        {
            if (avatars[i] != null)
            {
                // The sprites drawn so far go out first, so the avatar stands over the menu.
                Game1.Instance.SpriteBatch.End();
                avatars[i].Render(view, projection);
                // Restarts the batch with default settings so the caller's later sprite draws
                // still have an open batch; this relies on the caller being inside Begin.
                Game1.Instance.SpriteBatch.Begin();
            }
        }
    }

}

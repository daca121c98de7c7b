/*
 * Abstract base for a renderable avatar model. It holds an Xbox avatar model and its world matrix.
 * Subclasses override Render to draw, because the base version draws nothing, and may override the
 * fixed description height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using AvatarWrestling.Renderers;

namespace AvatarWrestling
{
    public abstract class AvatarModel
    {
        public XboxAvatarModel xboxModel;
        public Matrix world;

        public static AvatarModel Generate()
        {
            return null;
        }

        public virtual void Render(Camera camera, Avatar in_avatar)
        {
        }

        public virtual float DescriptionHeight
        {
            get { return Avatar.DefaultAvatarHeight; }
        }
    }
}

/*
 * Contract for a popup that updates, renders through a camera and reports when it is finished.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarWrestling
{
    public interface IPopup
    {
        void Update();
        void Render(Camera cam);
        bool Finished { get; }
    }
}

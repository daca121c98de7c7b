using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public static class RectangleFuncs
    {
        /// <summary>
        /// Mirrors the rectangle about x = 0.
        /// </summary>
        public static Rectangle FlipX(Rectangle in_rect)
        {
            return new Rectangle(-in_rect.Right, in_rect.Y, in_rect.Width, in_rect.Height);
        }

        public static Rectangle Scale(Rectangle in_rect, float in_scale)
        {
            return new Rectangle((int)(in_rect.X * in_scale), (int)(in_rect.Y * in_scale),
                (int)(in_rect.Width * in_scale), (int)(in_rect.Height * in_scale));
        }
    }
}

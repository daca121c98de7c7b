/*
 * The base of every screen: Game1 calls Update once a frame and Render between its sprite
 * batch's Begin and End. MyDrawString places text by FontAlignment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarWrestling
{
    public class MovieClip
    {
        public SpriteBatch SpriteBatch { get { return Game1.Instance.SpriteBatch; } }

        public virtual void Update()
        {
        }

        public virtual void Render()
        {
        }

        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color color)
        {
            MyDrawString(font, text, pos, align, color, Vector2.One, Vector2.Zero);
        }

        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color color, Vector2 scale, Vector2 shadowOffset)
        {
            if (text == null)
                return;
            Vector2 size = font.MeasureString(text) * scale;
            switch (align)
            {
                case FontAlignment.Right:
                    pos.X -= size.X;
                    break;
                case FontAlignment.Center:
                    pos -= size / 2;
                    break;
                case FontAlignment.CenterWidth:
                    pos.X -= size.X / 2;
                    break;
            }
            SpriteBatch sb = Game1.Instance.SpriteBatch;
            if (shadowOffset != Vector2.Zero)
                sb.DrawString(font, text, pos + shadowOffset, Color.Black * (color.A / 255f), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, text, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}

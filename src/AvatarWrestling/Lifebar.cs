using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling
{
	public class Lifebar : IUpdateable
	{
		Avatar avatar;
		public Texture2D tGui, tPortrait;
		float flashTimer;
		Vector2 offset;

		public Lifebar(Avatar in_avatar, Texture2D in_portrait)
		{
			offset = new Vector2(50, 0);
			tGui = Game1.Instance.Content.Load<Texture2D>("gfx/ui_gui");
			tPortrait = in_portrait;
			avatar = in_avatar;
			if(tPortrait == null)
			{
				tPortrait = Game1.Instance.Content.Load<Texture2D>("gfx/ui_portrait");
			}
			EventManager.OnDamage += new DamageEventHandler(OnDamage);
		}

		public void Update()
		{
			offset = new Vector2(50, 0);
			if(flashTimer > 0)
			{
				flashTimer -= Time.fixedDeltaTime;
				offset.X += (float)(MyRandom.NextDouble() * 30 - 15);
				offset.Y += (float)(MyRandom.NextDouble() * 30 - 15);
			}
		}

		private void OnDamage(Avatar in_avatar)
		{
			if(avatar != in_avatar)
				return;
			flashTimer += Constants.LIFE_FLASH_TIME;
		}

		public void Render()
		{

			if(avatar.eliminated)
				return;

			int width = 253;
			int xpos = (int)139 + avatar.avatarNum * width;
			int firstY = 0;
			int stepY = 360;

			Rectangle backingBar_rect = new Rectangle(xpos, stepY, width, stepY);
			Rectangle frontingBar_rect = new Rectangle(xpos, stepY, width, stepY);

			backingBar_rect.X += (int)offset.X;
			backingBar_rect.Y += (int)offset.Y;
			SpriteBatch spriteBatch = Game1.Instance.SpriteBatch;

			spriteBatch.Draw(tGui, backingBar_rect, frontingBar_rect, Color.Red);

			Rectangle porPos = new Rectangle((int)(142 + 253 * avatar.avatarNum + offset.X), (int)(588 + offset.Y), (int)64, (int)64);
			spriteBatch.Draw(tPortrait, porPos, Color.White);



			Rectangle hb_portrait = new Rectangle(xpos, firstY, 70, stepY);
			Rectangle hb_VText = new Rectangle(xpos, stepY, 70, stepY);
			float hb_max = 108;

			hb_VText.X += (int)offset.X;
			hb_VText.Y += (int)offset.Y;

			spriteBatch.Draw(tGui, hb_VText, hb_portrait, Color.White);

			xpos = 145 + width * avatar.avatarNum + 64;

			float w = ((float)avatar.health / avatar.maxHealth);
			Rectangle hb = new Rectangle(xpos, stepY, (int)(w * hb_max), stepY);
			Rectangle warn = new Rectangle(xpos, firstY, (int)(w * hb_max), stepY);

			hb.X += (int)offset.X;
			hb.Y += (int)offset.Y;

			spriteBatch.Draw(tGui, hb, warn, Color.Yellow);
		}
	}
}

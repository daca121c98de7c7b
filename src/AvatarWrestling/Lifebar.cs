/*
 * Draws one avatar's on-screen health bar and portrait, and shakes them briefly after that avatar
 * takes damage. The constructor subscribes OnDamage to the global damage event, and each matching
 * hit extends flashTimer. Update runs each frame through the match's updatable list: it counts the
 * timer down and picks a random jitter offset. Render draws every piece from the shared GUI sheet,
 * shifted by that offset.
 */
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
		/// <summary>
		/// Seconds of shaking left; hits add to it, so several hits in a row stack up.
		/// </summary>
		float flashTimer;
		Vector2 offset;

		public Lifebar(Avatar in_avatar, Texture2D in_portrait)
		{
			offset = new Vector2(50, 0);
			tGui = Game1.Instance.Content.Load<Texture2D>("gfx/ui_gui");
			tPortrait = in_portrait;
			avatar = in_avatar;
			// Computer avatars are given a null portrait and fall back to this default picture.
			if(tPortrait == null)
			{
				tPortrait = Game1.Instance.Content.Load<Texture2D>("gfx/ui_portrait");
			}
			EventManager.OnDamage += new DamageEventHandler(OnDamage);
		}

		public void Update()
		{
			// The offset is reset each frame so the jitter never drifts; while shaking, each axis
			// moves by up to 15 pixels either way.
			offset = new Vector2(50, 0);
			if(flashTimer > 0)
			{
				flashTimer -= Time.fixedDeltaTime;
				offset.X += MyRandom.NextDouble() * 30 - 15;
				offset.Y += MyRandom.NextDouble() * 30 - 15;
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
			// Bars sit side by side 253 pixels apart: avatar 0 starts at x 139, avatar 1 at 392.
			int xpos = 139 + avatar.avatarNum * width;
			int firstY = 0;
			int stepY = 360;

			Rectangle backingBarRect = new Rectangle(xpos, stepY, width, stepY);
			// Source equals destination, so the GUI sheet is laid out in screen coordinates.
			Rectangle backingBarSource = new Rectangle(xpos, stepY, width, stepY);

			backingBarRect.X += (int)offset.X;
			backingBarRect.Y += (int)offset.Y;
			SpriteBatch spriteBatch = Game1.Instance.SpriteBatch;

			spriteBatch.Draw(tGui, backingBarRect, backingBarSource, Color.Red);

			Rectangle portraitRect = new Rectangle((int)(142 + width * avatar.avatarNum + offset.X), (int)(588 + offset.Y), 64, 64);
			spriteBatch.Draw(tPortrait, portraitRect, Color.White);



			Rectangle frameSource = new Rectangle(xpos, firstY, 70, stepY);
			Rectangle frameRect = new Rectangle(xpos, stepY, 70, stepY);
			float healthBarWidth = 108;

			frameRect.X += (int)offset.X;
			frameRect.Y += (int)offset.Y;

			spriteBatch.Draw(tGui, frameRect, frameSource, Color.White);

			xpos = 145 + width * avatar.avatarNum + 64;

			float healthFraction = avatar.health / avatar.maxHealth;
			// The 108-pixel bar is scaled by remaining health, and the source is cropped by the
			// same amount; half health gives 54 pixels.
			Rectangle healthRect = new Rectangle(xpos, stepY, (int)(healthFraction * healthBarWidth), stepY);
			Rectangle healthSource = new Rectangle(xpos, firstY, (int)(healthFraction * healthBarWidth), stepY);

			healthRect.X += (int)offset.X;
			healthRect.Y += (int)offset.Y;

			spriteBatch.Draw(tGui, healthRect, healthSource, Color.Yellow);
		}
	}
}

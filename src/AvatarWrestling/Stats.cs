/*
 * Derives an avatar's speeds, get-up time and button-mash strengths by interpolating between the
 * static MINSTATS and MAXSTATS bounds, using agility and the health fraction; UpdateStats
 * recomputes them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling
{
	public class Stats
	{
		public static Stats MAXSTATS = new Stats() {
			mashStrength_Grapple = 0.2f,
			mashStrength_Pinned = 0.35f,
			attackSpeed = 1.25f,
			walkSpeed = 1.25f
		};
		public static Stats MINSTATS = new Stats() {
			mashStrength_Grapple = 0.1f,
			mashStrength_Pinned = 0f,
			attackSpeed = 0.50f,
			walkSpeed = 0.50f
		};
		Avatar avatar;
		public byte punchDamage,kickDamage,throwDamage,dropDamage;
		public float mashStrength_Grapple,mashStrength_Pinned;
		public float attackSpeed, walkSpeed;
		public float getUpTime;

		public byte[] damages;

		public Stats() { }

		public Stats(Avatar in_avatar)
		{
			// Base damage per DamageType, read through the indexer: punch 2, kick 3, throw 5, drop
			// 6.
			damages = new byte[4];
			damages[(int)DamageType.Punch] = punchDamage = 2;
			damages[(int)DamageType.Kick] = kickDamage = 3;
			damages[(int)DamageType.Throw] = throwDamage = 5;
			damages[(int)DamageType.Drop] = dropDamage = 6;
			avatar = in_avatar;
			UpdateStats();
		}

		public float this[DamageType type]
		{
			get { return damages[(int)type]; }
		}

		public void UpdateStats()
		{
			// Agility runs from 0 to 255: 255 gives speeds of 1.25, and 0 gives 0.5.
			float l = avatar.attributes.agility / 255f;
			attackSpeed = MathHelper.Lerp(MINSTATS.attackSpeed, MAXSTATS.attackSpeed, l);
			walkSpeed = MathHelper.Lerp(MINSTATS.walkSpeed, MAXSTATS.walkSpeed, l);

			// getUpTime falls from 5 at zero health to 1 at full health.
			getUpTime = MathHelper.Lerp(5f, 1f, MathHelper.Clamp(avatar.health / avatar.maxHealth, 0, 1));

			float lHealth = avatar.health / avatar.maxHealth;
			mashStrength_Grapple = MathHelper.Lerp(MINSTATS.mashStrength_Grapple, MAXSTATS.mashStrength_Grapple, lHealth);
			// The cube root of the health fraction keeps pinned escape strength high until health
			// is low: one eighth health gives 0.5, so 0.175.
			mashStrength_Pinned = MathHelper.Lerp(MINSTATS.mashStrength_Pinned, MAXSTATS.mashStrength_Pinned, (float)Math.Pow(lHealth, .33));
			mashStrength_Pinned = MathHelper.Clamp(mashStrength_Pinned, 0, MAXSTATS.mashStrength_Pinned);
		}
	}
}

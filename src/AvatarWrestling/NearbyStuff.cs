/*
 * Keeps, for one avatar, references to the avatars that matter to its choices, recomputed by
 * Update from the match's avatar list. These are the nearest other-team avatar, the nearest
 * hittable enemy, and any nearby enemy that is down, stunned within punch range, or running at it.
 * As a side effect, the closest-avatar searches set partner to the last teammate they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
	public class NearbyStuff
	{
		Avatar avatar;
		Mockup game;

		public Avatar closest = null;
		public Avatar aiEnemy = null;
		public Avatar downEnemy = null;
		public Avatar stunEnemy = null;
		public Avatar runEnemy = null;
		public Avatar partner = null;

		public NearbyStuff(Avatar in_av)
		{
			this.avatar = in_av;
			this.game = avatar.game;
		}

		/// <summary>
		/// An enemy counts only if this avatar faces it, it is running, and the two are within
		/// Mockup.Z_TOLERANCE on Z.
		/// </summary>
		private Avatar NearRunning()
		{
			foreach(Avatar av in game.avatars)
			{
				if(av == avatar)
					continue;
				if(av.team == avatar.team)
					continue;

				if(avatar.FacingTorward(av))
				{
					if(av.state.running != null)
					{
						if(Math.Abs(av.position.Z - avatar.position.Z) < Mockup.Z_TOLERANCE)
							return av;
					}
				}
			}
			return null;
		}

		private Avatar NearStunned()
		{
			// The range is the largest reach of the third punch, moved into this avatar's frame.
			Rectangle punchRange = MyAnimation.maxHitRanges[AnimationType.Attack_Punch3];
			punchRange = avatar.Transform(punchRange);
			foreach(Avatar av in game.avatars)
			{
				if(av == avatar)
					continue;
				if(av.team == avatar.team)
					continue;

				if(av.state.IsStunned)
				{
					if(av.CollisionRect.Intersects(punchRange))
					{
						return av;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Reports an enemy within 65 units that is on the ground, or that is first in its pin
		/// state's avatar list.
		/// </summary>
		private Avatar NearGrounded()
		{
			foreach(Avatar av in game.avatars)
			{
				if(av.team == avatar.team)
					continue;
				bool grounded = false;
				if(av.state.onGround != null)
				{
					grounded = true;
				}
				if(av.state.pin != null)
				{
					if(av.playerNum == av.state.pin.avatarNums[0])
					{
						grounded = true;
					}
				}
				if(grounded)
				{
					if(Vector3.Distance(avatar.position, av.position) < 65)
					{
						return av;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Nearest enemy that can be hit, is not eliminated and is not waiting to tag in. The first
		/// candidate is taken outright and replaced by any closer one. With no such enemy, it falls
		/// back to ClosestAvatar.
		/// </summary>
		public Avatar ClosestEnemy(int avIdx, List<Avatar> avatars)
		{
			Avatar me = avatars[avIdx];

			float dist = -1;
			int closestIdx = -1;
			for(int i = 0; i < avatars.Count; i++)
			{
				Avatar av = avatars[i];
				if(av.AnimationType >= AnimationType.CANNOT_BE_HIT)
					continue;
				if(av == me)
					continue;
				if(av.eliminated)
					continue;
				if(av.team == me.team)
				{
					partner = av;
					continue;
				}
				float myDist = Vector3.Distance(av.position, me.position);
				if(av.state.waitTag != null)
				{
					continue;
				}
				if(myDist < dist || closestIdx == -1)
				{
					closestIdx = i;
					dist = Vector3.Distance(av.position, me.position);
				}
			}
			if(closestIdx < 0)
			{
				return ClosestAvatar(avIdx, avatars);
			}
			return avatars[closestIdx];
		}

		/// <summary>
		/// Like ClosestEnemy but without the hittable and eliminated checks; returns null when only
		/// teammates or waiting avatars remain.
		/// </summary>
		public Avatar ClosestAvatar(int avIdx, List<Avatar> avatars)
		{
			Avatar me = avatars[avIdx];

			float dist = -1;
			int closestIdx = -1;
			for(int i = 0; i < avatars.Count; i++)
			{
				Avatar av = avatars[i];
				if(av == me)
					continue;
				if(av.team == me.team)
				{
					partner = av;
					continue;
				}
				float myDist = Vector3.Distance(av.position, me.position);
				if(av.state.waitTag != null)
				{
					continue;
				}
				if(myDist < dist || closestIdx == -1)
				{
					closestIdx = i;
					dist = Vector3.Distance(av.position, me.position);
				}
			}
			return closestIdx < 0 ? null : avatars[closestIdx];
		}

		/// <summary>
		/// Orders the other-team avatars by distance, nearest first, by repeatedly taking the
		/// closest from a shrinking copy of the list: enemies at 40 and 100 units come out in that
		/// order. Teammates and waiting avatars never appear.
		/// </summary>
		public List<Avatar> ClosestAvatars(int avIdx)
		{
			Avatar me = game.avatars[avIdx];
			List<Avatar> remaining = new List<Avatar>(game.avatars);
			List<Avatar> byDistance = new List<Avatar>();
			while(remaining.Count > 1)
			{
				Avatar av = ClosestAvatar(remaining.IndexOf(me), remaining);
				if(av == null)
					break;
				byDistance.Add(av);
				remaining.Remove(av);
			}
			return byDistance;
		}

		/// <summary>
		/// avatarNum is used as the index into game.avatars.
		/// </summary>
		public void Update()
		{
			closest = ClosestAvatar(avatar.avatarNum, game.avatars);
			aiEnemy = ClosestEnemy(avatar.avatarNum, game.avatars);
			downEnemy = NearGrounded();
			stunEnemy = NearStunned();
			runEnemy = NearRunning();
		}

	}
}

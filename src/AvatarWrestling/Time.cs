/*
 * Gives the fixed simulation step, Constants.FRAMETIME, in float seconds.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
	public static class Time
	{
		public static float fixedDeltaTime { get { return (float)Constants.FRAMETIME.TotalSeconds; } }
	}
}

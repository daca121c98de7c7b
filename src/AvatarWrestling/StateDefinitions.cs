/*
 * Maps each move, by input and direction, to the Type of the class that performs it. Because these
 * are public instance fields, any one instance can be given a different Type for a move.
 */
using System;
namespace AvatarWrestling
{
	public class StateDefinitions
	{
		public Type elbowDrop		= typeof(ElbowDrop);
		public Type legDrop			= typeof(LegDrop);
		public Type grab			= typeof(Grab);
		public Type punch			= typeof(Punch);
		public Type kick			= typeof(Kick);
		public Type dropKick		= typeof(DropKick);
		public Type stomp			= typeof(Stomp);
		public Type bodyToss		= typeof(BodyToss);
		public Type pickUp			= typeof(Pickup);
		public Type towardThrow	= typeof(Throw_AtomicKnee);
		public Type upThrow	= typeof(Throw_BodySlam);
		public Type awayThrow	= typeof(Throw_Suplex);
		public Type downThrow	= typeof(Throw_PileDriver);
		public Type irishWhip		= typeof(Throw_IrishWhip);
		public Type runPunch		= typeof(Clothesline);
		public Type runKick			= typeof(RunningDropKick);
	}
}

/*
 * Delegate signatures for state, hurt, damage, finish and render callbacks; the state and hurt
 * handlers also receive the sending WrestleState.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public delegate void PROCESSFUNC();

    public delegate void StateEventHandler(WrestleState in_senderState, Avatar in_avatar);
    public delegate void HurtEventHandler(WrestleState in_senderState, EventArgs_Hurt in_eventArgs);
    public delegate void DamageEventHandler(Avatar in_avatar);
    public delegate void FinishEventHandler(WrestleState in_oldState);
    public delegate void RenderEventHandler(Renderers.Renderer in_renderer);
}

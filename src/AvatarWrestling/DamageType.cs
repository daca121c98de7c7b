/*
 * Damage kinds; None is -1, so MAX equals the count of real kinds.
 */
namespace AvatarWrestling
{
    public enum DamageType
    {
        None = -1,
        Punch,
        Kick,
        Throw,
        Drop,
        MAX
    }
}

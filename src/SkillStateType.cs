/*
 * Skill state: waiting to be unlocked, or already unlocked.
 */
namespace Undying
{
    public enum SkillStateType
    {
        WaitUnlock,
        Unlocked,
    }
}

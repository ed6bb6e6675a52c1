/*
 * Two lock states; Unlocked is value 0 and so is the default.
 */
namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum LockStatus
    {
        Unlocked,
        Locked
    }
}

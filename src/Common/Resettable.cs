/*
 * Contract for objects that can be soft-reset and report whether they are active.
 */
namespace CurseOfTheCrescentIsleDX.Common
{
    public interface Resettable
    {
        void SoftReset();
        bool isActive();
    }
}

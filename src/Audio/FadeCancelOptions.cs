/*
 * Enumerates three fade-cancel choices, Source, Target and Current, numbered from zero.
 */
namespace CurseOfTheCrescentIsleDX.Audio
{
    public enum FadeCancelOptions
    {
        Source = 0,
        Target = 1,
        Current = 2
    }
}

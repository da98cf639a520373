/*
 * Enemy conditions; Normal is zero and the others are distinct powers of two.
 */
namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public enum EnemyState
    {
        Normal = 0,
        Frozen = 16,
        Stunned = 32,
        Time_Stopped = 64,
        EyeHurt = 128,
        Lerping = 256,
        Dying = 512
    }
}

/*
 * Five game modes, numbered 0 to 4, from story mode to princess quest.
 */
namespace CurseOfTheCrescentIsleDX.Common
{
    public enum GameModeType
    {
        StoryMode = 0,
        BossRushMode = 1,
        SpeedRunMode = 2,
        PasswordMode = 3,
        PrincessQuest = 4
    }
}

/*
 * Gives each achievement an explicit int id, so reordering members leaves their numbers unchanged.
 */
namespace CurseOfTheCrescentIsleDX.Steamworks
{
    public enum Achievement : int
    {
        ACH_ALL_COINS = 0,
        ACH_STATUE_TALK = 1,
        ACH_BOSS_3_PREMATURE_ATTACK = 2,
        ACH_KING_MODE = 3,
        ACH_QUEEN_MODE = 4,
        ACH_GHOST = 5,
        ACH_IT_TAKES_TWO = 6,
        ACH_MO_MONEY = 7,
        ACH_I_CAN_FLY = 8,
        ACH_CANT_TOUCH_THIS = 9,
        ACH_RUSH_MORE = 10,
        ACH_SPEED_RUN = 11,
        //12 is empty!
        ACH_UNDERWATER_DAMAGE = 13,
        ACH_BOSS1 = 14,
        /// <summary>
        /// ACH_BOSS1 is 14 and ACH_BOSS2 is 18; no member uses 15, 16 or 17.
        /// </summary>
        ACH_BOSS2 = 18,
        ACH_BOSS3 = 19,
        ACH_CARFEE_DEATH = 20,
        ACH_BAD_WORD_PW = 21,
        ACH_A_BIGGER_DRILL = 22,
    }

}

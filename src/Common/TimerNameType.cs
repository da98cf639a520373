namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Keys for named entity timers. Each name needs a distinct value, because timers are looked up
    /// by it.
    /// </summary>
    public enum TimerNameType
    {
        FORCED_JUMP_TIMER_NAME = 0,
        FREEZE_TIMER_NAME = 1,
        BREAK_TIMER = 2,
        RIPPLE_TIMER = 3,
        VINE_WIGGLE_TIMER = 4,
        INFLATE_TIMER = 5,
        HIT_INVINCIBLE_TIMER = 6,
        DEATH_TIMER_NAME = 7,
        WAIT_TIMER_NAME = 8,
        MOVE_TIMER_NAME = 9,
        CIRCLE_TIMER = 10,
        STUN_TIMER = 11,
        SPIT_TIMER = 12,
        WAIT_BOSS_TIMER = 13,
        RAIN_TIMER = 14,
        FLASH_TIMER = 15,
        SHOOT_FIRE_TIMER_NAME = 16,
        LIFE_TIMER = 17,
        SCALE_TIMER = 18,
        SCALE_AND_STOP_TIMER = 19,
        SQUISH_TIMER = 20,
        BOSS4_SHOT_TIMER = 21,
        JUMP_TIMER_NAME = 22,
        PICKUP_TIMER_NAME = 23,
        CLIMB_TIMER_NAME = 24,
        UNDERWATER_TIMER_NAME = 25,
        TALKING_TIMER = 26,
        SWITCHING_STAGE_TIMER = 27,
        GRAVITY_FLIPPER_TIMER = 28,
        THROW_SAFETY_TIMER = 29,
        SPIN_TIMER = 30,
        SPIN_SUB_TIMER = 31,
        /// <summary>
        /// Has the same value 16 as SHOOT_FIRE_TIMER_NAME, so in the enum both names stand for one
        /// value.
        /// </summary>
        INVINCIBLE_GRAV_FLIP_TIMER = 16,
        /// <summary>
        /// Other names for event slots above: the disappearing delays are the life and scale
        /// timers (900 and 500 ms), the growth after death is the slot that starts at zero, the
        /// hover and coin bounce delays are the slots that start complete, and the coin drop
        /// delay is the 500 ms death timer.
        /// </summary>
        DISAPPEAR_DELAY2 = 17,
        DISAPPEAR_DELAY3 = 18,
        LEVEL1_TIMER_NAME = 19,
        BIGGER_AFTER_DEATH_NAME = 19,
        COIN_DROP_BEHIND_TIMER = 7,
        HOVER_TIMER = 6,
        DELAY_COIN_BOUNCE_TIMER = 16
    }
}
